/*
 * Keeps a name-to-icon lookup table for the app's built-in icons and resolves icon names to their
 * string values. A static constructor builds the table with the default entries. GetIcon maps a
 * few direction-dependent aliases using Translate.RTL and returns a shared empty-icon value for
 * anything it cannot resolve, which EmptyIcon recognizes. ChangeIcons lets callers inside the
 * assembly override or add entries, and Reset discards those changes by rebuilding the defaults.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PriraLix.MobileErp {
    public static partial class SystemIcons {
        /// <summary>
        /// Runs once before first use of the class, so every public method sees a populated table
        /// without any explicit setup call.
        /// </summary>
        static SystemIcons() {
            iconsDictionary = new Dictionary<string, string>();
            initIconsDictionary();
        }
        /// <summary>
        /// Clears first so that a call from Reset also drops any keys added by ChangeIcons, not
        /// just those that were overwritten. Each key maps to a static member of the same class.
        /// The keys read by GetIcon's alias rules (leftArrow, rightArrow, leftPathArrow,
        /// rightPathArrow, leftSideCellIcons, rightSideCellIcons) must stay in this list, or those
        /// aliases would throw KeyNotFoundException.
        /// </summary>
        private static void initIconsDictionary() {
            iconsDictionary.Clear();
            iconsDictionary["delete"] = delete;
            iconsDictionary["reload"] = reload;
            iconsDictionary["reset"] = reset;
            iconsDictionary["leftArrow"] = leftArrow;
            iconsDictionary["rightArrow"] = rightArrow;
            iconsDictionary["leftPathArrow"] = leftPathArrow;
            iconsDictionary["rightPathArrow"] = rightPathArrow;
            iconsDictionary["eye"] = eye;
            iconsDictionary["closedeye"] = closedeye;
            iconsDictionary["bugreport"] = bugreport;
            iconsDictionary["mainmenu"] = mainmenu;
            iconsDictionary["settings"] = settings;
            iconsDictionary["exit"] = exit;
            iconsDictionary["language"] = language;
            iconsDictionary["version"] = version;
            iconsDictionary["about"] = about;
            iconsDictionary["back"] = back;
            iconsDictionary["zoom"] = zoom;
            iconsDictionary["ok_mark"] = ok_mark;
            iconsDictionary["cancel_mark"] = cancel_mark;
            iconsDictionary["map_sorted"] = map_sorted;
            iconsDictionary["favorites"] = favorites;
            iconsDictionary["up_arrow"] = up_arrow;
            iconsDictionary["down_arrow"] = down_arrow;
            iconsDictionary["notify"] = notify;
            iconsDictionary["sound_notifications"] = sound_notifications;
            iconsDictionary["call_notifications"] = call_notifications;
            iconsDictionary["barcode"] = barcode;
            iconsDictionary["theme"] = theme;
            iconsDictionary["vemail"] = vemail;
            iconsDictionary["vgoogle"] = vgoogle;
            iconsDictionary["vphone"] = vphone;
            iconsDictionary["share"] = share;
            iconsDictionary["Display_Images"] = Display_Images;
            iconsDictionary["filter"] = filter;
            iconsDictionary["activeFilter"] = activeFilter;
            iconsDictionary["list_filter"] = list_filter;
            iconsDictionary["list_filter_active"] = list_filter_active;
            iconsDictionary["field_plus"] = field_plus;
            iconsDictionary["field_minus"] = field_minus;
            iconsDictionary["expand"] = expand;
            iconsDictionary["file_unknown"] = file_unknown;
            // Keys that start with a digit are paired with members whose names spell the number
            // out, for example "3cellIcons" maps to threeCellIcons.
            iconsDictionary["1cellIcons"] = oneCellIcons;
            iconsDictionary["2cellIcons"] = twoCellIcons;
            iconsDictionary["3cellIcons"] = threeCellIcons;
            iconsDictionary["4cellIcons"] = fourCellIcons;
            iconsDictionary["5cellIcons"] = fiveCellIcons;
            iconsDictionary["6cellIcons"] = sixCellIcons;
            iconsDictionary["7cellIcons"] = sevenCellIcons;
            iconsDictionary["8cellIcons"] = eightCellIcons;
            iconsDictionary["9cellIcons"] = nineCellIcons;
            iconsDictionary["noCellIcons"] = noCellIcons;
            iconsDictionary["upCellIcons"] = upCellIcons;
            iconsDictionary["leftSideCellIcons"] = leftSideCellIcons;
            iconsDictionary["rightSideCellIcons"] = rightSideCellIcons;
            iconsDictionary["unchecked_square"] = unchecked_square;
            iconsDictionary["checked_square"] = checked_square;
            iconsDictionary["export_db"] = export_db;
            iconsDictionary["filter_reduce_triangle"] = filter_reduce_triangle;
            iconsDictionary["filter_expand_triangle"] = filter_expand_triangle;
            iconsDictionary["advanced"] = advanced;
            iconsDictionary["search"] = search;
            iconsDictionary["noedit"] = noedit;
            iconsDictionary["edit"] = edit;
            iconsDictionary["bigLetter"] = bigLetter;
            iconsDictionary["normalLetter"] = normalLetter;
            iconsDictionary["smallLetter"] = smallLetter;
            iconsDictionary["bigPicture"] = bigPicture;
            iconsDictionary["normalPicture"] = normalPicture;
            iconsDictionary["smallPicture"] = smallPicture;
            iconsDictionary["appSize"] = appSize;
            iconsDictionary["cameraIcon"] = cameraIcon;
            iconsDictionary["calc"] = calc;
            iconsDictionary["downloadIcon"] = downloadIcon;
            iconsDictionary["resizeImage"] = resizeImage;
            iconsDictionary["clockIcon"] = clockIcon;
            iconsDictionary["connectionIcon"] = connectionIcon;
            iconsDictionary["syncTimeIcon"] = syncTimeIcon;
            iconsDictionary["displayIcon"] = displayIcon;
            iconsDictionary["internetIcon"] = internetIcon;
            iconsDictionary["emptyReport"] = emptyReport;
            iconsDictionary["navigationIcon"] = navigationIcon;
            iconsDictionary["attachment"] = attachment;
            iconsDictionary["doubleCheck"] = doubleCheck;
            iconsDictionary["smallArrowUp"] = smallArrowUp;
            iconsDictionary["smallArrowDown"] = smallArrowDown;
            // "sort" and "sortTriangleNotActive" start out with the same value but are separate
            // entries, so overriding one through ChangeIcons does not change the other.
            iconsDictionary["sort"] = sortTriangleNotActive;
            iconsDictionary["sortTriangleNotActive"] = sortTriangleNotActive;
            iconsDictionary["sortTriangleActive"] = sortTriangleActive;
            iconsDictionary["sync"] = sync;
            iconsDictionary["doubleArrowUp"] = doubleArrowUp;
            iconsDictionary["doubleArrowDown"] = doubleArrowDown;
            iconsDictionary["dots"] = dots;
            iconsDictionary["portrait"] = portrait;
            iconsDictionary["landscape"] = landscape;
            iconsDictionary["orientationChange"] = orientationChange;
            iconsDictionary["calendarNow"] = calendarNow;
            iconsDictionary["pasteIcon"] = pasteIcon;
            iconsDictionary["windowsIcon"] = windowsIcon;
            iconsDictionary["magicWand"] = magicWand;
            iconsDictionary["magicWandActive"] = magicWandActive;
            iconsDictionary["colorPicker"] = colorPicker;
            iconsDictionary["webService"] = webService;
            iconsDictionary["triangleDown"] = triangleDown;
            iconsDictionary["triangleUp"] = triangleUp;
            iconsDictionary["toolbarArrowUp"] = toolbarArrowUp;
            iconsDictionary["toolbarArrowDown"] = toolbarArrowDown;
            iconsDictionary["tollbarMoveIcon"] = tollbarMoveIcon;
            iconsDictionary["horizontalExpand"] = horizontalExpand;
            iconsDictionary["tableMode"] = tableMode;
            iconsDictionary["listMode"] = listMode;
            iconsDictionary["calendarActive"] = calendarActive;
            iconsDictionary["userGuide"] = userGuide;
            iconsDictionary["whatsapp"] = whatsapp;
            iconsDictionary["debugIcon"] = debugIcon;
        }

        /// <summary>
        /// Returns false for null or empty input. It accepts any table key plus the "arrow" alias,
        /// which GetIcon resolves by direction and which has no entry of its own.
        /// </summary>
        public static bool IsSystemIcon(string iconName) {
            return !String.IsNullOrEmpty(iconName) && (iconsDictionary.ContainsKey(iconName) || iconName.Equals("arrow"));
        }
        /// <summary>
        /// Aliases are checked before the table lookup and pick a concrete key from Translate.RTL.
        /// For example, with RTL true, "arrow" yields the "leftArrow" value and "sideCellIcons"
        /// yields "rightSideCellIcons". With RTL false they yield "rightArrow" and
        /// "leftSideCellIcons". The alias targets are always present because ChangeIcons only adds
        /// or overwrites and initIconsDictionary re-adds them after clearing. An override of
        /// "leftArrow" does change what "arrow" returns under RTL.
        /// </summary>
        public static string GetIcon(string iconName) {
            if (!String.IsNullOrEmpty(iconName)) {
                if ("arrow".Equals(iconName))
                    return iconsDictionary[Translate.RTL ? "leftArrow" : "rightArrow"];

                if ("path_arrow".Equals(iconName))
                    return iconsDictionary[Translate.RTL ? "leftPathArrow" : "rightPathArrow"];

                if ("sideCellIcons".Equals(iconName))
                    return iconsDictionary[Translate.RTL ? "rightSideCellIcons" : "leftSideCellIcons"];

                if (iconsDictionary.ContainsKey(iconName))
                    return iconsDictionary[iconName];
            }
            // Null, empty and unknown names all fall through to emptySvgIcon rather than returning
            // null, so callers can test the result with EmptyIcon.
            return emptySvgIcon;
        }
        /// <summary>
        /// Treats null, empty and the fallback value from GetIcon alike, so a missing icon and one
        /// explicitly resolved to emptySvgIcon look the same to the caller.
        /// </summary>
        public static bool EmptyIcon(string text) {
            return string.IsNullOrEmpty(text) || emptySvgIcon.Equals(text);
        }

        /// <summary>
        /// A null argument is ignored. Each pair either replaces the value of an existing key or
        /// adds a new one. No entry is removed, and the changes stay in effect until Reset.
        /// </summary>
        internal static void ChangeIcons(Dictionary<string, string> iconsDict) {
            if (iconsDict == null)
                return;
            foreach (KeyValuePair<string, string> keyValue in iconsDict) {
                iconsDictionary[keyValue.Key] = keyValue.Value;
            }
        }

        /// <summary>
        /// Restores the default table: overrides are reverted and any extra keys added by
        /// ChangeIcons are removed.
        /// </summary>
        internal static void Reset() {
            initIconsDictionary();
        }
    }
}
