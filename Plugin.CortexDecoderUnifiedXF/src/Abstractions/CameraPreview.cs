using Xamarin.Forms;

namespace Plugin.CortexDecoderUnifiedXF.Abstractions
{
    /// <summary>
    /// The camera picture of the decoder; a platform renderer shows it with the crosshair set here.
    /// </summary>
    public class CameraPreview : View
    {
        public CameraOptions Camera { get; set; }

        public bool CrosshairVisible { get; private set; }
        public Color CrosshairColor { get; private set; }
        public float CrosshairSize { get; private set; }
        public float CrosshairLineWidth { get; private set; }

        public void DisplayCrosshair(bool show, Color color, float size, float lineWidth)
        {
            CrosshairVisible = show;
            CrosshairColor = color;
            CrosshairSize = size;
            CrosshairLineWidth = lineWidth;
        }
    }
}
