using PriraLix.MobileErp.Models;
using System.Collections.Generic;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// Show Map Pages
    /// </summary>
    public class ShowMap
    {
        /// <summary>
        /// These constants are translation keys passed to Translate.getTranslation, not display
        /// text.
        /// </summary>
        private const string locationIsNotAvaliable = "error_location_msg";
        private const string locationsIsNotAvaliable = "error_locations_msg";
        private const string showOnMapTitle = "show_on_map_command_title";
        private const string noGPS = "no_gps_msg";
        private const string turnOnGPS = "turn_on_gps_msg";

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; private set; }

        public string CopyrightText { get; private set; }

        public string WarningText { get; private set; }


        /// <summary>
        /// This cache is shared by all instances. A null or empty value means "not yet looked up".
        /// </summary>
        private static string locationNotAvaliable { get; set; }
        public static string LocationNotAvaliableError
        {
            get
            {
                // Because the test is IsNullOrEmpty, an empty translation is looked up again on
                // every read instead of being cached.
                if (string.IsNullOrEmpty(locationNotAvaliable))
                { locationNotAvaliable = Translate.getTranslation(locationIsNotAvaliable); }
                return locationNotAvaliable;
            }
        }
        private static string locationsNotAvaliable { get; set; }
        public static string LocationsNotAvaliableError
        {
            get
            {
                if (string.IsNullOrEmpty(locationsNotAvaliable))
                { locationsNotAvaliable = Translate.getTranslation(locationsIsNotAvaliable); }
                return locationsNotAvaliable;
            }
        }

        private static string noGPSError { get; set; }
        public static string NoGPSError
        {
            get
            {
                if (string.IsNullOrEmpty(noGPSError))
                { noGPSError = Translate.getTranslation(noGPS); }
                return noGPSError;
            }
        }

        private static string turnOnGPSMessage { get; set; }
        public static string TurnOnGPSMessage
        {
            get
            {
                if (string.IsNullOrEmpty(turnOnGPSMessage))
                { turnOnGPSMessage = Translate.getTranslation(turnOnGPS); }
                return turnOnGPSMessage;
            }
        }

        /// <summary>
        /// Defaults to true unless a caller turns it off.
        /// </summary>
        public bool AddCurrentPosition { get; set; } = true;

        /// <summary>
        /// Gets or sets the position list.
        /// </summary>
        /// <value>The position list.</value>
        public IEnumerable<Record> Records { get; set; }

        /// <summary>
        /// Gets or sets the navigation position list.
        /// </summary>
        /// <value>The navigation position list.</value>
        public string EncodedNavigationPositions { get; set; }

        public List<Models.Position> DirectionLines { get; set; }

        public ShowMap(IEnumerable<Record> records, string title, string navigationPoints = null, string copyrightText = null, string warningMessage = null)
        {
            Records = records;
            EncodedNavigationPositions = navigationPoints;
            Title = title;
            if (navigationPoints != null)
            {
                CopyrightText = copyrightText;
                WarningText = warningMessage;
            }
        }
        /// <summary>
        /// Uses the same lazy, shared cache pattern as the error message properties above.
        /// </summary>
        private static string showOnMapCommandTitle { get; set; }
        public static string ShowOnMapCommandTitle
        {
            get
            {
                if (string.IsNullOrEmpty(showOnMapCommandTitle))
                    showOnMapCommandTitle = Translate.getTranslation(showOnMapTitle);
                return showOnMapCommandTitle;
            }
        }
        internal bool IgnorePinNavigate { get;  set; }
        internal bool IgnorePinDetails { get;  set; }
    }
}
