/*
 * Holds the icon texts of SystemIcons as named string constants, plus a shared lookup dictionary
 * and the text for an unknown name. Every named icon constant is built from blank, so they all
 * have the same text and compare equal to one another as strings. Only emptySvgIcon differs, by
 * having no viewBox, which is what lets a lookup tell a known name from an unknown one.
 */
using System.Collections.Generic;

namespace PriraLix.MobileErp {
    public static partial class SystemIcons {
        /// <summary>
        /// A static field with no initializer, so it is null until something assigns it, and one
        /// instance is shared by the whole app.
        /// </summary>
        private static Dictionary<string, string> iconsDictionary;

        /// <summary>
        /// What GetIcon gives for an unknown name; EmptyIcon tells it apart from the icons below.
        /// </summary>
        private const string emptySvgIcon = "<svg xmlns='http://www.w3.org/2000/svg'/>";

        /// <summary>
        /// The icon drawings are missing art: each icon is this blank placeholder of icon size.
        /// </summary>
        private const string blank = "<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 24 24'/>";

        /// <summary>
        /// Each name in these declarations is an alias of blank, so changing blank changes every
        /// icon listed here at once. An icon given its own text must be declared with that text
        /// instead of blank.
        /// </summary>
        private const string delete = blank, reload = blank, reset = blank, leftArrow = blank, rightArrow = blank, leftPathArrow = blank;
        private const string rightPathArrow = blank, eye = blank, closedeye = blank, bugreport = blank, mainmenu = blank, settings = blank;
        private const string exit = blank, language = blank, version = blank, about = blank, back = blank, zoom = blank;
        private const string ok_mark = blank, cancel_mark = blank, map_sorted = blank, favorites = blank, up_arrow = blank, down_arrow = blank;
        private const string notify = blank, sound_notifications = blank, call_notifications = blank, barcode = blank, theme = blank, vemail = blank;
        private const string vgoogle = blank, vphone = blank, share = blank, Display_Images = blank, filter = blank, activeFilter = blank;
        private const string list_filter = blank, list_filter_active = blank, field_plus = blank, field_minus = blank, expand = blank, file_unknown = blank;
        private const string oneCellIcons = blank, twoCellIcons = blank, threeCellIcons = blank, fourCellIcons = blank, fiveCellIcons = blank, sixCellIcons = blank;
        private const string sevenCellIcons = blank, eightCellIcons = blank, nineCellIcons = blank, noCellIcons = blank, upCellIcons = blank, leftSideCellIcons = blank;
        private const string rightSideCellIcons = blank, unchecked_square = blank, checked_square = blank, export_db = blank, filter_reduce_triangle = blank, filter_expand_triangle = blank;
        /// <summary>
        /// Names such as tollbarMoveIcon and vgoogle are used as they stand. Any renaming must also
        /// change every place that reads them, because the names are what other code refers to.
        /// </summary>
        private const string advanced = blank, search = blank, noedit = blank, edit = blank, bigLetter = blank, normalLetter = blank;
        private const string smallLetter = blank, bigPicture = blank, normalPicture = blank, smallPicture = blank, appSize = blank, cameraIcon = blank;
        private const string calc = blank, downloadIcon = blank, resizeImage = blank, clockIcon = blank, connectionIcon = blank, syncTimeIcon = blank;
        private const string displayIcon = blank, internetIcon = blank, emptyReport = blank, navigationIcon = blank, attachment = blank, doubleCheck = blank;
        private const string smallArrowUp = blank, smallArrowDown = blank, sortTriangleNotActive = blank, sortTriangleActive = blank, sync = blank, doubleArrowUp = blank;
        private const string doubleArrowDown = blank, dots = blank, portrait = blank, landscape = blank, orientationChange = blank, calendarNow = blank;
        private const string pasteIcon = blank, windowsIcon = blank, magicWand = blank, magicWandActive = blank, colorPicker = blank, webService = blank;
        private const string triangleDown = blank, triangleUp = blank, toolbarArrowUp = blank, toolbarArrowDown = blank, tollbarMoveIcon = blank, horizontalExpand = blank;
        private const string tableMode = blank, listMode = blank, calendarActive = blank, userGuide = blank, whatsapp = blank, debugIcon = blank;
    }
}
