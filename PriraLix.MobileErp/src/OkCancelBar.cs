/*
 * Provides a bar of five icon buttons (cancel, previous, new, next and ok) whose texts, icons,
 * colours and placement depend on the bindable Mode. Setting Mode runs ModeChanged, which relabels
 * the buttons and then calls changeColors. LayoutChildren then places every button with absolute
 * bounds, and skips the work when the size and mode are unchanged. CustomMode instead uses five
 * parallel per-slot lists (names, icons, colours, visibility, commands), which SetCustomInfo fills
 * and applies to the buttons and which layoutButtons uses to pack the visible buttons. The slot
 * order of those lists, and of ButtonsOrder, is reversed when the UI is not right-to-left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// The buttons are absolute-positioned children: each layout pass gives every button a
    /// rectangle, and a hidden button gets a zero-sized one.
    /// </summary>
    public class OkCancelBar : CustomLayout
    {
        /// <summary>
        /// BorderSize is taken off the bar height for each button's height, and in custom layout it
        /// is also the gap between buttons; BarHeightPadding is the top offset.
        /// </summary>
        public const int BarHeightPadding = 1, BorderSize = 2;
        public const double BarWidthPadding = 1.5;
        /// <summary>
        /// Preference key that holds the buttons position read and written by
        /// OkCancelButtonsPosition.
        /// </summary>
        internal const string OKCancelPosition="OKCancelPosition";

        /// <summary>
        /// Fraction of a button's HeightRequest used as the icon size in Calendar mode.
        /// </summary>
        private const double calendarIconSizeMultiplier = 0.7;
        private const string buttonsPositionDefaultValue = "0";

        /// <summary>
        /// Two-way bindable property whose change callback is ModeChanged, so every new Mode value
        /// updates the button texts and colours at once.
        /// </summary>
        public static BindableProperty ModeProperty = BindableProperty.Create("Mode", typeof(OkCancelMode), typeof(OkCancelBar), OkCancelMode.OkCancel,
                                                                  BindingMode.TwoWay, null, ModeChanged);

        /// <summary>
        /// Translated caption for the ok-side button in the current Mode. CustomMode yields an
        /// empty string, and any mode without its own case, such as OkCancel, falls back to the
        /// plain ok key.
        /// </summary>
        protected string okButtonName => Mode switch
        {   OkCancelMode.Ok => TranslateExtensions.translateDictKey("ok_btn"),
            OkCancelMode.OkCancelSave => TranslateExtensions.translateDictKey("page_ok_btn"),
            OkCancelMode.OkCancelYesNo => TranslateExtensions.translateDictKey("yes_ok_btn"),
            OkCancelMode.HandleDismiss => TranslateExtensions.translateDictKey("handle"),
            OkCancelMode.CustomMode => string.Empty,
            _ => TranslateExtensions.translateDictKey("ok_btn")
        };

        /// <summary>
        /// Translated caption for the cancel-side button, chosen by the same rules as okButtonName.
        /// </summary>
        protected string cancelButtonName => Mode switch
        {   OkCancelMode.Ok => TranslateExtensions.translateDictKey("cancel_btn"),
            OkCancelMode.OkCancelSave => TranslateExtensions.translateDictKey("page_cancel_btn"),
            OkCancelMode.OkCancelYesNo => TranslateExtensions.translateDictKey("no_cancel_btn"),
            OkCancelMode.HandleDismiss => TranslateExtensions.translateDictKey("dismiss"),
            OkCancelMode.CustomMode => string.Empty,
            _ => TranslateExtensions.translateDictKey("cancel_btn")
        };

        public OkCancelMode Mode { get => (OkCancelMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

        public static ViewPosition OkCancelButtonsPosition
        {
            // Returns Bottom when the stored value equals "0", including when nothing is stored,
            // since "0" is also the default; any other stored value gives Top.
            get => buttonsPositionDefaultValue.Equals(Preference.GetValue(OKCancelPosition, buttonsPositionDefaultValue)) ? ViewPosition.Bottom : ViewPosition.Top;
            // Stores the enum's integer value as text, which the getter compares against "0".
            set => Preference.UpdateValue(OKCancelPosition, ((int)value).ToString());
        }

        /// <summary>
        /// Copies the caller's lists into the existing per-slot lists, then pushes slot 0 to
        /// CancelButton, 1 to PrevButton, 2 to NewButton, 3 to NextButton and 4 to OkButton.
        /// </summary>
        internal void SetCustomInfo(OkCancelBarCustomInfo buttonsInfo)
        {
            // A null info object or a list of the wrong length leaves that list as it was, so the
            // buttons then get the previous values for it.
            setValues(ButtonsNames, buttonsInfo?.ButtonsNames);
            setValues(ButtonsIcons, buttonsInfo?.ButtonsIcons);
            setValues(ButtonsColors, buttonsInfo?.ButtonsColors);
            setValues(VisibleButtons, buttonsInfo?.VisibleButtons);
            setValues(ButtonsCommands, buttonsInfo?.ButtonsCommands);

            setCustomInfoForButton(CancelButton, ButtonsNames[0], ButtonsIcons[0], ButtonsColors[0], VisibleButtons[0], ButtonsCommands[0]);
            setCustomInfoForButton(PrevButton, ButtonsNames[1], ButtonsIcons[1], ButtonsColors[1], VisibleButtons[1], ButtonsCommands[1]);
            setCustomInfoForButton(NewButton, ButtonsNames[2], ButtonsIcons[2], ButtonsColors[2], VisibleButtons[2], ButtonsCommands[2]);
            setCustomInfoForButton(NextButton, ButtonsNames[3], ButtonsIcons[3], ButtonsColors[3], VisibleButtons[3], ButtonsCommands[3]);
            setCustomInfoForButton(OkButton, ButtonsNames[4], ButtonsIcons[4], ButtonsColors[4], VisibleButtons[4], ButtonsCommands[4]);
        }

        /// <summary>
        /// Assigns all five properties in one call, so each button's visibility and command always
        /// change together with its look.
        /// </summary>
        private void setCustomInfoForButton(IconButton btn, string txt, string icon, Color color, bool isVisible, ICommand command)
        {
            btn.Text = txt;
            btn.IconName = icon;
            btn.BackgroundColor = color;
            btn.IsVisible = isVisible;
            btn.Command = command;
        }

        /// <summary>
        /// Copies element by element into toList instead of replacing it, so toList keeps its
        /// identity and its length.
        /// </summary>
        private static void setValues<T>(List<T> toList, List<T> values)
        {
            // Logs the reason and changes nothing when either list is null or their counts differ,
            // for example when a 4-item list is passed for the 5 slots.
            if (toList == null || values == null || toList.Count != values.Count)
            {
                Logger.AddMessageToLog("OkCancelBar: setValues connot be performed: " + ((toList == null || values == null) ? (toList == null ? "toList is null" : "values is null") : "toList.Count != values.Count"));
                return;
            }

            for (int i = 0; i < toList.Count; i++)
                toList[i] = values[i];
        }

        /// <summary>
        /// These defaults run before the constructor, and reverseDefaultOrder then flips them in
        /// left-to-right layouts, so slot 0 holds the ok values there.
        /// </summary>
        public List<string> ButtonsNames { get; private set; } = new List<string> { "cancel_btn", string.Empty, string.Empty, string.Empty, "ok_btn" };
        public List<string> ButtonsIcons { get; private set; } = new List<string> { "cancel_mark", "up_arrow", "plus", "down_arrow", "ok_mark" };
        public List<Color> ButtonsColors { get; private set; } = new List<Color> { Theme.CancelLineButtonColor, Theme.PrevLineButtonColor, Theme.NewLineButtonColor, Theme.NextLineButtonColor, Theme.OkLineButtonColor };
        public List<bool> VisibleButtons { get; private set; } = new List<bool> { true, true, true, true, true };
        /// <summary>
        /// No commands by default; SetCustomInfo is the only place here that gives a button a
        /// command.
        /// </summary>
        public List<ICommand> ButtonsCommands { get; private set; } = new List<ICommand> { null, null, null, null, null };
        /// <summary>
        /// Filled in the constructor with the button children in display order, and walked left to
        /// right by layoutButtons.
        /// </summary>
        public List<IconButton> ButtonsOrder { get; private set; } = new List<IconButton>();
        public IconButton OkButton { get; set; }
        public IconButton CancelButton { get; set; }
        public IconButton NextButton { get; set; }
        public IconButton PrevButton { get; set; }
        public IconButton NewButton { get; set; }

        /// <summary>
        /// Replaces the whole list instead of copying into it. With LTR, passing (true, false,
        /// true, false, true) gives the list {cancel, prev, new, next, ok} = {true, false, true,
        /// false, true}.
        /// </summary>
        public void SetVisibleButtons(bool cancelName, bool prevName, bool newName, bool nextName, bool okName)
        {
            VisibleButtons = createListAndReverse(okName, nextName, newName, prevName, cancelName);
        }

        /// <summary>
        /// Like the other setters, this only replaces the list and does not update any button text
        /// by itself.
        /// </summary>
        public void SetButtonsNames(string cancelName = "cancel_btn", string prevName = "up_arrow", string newName = "plus", string nextName = "down_arrow", string okName = "ok_btn")
        {
            ButtonsNames = createListAndReverse(okName, nextName, newName, prevName, cancelName);
        }

        public void SetButtonsIcons(string cancelIcon = "cancel_mark", string prevIcon = "up_arrow", string newIcon = "plus", string nextIcon = "down_arrow", string okIcon = "ok_mark")
        {
            ButtonsIcons = createListAndReverse(okIcon, nextIcon, newIcon, prevIcon, cancelIcon);
        }

        /// <summary>
        /// A colour argument left null falls back to the matching Theme line-button colour.
        /// </summary>
        public void SetButtonsColors(Color? cancelColor = null, Color? prevColor = null, Color? newColor = null, Color? nextColor = null, Color? okColor = null)
        {
            var okC = (okColor.HasValue && okColor.HasValue) ? okColor.Value : Theme.OkLineButtonColor;
            var nextC = nextColor.HasValue ? nextColor.Value : Theme.NextLineButtonColor;
            var newC = newColor.HasValue ? newColor.Value : Theme.NewLineButtonColor;
            var prevC = prevColor.HasValue ? prevColor.Value : Theme.PrevLineButtonColor;
            var cancelC = cancelColor.HasValue ? cancelColor.Value : Theme.CancelLineButtonColor;

            ButtonsColors = createListAndReverse(cancelC, prevC, newC, nextC, okC);
        }

        /// <summary>
        /// Builds a five-item list in parameter order and reverses it unless the UI is RTL. Callers
        /// pass ok first, so an LTR list comes out with cancel first and ok last.
        /// </summary>
        private static List<T> createListAndReverse<T>(T cancel = default(T), T prev = default(T), T newVar = default(T), T next = default(T), T ok = default(T))
        {
            List<T> toReturn = new List<T> { cancel, prev, newVar, next, ok};

            if (!Translate.RTL)
                toReturn.Reverse();

            return toReturn;
        }
        /// <summary>
        /// Static property-changed callback, also called directly by OnBindingContextChanged to
        /// reapply the current mode. Modes with no case here, such as CustomMode, touch no button.
        /// That is why setting CustomMode in the constructor works before the buttons exist.
        /// </summary>
        private static void ModeChanged(BindableObject obj, object o, object n)
        {
            OkCancelBar bar = obj as OkCancelBar;
            // Logs and stops when the new value is not an OkCancelMode, so neither the texts nor
            // the colours change.
            if (!(n is OkCancelMode))
            {
                Logger.AddMessageToLog("OkCancelBar receiver not OkCancelMode object in ModeChanged function");
                return;
            }
            OkCancelMode m = (OkCancelMode)n;

            switch (m)
            {
                case OkCancelMode.Ok:
                    bar.OkButton.Text = bar?.okButtonName;
                    break;
                case OkCancelMode.Cancel:
                    bar.CancelButton.Text = bar?.cancelButtonName;
                    break;
                case OkCancelMode.OkCancel:
                case OkCancelMode.OkCancelSave:
                case OkCancelMode.OkCancelYesNo:
                    bar.CancelButton.Text = bar?.cancelButtonName;
                    bar.OkButton.Text = bar?.okButtonName;
                    break;
                case OkCancelMode.OkCancelNewNext:
                case OkCancelMode.OkCancelNext:
                    // Navigation modes show icons only, so every caption is blanked.
                    bar.OkButton.Text = bar.CancelButton.Text = bar.NextButton.Text = bar.PrevButton.Text = bar.NewButton.Text = string.Empty;
                    break;
                // Calendar turns the five buttons into date steppers: week back, day back, pick a
                // date, day forward and week forward.
                case OkCancelMode.Calendar:
                    bar.OkButton.Text = bar.CancelButton.Text = bar.NextButton.Text = bar.PrevButton.Text = bar.NewButton.Text = string.Empty;
                    bar.OkButton.IconName = "plusweek";
                    bar.NextButton.IconName = "plusday";
                    bar.NewButton.IconName = "choosedate";
                    bar.PrevButton.IconName = "minusday";
                    bar.CancelButton.IconName = "minusweek";

                    // Scales every button icon to 70% of that button's height request. A button
                    // height of 48 gives an IconSize of (int)33.6 = 33.
                    foreach(var v in bar.Children.Where(c => c is IconButton))
                        (v as IconButton).IconSize = (int)(calendarIconSizeMultiplier * (v as View).HeightRequest);
                    break;
                case OkCancelMode.HandleDismiss:
                    // Blanks every caption first, then gives only the cancel and ok buttons their
                    // translated captions.
                    bar.OkButton.Text = bar.CancelButton.Text = bar.NextButton.Text = bar.PrevButton.Text = bar.NewButton.Text = string.Empty;
                    bar.CancelButton.Text = bar?.cancelButtonName;
                    bar.OkButton.Text = bar?.okButtonName;
                    break;
            }

            // Colours are applied after the texts for every mode that passed the type check.
            changeColors(bar, (OkCancelMode)n);
        }

        /// <summary>
        /// Full-width and paired modes use the plain ok and cancel colours, while the navigation
        /// and Calendar modes use the line-button colours. Modes with no case leave the colours as
        /// they are.
        /// </summary>
        private static void changeColors(OkCancelBar bar, OkCancelMode mode)
        {
            switch (mode)
            {
                case OkCancelMode.Ok:
                    bar.OkButton.BackgroundColor = Theme.OkButtonColor;
                    break;
                case OkCancelMode.Cancel:
                    bar.CancelButton.BackgroundColor = Theme.CancelButtonColor;
                    break;
                case OkCancelMode.OkCancel:
                case OkCancelMode.OkCancelSave:
                case OkCancelMode.OkCancelYesNo:
                case OkCancelMode.HandleDismiss:
                    bar.OkButton.BackgroundColor = Theme.OkButtonColor;
                    bar.CancelButton.BackgroundColor = Theme.CancelButtonColor;
                    break;
                case OkCancelMode.OkCancelNewNext:
                case OkCancelMode.OkCancelNext:
                case OkCancelMode.Calendar:
                    bar.OkButton.BackgroundColor = Theme.OkLineButtonColor;
                    bar.CancelButton.BackgroundColor = Theme.CancelLineButtonColor;
                    break;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Reapplies texts and colours for the current Mode; None is passed only as the unused
            // old value.
            ModeChanged(this, OkCancelMode.None, Mode);
        }

        /// <summary>
        /// Layout cache: integer-truncated size and the mode of the last pass.
        /// </summary>
        int prevWidth, prevHeight;
        OkCancelMode buttonsMode;
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            int w = (int)width, h = (int)height;

            // Skips the pass when the truncated size and the Mode match the last pass, so a change
            // of a fraction of a pixel does not trigger it again.
            if (w == prevWidth && h == prevHeight && buttonsMode == Mode)
                return;

            prevWidth = w;
            prevHeight = h;
            buttonsMode = Mode;


            // The buttons are not there yet in this case, so there is nothing to place.
            if (OkButton == null)//It IS null sometimes
                return;

            double buttonWidth = 0;

            switch (Mode)
            {
                case OkCancelMode.Ok:
                    if (buttonsMode != Mode)
                    {
                        CancelButton.WidthRequest = NextButton.WidthRequest = PrevButton.WidthRequest = NewButton.WidthRequest = 0;
                    }
                    // The single button fills the width less BorderSize and starts at (1, 1); the
                    // other four get empty rectangles.
                    buttonWidth = width - BorderSize; 
                    OkButton.WidthRequest = buttonWidth;
                    SetLayoutBounds(OkButton, new Rectangle(BarHeightPadding, BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(CancelButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(PrevButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(NextButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(NewButton, new Rectangle(0, 0, 0, 0));
                    break;
                case OkCancelMode.Cancel:
                    CancelButton.WidthRequest = buttonWidth = width - BorderSize;
                    if (buttonsMode != Mode)
                    {
                        OkButton.WidthRequest = NextButton.WidthRequest = PrevButton.WidthRequest = NewButton.WidthRequest = 0;
                    }
                    SetLayoutBounds(CancelButton, new Rectangle(BarHeightPadding, BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(OkButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(PrevButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(NextButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(NewButton, new Rectangle(0, 0, 0, 0));
                    break;
                case OkCancelMode.OkCancel:
                case OkCancelMode.OkCancelSave:
                case OkCancelMode.OkCancelYesNo:
                case OkCancelMode.HandleDismiss:
                    // Two buttons share the width with three paddings: outer, middle and outer. A
                    // width of 360 gives (360 - 4.5) / 2 = 177.75, placed at x = 1.5 and x =
                    // 180.75.
                    buttonWidth = (width - (BarWidthPadding * 3)) / 2;

                    CancelButton.WidthRequest = OkButton.WidthRequest = buttonWidth;
                    if (buttonsMode != Mode)
                    {
                        NextButton.WidthRequest = PrevButton.WidthRequest = NewButton.WidthRequest = 0;
                    }
                    // In RTL the cancel button goes on the left and the ok button on the right;
                    // otherwise ok is on the left.
                    SetLayoutBounds(Translate.RTL ? CancelButton : OkButton, new Rectangle(BarWidthPadding, BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(Translate.RTL ? OkButton : CancelButton, new Rectangle(buttonWidth+(BarWidthPadding * 2), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(PrevButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(NextButton, new Rectangle(0, 0, 0, 0));
                    SetLayoutBounds(NewButton, new Rectangle(0, 0, 0, 0));
                    break;
                case OkCancelMode.OkCancelNewNext:
                    // Five equal buttons with six paddings. A width of 360 gives 70.2 each, at x =
                    // 1.5, 73.2, 144.9, 216.6 and 288.3.
                    OkButton.WidthRequest = CancelButton.WidthRequest = NextButton.WidthRequest = PrevButton.WidthRequest = NewButton.WidthRequest = buttonWidth = (width-(BarWidthPadding*6))/5;
                    SetLayoutBounds(Translate.RTL ? CancelButton : OkButton, new Rectangle(BarWidthPadding, BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(Translate.RTL ? PrevButton : NextButton, new Rectangle(buttonWidth + (BarWidthPadding * 2), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(NewButton, new Rectangle((buttonWidth * 2) + (BarWidthPadding * 3), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(Translate.RTL ? NextButton : PrevButton, new Rectangle((buttonWidth * 3) + (BarWidthPadding * 4), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(Translate.RTL ? OkButton : CancelButton, new Rectangle((buttonWidth * 4) + (BarWidthPadding * 5), BarHeightPadding, buttonWidth, height - BorderSize));
                    break;
                case OkCancelMode.OkCancelNext:
                    // Four buttons are shown but six paddings are still taken off before dividing
                    // by 4, so a width of 360 gives 87.75 and the row ends at 357.
                    OkButton.WidthRequest = CancelButton.WidthRequest = NextButton.WidthRequest = PrevButton.WidthRequest = NewButton.WidthRequest = buttonWidth = (width - (BarWidthPadding * 6)) / 4;
                    SetLayoutBounds(Translate.RTL ? CancelButton : OkButton, new Rectangle(BarWidthPadding, BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(Translate.RTL ? PrevButton : NextButton, new Rectangle(buttonWidth + (BarWidthPadding * 2), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(Translate.RTL ? NextButton : PrevButton, new Rectangle((buttonWidth * 2) + (BarWidthPadding * 3), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(Translate.RTL ? OkButton : CancelButton, new Rectangle((buttonWidth * 3) + (BarWidthPadding * 4), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(NewButton, new Rectangle(0, 0, 0, 0));
                    break;
                // Calendar uses the fixed order cancel, prev, new, next, ok from left to right in
                // both RTL and LTR, so the week-back button is always leftmost.
                case OkCancelMode.Calendar:
                    OkButton.WidthRequest = CancelButton.WidthRequest = NextButton.WidthRequest = PrevButton.WidthRequest = NewButton.WidthRequest = buttonWidth = (width - (BarWidthPadding * 6)) / 5;
                    SetLayoutBounds(CancelButton, new Rectangle(BarWidthPadding, BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(PrevButton, new Rectangle(buttonWidth + (BarWidthPadding * 2), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(NewButton, new Rectangle((buttonWidth * 2) + (BarWidthPadding * 3), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(NextButton, new Rectangle((buttonWidth * 3) + (BarWidthPadding * 4), BarHeightPadding, buttonWidth, height - BorderSize));
                    SetLayoutBounds(OkButton, new Rectangle((buttonWidth * 4) + (BarWidthPadding * 5), BarHeightPadding, buttonWidth, height - BorderSize));
                    break;
                case OkCancelMode.CustomMode:
                    // The 0 passed for buttonWidth is only a placeholder, because layoutButtons
                    // computes its own width.
                    layoutButtons(buttonWidth, height, width);
                    break;
            }

           

            // The base pass is what applies the bounds set above.
            base.LayoutChildren(x, y, width, height);
        }

        /// <summary>
        /// Packs the visible buttons of ButtonsOrder from left to right with equal widths. It does
        /// nothing when the per-slot lists have different lengths.
        /// </summary>
        private void layoutButtons(double buttonWidth, double height, double width)
        {
            if (!checkIsConvinient() || ButtonsOrder == null)
                return;

            // The share count comes from the VisibleButtons list, while the loop below checks each
            // button's own IsVisible, which SetCustomInfo sets from that list.
            int vis = VisibleButtons.Count(c => c);
            // Width 360 with 3 visible gives 360 / 3 - 2 = 118 per button, at x = 1.5, 121.5 and
            // 241.5.
            buttonWidth = width / vis - BorderSize;
            var wantedHeight = height - BorderSize;
            double nextX = BarWidthPadding;
            // The top offset also uses BarWidthPadding, 1.5, unlike the fixed modes, which use
            // BarHeightPadding.
            double lowY = BarWidthPadding;

            foreach (var b in ButtonsOrder)
            {
                if (b.IsVisible == true)
                {
                    b.WidthRequest = buttonWidth;
                    SetLayoutBounds(b, new Rectangle(nextX, lowY, buttonWidth, wantedHeight));
                    nextX += buttonWidth + BorderSize;
                }
            }
        }

        /// <summary>
        /// True when VisibleButtons exists and the name, icon and colour lists have exactly its
        /// count; ButtonsCommands is not compared.
        /// </summary>
        private bool checkIsConvinient()
        {
            int? count = VisibleButtons?.Count;
            if (count != null && 
                (count >= 0 && 
                (ButtonsNames?.Count == count) && 
                (ButtonsIcons?.Count == count) && 
                (ButtonsColors?.Count == count)))
                return true;

            return false;
        }

        public OkCancelBar(bool isCustomMode = false, double height = -1)
        {
            BackgroundColor = Theme.DefaultBgColor;
            // A height of zero or less, the default -1, falls back to the shared toolbar height.
            // This must be set before the buttons are created, because createButton sizes them
            // from HeightRequest.
            HeightRequest = (height > 0) ? height : ToolbarView.BarHeight;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.End;

            // Flips the default slot lists before any button exists, so the list slot order
            // matches the ButtonsOrder built below.
            reverseDefaultOrder();

            if (isCustomMode)
                Mode = OkCancelMode.CustomMode;

            createAndAddButtons();
            // The children come back in the order they were added, cancel to ok, and are reversed
            // for LTR, giving ok, next, new, prev, cancel from left to right.
            ButtonsOrder = Children?.Where(c => c is IconButton).Cast<IconButton>().ToList();
            if (!Translate.RTL)
                ButtonsOrder?.Reverse();
        }

        private void createAndAddButtons()
        {
            // Captions come from Mode, so a CustomMode set just before this gives empty captions
            // for ok and cancel.
            OkButton = createButton(okButtonName, "ok_mark", Theme.OkLineButtonColor);
            NextButton = createButton(string.Empty, "down_arrow", Theme.NextLineButtonColor);
            NewButton = createButton(string.Empty, "plus", Theme.NewLineButtonColor);
            PrevButton = createButton(string.Empty, "up_arrow", Theme.PrevLineButtonColor);
            CancelButton = createButton(cancelButtonName, "cancel_mark", Theme.CancelLineButtonColor);

            // The order of these additions decides the order of ButtonsOrder in the constructor.
            Children.Add(CancelButton);
            Children.Add(PrevButton);
            Children.Add(NewButton);
            Children.Add(NextButton);
            Children.Add(OkButton);
        }

        private void reverseDefaultOrder()
        {
            if (!Translate.RTL)
            {
                ButtonsNames?.Reverse();
                ButtonsIcons?.Reverse();
                ButtonsColors?.Reverse();
                ButtonsCommands.Reverse();
                VisibleButtons?.Reverse();
            }
        }

        /// <summary>
        /// A customModeNumber inside the list range in CustomMode takes the text, icon and colour
        /// from that slot. The calls in this class omit it, so the given arguments are always used.
        /// </summary>
        private IconButton createButton(string title, string icon, Color background, int customModeNumber=-1)
        {
            // Icon size is 45% of the toolbar height less BorderSize, and the font is a third of
            // the bar height scaled by FontRatio; both use the bar height at creation time.
            var btn = new IconButton
            {
                Text = ((Mode == OkCancelMode.CustomMode)&& (customModeNumber>=0 && customModeNumber<ButtonsNames.Count)) ? ButtonsNames[customModeNumber] : title,
                IconName = ((Mode == OkCancelMode.CustomMode) && (customModeNumber >= 0 && customModeNumber < ButtonsIcons.Count)) ? ButtonsIcons[customModeNumber] : icon,
                BackgroundColor = ((Mode == OkCancelMode.CustomMode) && (customModeNumber >= 0 && customModeNumber < ButtonsColors.Count)) ? ButtonsColors[customModeNumber] : background,
                TintColor = Theme.OkCancelButtonTintColor,
                TextColor = Theme.OkCancelButtonFontColor,
                PressedBackgroundColor = Theme.IconButtonDefaultPressedBackgroundColor,
                IconPosition = IconPosition.End,
                HeightRequest = HeightRequest - BorderSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IconSize = (int)(0.45 * (ToolbarView.BarHeight - BorderSize)),
                FontSize = (HeightRequest / 3) * ToolbarView.FontRatio,
                IsVisible = true
            };

            // Android buttons get 10 units of left and right padding; other platforms keep their
            // default.
            if (Device.RuntimePlatform == "Android")
                btn.Padding = new Thickness(10, 0, 10, 0);

            return btn;
        }
    }
}
