// Stand-in for ZXing.Windows.Compatibility: the BarcodeReader for System.Drawing.Bitmap. ZXing.Net's own
// .NET Framework build already reads System.Drawing bitmaps, so this hands every member (Options,
// AutoRotate, Decode(Bitmap), ...) on to it.
namespace ZXing.Windows.Compatibility
{
    public class BarcodeReader : ZXing.BarcodeReader
    {
    }
}
