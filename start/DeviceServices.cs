/*
 * Implements the phone-service interfaces (contacts, calendars, sounds, notifications, camera and
 * barcode, USB, working shift) over named DeviceBook stores opened on Program.DataFolder, plus a
 * few plain files under its devices folder. Each change goes through a store's Add, or through
 * Update with a lambda that edits the store's list in place. Reads go through Items. A push's
 * notification is added to the Shade store by Show; Tap removes it and hands its parsed message to
 * the app's external-command path on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Devices;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// The phone's contacts: accounts and the contacts under them, kept by the device stand-in.
    /// The user picks the first contact of the book.
    /// </summary>
    public class Contacts : IContacts
    {
        /// <summary>
        /// Pairs a contact with the account it was added under, so contacts can be replaced or
        /// dropped per account.
        /// </summary>
        public class Entry
        {
            public string Account { get; set; }
            public Contact Contact { get; set; }
        }

        /// <summary>
        /// Static, so every Contacts instance works on the same two stores.
        /// </summary>
        public static readonly DeviceBook<string> Accounts = new DeviceBook<string>(Program.DataFolder, "accounts");
        public static readonly DeviceBook<Entry> Book = new DeviceBook<Entry>(Program.DataFolder, "contacts");

        public bool AddAccount(string name)
        {
            // A name already present is not added again, so adding an account twice keeps one
            // entry; the result is true in every case.
            Accounts.Update(a => { if (!a.Contains(name)) a.Add(name); });
            return true;
        }

        public bool DeleteAccount(string name)
        {
            // Dropping an account also drops every contact held under it, and DeleteContacts gives
            // the result.
            Accounts.Update(a => a.Remove(name));
            return DeleteContacts(name);
        }

        /// <summary>
        /// A contact the account already holds (same Id) is updated; the written contacts then
        /// leave the app's backup table, as the platform's contacts writer reports them done.
        /// </summary>
        public bool AddContacts(string accountName, List<Contact> contact)
        {
            Book.Update(b =>
            {
                // Entries of this account whose Id matches an incoming contact are removed before
                // the add, so re-sent contacts replace rather than duplicate. Example: account A
                // holds Ids 1 and 2, and adding 2 and 3 leaves 1, the new 2, and 3. Contacts with
                // the same Id under other accounts stay.
                b.RemoveAll(e => e.Account == accountName && contact.Any(c => c.Id == e.Contact.Id));
                b.AddRange(contact.Select(c => new Entry { Account = accountName, Contact = c }));
            });
            Contact.DeleteContactsFromBackup(contact);
            return true;
        }

        public bool DeleteContacts(string accountName)
        {
            Book.Update(b => b.RemoveAll(e => e.Account == accountName));
            return true;
        }

        /// <summary>
        /// Gives the default value when the book is empty; otherwise the contact of the first entry
        /// in Items order.
        /// </summary>
        public Task<Contact> PickContact() => Task.FromResult(Book.Items.Select(e => e.Contact).FirstOrDefault());
    }

    /// <summary>
    /// The phone's calendars and their events, kept by the device stand-in; ids are given here.
    /// </summary>
    public class Calendars : ICalendar
    {
        /// <summary>
        /// One calendar per account and title pair; its Id is made by Init.
        /// </summary>
        public class Info
        {
            public string Id { get; set; }
            public string Account { get; set; }
            public string Title { get; set; }
            public string Color { get; set; }
        }

        public class Entry
        {
            public string CalId { get; set; }
            public Calendar.CalendarEvent Event { get; set; }
        }

        public static readonly DeviceBook<Info> List = new DeviceBook<Info>(Program.DataFolder, "calendars");
        public static readonly DeviceBook<Entry> Events = new DeviceBook<Entry>(Program.DataFolder, "events");

        public string Init(string account, string title, string color)
        {
            string id = null;
            List.Update(l =>
            {
                // An existing pair keeps its Id and only takes the new color, so calling Init
                // again with the same account and title returns the same id.
                var cal = l.FirstOrDefault(c => c.Account == account && c.Title == title);
                if (cal == null)
                    l.Add(cal = new Info { Id = Guid.NewGuid().ToString("N"), Account = account, Title = title });
                cal.Color = color;
                id = cal.Id;
            });
            return id;
        }

        public List<Calendar.CalendarEvent> GetEvents(string calid) => Events.Items.Where(e => e.CalId == calid).Select(e => e.Event).ToList();

        public bool EventDelete(string calid, string id)
        {
            int removed = 0;
            // The removal count is captured inside the lambda, and the result relies on it.
            // Deleting an id that is not in this calendar returns false.
            Events.Update(l => removed = l.RemoveAll(e => e.CalId == calid && e.Event.Id == id));
            return removed > 0;
        }

        public bool EventUpdate(string calid, string id, Calendar.CalendarEvent ev)
        {
            bool found = false;
            Events.Update(l =>
            {
                var entry = l.FirstOrDefault(e => e.CalId == calid && e.Event.Id == id);
                // The assignment records whether the event was found. On a hit, the new event
                // takes the old id so later deletes and updates still match it; on a miss, ev is
                // left as it came.
                if (found = entry != null)
                {
                    ev.Id = id;
                    entry.Event = ev;
                }
            });
            return found;
        }

        public bool EventInsert(string calid, Calendar.CalendarEvent ev)
        {
            // Any id already on ev is overwritten, so every insert is a new event.
            ev.Id = Guid.NewGuid().ToString("N");
            Events.Add(new Entry { CalId = calid, Event = ev });
            return true;
        }

        public bool CalendarDelete(string calid)
        {
            // The calendar is removed first, then every event filed under its id, even when no
            // calendar matched.
            List.Update(l => l.RemoveAll(c => c.Id == calid));
            Events.Update(l => l.RemoveAll(e => e.CalId == calid));
            return true;
        }
    }

    /// <summary>
    /// Sounds and vibrations go to the speaker stand-in (and the console), as the notification
    /// settings ask; the sound chooser keeps the current sound.
    /// </summary>
    public class SoundManager : ISoundManager
    {
        public static readonly DeviceBook<string> Speaker = new DeviceBook<string>(Program.DataFolder, "sounds");

        /// <summary>
        /// Each enabled channel adds one line to Speaker, and the console line is written even when
        /// both are off. Example: beep on, vibrate off, no sound name gives "notification beep
        /// default".
        /// </summary>
        static void play(string what, bool beep, bool vibrate, string sound, int miliseconds)
        {
            if (beep)
                Speaker.Add($"{what} beep {(string.IsNullOrEmpty(sound) ? "default" : sound)}");
            if (vibrate)
                Speaker.Add($"{what} vibrate {miliseconds} ms");
            Console.WriteLine($"sound: {what} (beep {beep}, vibrate {vibrate}, {miliseconds} ms)");
        }

        public void MakeNotification(int miliseconds) =>
            play("notification", NotificationsViewModel.BeepEnabled, NotificationsViewModel.VibrateEnabled, NotificationsViewModel.CurrentSoundForCommand(false), miliseconds);

        public void MakeBarcodeNotification(int miliseconds) =>
            play("barcode", NotificationsViewModel.BarcodeBeepEnabled, NotificationsViewModel.BarcodeVibrateEnabled, NotificationsViewModel.CurrentSoundForCommand(true), miliseconds);

        /// <summary>
        /// Returns the name it was given, so the chosen sound never changes here.
        /// </summary>
        public string ShowSoundsDialogue(bool isBarcode, string currentName) => currentName;
    }

    public class NotificationManager : INotificationManager
    {
        public static readonly DeviceBook<string> Shade = new DeviceBook<string>(Program.DataFolder, "notifications");

        public void CreateUpdateNotification()
        {
            // Shaded as the push the app itself answers: its tap runs the app's update path.
            Shade.Add("{\"PageName\":\"NGV_GOOGLEPLAY\"}");
            Console.WriteLine("notification: a new version is available");
        }

        /// <summary>
        /// A push's notification: the shade keeps its data until the user taps it.
        /// </summary>
        public static void Show(string push)
        {
            Shade.Add(push);
            Console.WriteLine("notification: " + push);
        }

        /// <summary>
        /// The user taps the push's notification: the app opens its record or runs its command.
        /// </summary>
        public static void Tap(string push)
        {
            // The push is removed from the shade before parsing. JsonSerializer throws on text
            // that is not valid JSON, so a malformed push leaves the shade but runs nothing.
            Shade.Update(l => l.Remove(push));
            var msg = System.Text.Json.JsonSerializer.Deserialize<Models.SNSMessage>(push);
            // The command runs on the UI thread; its task is discarded, so Tap returns before the
            // command ends and does not see its errors.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => _ = App.ExecuteExternalCommand(App.getExternalParams(msg)));
        }
    }

    /// <summary>
    /// The camera, gallery and barcode reader stand-in (pictures folder and barcode file).
    /// </summary>
    public class PhotoPicker : IPhotoPicker
    {
        /// <summary>
        /// A null path gives a null MediaFile, so a capture that yields no path reaches callers as
        /// null. The file is opened each time its stream is asked for.
        /// </summary>
        static MediaFile media(string path) => path == null ? null : new MediaFile(path, () => File.OpenRead(path));

        /// <summary>
        /// Looked up through DependencyService on every access.
        /// </summary>
        static string files => DependencyService.Get<IFileManagement>().FilesPath;

        public bool IsCameraAvailable => Program.Camera.Available;

        /// <summary>
        /// Gallery availability follows the camera's.
        /// </summary>
        public bool IsPhotoGalleryAvailable => Program.Camera.Available;

        /// <summary>
        /// Picking from the gallery takes a new picture into the files folder, as TakePhoto does.
        /// </summary>
        public Task<MediaFile> PickPhoto() => Task.FromResult(media(Program.Camera.TakePicture(files)));

        public Task<MediaFile> TakePhoto() => Task.FromResult(media(Program.Camera.TakePicture(files)));

        public Task<string> ScanBarcode() => Task.FromResult(Program.Camera.ReadBarcode());

        /// <summary>
        /// Every listed picture is copied into the files folder, and the copies are returned.
        /// </summary>
        public Task<IList<MediaFile>> PickPhotosMulti(string title) =>
            Task.FromResult<IList<MediaFile>>(Program.Camera.Pictures.Select(p => media(Camera.CopyTo(p, files))).ToList());

        public Task<IList<MediaFile>> PickVideos(string title) =>
            Task.FromResult<IList<MediaFile>>(Program.Camera.Videos.Select(p => media(Camera.CopyTo(p, files))).ToList());
    }

    /// <summary>
    /// The USB port stand-in: devices the app was told of, and the commands sent to them; a
    /// device answers what devices/usb-reply.txt in the data folder holds.
    /// </summary>
    public class UsbDeviceManager : IUsbDeviceManager
    {
        public class Device
        {
            public string Description { get; set; }
            public int VendorId { get; set; }
        }

        public static readonly DeviceBook<Device> Connected = new DeviceBook<Device>(Program.DataFolder, "usb");
        public static readonly DeviceBook<string> Commands = new DeviceBook<string>(Program.DataFolder, "usb-commands");

        /// <summary>
        /// Both receiver calls do nothing here.
        /// </summary>
        public void RegisterUsbReceiver() { }

        public void UnregisterUsbReceiver() { }

        /// <summary>
        /// Devices are keyed by vendor id. A report replaces any entry with that id, and a
        /// disconnect only removes it. Two devices with one vendor id leave just the latest.
        /// </summary>
        public void UpdateLastConnectedDevice(string deviceDescription, int vendorID, bool connected = true) => Connected.Update(l =>
        {
            l.RemoveAll(d => d.VendorId == vendorID);
            if (connected)
                l.Add(new Device { Description = deviceDescription, VendorId = vendorID });
        });

        public List<string> ConnectedDevices() => Connected.Items.Select(d => d.Description).ToList();

        /// <summary>
        /// Every command is logged to Commands. The reply file is read again on each call, so each
        /// command gets the file's current text, or an empty string when the file is absent.
        /// </summary>
        public Task<string> ExecuteCommand(string cmd, UsbParameters parametr = null)
        {
            Commands.Add(cmd);
            var reply = Path.Combine(Program.DataFolder, "devices", "usb-reply.txt");
            return Task.FromResult(File.Exists(reply) ? File.ReadAllText(reply) : string.Empty);
        }
    }

    /// <summary>
    /// The working-shift marker and the positions of the shift, in devices/ of the data folder.
    /// </summary>
    public class WorkingHoursFileManager : IWorkingHoursFileManager
    {
        static readonly DeviceBook<Models.Position> positions = new DeviceBook<Models.Position>(Program.DataFolder, "working-positions");

        /// <summary>
        /// The devices folder is created on each access, so writing the marker never fails for a
        /// missing folder.
        /// </summary>
        static string marker => Path.Combine(Directory.CreateDirectory(Path.Combine(Program.DataFolder, "devices")).FullName, "isworking.txt");

        /// <summary>
        /// A null date is stored as an empty file, so a later read gives an empty string, not null.
        /// </summary>
        public void UpdateIsWorkingFile(string date) => File.WriteAllText(marker, date ?? string.Empty);

        /// <summary>
        /// Writes 14 digits: year, month, day, then hour in 24-hour form, minutes and seconds.
        /// </summary>
        public void UpdateIsWorkingFile(DateTime date) => UpdateIsWorkingFile(date.ToString("yyyyMMddHHmmss"));

        /// <summary>
        /// Null only when the marker was never written.
        /// </summary>
        public string GetIsWorkingDateValue() => File.Exists(marker) ? File.ReadAllText(marker) : null;

        public List<Models.Position> GetPositions() => positions.Items;

        public void ResetPositions() => positions.Update(l => l.Clear());

        /// <summary>
        /// Without a date, the position is stamped with the current local time in TimeFormat.
        /// </summary>
        public void AddWorkingPosition(double lat, double lon, string date = null) =>
            positions.Add(new Models.Position { Latitude = lat, Longitude = lon, Timestamp = date ?? DateTime.Now.ToString(Models.ColTypeExtensions.TimeFormat) });

        public void AddWorkingPosition(Models.Position value) => positions.Add(value);
    }
}
