using System.IO;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// Writes debug images, creating their directory; the format follows the file extension. With
    /// normalize the values are stretched to 0..255 first.
    /// </summary>
    public static class DebugImageCreator
    {
        /// <summary>
        /// Saves a template given as [x, y] values.
        /// </summary>
        public static void Save(string fileName, float[,] template, bool normalize)
        {
            int width = template.GetLength(0);
            int height = template.GetLength(1);
            using (Mat mat = new Mat(height, width, DepthType.Cv32F, 1))
            {
                mat.SetTo(Enumerable.Range(0, height).SelectMany(y => Enumerable.Range(0, width).Select(x => template[x, y])).ToArray());
                Save(fileName, mat, normalize);
            }
        }

        public static void Save(string fileName, Mat image, bool normalize = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            if (!normalize)
            {
                CvInvoke.Imwrite(fileName, image);
                return;
            }

            using (Mat scaled = new Mat())
            {
                CvInvoke.Normalize(image, scaled, 0, 255, NormType.MinMax, DepthType.Cv8U);
                CvInvoke.Imwrite(fileName, scaled);
            }
        }
    }
}
