/*
 * Gathers the platform-specific services the shared code needs into one contract. It covers device
 * facts (screen size, density, locale, model, OS), text measurement for layout, keyboard and focus
 * control, and location tracking. It also covers secure storage of login and database passwords,
 * app lifecycle actions such as closing, updating or opening links, and orientation and window
 * handling. Each platform supplies its own implementation.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace PriraLix.MobileErp
{
    public interface ISystemMethods
    {
        bool StatusBarVisible { get; }
        void CloseApp();
        bool ConnectionAvaliable { get; }
        string Version { get; }
        string AssemblyVersion { get; }
        double ScreenWidth { get; }
        double ScreenHeight { get; }
        /// <summary>
        /// The caller can pass defaultLocale as a fallback value; it is null when omitted.
        /// </summary>
        string CurrentLocale(string defaultLocale = null);
        string DeviceCountryCode { get;}
        float Density { get; }
        float FontRatio { get; }
        DensityQulity DensityQuality { get; }
        bool OrientationPortrait { get; }
        /// <summary>
        /// The Measure methods take a font name and size so text can be sized before layout, either
        /// as one line or wrapped to a given width.
        /// </summary>
        double MeasureString(string input, String font, double fontSize);
        double MeasureFormattedString(Xamarin.Forms.FormattedString input, String font, double fontSize);
        double MeasureMultiLineStringWidth(String text, String font, double fontSize, double width);
        void SetLocale(string locale);
        double MeasureSpannedString(IEnumerable<SpanStyle> input, string text, string font, double fontSize);
        void HideKeyboard();
        void Unfocus();
        double MeasureStringHeight(String text, string font, double fontSize, double width);
        double MeasureFormattedStringHeight(Xamarin.Forms.FormattedString text, string font, double fontSize, double width);
        int MeasureStringGetLineCount(String text , string font, double fontSize, double width);
        Models.Position GetPosition();
        void UpdatePositionAddress(Models.Position pos);
        string Model { get; }
        string Manufacturer { get; }
        string OperatingSystem { get; }
        string DeviceId { get; }
        bool CheckOSVersion(int major, int minor);
        Regex CreateRegex(string pattern);
        double ScrollBarStandardSize { get;}
        void ClearResources();
        void UpdateApp(string url = null);
        Xamarin.Forms.Point CalculatePickerDimensions(double w, double h, bool isTime, bool isSpinner);
        Dictionary<string,string> EnterpriseConfiguration { get; }
        void OpenUri(string url , string token = null);
        void StartToListenLocationChanges();
        void UseSafeArea(Xamarin.Forms.Page page);
        bool CanCall { get; }
        System.Threading.Tasks.Task<bool> StoreSnsValues(Models.LoginData login, Models.PortalConnections conn);
        System.Threading.Tasks.Task<bool> HasSnsValues();
        /// <summary>
        /// Storing is asynchronous, but GetDBPassword reads back synchronously; instanceId is
        /// optional in both, so several stored passwords can be told apart.
        /// </summary>
        System.Threading.Tasks.Task<bool> StoreDBPassword(string pwd, string instanceId = null);
        string GetDBPassword(string instanceId = null);
        void SetOrientation(ScreenState newState);
        double SafeAreaSize();
        void SetWindowTitle(string title);
        /// <summary>
        /// Returns the captured image of the view as raw bytes, asynchronously.
        /// </summary>
        System.Threading.Tasks.Task<byte[]> TakeScreenShot(Xamarin.Forms.View v);
        void UpdateCarouselPlatformSpecific(CustomCarouselView customCarouselView, int arrowSize);
        double MemoryUsage { get; }
    }
    
}
