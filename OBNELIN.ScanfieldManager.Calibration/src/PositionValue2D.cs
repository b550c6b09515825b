/*
 * Value type that pairs a 2D position with a 2D vector value, and formats both as text.
 */
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
	public struct PositionValue2D
	{
		public dvec2 Position { get; set; }
		public dvec2 Value { get; set; }

		public override string ToString()
		{
			return string.Format("Position=({0}/{1}), Value=({2}/{3})", Position.x, Position.y, Value.x, Value.y);
		}
	}
}
