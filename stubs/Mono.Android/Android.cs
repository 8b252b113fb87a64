// Stands in for the Android framework types (Mono.Android) that the decoder binding and the scanner
// plug-in use. There is no screen or camera: views keep their state and draw nothing.
using System.Collections.Generic;
using System.Globalization;
using Android.Views;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string WindowService = "window";

        readonly WindowManager windowManager = new WindowManager();

        /// <summary>
        /// Only the window service is served, and every other name gives null, even those the
        /// Android Context serves.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == WindowService ? windowManager : null;
    }
}

namespace Android.App
{
    public class Application : Content.Context
    {
        public static Content.Context Context { get; } = new Application();
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Content.Context context) { }

        protected virtual void OnDraw(Graphics.Canvas canvas) { }

        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    public interface IWindowManager : Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The device's display; the platform head may turn it.</summary>
    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get; set; }
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3,
    }

    public enum MotionEventActions
    {
        Down = 0,
    }

    public class MotionEvent : Java.Lang.Object
    {
        float x, y;

        public MotionEventActions Action { get; private set; }

        /// <summary>
        /// The down time, event time and meta state are dropped here, while Android keeps them on
        /// the event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { Action = action, x = x, y = y };

        public float GetX() => x;

        public float GetY() => y;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        Color(int argb) { this.argb = argb; }

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            // Only the hex forms are parsed here, while Android also takes color names such as
            // "red" and throws IllegalArgumentException for an unknown string.
            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            return new Color((int)(colorString.Length == 7 ? value | 0xFF000000 : value));
        }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Stroke }

        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public Style PaintStyle { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;
    }

    public class Path : Java.Lang.Object
    {
        public List<(float X, float Y)> Points { get; } = new List<(float X, float Y)>();

        public void MoveTo(float x, float y) => Points.Add((x, y));

        public void LineTo(float x, float y) => Points.Add((x, y));
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>There is no surface: nothing is drawn.</summary>
        public void DrawPath(Path path, Paint paint) { }
    }

    public class Bitmap : Java.Lang.Object { }

    public class Rect : Java.Lang.Object { }

    public class RectF : Java.Lang.Object { }
}

namespace Android.Hardware
{
    public class Camera : Java.Lang.Object
    {
        public class Size : Java.Lang.Object { }
    }
}

namespace Android.Util
{
    public class Size : Java.Lang.Object { }
}
