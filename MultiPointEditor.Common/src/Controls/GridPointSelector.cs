using OBNELIN.SPICE3;
using System.Windows.Controls;

namespace MultiPointEditor.Common.Controls
{
    /// <summary>
    /// Picks a number of grid points: the usual 2^n + 1 counts, or any count typed in.
    /// </summary>
    public class GridPointSelector : ComboBox
    {
        private static readonly int[] _pointCounts = { 1, 2, 3, 5, 9, 17, 33, 65, 129, 257 };

        public GridPointSelector()
        {
            IsEditable = true;
            foreach (var count in _pointCounts)
                Items.Add(count.ToString());
            PointCount = 3;
        }

        /// <summary>
        /// The chosen count; text that is not a whole number counts as 1.
        /// </summary>
        public int PointCount
        {
            get => int.TryParse(Text, out var count) && count > 0 ? count : 1;
            set => Text = value.ToString();
        }

        public LAYERS GetLayers() => Text.ToLayer();
    }
}
