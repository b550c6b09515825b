// Stand-in for Emgu.CV (Emgu.CV.CvEnum), handing on to OpenCvSharp4: the enumerations this program uses,
// with OpenCV's own values so that they pass straight through to OpenCvSharp.
using System;

namespace Emgu.CV.CvEnum
{
    public enum DepthType { Default = -1, Cv8U = 0, Cv8S = 1, Cv16U = 2, Cv16S = 3, Cv32S = 4, Cv32F = 5, Cv64F = 6 }

    public enum ColorConversion { Bgr2Gray = 6, Rgb2Gray = 7, Gray2Bgr = 8, Gray2Rgb = 8 }

    public enum BorderType { Constant = 0, Replicate = 1, Reflect = 2, Wrap = 3, Reflect101 = 4, Default = 4 }

    [Flags]
    public enum ThresholdType { Binary = 0, BinaryInv = 1, Trunc = 2, ToZero = 3, ToZeroInv = 4, Otsu = 8, Triangle = 16 }

    public enum Inter { Nearest = 0, Linear = 1, Cubic = 2, Area = 3, Lanczos4 = 4 }

    [Flags]
    public enum Warp { Default = 0, FillOutliers = 8, InverseMap = 16 }

    public enum LineType { Filled = -1, FourConnected = 4, EightConnected = 8, AntiAlias = 16 }

    public enum ElementShape { Rectangle = 0, Cross = 1, Ellipse = 2 }

    public enum MorphOp { Erode = 0, Dilate = 1, Open = 2, Close = 3, Gradient = 4, Tophat = 5, Blackhat = 6 }

    public enum RetrType { External = 0, List = 1, Ccomp = 2, Tree = 3 }

    public enum ChainApproxMethod { ChainCode = 0, ChainApproxNone = 1, ChainApproxSimple = 2, ChainApproxTc89L1 = 3, ChainApproxTc89Kcos = 4 }

    public enum Connectivity { FourConnected = 4, EightConnected = 8 }

    [Flags]
    public enum FloodFillType { Default = 0, FixedRange = 1 << 16, MaskOnly = 1 << 17 }

    public enum NormType { Inf = 1, L1 = 2, L2 = 4, MinMax = 32 }

    public enum TemplateMatchingType { Sqdiff = 0, SqdiffNormed = 1, Ccorr = 2, CcorrNormed = 3, Ccoeff = 4, CcoeffNormed = 5 }
}

// Namespaces the program imports without using any of their types.
namespace Emgu.CV.Features2D { internal static class NamespaceAnchor { } }
namespace Emgu.CV.Flann { internal static class NamespaceAnchor { } }
