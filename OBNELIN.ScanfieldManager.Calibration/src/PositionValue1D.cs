/*
 * Value type that pairs a 2D position with one scalar value, and gives it readable text.
 */
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
	public struct PositionValue1D
	{
		public dvec2 Position { get; set; }
		public double Value { get; set; }

		public override string ToString()
		{
			return string.Format("Position=({0}/{1}), Value={2}", Position.x, Position.y, Value);
		}
	}
}
