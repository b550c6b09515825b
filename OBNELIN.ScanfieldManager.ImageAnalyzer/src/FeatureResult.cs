/*
 * Carries one detected feature's measured pose in image, camera and workspace coordinates. It also
 * holds the expected workspace position that FeatureMapper fills in, and renders all of these as
 * readable text.
 */
using GlmSharp;
using System.Drawing;

namespace OBNELIN.ScanfieldManager.ImageAnalyzer
{
	public class FeatureResult
	{
		public double Orientation { get; set; }
		public double Scale { get; set; }
		public PointF ActualImagePosition { get; set; }
		public dvec2 ActualCameraPosition { get; set; }		
		public int ScannerID { get; set; }
		public dvec2 ActualWorkspacePosition { get; set; }
		public dvec2 ExpectedWorkspacePosition { get; set; }
		/// <summary>
		/// The doubled braces emit literal braces, giving text such as Image={X=1.000, Y=2.500}
		/// with three decimals.
		/// </summary>
		private string ToString(string name, PointF value) { return $"{name}={{X={value.X:F3}, Y={value.Y:F3}" + "}"; }
		private string ToString(string name, dvec2 value) { return $"{name}={{X={value.x:F3}, Y={value.y:F3}" + "}"; }
		public override string ToString()
		{
			return "Actual Pos={" + ToString("Image", ActualImagePosition) + ", " + ToString("Camera", ActualCameraPosition) + ", " + ToString("Workspace", ActualWorkspacePosition) + "}, " +
				"Expected Pos={" + ToString("Workspace", ExpectedWorkspacePosition) + "}, " +
				$"Image Orientation={Orientation}, Scale={Scale}, ScannerID={ScannerID}";
		}
	}
}
