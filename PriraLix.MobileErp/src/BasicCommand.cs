using System;
using System.Threading.Tasks;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Marks a class that registers basic commands, and its static method that adds them to
    /// Command.BasicCommands; Command finds and runs these methods on the first use of the
    /// registry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class BasicCommandAttribute : Attribute
    {
    }

    /// <summary>
    /// A command run by the app itself, registered under the command name.
    /// </summary>
    public class BaseCommandParameters
    {
        public Func<Record, Task> Action { get; }

        /// <summary>
        /// The command stays valid on a read-only record.
        /// </summary>
        public bool AllowedInReadOnly { get; }

        /// <summary>
        /// The command is also offered while a page is being edited.
        /// </summary>
        public bool AllowedInEditMode { get; }

        public BaseCommandParameters(Func<Record, Task> action, bool allowed_in_read_only = false, bool allowed_in_edit_mode = false)
        {
            Action = action;
            AllowedInReadOnly = allowed_in_read_only;
            AllowedInEditMode = allowed_in_edit_mode;
        }
    }
}
