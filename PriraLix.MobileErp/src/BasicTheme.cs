/*
 * Declares the read-only visual values a theme must supply, grouped by screen area: toolbar,
 * buttons, fields, signature pad, lists, tiles, cells, popups, swipe actions, switches and the
 * floating button. The values are colors, a font family and font styles, icon tints, sizes and
 * scale factors. Every member is get-only, so consumers only read them and each implementation
 * decides how they are produced. Many tints are typed as string rather than Color. A few values
 * exist in both forms, such as ToolbarBackgroundColor and ToolbarBackgroundColorStr, and these are
 * separate members that an implementation must fill on its own.
 */
using PriraLix.MobileErp.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
	public interface BasicTheme
    {
        //IconButton
        Color DefaultTextColor { get; }
        string DefaultFontFamily { get; }
        Color DefaultBgColor { get; }
        /// <summary>
        /// A plain int index; this interface sets no range for it, so any bounds depend on the
        /// implementation and the code that reads it.
        /// </summary>
        int BaseColorIndex { get; }
        //toolbar
        IEnumerable<string> IconButtonBackgrounds { get; }
        
        /// <summary>
        /// Pressed and tint values for icon buttons are strings, while the text color below is a
        /// Color.
        /// </summary>
        string IconButtonDefaultPressedBackgroundColor { get; }

        string IconButtonDefaultTintColor { get; }

        Color IconButtonDefaultTextColor { get; }

        Color OkButtonColor { get; }
        Color CancelButtonColor { get; }
        Color PrevLineButtonColor { get; }
        Color NextLineButtonColor { get; }
        Color NewLineButtonColor { get; }
        Color OkLineButtonColor { get; }
        Color CancelLineButtonColor { get; }
        Color OkCancelButtonFontColor { get; }

        /// <summary>
        /// A string, unlike the Color members around it, and separate from OkCancelButtonFontColor.
        /// </summary>
        string OkCancelButtonTintColor { get; }
        Color ToolbarTitleColor { get; }
        string ToolbarButtonTintColorStr { get; }
        string ToolbarBackgroundColorStr { get; }
        Color ToolbarBackgroundColor { get; }
        double ToolbarIconScale { get; }
        double ToolbarButtonScale { get; }
        Color FieldTitleTextColor { get; }
        Color FieldValueTextColor { get; }

        Color SignaturePadBgColor { get; }
        Color SignaturePadBorderColor { get; }
        Color SignatureColor { get; }
        Color ListSeparatorColor { get; }


        string MenuViewTextColorStr { get; }
        Color MenuViewTextColor { get; }
        Color NewRecordNotificationBackgroundColor { get; }
        string PageWrnIconColorStr { get; }
        /// <summary>
        /// An int, so only whole-number sizes can be given here, unlike the double scale members.
        /// </summary>
        int PageWrnIconSize { get; }
        Color OkCancelButtonColor { get; }

        Color OkCancelBorderColor { get; }

        /// <summary>
        /// Returns PageFieldFormats from the Models namespace, which is why that using directive is
        /// present.
        /// </summary>
        PageFieldFormats DefaultPageFormat { get; }

        string FieldValueDefaultFontColor { get; }
        
        string ExpandButtonTintColor { get; }

		//ListView
		
		Color CardColor { get; }
        string CellIconsTintColor { get; }

        Color ListCellViewListLabelFirstLineTextColor { get; }

        Color ListCellViewGridBackgroundColor { get; }

        Color SeparatorColor { get; }

        Color SearchMatchedTextColor { get; }

        double ListCellViewFontSize { get; }
        double ListCellViewFirstLineHeightSize { get; }

        int ListCellIconSize { get; }

        double ListCardWidthScale { get; }

        double ListCellViewLineHeightSize { get; }

        double ListTextScale { get; }

        double ListFirstLineTextScale { get; }

        FontStyle DefaultTextFontStyle { get; }

        FontStyle DefaultTitleFontStyle { get; }

        double ListRowScale { get; }

        double ListInnerPadding { get; }

        double CardIconsScale { get; }

        /// <summary>
        /// An int width, while the list padding and scale values beside it are doubles.
        /// </summary>
        int ListBorderWidth { get; }

        FontStyle DefaultIconFontStyle { get; }

        string ListCellSvgImageTintColor { get; }


        //ListTiles

        Color SelectedCellBackgroundColor { get; }

        Color ListTilesCardColor { get; }

        string ListTilesCellIconsTintColor { get; }

       
        /// <summary>
        /// Separate card colors for the insert-pending, update-pending, error and processing
        /// states, alongside the default CardColor.
        /// </summary>
        Color CardColorInsertPending { get; }

        Color CardColorUpdatePending { get; }

        Color CardColorError { get; }

        Color CardColorProcessing { get; }

        Color SearchBackgroundColor { get; }

        //ListCells
        Color CellBorderColor { get; }

        Color CellBorderColorHighlighted { get; }

        Color ReadOnlyBackgroundColor { get; }

		//Popup

		Color PopupSeparatorColor { get; }

        Color PopupColor { get; }

        Color PopupTextColor { get; }

        Color PopupBackgroundColor { get; }

        string PopupIconColorStr { get; }
        string PageIconColorStr { get; }

        

        Color PopupTitleColor { get; }

        Color PopupContentBackgroundColor { get; }

        string PopupPressedTintColorStr { get; }

        Color PopupDialogTitleBackgroundColor { get; }

        Color FilterTitleBackground { get; }


		//Swipe
		
		Color SwipeIconsBackground { get; }

        string SwipeTintColor { get; }

        Color SwitchCheckedThumb { get; }

        Color SwitchCheckedTracker { get; }

        Color SwitchUnCheckedThumb { get; }

        Color SwitchUnCheckedTracker { get; }

        Color FloatingButtonBackgroundColor { get; }

        string FloatingButtonTintColorStr { get; }
    }
}
