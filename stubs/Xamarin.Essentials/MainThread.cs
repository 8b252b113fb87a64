// Stands in for Xamarin.Essentials MainThread: hands the work to Xamarin.Forms' Device, whose
// platform services (the app's platform head) post it to the main loop.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return IsMainThread ? funcTask() : Device.InvokeOnMainThreadAsync(funcTask);
        }
    }
}
