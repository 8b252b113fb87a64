using Point = Xamarin.Forms.Point;

namespace Plugin.CortexDecoderUnifiedXF
{
    public static class Utils
    {
        /// <summary>
        /// Whether (x, y) lies inside the polygon: a ray to the right crosses its edges an odd number
        /// of times. A closing point that repeats the first adds an empty edge, which crosses nothing.
        /// </summary>
        public static bool checkPointInPolygon(Point[] polygon, int x, int y)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                if ((polygon[i].Y > y) != (polygon[j].Y > y) &&
                    x < (polygon[j].X - polygon[i].X) * (y - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) + polygon[i].X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
