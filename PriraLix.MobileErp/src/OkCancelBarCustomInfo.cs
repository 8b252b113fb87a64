/*
 * Holds the setup of a five-button bar as parallel lists, where index 0 is cancel, 1 previous, 2
 * new, 3 next and 4 ok. Each list starts with defaults: cancel and ok labels, theme colors, every
 * button visible and no commands. The Set methods build a new five-element list, either from
 * per-button arguments or from a mode, and replace the whole list. Earlier changes to that list
 * are discarded, and a null list leaves the current one in place.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using System.Windows.Input;

namespace PriraLix.MobileErp
{
    public class OkCancelBarCustomInfo
    {
        public List<string> ButtonsNames { get; private set; } = new List<string> { "cancel_btn", string.Empty, string.Empty, string.Empty, "ok_btn" };
        public List<string> ButtonsIcons { get; private set; } = new List<string> { "cancel_mark", "up_arrow", "plus", "down_arrow", "ok_mark" };
        public List<Xamarin.Forms.Color> ButtonsColors { get; private set; } = new List<Xamarin.Forms.Color> { Theme.CancelLineButtonColor, Theme.PrevLineButtonColor, Theme.NewLineButtonColor, Theme.NextLineButtonColor, Theme.OkLineButtonColor };
        public List<bool> VisibleButtons { get; private set; } = new List<bool> { true, true, true, true, true };
        /// <summary>
        /// Built from an array so the list holds five null entries rather than being empty; a null
        /// entry means that button has no command.
        /// </summary>
        public List<ICommand> ButtonsCommands { get; private set; } = new List<ICommand>(new ICommand[] { null, null, null, null, null });

        public OkCancelBarCustomInfo()
        {
        }

        public void SetVisibleButtons(bool cancelVisible, bool prevVisible, bool newVisible, bool nextVisible, bool okVisible)
        {
            SetVisibleButtons(new List<bool> { cancelVisible, prevVisible, newVisible, nextVisible, okVisible });
        }

        /// <summary>
        /// Maps a mode to a visibility pattern in cancel, prev, new, next, ok order; a mode not
        /// handled by the switch keeps the all-visible list created first.
        /// </summary>
        public void SetVisibleButtons(OkCancelMode mode)
        {
            var visibilityList = new List<bool> { true, true, true, true, true };
            switch (mode)
            {
                case OkCancelMode.None:
                    visibilityList = new List<bool> { false, false, false, false, false };
                    break;
                case OkCancelMode.Ok:
                    visibilityList = new List<bool> { false, false, false, false, true };
                    break;
                case OkCancelMode.Cancel:
                    visibilityList = new List<bool> { true, false, false, false, false };
                    break;
                case OkCancelMode.OkCancel:
                    visibilityList = new List<bool> { true, false, false, false, true };
                    break;
                case OkCancelMode.OkCancelNext:
                    // Shows cancel, prev, next and ok, hiding only the new button.
                    visibilityList = new List<bool> { true, true, false, true, true };
                    break;
                // Gives the same pattern as OkCancel, so only cancel and ok are shown.
                case OkCancelMode.OkCancelSave:
                    visibilityList = new List<bool> { true, false, false, false, true };
                    break;
            }
            SetVisibleButtons(visibilityList);
        }

        /// <summary>
        /// The list reference is stored as given and its length is not checked.
        /// </summary>
        private void SetVisibleButtons(List<bool> names)
        {
            if (names != null)
            {
                VisibleButtons = names;
            }
        }

        /// <summary>
        /// Arguments follow the list index order and omitted ones take the defaults shown, so
        /// SetButtonsNames(okName: "save") yields cancel_btn, up_arrow, plus, down_arrow, save.
        /// </summary>
        public void SetButtonsNames(string cancelName = "cancel_btn", string prevName = "up_arrow", string newName = "plus", string nextName = "down_arrow", string okName = "ok_btn")
        {
            SetButtonsNames(new List<string> { cancelName, prevName, newName, nextName, okName });
        }

        /// <summary>
        /// Public, unlike the list overloads for visibility, colors and commands, so callers may
        /// pass a list of any length.
        /// </summary>
        public void SetButtonsNames(List<string> names)
        {
            if (names != null)
            {
                ButtonsNames = names;
            }
        }

        public void SetButtonsIcons(string cancelIcon = "cancel_mark", string prevIcon = "up_arrow", string newIcon = "plus", string nextIcon = "down_arrow", string okIcon = "ok_mark")
        {
            SetButtonsIcons(new List<string> { cancelIcon, prevIcon, newIcon, nextIcon, okIcon });
        }

        public void SetButtonsIcons(List<string> icons)
        {
            if (icons != null)
            {
                ButtonsIcons = icons;
            }
        }

        /// <summary>
        /// Each null argument falls back to its theme color, so SetButtonsColors(okColor:
        /// Color.Red) keeps the four theme colors and turns only ok red.
        /// </summary>
        public void SetButtonsColors(Color? cancelColor = null, Color? prevColor = null, Color? newColor = null, Color? nextColor = null, Color? okColor = null)
        {
            var okColorUsed = (okColor.HasValue && okColor != null) ? okColor.Value : Theme.OkLineButtonColor;
            var nextColorUsed = (nextColor.HasValue && nextColor != null) ? nextColor.Value : Theme.NextLineButtonColor;
            var newColorUsed = (newColor.HasValue && newColor != null) ? newColor.Value : Theme.NewLineButtonColor;
            var prevColorUsed = (prevColor.HasValue && prevColor != null) ? prevColor.Value : Theme.PrevLineButtonColor;
            var cancelColorUsed = (cancelColor.HasValue && cancelColor != null) ? cancelColor.Value : Theme.CancelLineButtonColor;
            SetButtonsColors(new List<Color> { cancelColorUsed, prevColorUsed, newColorUsed, nextColorUsed, okColorUsed });
        }

        private void SetButtonsColors(List<Color> colors)
        {
            if (colors != null)
            {
                ButtonsColors = colors;
            }
        }

        /// <summary>
        /// Any omitted argument becomes null, so each call replaces every command and not just the
        /// ones passed.
        /// </summary>
        public void SetButtonsCommands(ICommand cancelName = null, ICommand prevName = null, ICommand newName = null, ICommand nextName = null, ICommand okName = null)
        {
            SetButtonsCommands(new List<ICommand> { cancelName, prevName, newName, nextName, okName });
        }

        private void SetButtonsCommands(List<ICommand> commands)
        {
            if (commands != null)
            {
                ButtonsCommands = commands;
            }
        }
    }
}
