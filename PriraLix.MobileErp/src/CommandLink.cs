using System.Collections.Generic;
using System.Windows.Input;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// A command as attached to an entity by an EntityCommands row: where it is shown (LinkType)
    /// and in which order.
    /// </summary>
    public class CommandLink : Command
    {
        bool isBold;
        string buttonTextWithIcon;

        public CommandLink()
        {
        }

        public CommandLink(string name) : base(name)
        {
            ShowInEditMode = name != null && BasicCommands.TryGetValue(name, out var basic) ? basic.AllowedInEditMode : CmdType.ShowInEditMode();
        }

        /// <summary>
        /// The defined links of the entity, ordered by their Order; only the hidden ones while
        /// RetrieveNotVisibleCommandsDesignMode is set. Links to undefined commands are left out.
        /// </summary>
        public static List<CommandLink> RetrieveEntityCommands(string entityName)
        {
            var links = new List<CommandLink>();
            if (!Connection.HasActiveConnection || string.IsNullOrEmpty(entityName))
                return links;
            var rows = Connection.ActiveConnection.ExecuteQuery(@"select CommandName, LinkType, ""Order"" from EntityCommands
                where EntityName = ? and ToShow = ? order by ""Order"", CommandName",
                entityName, RetrieveNotVisibleCommandsDesignMode ? 0 : 1, typeof(string), typeof(int), typeof(int));
            if (rows == null)
                return links;
            foreach (var row in rows)
            {
                var link = new CommandLink((string)row[0]) { LinkType = (CommandLinkType)(int)row[1], LinkOrder = (int)row[2] };
                if (link.IsValid)
                    links.Add(link);
            }
            return links;
        }

        public CommandLinkType LinkType { get; set; }
        public int LinkOrder { get; set; }
        public bool ShowInEditMode { get; set; }
        public bool HasFloatingText { get; set; }

        /// <summary>
        /// The settings text key the title was translated from.
        /// </summary>
        public string TranslationKey { get; set; }

        public bool IsBold
        {
            get => isBold;
            set
            {
                isBold = value;
                OnPropertyChanged();
            }
        }

        public string ButtonTextWithIcon
        {
            get => buttonTextWithIcon;
            set
            {
                buttonTextWithIcon = value;
                OnPropertyChanged();
            }
        }

        public bool IsCategory => CmdType == CommandType.Categories;

        /// <summary>
        /// Its action's next command is a signature command, so the action's document is a
        /// signature template.
        /// </summary>
        public bool IsSignatureTemplate => !string.IsNullOrEmpty(TargetEntityName) && nextCmdIsSignatureCommand(new Action(TargetEntityName, null, false));

        public bool IsPerItem() => LinkType.IsPerItem();

        /// <summary>
        /// In server debug mode, with "show commands to user" on, an invalid link is still shown,
        /// marked as valid only for debugging, with its reason.
        /// </summary>
        public bool IsValidForRecord(Record rec)
        {
            var valid = validFor(rec, 0);
            ValidForDebugModeOnly = !valid && Settings.ShowCommandsForUser;
            return valid || ValidForDebugModeOnly;
        }

        public string getReasonForNotDisplaying()
        {
            return string.IsNullOrEmpty(ReasonForNotDisplaying) ? Translate.getTranslation("unknown_reason_message") : ReasonForNotDisplaying;
        }

        /// <summary>
        /// The link runs on rec from now on.
        /// </summary>
        public void SetRecord(Record rec)
        {
            ReferenceRecord = rec;
            MenuItemCommandParameter = rec;
        }

        public ICommand ExecCmd(Record rec)
        {
            return new Xamarin.Forms.Command(async () => await Execute(rec));
        }
    }
}
