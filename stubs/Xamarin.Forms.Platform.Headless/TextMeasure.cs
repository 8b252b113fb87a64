// Stands in for the platform's text layout: every character is one fixed width (0.6 of the font
// size), a line is 1.2 font sizes high, and text wraps at the width it is given.
using System;
using System.Linq;

namespace Xamarin.Forms.Platform.Headless
{
    public static class TextMeasure
    {
        public static double CharWidth(double fontSize) => fontSize * 0.6;

        public static double LineHeight(double fontSize) => fontSize * 1.2;

        /// <summary>
        /// Width of the longest line, unwrapped.
        /// </summary>
        public static double Width(string text, double fontSize) =>
            (text ?? "").Split('\n').Max(l => l.Length) * CharWidth(fontSize);

        public static int LineCount(string text, double fontSize, double width)
        {
            int perLine = double.IsInfinity(width) || width <= 0 ? int.MaxValue : Math.Max(1, (int)(width / CharWidth(fontSize)));
            return (text ?? "").Split('\n').Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
        }

        public static Size Measure(string text, double fontSize, double width)
        {
            var w = Width(text, fontSize);
            return new Size(double.IsInfinity(width) || width <= 0 ? w : Math.Min(w, width), LineCount(text, fontSize, width) * LineHeight(fontSize));
        }
    }
}
