/*
 * Classifies CommandLinkType values by where a command link sits (per item or for the whole list),
 * by swipe side and by direction, and maps each value to a short text label. The swipe helpers
 * treat the plain, up and down variants of a side as one side.
 */
using System;
using Newtonsoft.Json;

namespace PriraLix.MobileErp.Models
{
    public static class CommandLinkTypeExtensions
    {
        /// <summary>
        /// True for the item gestures (menu, tap and all six swipes) and for PageToolBar; Toolbar,
        /// ListMenu, Floating and Search are not per item.
        /// </summary>
        public static bool IsPerItem(this CommandLinkType type)
        {
            return (type == CommandLinkType.ItemMenu || type == CommandLinkType.ItemLeftSwipe || type == CommandLinkType.ItemRightSwipe || type == CommandLinkType.ItemTap || type == CommandLinkType.PageToolBar || type == CommandLinkType.ItemLeftUpSwipe || type == CommandLinkType.ItemLeftDownSwipe || type == CommandLinkType.ItemRightUpSwipe || type == CommandLinkType.ItemRightDownSwipe);
        }

        /// <summary>
        /// Only the diagonal up swipes count; a plain left or right swipe is neither up nor down.
        /// </summary>
        public static bool IsUp(this CommandLinkType type)
        {
            return type == CommandLinkType.ItemLeftUpSwipe || type == CommandLinkType.ItemRightUpSwipe;
        }

        public static bool IsDown(this CommandLinkType type)
        {
            return type == CommandLinkType.ItemLeftDownSwipe || type == CommandLinkType.ItemRightDownSwipe;
        }

        public static bool IsLeftSwipe(this CommandLinkType type)
        {
            return type == CommandLinkType.ItemLeftSwipe || type == CommandLinkType.ItemLeftUpSwipe || type == CommandLinkType.ItemLeftDownSwipe;
        }

        public static bool IsRightSwipe(this CommandLinkType type)
        {
            return type == CommandLinkType.ItemRightSwipe || type == CommandLinkType.ItemRightUpSwipe || type == CommandLinkType.ItemRightDownSwipe;
        }

        /// <summary>
        /// True only for an up and a down swipe on the same side, in either order. The same type
        /// twice, or a plain swipe paired with a diagonal one, gives false.
        /// </summary>
        public static bool SwipeOnSameLine(this CommandLinkType type, CommandLinkType other)
        {
            return type == CommandLinkType.ItemLeftUpSwipe && other == CommandLinkType.ItemLeftDownSwipe
                || type == CommandLinkType.ItemLeftDownSwipe && other == CommandLinkType.ItemLeftUpSwipe
                || type == CommandLinkType.ItemRightUpSwipe && other == CommandLinkType.ItemRightDownSwipe
                || type == CommandLinkType.ItemRightDownSwipe && other == CommandLinkType.ItemRightUpSwipe;

        }

        /// <summary>
        /// Returns short labels such as Left or RightDown. PageToolBar, Floating and Search use
        /// their enum names, and any other value yields an empty string.
        /// </summary>
        public static string ToStringLinkType(this CommandLinkType type)
        {
            var str = String.Empty;
            switch (type)
            {
                case CommandLinkType.ItemMenu:
                    return "Menu";
                case CommandLinkType.ItemTap:
                    return "Tap";
                case CommandLinkType.Toolbar:
                    return "TopToolbar";
                case CommandLinkType.ListMenu:
                    return "TopMenu";
                case CommandLinkType.ItemLeftSwipe:
                    return "Left";
                case CommandLinkType.ItemRightSwipe:
                    return "Right";
                case CommandLinkType.ItemLeftUpSwipe:
                    return "LeftUp";
                case CommandLinkType.ItemLeftDownSwipe:
                    return "LeftDown";
                case CommandLinkType.ItemRightUpSwipe:
                    return "RightUp";
                case CommandLinkType.ItemRightDownSwipe:
                    return "RightDown";

                case CommandLinkType.PageToolBar:
                case CommandLinkType.Floating:
                case CommandLinkType.Search:
                    return type.ToString();
            }
            return str;
        }
    }
}
