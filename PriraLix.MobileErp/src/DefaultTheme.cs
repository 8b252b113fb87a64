/*
 * Supplies the app's default look as read-only computed properties: colors, hex color strings
 * without a leading '#', a font family, scale factors and sizes. Many values are derived rather
 * than written out. Button colors pick entries from the IconButtonBackgrounds palette by index,
 * several colors reuse ToolbarBackgroundColorStr, and list sizes are computed from
 * ToolbarView.BarHeight and ToolbarView.FontSize. Each property is evaluated on every read and the
 * class keeps no state of its own. Editing the palette or the toolbar string therefore changes
 * every value that depends on it.
 */
using PriraLix.MobileErp.Models;

using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;


namespace PriraLix.MobileErp
{
    public class DefaultTheme : BasicTheme
    {
        public Color DefaultTextColor => Color.Black;

        /// <summary>
        /// Arial on iOS, Segoe UI on UWP and WPF; Android and any other platform get null, which
        /// the trailing comment treats as the system default font.
        /// </summary>
        public string DefaultFontFamily =>
            Device.RuntimePlatform == Device.iOS
             ? "Arial"
             : Device.RuntimePlatform == Device.Android
                 ?
                 null
                 :
                     Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.WPF
                     ? "Segoe UI"
                     : null; //Default System Font;

        public Color DefaultBgColor => Color.White;

        #region Icon Buttons

        public int BaseColorIndex =>
            0;

        /// <summary>
        /// Nine hex shades running from lighter to darker; the button colors below select entries
        /// by zero-based index, so reordering or inserting shifts them, and an index past the end
        /// makes ElementAt throw. A new array is built on every read.
        /// </summary>
        public IEnumerable<string> IconButtonBackgrounds =>
            new string[] {"98cdf8", "81c2f8", "64b5f6", "42a5f6", "2196f3", "1d89e4", "1976d3", "1665c1", "1056be"};

        public string IconButtonDefaultPressedBackgroundColor =>
            "ff9801";

        public string IconButtonDefaultTintColor =>
            "ffffff";

        public Color IconButtonDefaultTextColor => Color.White;

        /// <summary>
        /// Index 3 is "42a5f6", the same value as ToolbarBackgroundColorStr, so Ok line buttons
        /// match the toolbar.
        /// </summary>
        public Color OkLineButtonColor =>
            Color.FromHex(IconButtonBackgrounds.ElementAt(3));

        /// <summary>
        /// Index 7 resolves to "1665c1", one of the darkest shades.
        /// </summary>
        public Color CancelLineButtonColor =>
            Color.FromHex(IconButtonBackgrounds.ElementAt(7));

        public Color PrevLineButtonColor =>
            Color.FromHex(IconButtonBackgrounds.ElementAt(6));

        public Color NextLineButtonColor =>
            Color.FromHex(IconButtonBackgrounds.ElementAt(4));

        public Color NewLineButtonColor =>
            Color.FromHex(IconButtonBackgrounds.ElementAt(5));

        public Color OkButtonColor =>
            Color.FromHex(IconButtonBackgrounds.ElementAt(3));

        /// <summary>
        /// Index 4 ("2196f3") differs from CancelLineButtonColor's index 7, so the two cancel
        /// styles do not look alike.
        /// </summary>
        public Color CancelButtonColor =>
            Color.FromHex(IconButtonBackgrounds.ElementAt(4));

        public Color OkCancelButtonFontColor =>
            IconButtonDefaultTextColor;

        public string OkCancelButtonTintColor =>
            IconButtonDefaultTintColor;

        public Color ToolbarTitleColor =>
            Color.White;

        /// <summary>
        /// Same value as the last palette entry and as SignatureColor.
        /// </summary>
        public string ToolbarButtonTintColorStr =>
            "1056be";

        public string ToolbarBackgroundColorStr =>
            "42a5f6";

        public Color ToolbarBackgroundColor =>
            Color.FromHex(ToolbarBackgroundColorStr);

        public double ToolbarIconScale =>
            0.6;

        public double ToolbarButtonScale =>
            0.8;

        #endregion Icon Buttons

        #region Page

        public Color FieldTitleTextColor =>
            Color.Black;

        public Color FieldValueTextColor =>
            Color.FromHex("1d76d4");

        #endregion Page

        #region Sign

        public Color SignaturePadBgColor =>
            Color.FromHex("eeeeee");

        public Color SignaturePadBorderColor =>
            Color.FromHex("98cdf8");

        public Color SignatureColor =>
            Color.FromHex("1056be");

        #endregion Sign

        #region Lists

        public Color ListSeparatorColor =>
            Color.FromHex("e3e3e3");

        /// <summary>
        /// The string and the Color below are built from the same toolbar string, so they stay in
        /// step.
        /// </summary>
        public string MenuViewTextColorStr =>
            ToolbarBackgroundColorStr;

        public Color MenuViewTextColor =>
            Color.FromHex(ToolbarBackgroundColorStr);

        #endregion Lists

        public Color NewRecordNotificationBackgroundColor =>
            Color.FromHex("0b7dda");

        public string PageWrnIconColorStr =>
            "cbcbcb";

        /// <summary>
        /// Truncates ToolbarView.FontSize to an int, for example 17.5 becomes 17; it is read each
        /// time, so later changes to that size are picked up.
        /// </summary>
        public int PageWrnIconSize =>
            (int)ToolbarView.FontSize;

        public Color OkCancelButtonColor =>
            Color.FromHex("2196f3");

        public Color OkCancelBorderColor =>
            Color.FromHex("d8d8d8");

        public PageFieldFormats DefaultPageFormat =>
            PageFieldFormats.Narrow;

        public FontStyle DefaultIconFontStyle =>
            FontStyle.DefaultIconFontStyle;

