// Stands in for Syncfusion's SfImageEditor (Xamarin.Forms): draws nothing; it loads the image file
// that Source names and raises ImageLoaded, turns it a quarter clockwise on each Rotate, and on Save
// (the header's Save item) hands the image to ImageSaving, then writes it to a temporary file and
// raises ImageSaved with that file. The image work is handed on to SixLabors.ImageSharp.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.Processing;
using Xamarin.Forms;
using Image = SixLabors.ImageSharp.Image;

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source),
            typeof(ImageSource), typeof(SfImageEditor), null,
            propertyChanged: (b, o, n) => ((SfImageEditor)b).load());

        Image image;
        IImageFormat format;

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();

        public event EventHandler<ImageLoadedEventArgs> ImageLoaded;

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        void load()
        {
            image?.Dispose();
            image = null;
            var file = (Source as FileImageSource)?.File;
            if (!File.Exists(file))
                return;
            image = Image.Load(file, out format);
            ImageLoaded?.Invoke(this, new ImageLoadedEventArgs());
        }

        public void Rotate() => image?.Mutate(x => x.Rotate(RotateMode.Rotate90));

        /// <summary>
        /// The saved image is upright as shown, so it carries no Exif orientation.
        /// </summary>
        public void Save()
        {
            if (image == null)
                return;
            image.Metadata.ExifProfile?.RemoveValue(ExifTag.Orientation);
            var stream = new MemoryStream();
            image.Save(stream, format);
            stream.Position = 0;
            var saving = new ImageSavingEventArgs(stream);
            ImageSaving?.Invoke(this, saving);
            if (saving.Cancel)
                return;
            var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + format.FileExtensions.First());
            File.WriteAllBytes(location, stream.ToArray());
            ImageSaved?.Invoke(this, new ImageSavedEventArgs(location));
        }
    }

    public class ToolbarSettings
    {
        /// <summary>
        /// The editor's header items, found by the app through their built-in text.
        /// </summary>
        public ObservableCollection<ToolbarItem> ToolbarItems { get; } = new ObservableCollection<ToolbarItem>
        {
            new HeaderToolbarItem { Text = "Save" },
            new HeaderToolbarItem { Text = "Reset" }
        };
    }

    public class ToolbarItem
    {
        public string Text { get; set; }
    }

    public class HeaderToolbarItem : ToolbarItem
    {
    }

    public class ImageLoadedEventArgs : EventArgs
    {
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        public bool Cancel { get; set; }

        public Stream Stream { get; }
    }

    public class ImageSavedEventArgs : EventArgs
    {
        public ImageSavedEventArgs(string location)
        {
            Location = location;
        }

        public string Location { get; }
    }
}
