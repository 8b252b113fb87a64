// Stands in for Syncfusion.Drawing: the point, size and rectangle types of Syncfusion's PDF library.
using System;

namespace Syncfusion.Drawing
{
    public struct PointF : IEquatable<PointF>
    {
        public static readonly PointF Empty = new PointF();

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public static bool operator ==(PointF a, PointF b) => a.X == b.X && a.Y == b.Y;

        public static bool operator !=(PointF a, PointF b) => !(a == b);

        public bool Equals(PointF other) => this == other;

        public override bool Equals(object obj) => obj is PointF p && this == p;

        public override int GetHashCode() => X.GetHashCode() * 31 + Y.GetHashCode();
    }

    public struct SizeF
    {
        public static readonly SizeF Empty = new SizeF();

        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }
    }

    public struct RectangleF
    {
        public RectangleF(PointF location, SizeF size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public float Left => X;

        public float Bottom => Y + Height;
    }
}
