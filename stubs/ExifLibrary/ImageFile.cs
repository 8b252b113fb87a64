// Stands in for ExifLibrary (ExifLibNet): reads an image file's Exif orientation, handed on to
// MetadataExtractor. A tag the file lacks reads as a property whose Value is null.
using System.Collections.Generic;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLibrary
{
    public enum ExifTag
    {
        Orientation
    }

    public enum Orientation : ushort
    {
        TopLeft = 1,
        TopRight,
        BottomRight,
        BottomLeft,
        LeftTop,
        RightTop,
        RightBottom,
        LeftBottom
    }

    public class ExifProperty
    {
        internal ExifProperty(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class ExifPropertyCollection
    {
        internal readonly Dictionary<ExifTag, ExifProperty> Items = new Dictionary<ExifTag, ExifProperty>();

        public ExifProperty Get(ExifTag tag) => Items.TryGetValue(tag, out var p) ? p : new ExifProperty(null);
    }

    public class ImageFile
    {
        public ExifPropertyCollection Properties { get; } = new ExifPropertyCollection();

        public static ImageFile FromFile(string filename)
        {
            var file = new ImageFile();
            // Only Orientation is read, whereas ExifLibrary itself loads every tag the file has.
            var ifd0 = ImageMetadataReader.ReadMetadata(filename).OfType<ExifIfd0Directory>().FirstOrDefault();
            if (ifd0 != null && ifd0.TryGetUInt16(ExifDirectoryBase.TagOrientation, out var orientation))
                file.Properties.Items[ExifTag.Orientation] = new ExifProperty((Orientation)orientation);
            return file;
        }
    }
}