        public string FieldValueDefaultFontColor =>
            ToolbarBackgroundColorStr;

        public string ExpandButtonTintColor =>
            "2196f3";
         
        #region List


        public Color ListBackgroundColor =>
            Color.Transparent;

        #region Cards

        public Color CardColor =>
            Color.FromHex(ToolbarBackgroundColorStr);

        /// <summary>
        /// Insert-pending and update-pending cards share "6206d3", so those two states cannot be
        /// told apart by color.
        /// </summary>
        public Color CardColorInsertPending =>
            Color.FromHex("6206d3");

        public Color CardColorUpdatePending =>
            Color.FromHex("6206d3");

        public Color CardColorError =>
            Color.FromHex("ff9801");

        public Color CardColorProcessing => Color.Olive;

        #endregion Cards

        public string CellIconsTintColor =>
            IconButtonDefaultTintColor;

        public Color ListCellViewListLabelFirstLineTextColor =>
            Color.White;

        public Color ListCellViewGridBackgroundColor
        {
            get => Color.White;
        }

        /// <summary>
        /// Tracks the first-line text color, currently white.
        /// </summary>
        public Color SeparatorColor =>
            ListCellViewListLabelFirstLineTextColor;

        public Color SearchMatchedTextColor =>
            Color.FromHex("e6e619");

        /// <summary>
        /// One third of the toolbar bar height; a BarHeight of 48 gives 16.
        /// </summary>
        public double ListCellViewFontSize =>
            ToolbarView.BarHeight/3;

        /// <summary>
        /// BarHeight times ListRowScale (0.7); with 48 this is 33.6.
        /// </summary>
        public double ListCellViewFirstLineHeightSize =>
            ToolbarView.BarHeight * ListRowScale;

        /// <summary>
        /// Truncates the cell font size, so 16.0 gives 16 and 16.9 also gives 16.
        /// </summary>
        public int ListCellIconSize =>
            (int)ListCellViewFontSize;

        public double ListCardWidthScale =>
            0.95;

        /// <summary>
        /// Applies ListRowScale a second time on top of the first-line height, so later lines are
        /// 0.49 of BarHeight; with 48 that is 23.52.
        /// </summary>
        public double ListCellViewLineHeightSize =>
            ListCellViewFirstLineHeightSize *
            ListRowScale;

        public FontStyle DefaultTextFontStyle =>
                    FontStyle.DefaultTextFontStyle;

        public FontStyle DefaultTitleFontStyle =>
                    FontStyle.DefaultTitleFontStyle;

        public double ListTextScale =>
            0.65;

        public double ListFirstLineTextScale =>
            0.5;

        public double ListRowScale =>
            0.7;

        public double ListInnerPadding =>
            4;

        public double CardIconsScale =>
            0.7;

        public int ListBorderWidth =>
            2;

        public string ListCellSvgImageTintColor =>
            "98cdf8";

        public Color SelectedCellBackgroundColor =>
            Color.LightBlue;


        #region Grid

        public Color ListTilesCardColor =>
            Color.FromHex("bfbfbf");

        public string ListTilesCellIconsTintColor =>
            ToolbarBackgroundColorStr;

        #endregion Grid

        #region Search

        public Color SearchBackgroundColor =>
            Color.White;

        #endregion Search

        #region Border

        public Color CellBorderColor =>
            Color.FromHex("cccccc");

        public Color CellBorderColorHighlighted =>
            Color.FromHex("1976d3");

        public Color ReadOnlyBackgroundColor =>
                        Color.FromHex("efefef");
        #endregion Border
        #endregion List

        #region Popups

        public Color PopupSeparatorColor =>
                                    Color.FromHex("cccccc");

        /// <summary>
        /// Parses PopupIconColorStr, declared further down; property order in the class does not
        /// matter.
        /// </summary>
        public Color PopupColor =>
            Color.FromHex(PopupIconColorStr);

        public Color PopupTextColor =>
          Color.Black;

        /// <summary>
        /// RGBA components in the 0 to 1 range: a dark gray at 30 percent opacity, so content
        /// behind the popup stays visible.
        /// </summary>
        public Color PopupBackgroundColor =>
            new Color(0.2, 0.2, 0.2, 0.3);

        public string PopupIconColorStr =>
            "42a5f6";

        public string PageIconColorStr =>
              "42a5f6";

        public Color PopupTitleColor =>
            Color.White;

        /// <summary>
        /// Follows PopupTitleColor, so changing the title color also changes the content
        /// background.
        /// </summary>
        public Color PopupContentBackgroundColor =>
            PopupTitleColor;

        /// <summary>
        /// Reuses the pressed color "ff9801", which CardColorError also uses.
        /// </summary>
        public string PopupPressedTintColorStr =>
            IconButtonDefaultPressedBackgroundColor;

        public Color PopupDialogTitleBackgroundColor =>
            Color.FromHex("1976d3");

        public Color FilterTitleBackground =>
            Color.FromHex("f0f8ff");

        public Color SwipeIconsBackground =>
            Color.FromHex("efefef");

        public string SwipeTintColor =>
            ToolbarBackgroundColorStr;

        #endregion Popups

        #region Switch

        public Color SwitchCheckedThumb =>
            Color.FromHex("42a5f6");

        public Color SwitchCheckedTracker =>
            Color.FromHex("c3e5ff");

        public Color SwitchUnCheckedThumb =>
            Color.FromHex("ececec");

        public Color SwitchUnCheckedTracker =>
            Color.FromHex("b2b2b2");

        #endregion Switch

        #region MyRegion

        public Color FloatingButtonBackgroundColor =>
            Color.FromHex("006699");

        public string FloatingButtonTintColorStr =>
            "ffffff";
        #endregion MyRegion
    }
}
