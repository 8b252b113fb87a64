/*
 * Answers the app's device-service calls on a desktop host. Screen size and density come from
 * Xamarin.Forms Device.Info, and text sizes come from TextMeasure, which ignores the font name.
 * The device id, the push (Sns) values and the database passwords are kept under keys in
 * Program.Secrets. The position and the enterprise configuration are read from files in
 * Program.DataFolder on each call. Most other UI hooks do nothing or print to the console.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Headless;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// This machine's side of ISystemMethods: screen and text sizes from the stand-in platform,
    /// passwords and push values kept in the data folder, the enterprise configuration read from
    /// the settings file.
    /// </summary>
    public class SystemMethods : ISystemMethods
    {
        // The stand-in platform answers as Android 13.
        static readonly Version osVersion = new Version(13, 0);

        public bool StatusBarVisible => true;

        public void CloseApp() => Device.PlatformServices.QuitApplication();

        public bool ConnectionAvaliable => Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.None;

        public string Version => typeof(App).Assembly.GetName().Version.ToString();

        public string AssemblyVersion => typeof(App).Assembly.GetName().Version.ToString();

        public double ScreenWidth => Device.Info.ScaledScreenSize.Width;

        public double ScreenHeight => Device.Info.ScaledScreenSize.Height;

        /// <summary>
        /// An empty culture name means the invariant culture; then the caller's default is used, or
        /// "en-US" when that is null too.
        /// </summary>
        public string CurrentLocale(string defaultLocale = null) =>
            string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name) ? defaultLocale ?? "en-US" : CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// RegionInfo cannot be built from the invariant culture's empty name, so "US" is returned
        /// instead; for "de-AT" the result is "AT".
        /// </summary>
        public string DeviceCountryCode => string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? "US" : new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;

        public float Density => (float)Device.Info.ScalingFactor;

        public float FontRatio => 1;

        /// <summary>
        /// Buckets the scaling factor: 1.5 gives Low, 2 through 3 give Medium, and 3.5 gives Hight.
        /// </summary>
        public DensityQulity DensityQuality => Density < 2 ? DensityQulity.Low : Density <= 3 ? DensityQulity.Medium : DensityQulity.Hight;

        /// <summary>
        /// A square screen counts as portrait.
        /// </summary>
        public bool OrientationPortrait => ScreenHeight >= ScreenWidth;

        public double MeasureString(string input, string font, double fontSize) => TextMeasure.Width(input, fontSize);

        public double MeasureFormattedString(FormattedString input, string font, double fontSize) =>
            TextMeasure.Width(input.ToString(), fontSize);

        public double MeasureMultiLineStringWidth(string text, string font, double fontSize, double width) =>
            TextMeasure.Measure(text, fontSize, width).Width;

        /// <summary>
        /// Sets both the current thread's culture and the default for new threads; an unknown
        /// culture name throws CultureNotFoundException.
        /// </summary>
        public void SetLocale(string locale) => CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(locale);

        public double MeasureSpannedString(IEnumerable<SpanStyle> input, string text, string font, double fontSize) => TextMeasure.Width(text, fontSize);

        public void HideKeyboard() { }

        public void Unfocus() { }

        public double MeasureStringHeight(string text, string font, double fontSize, double width) => TextMeasure.Measure(text, fontSize, width).Height;

        public double MeasureFormattedStringHeight(FormattedString text, string font, double fontSize, double width) =>
            TextMeasure.Measure(text.ToString(), fontSize, width).Height;

        public int MeasureStringGetLineCount(string text, string font, double fontSize, double width) => TextMeasure.LineCount(text, fontSize, width);

        /// <summary>
        /// The GPS stand-in: "latitude longitude" in position.txt of the data folder, else no fix.
        /// </summary>
        public Models.Position GetPosition()
        {
            var file = Path.Combine(Program.DataFolder, "position.txt");
            // A null separator array splits on any whitespace, so "52.5 13.4" and "52.5\n13.4"
            // both give two parts.
            var parts = File.Exists(file) ? File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            // A missing or empty file, or one holding a single number, means no position.
            if (parts.Length < 2)
                return null;
            // The values are parsed with the invariant culture, so decimals use a dot; text that
            // is not a number throws FormatException, and parts after the second are ignored.
            return new Models.Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Timestamp = DateTime.Now.ToString(Models.ColTypeExtensions.TimeFormat)
            };
        }

        public void UpdatePositionAddress(Models.Position pos) { }

        public string Model => Environment.MachineName;

        public string Manufacturer => "PC";

        public string OperatingSystem => RuntimeInformation.OSDescription;

        public string DeviceId
        {
            get
            {
                // The id is created on the first read and stored, so later reads return the same
                // 32 hex digits (the "N" format) for as long as Secrets keeps the value.
                var id = Program.Secrets.Get("DeviceId");
                if (id == null)
                    Program.Secrets.Set("DeviceId", id = Guid.NewGuid().ToString("N"));
                return id;
            }
        }

        /// <summary>
        /// Compares against version 13.0: CheckOSVersion(12, 1) and (13, 0) are true, while (13, 1)
        /// is false.
        /// </summary>
        public bool CheckOSVersion(int major, int minor) => osVersion >= new Version(major, minor);

        public Regex CreateRegex(string pattern) => new Regex(pattern);

        public double ScrollBarStandardSize => 0;

        public void ClearResources() => GC.Collect();

        /// <summary>
        /// With no address, the app's own store page, as the Android head opens it by its package name.
        /// </summary>
        public void UpdateApp(string url = null) => Console.WriteLine("update: " + (url ?? "market://details?id=" + App.AndroidPackageName));

        /// <summary>
        /// A picker takes the width it is given and at most two thirds of the height.
        /// </summary>
        public Point CalculatePickerDimensions(double w, double h, bool isTime, bool isSpinner) => new Point(w, Math.Min(h, ScreenHeight * 2 / 3));

        /// <summary>
        /// The managed configuration: the string pairs of settings.json in the data folder, none
        /// when it is missing.
        /// </summary>
        public Dictionary<string, string> EnterpriseConfiguration
        {
            get
            {
                var file = Path.Combine(Program.DataFolder, "settings.json");
                // Read on every access, so edits to the file apply at once; the JSON must be an
                // object with only string values, or Deserialize throws.
                return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
        }

        public void OpenUri(string url, string token = null) => Console.WriteLine("open: " + url);

        public void StartToListenLocationChanges() { }

        public void UseSafeArea(Xamarin.Forms.Page page) { }

        public bool CanCall => true;

        public Task<bool> StoreSnsValues(Models.LoginData login, Models.PortalConnections conn)
        {
            // Only conn.sns is kept, as JSON; the login data is not used.
            Program.Secrets.Set("Sns", JsonSerializer.Serialize(conn.sns));
            return Task.FromResult(true);
        }

        /// <summary>
        /// True once StoreSnsValues has stored something under "Sns".
        /// </summary>
        public Task<bool> HasSnsValues() => Task.FromResult(Program.Secrets.Get("Sns") != null);

        public Task<bool> StoreDBPassword(string pwd, string instanceId = null)
        {
            // The instance id is appended to the key, so each instance keeps its own password:
            // "42" gives "DBPassword42", and null gives plain "DBPassword".
            Program.Secrets.Set("DBPassword" + instanceId, pwd);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Reads the same key that StoreDBPassword built, so the same instance id must be passed to
        /// get the password back.
        /// </summary>
        public string GetDBPassword(string instanceId = null) => Program.Secrets.Get("DBPassword" + instanceId);

        public void SetOrientation(ScreenState newState) { }

        public double SafeAreaSize() => 0;

        public void SetWindowTitle(string title) => Console.WriteLine("window: " + title);

        /// <summary>
        /// Callers always get null here instead of image bytes.
        /// </summary>
        public Task<byte[]> TakeScreenShot(View v) => Task.FromResult<byte[]>(null);

        public void UpdateCarouselPlatformSpecific(CustomCarouselView customCarouselView, int arrowSize) { }

        /// <summary>
        /// Converts the working set from bytes to MB: 52,428,800 bytes gives 50.0.
        /// </summary>
        public double MemoryUsage => Environment.WorkingSet / (1024.0 * 1024.0);
    }
}
