/*
 * Base type for items that can be shown. Present navigates to the view model type through
 * App.INSTANCE.NavigateToType and, when HasReturnTask is set, waits on a TaskCompletionSource.
 * ReturnResult navigates back and completes that source through the ReturnValue setter. Present
 * must therefore run before ReturnResult, or the returned value is dropped. The entity also keeps
 * its full list of command links and derives from it the commands valid for the current record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using PriraLix.MobileErp.Models;
using PriraLix.MobileErp.Models.DataModel;

namespace PriraLix.MobileErp
{
    public class Entity : BindableObject
    {
        /// <summary>
        /// Set by DisposeResources; InitCommands checks it both before and after building the
        /// command list.
        /// </summary>
        protected bool _disposed;

        public Entity()
        {
        }

        /// <summary>
        /// A null localvars argument becomes a new empty dictionary, so LocalVars is never null
        /// after this constructor.
        /// </summary>
        public Entity(EntityType type, string name, string title, ConcurrentDictionary<string, TableField> localvars = null)
        {
            this.Type = type;
            this.Name = name;
            this.Title = title;
            this.LocalVars = localvars ?? new ConcurrentDictionary<string, TableField>();
        }

        public string Name { get; set; }
        public string ParentCommandName { get; set; }
        public virtual string Title { get; set; }
        public EntityType Type { get; set; }

        internal CommandType MyCmdType { get; set; }

        public ConcurrentDictionary<string, TableField> LocalVars { get; set; } = new ConcurrentDictionary<string, TableField>();

        /// <summary>
        /// Created anew on each Present call, but only when HasReturnTask is true.
        /// </summary>
        protected TaskCompletionSource<object> returnTaskSource;
        /// <summary>
        /// When HasReturnTask is false, this returns null as soon as navigation finishes. Otherwise
        /// it waits until ReturnValue completes the source.
        /// </summary>
        public virtual async Task<object> Present()
        {
            if (HasReturnTask)
                returnTaskSource = new TaskCompletionSource<object>();

            await App.INSTANCE.NavigateToType(GetViewModelType(), this);

            if (HasReturnTask)
                return await returnTaskSource.Task;

            return null;
        }

        public virtual void RefreshView()
        {

        }

        public virtual Type GetViewModelType()
        {
            return null;
        }

        object retval;
        /// <summary>
        /// The setter takes effect only while a source exists and is still pending; otherwise the
        /// value is ignored and the getter keeps the old one. For example, without a prior Present
        /// the value stays null.
        /// </summary>
        public object ReturnValue
        {
            get
            {
                return retval;
            }
            set
            {
                if (returnTaskSource != null && !returnTaskSource.Task.IsCompleted)
                {
                    retval = value;
                    // HasReturnTask is checked again because it is a settable virtual and may have
                    // changed since Present created the source.
                    if (HasReturnTask)
                        returnTaskSource.SetResult(value);
                }
            }
        }

        /// <summary>
        /// markedAsCompleted is set first, so IsTaskCompleted is already true while back navigation
        /// is awaited. The caller awaiting Present resumes only after navigation back, then
        /// BindingContext is cleared.
        /// </summary>
        public async Task ReturnResult(object value)
        {
            markedAsCompleted = true;
            if (App.INSTANCE != null)
                await App.INSTANCE.NavigateBack();

            ReturnValue = value;
            this.BindingContext = null;
        }

        public virtual bool HasReturnTask { get; set; }

        bool markedAsCompleted { get; set; }
        public bool IsTaskCompleted
        {
            get
            {
                return markedAsCompleted || (returnTaskSource != null && returnTaskSource.Task.IsCompleted);
            }
        }

        /// <summary>
        /// The full list is loaded from CommandLink.RetrieveEntityCommands only when InitCommands
        /// runs with firstInit; Commands holds the filtered subset for one record.
        /// </summary>
        internal List<CommandLink> OriginalCommands { get; set; }

        public List<CommandLink> Commands { get; internal set; }

        internal void InitCommands(Record rec, bool firstInit = false)
        {
            if (_disposed)
            {
                Logger.AddMessageToLog("Entity execute InitCommands (start) after disposed");
                return;
            }

            if (firstInit)
                OriginalCommands = CommandLink.RetrieveEntityCommands(Name);

            if (OriginalCommands == null)
            {
                Logger.AddMessageToLog("Entity: " + this.Name + ", InitCommands: original commands are not initialized before");
                OriginalCommands = new List<CommandLink>();
            }

            // Drops null links, links not valid for the record, footer links and
            // OpenDocumentCenter commands.
            var cmds = OriginalCommands?.Where(c => c != null && c.IsValidForRecord(rec) && c.LinkType != CommandLinkType.Footer && c.CmdType != CommandType.OpenDocumentCenter)?.ToList();
            if (cmds != null)
            {
                foreach (var c in cmds)
                {
                    // The filtered items are the same objects held in OriginalCommands, so each
                    // one keeps the record and LocalVars of the most recent call.
                    c.SetRecord(rec);
                    if (this.LocalVars != null)
                        c.LocalVars = this.LocalVars;
                }
            }
            // Checked again so that Commands is not assigned if the entity was disposed while the
            // list was being built.
            if (!_disposed)
                Commands = cmds;
            else
                Logger.AddMessageToLog("Entity execute InitCommands (end) after disposed");
        }

        /// <summary>
        ///  No gesture recognizer in that entity
        /// </summary>
        internal bool DisableDesignGestures { get; set; }

        /// <summary>
        ///  Do not switch down to design mode in that entity
        /// </summary>
        internal bool IgnoreDesignMode { get; set; }

        /// <summary>
        /// Only sets the flag here; subclasses override this to release their own resources.
        /// </summary>
        protected virtual void DisposeResources()
        {
            _disposed = true;
        }
    }
}
