/*
 * Value type that pairs a 2D position with an integer count, and gives it readable text.
 */
using GlmSharp;

namespace OBNELIN.ScanfieldManager.Calibration
{
	public struct PositionCount
	{
		public dvec2 Position { get; set; }
		public int Count { get; set; }

		public override string ToString()
		{
			return string.Format("Position=({0}/{1}), Count={2}", Position.x, Position.y, Count);
		}
	}
}
