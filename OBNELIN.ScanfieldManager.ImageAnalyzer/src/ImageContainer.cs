using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace OBNELIN.ScanfieldManager
{
    /// <summary>
    /// One acquired image with the calibration of the device that took it and its metadata. With
    /// saveImage the bitmap is also written as a PNG into the log directory.
    /// </summary>
    public class ImageContainer
    {
        public Bitmap Bitmap { get; private set; }
        public DeviceCalibration DeviceCalibration { get; private set; }
        public ImageMetadata Metadata { get; private set; }
        public string FileName { get; private set; }

        public ImageContainer(Bitmap bitmap, DeviceCalibration deviceCalibration, ImageMetadata metadata, bool saveImage)
        {
            Bitmap = bitmap;
            DeviceCalibration = deviceCalibration;
            Metadata = metadata;

            if (saveImage)
            {
                FileName = Path.Combine(SystemIO.Instance.LogDirectory, $"Image_{DateTime.Now:yyyyMMdd_HHmmss_fff}.png");
                Bitmap.Save(FileName, ImageFormat.Png);
            }
        }

        public override string ToString()
        {
            return $"{Bitmap.Width}x{Bitmap.Height} pixels, {Metadata}" + (FileName == null ? "" : $", saved as '{FileName}'");
        }
    }
}
