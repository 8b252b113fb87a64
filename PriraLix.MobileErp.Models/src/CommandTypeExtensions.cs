/*
 * Groups CommandType values into the categories callers test: line editing, lists, signatures,
 * new-record commands, auto-focus commands and edit-mode buttons. Most tests are fixed
 * comparisons. ShouldCheckNextCommand instead looks the type up in the static toCheckNextCommand
 * array. Some groups build on others: IsSignature joins the online and offline sets, and
 * ShowInEditMode includes every PageButtonReplacement type.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace PriraLix.MobileErp.Models
{
    public static class CommandTypeExtensions
    {
        /// <summary>
        /// Command types that ShouldCheckNextCommand reports. The five types TakeTitleFromNextCmd
        /// accepts are all in this list.
        /// </summary>
        private static CommandType[] toCheckNextCommand = new CommandType[]
                                                           {
                                                               CommandType.Zoom,
                                                               CommandType.Back,
                                                               CommandType.Warning,
                                                               CommandType.Error,
                                                               CommandType.ExecuteNext,
                                                               CommandType.Sync,
                                                               CommandType.Home,
                                                               CommandType.RefreshGPS,
                                                               CommandType.SetReference,
                                                               CommandType.RunTrigger,
                                                               CommandType.AutoSkip,
                                                               CommandType.Info
                                                           };

        /// <summary>
        /// Covers the new and edit line commands together with their auto variants; page commands
        /// are not included.
        /// </summary>
        public static Boolean IsLines(this CommandType value)
        {
            return value == CommandType.NewLine
                || value == CommandType.EditLine
                || value == CommandType.NewAutoLine
                || value == CommandType.NewAutoField
                || value == CommandType.EditAutoLine
                || value == CommandType.EditAutoFld;
        }
        /// <summary>
        /// The eight list-style types, including database search, categories and map lists.
        /// </summary>
        public static Boolean IsList(this CommandType value)
        {
            switch (value)
            {
                case CommandType.List:
                case CommandType.ListAutoSrch:
                case CommandType.ListAutoTap:
                case CommandType.ListDBSrch:
                case CommandType.DbSearchAll:
                case CommandType.Categories:
                case CommandType.ListAutoBar:
                case CommandType.ListOnMap:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// False only for NewAutoField, EditAutoFld and PageAutoFld, which are also IsAutoFocus
        /// types; every other value gives true.
        /// </summary>
        public static Boolean NextOrNew(this CommandType value)
        {
            return value != CommandType.NewAutoField && value != CommandType.EditAutoFld && value != CommandType.PageAutoFld;
        }

        //return true if myCmdType modifies the same record as previous command to this macro command.
        public static Boolean IsSameRecord(this CommandType myCmdType)
        {
            return myCmdType == CommandType.Show
                || myCmdType == CommandType.EditPage
                || myCmdType == CommandType.EditLine
                || myCmdType == CommandType.EditAutoLine
                || myCmdType == CommandType.EditAutoFld
                || myCmdType == CommandType.PageAutoFld;
        }

        /// <summary>
        /// Union of the four online and the two offline signature types.
        /// </summary>
        public static bool IsSignature(this CommandType myCmdType)
        {
            return myCmdType.IsOnlineSignature() || myCmdType.IsOfflineSignature();
        }



        public static bool IsOnlineSignature(this CommandType myCmdType)
        {
            return myCmdType == CommandType.Signature
                    || myCmdType == CommandType.OnlineSign
                    || myCmdType == CommandType.SignAndSave
                    || myCmdType == CommandType.SaveSignature;
        }

        public static bool IsOfflineSignature(this CommandType myCmdType)
        {
            return myCmdType == CommandType.OfflineSign || myCmdType == CommandType.OSignAndSave;
        }

        /// <summary>
        /// These five types all appear in toCheckNextCommand, so any type that takes its title from
        /// the next command also passes ShouldCheckNextCommand.
        /// </summary>
        public static bool TakeTitleFromNextCmd(this CommandType myCmdType)
        {
            return myCmdType == CommandType.Info
                   || myCmdType == CommandType.Warning
                   || myCmdType == CommandType.Error
                   || myCmdType == CommandType.RefreshGPS
                   || myCmdType == CommandType.Home;
        }

        /// <summary>
        /// NewPage and the three new-line kinds; NewButton is not counted as a new command here.
        /// </summary>
        public static bool IsNewCommand(this CommandType myCmdType)
        {
            return myCmdType == CommandType.NewPage
                    || myCmdType == CommandType.NewLine
                    || myCmdType == CommandType.NewAutoLine
                    || myCmdType == CommandType.NewAutoField;
        }

        /// <summary>
        /// ShowField plus the OK, Cancel and New buttons, reached through ShowOnlyInEditMode and
        /// PageButtonReplacement.
        /// </summary>
        public static bool ShowInEditMode(this CommandType myCmdType)
        {
            return myCmdType == CommandType.ShowField || myCmdType.ShowOnlyInEditMode();
        }

        public static bool ShowOnlyInEditMode(this CommandType myCmdType)
        {
            return myCmdType.PageButtonReplacement();
        }

        /// <summary>
        /// OK / Cancel/ New 
        /// </summary>
        /// <param name="myCmdType"></param>
        /// <returns></returns>
        public static bool PageButtonReplacement(this CommandType myCmdType)
        {
            return myCmdType == CommandType.OkButton
                || myCmdType == CommandType.CancelButton
                || myCmdType == CommandType.NewButton;
        }

        /// <summary>
        /// The auto line and auto field commands, both new and edit, plus PageAutoFld.
        /// </summary>
        public static bool IsAutoFocus(this CommandType myCmdType)
        {
            return myCmdType == CommandType.NewAutoLine
                    || myCmdType == CommandType.EditAutoLine
                    || myCmdType == CommandType.NewAutoField
                    || myCmdType == CommandType.EditAutoFld
                    || myCmdType == CommandType.PageAutoFld;
        }

        /// <summary>
        /// Linear search of the static array, which has twelve entries.
        /// </summary>
        public static bool ShouldCheckNextCommand(this CommandType cmdType)
        {
            return toCheckNextCommand.Contains(cmdType);
        }
    }
}
