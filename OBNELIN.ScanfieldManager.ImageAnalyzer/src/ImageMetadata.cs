using System.Collections.Generic;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// Describes an acquired image: its resolution, the position of its origin (in microns) and
    /// where it came from.
    /// </summary>
    public class ImageMetadata
    {
        public double DpiX { get; set; }
        public double DpiY { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public string Author { get; set; } = "";
        public string Comment { get; set; } = "";
        public string Source { get; set; } = "";
        public List<double> Temperatures { get; private set; } = new List<double>();

        public override string ToString()
        {
            return $"Dpi={DpiX}x{DpiY}, Position=({PositionX}, {PositionY}), Source='{Source}'";
        }
    }
}
