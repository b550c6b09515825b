/*
 * Holds one candidate template match, meaning its position, orientation, scale and correlation
 * score, and formats them as a single text line.
 */
using System.Drawing;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
    internal class TemplateMatch
    {
        public PointF Position { get; set; }
        public double Orientation { get; set; }
        public double Scale { get; set; }
        public double Correlation { get; set; }

        public override string ToString()
        {
            return $"Position={Position}, Angle={Orientation}, Scale={Scale}, Correlation={Correlation}";
        }
    }
}
