// Stands in for the platform's UI thread (Android's main looper): one thread runs the posted work
// in order, and is the SynchronizationContext of that thread.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Headless
{
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Tuple<SendOrPostCallback, object>> queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

        public Thread Thread { get; private set; }

        /// <summary>
        /// Runs after each piece of work, on the loop.
        /// </summary>
        public event Action AfterWork;

        public bool IsLoopThread => Thread.CurrentThread == Thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(Tuple.Create(d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => InvokeAsync(() => { d(state); return 0; }).GetAwaiter().GetResult();

        public Task<T> InvokeAsync<T>(Func<T> work)
        {
            if (IsLoopThread)
                return Task.FromResult(work());
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task;
        }

        /// <summary>
        /// Runs the posted work on the calling thread until Quit.
        /// </summary>
        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work.Item1(work.Item2);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                AfterWork?.Invoke();
            }
        }

        /// <summary>
        /// Starts the loop on a thread of its own and returns once it runs.
        /// </summary>
        public void Start()
        {
            var thread = new Thread(Run) { IsBackground = true, Name = "main loop" };
            Thread = thread;
            thread.Start();
        }

        public void Quit() => queue.CompleteAdding();
    }
}
