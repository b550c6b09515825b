/*
 * Holds where one code was found (image pixels, camera and workspace coordinates), its orientation
 * in the image, its size in pixels and its text. ToString puts all of these on one line.
 */
using System.Drawing;


using Emgu.CV;

using GlmSharp;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    public class BarcodeResult
    {
        public PointF ActualImagePosition { get; set; }

        public dvec2 ActualCameraPosition { get; set; }

        public dvec2 ActualWorkspacePosition { get; set; }

        public double Orientation { get; set; }

        public Size PixelSize { get; set; }

        public string Text { get; set; }

        public override string ToString()
        {
            // The doubled braces print literal braces around the three positions, and the size is
            // shown as width x height.
            return string.Format(
                "Actual Pos={{Image={0}, Camera={1}, Workspace={2}}}, ", this.ActualImagePosition, this.ActualCameraPosition, this.ActualWorkspacePosition) +
                string.Format(
                "Image Orientation={0}, Size (pixels)={1}x{2}, Text='{3}'", Orientation, PixelSize.Width, PixelSize.Height, Text);
        }
    }
}
