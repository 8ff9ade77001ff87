using System.Drawing;

namespace VelvaZo.ScreenCapture
{
    public class ScreenCaptureData
    {
        // The captured area, the rectangle taken (relative to its screen) and that screen's bounds.
        public Bitmap image;
        public Rectangle rectangle;
        public Rectangle bounds;
    }
}
