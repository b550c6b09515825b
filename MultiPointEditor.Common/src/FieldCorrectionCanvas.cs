/*
 * Draws a FieldCorrection on a WPF canvas: a background rectangle centred on the origin, the
 * nominal grid lines, and the correction's point mesh joined along rows and along columns. Each
 * mesh segment takes a colour from a 256-pen palette chosen by the value of axis AxisColorIndex.
 * The colour range is either the fixed range -524288..524287 or, with MaxContrast, that axis's
 * measured min and max. Setting FieldCorrection recomputes the step size, the per-axis ranges, the
 * fitting render transform and both pen sets, then invalidates the visual. Reduced thins large
 * tables to every _stepSize-th row and column.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OBNELIN.Marker.Configuration;
using OBNELIN.Marker.Corrections;
using static OBNELIN.Marker.Corrections.FieldCorrection;

namespace MultiPointEditor.Common
{
    public class FieldCorrectionCanvas : Canvas
    {
        private FieldCorrection _FieldCorrection;
        /// <summary>
        /// OnRender draws only while this is false, and the setters that rebuild pens clear it.
        /// </summary>
        private bool _isValid;
        
        private Color _gridColor;
        private Pen _gridPen;

        private Color _plotColor;
        private Pen[] _plotPen;

        /// <summary>
        /// Palette size. OnRender clamps colour indices to 0..255.
        /// </summary>
        private const int _colors = 256;

        public FieldCorrection FieldCorrection
        {
            get => _FieldCorrection; set
            {
                _FieldCorrection = value;
                UpdateFieldCorrection();
            }
        }

        public Color GridColor
        {
            get => _gridColor;
            set
            {
                _gridColor = value;
                // Width scales with FieldSizeX and inversely with Rows. Example: FieldSizeX 100000
                // and 65 rows give a width of 200.
                _gridPen = new Pen(new SolidColorBrush(value), 200 * ((FieldCorrection == null) ? 1 : (FieldCorrection.FieldSizeX / 100000d) * 65d / FieldCorrection.Rows));
                _gridPen.Freeze();
                _isValid = false;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Where MaxContrast reads the ranges, _zmin and _zmax are indexed at AxisColorIndex - 2,
        /// so the value must be at least 2 there.
        /// </summary>
        private int _axisColorIndex = 2;

        public int AxisColorIndex
        {
            get => _axisColorIndex;
            set
            {
                _axisColorIndex = value;
                InvokeZRangeChanged();
                InvalidateVisual();
            }
        }

        public bool DarkMode
        {
            get => _darkMode;
            set
            {
                _darkMode = value;
                // Assigning GridColor rebuilds the grid pen and clears _isValid. The accent brush
                // must be findable as a resource from this element.
                if (_darkMode)
                {
                    Background = (SolidColorBrush)this.FindResource("MahApps.Brushes.Accent");
                    GridColor = Color.FromRgb(80, 80, 80);
                }
                else
                {
                    Background = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
                    GridColor = Color.FromArgb(255, 255, 255, 255);
                }
                InvalidateVisual();
            }
        }

        public bool MaxContrast
        {
            get => _maxContrast;
            set
            {
                _maxContrast = value;
                InvokeZRangeChanged();
                InvalidateVisual();
            }
        }

        public bool Reduced
        {
            get => _reduced;
            set
            {
                _reduced = value;
                UpdateReduction();
                InvalidateVisual();
            }
        }

        public Color PlotColor
        {
            get => _plotColor;
            set
            {
                _plotColor = value;
                UpdatePlotColor();
            }
        }

        public Action<Tuple<double, double>> ZRangeChanged { get; set; }


        private double[] _zmin;
        private double[] _zmax;

        private bool _maxContrast;
        public int _stepSize=1;
        private bool _reduced;
        private bool _darkMode;

        private void InvokeZRangeChanged()
        {
            // Reports the colour range: with MaxContrast, the measured min and max of the
            // colouring axis; otherwise the fixed range that OnRender also uses.
            ZRangeChanged?.Invoke(Tuple.Create(_maxContrast && _zmin != null ? _zmin[AxisColorIndex - 2] : -524288d, _maxContrast && _zmax != null ? _zmax[AxisColorIndex - 2] : 524287d));
        }

        private void UpdateReduction()
        {
            var oldStepSize = _stepSize;
            // Thinning starts only when Reduced is set and both dimensions have at least 65
            // points. Example: 257 rows and 129 columns give min(256/64, 128/64) = 2, so every
            // second row and column is drawn.
            if (!_reduced || _FieldCorrection == null || _FieldCorrection.Rows < 65 || _FieldCorrection.Columns < 65) _stepSize = 1;
            else _stepSize = Math.Min((_FieldCorrection.Rows-1) / 64, (_FieldCorrection.Columns-1) / 64);
            // Plot pen width depends on the step size, so the pens are rebuilt only when the step
            // changes.
            if (oldStepSize != _stepSize) UpdatePlotColor();
        }

        private void UpdateFieldCorrection()
        {
            // Runs first so the pens built at the end use the step size for the new correction.
            UpdateReduction();

            _isValid = false;
            if (_FieldCorrection == null)
            {
                _zmin = null;
                _zmax = null;
                InvalidateVisual();
                return;
            }

            // One range per axis from index 2 up, seeded with MaxValue and MinValue so that the
            // first point replaces them.
            _zmin = new double[_FieldCorrection.Axes - 2];
            _zmax = new double[_FieldCorrection.Axes - 2];
            for (int i = 0; i < _zmin.Length; i++)
            {
                _zmin[i] = double.MaxValue;
                _zmax[i] = double.MinValue;
            }

            for (int row = 0; row < _FieldCorrection.Rows; row++)
            {
                for (int column = 0; column < _FieldCorrection.Columns; column++)
                {
                    for (int axis = 2; axis < _FieldCorrection.Axes; axis++)
                    {
                        _zmin[axis - 2] = Math.Min(_zmin[axis - 2], _FieldCorrection[axis, row, column]);
                        _zmax[axis - 2] = Math.Max(_zmax[axis - 2], _FieldCorrection[axis, row, column]);
                    }
                }
            }

            InvokeZRangeChanged();

            InvalidateVisual();

            // Scales the field to fit the parent's size minus the margins, keeping the aspect
            // ratio. Y is negated so positive Y points up, and scaling is centred on the middle of
            // that area.
            var parent = ((FrameworkElement)Parent);

            if (parent != null)
            {
                var actualWidth = parent.Width - Margin.Right - Margin.Left;
                var actualHeight = parent.Height - Margin.Top - Margin.Bottom;
                var ratioX = actualWidth / _FieldCorrection.FieldSizeX;
                var ratioY = actualHeight / _FieldCorrection.FieldSizeY;
                var ratio = Math.Min(ratioX, ratioY);
                RenderTransform = new ScaleTransform(ratio, -ratio, 0.5 * actualWidth, 0.5 * actualHeight);
            }
            // Reassigning the current colours rebuilds both pen sets, with widths based on the new
            // field size and grid counts.
            GridColor = _gridColor;
            PlotColor = _plotColor;
        }

        private void UpdatePlotColor()
        {
            _plotPen = new Pen[_colors];
            // Example: FieldSizeX 100000, 65×65 points and step 1 give 200 × 90 / 65 ≈ 277. A
            // larger step widens the pen in proportion.
            double penSize = 200 * ((FieldCorrection == null) ? 1 : (FieldCorrection.FieldSizeX / 100000d) * 90d / System.Math.Max(FieldCorrection.Columns, FieldCorrection.Rows) * _stepSize);
            for (int i = 0; i < _colors; i++)
            {
                var color = new Color() { A = 255 };
                // The lower half runs from (0,160,0) towards (254,160,0) by raising red. The upper
                // half keeps red at 255 and lowers green from 160 at index 128 to about 1 at index
                // 255.
                if (i < 128)
                {
                    double x = i * 2;
                    color.R = Convert.ToByte(x);
                    color.G = 160;
                }
                else
                {
                    color.R = 255;
                    double x = 160.0 - 160.0 / 255.0 * (i - 128) * 2;
                    color.G = Convert.ToByte(x);
                }
                var pen = new Pen(new SolidColorBrush(color), penSize);
                pen.Freeze();
                _plotPen[i] = pen;
            }
            _isValid = false;
            InvalidateVisual();

        }
        protected override void OnRender(DrawingContext dc)
        {
            // Nothing is drawn without a correction. Coordinates are field units centred on zero,
            // mapped to the screen by the RenderTransform.
            if (_FieldCorrection == null || _isValid) return;

            dc.DrawRectangle(Background, null, new Rect(-0.5 * FieldCorrection.FieldSizeX, -0.5 * _FieldCorrection.FieldSizeY, _FieldCorrection.FieldSizeX, _FieldCorrection.FieldSizeY));

            // Draw Grid
            var point1 = new Point();
            var point2 = new Point();

            for (int row = 0; row < _FieldCorrection.Rows; row+=_stepSize)
            {
                // Each nominal row line runs from the position of column 0 to its mirror about x =
                // 0. The column lines below mirror y in the same way.
                double[] position = _FieldCorrection.ToPosition(row, 0);
                double y = position[1];
                point1.X = position[0];
                point2.X = -point1.X;
                point2.Y = y;
                point1.Y = y;
                dc.DrawLine(_gridPen, point1, point2);
            }

            for (int column = 0; column < _FieldCorrection.Columns; column+=_stepSize)
            {
                double[] position = _FieldCorrection.ToPosition(0, column);
                double x = position[0];
                point2.X = x;
                point1.X = x;
                point1.Y = position[1];
                point2.Y = -point1.Y;
                dc.DrawLine(_gridPen, point1, point2);
            }

            // Draw plot
            double normX = _FieldCorrection.FieldSizeX / 1048576d;
            double normY = _FieldCorrection.FieldSizeY / 1048576d;

            // diff is at least 1, so a flat axis under MaxContrast does not divide by zero.
            double min = MaxContrast ? _zmin[AxisColorIndex - 2] : -524288d;
            double diff = MaxContrast ? Math.Max(1, _zmax[AxisColorIndex - 2] - min) : 1048575d;

            for (int row = 0; row < _FieldCorrection.Rows; row+=_stepSize)
            {
                for (int column = 0; column < _FieldCorrection.Columns; column+=_stepSize)
                {
                    // point2 carries the previous point. At column 0 it holds the end of the
                    // previous row, so no segment is drawn there. Each segment takes the colour of
                    // its end point. Example: without MaxContrast, a value of 0 gives (0 + 524288)
                    // / 1048575 × 255 ≈ 127.5, which rounds to index 128.
                    point1.X = point2.X; point1.Y = point2.Y;
                    double[] value = _FieldCorrection[row, column];
                    point2.X = value[0] * normX;
                    point2.Y = value[1] * normY;
                    if (column != 0)
                    {
                        int colorIndex = Math.Min(255, Convert.ToInt32(Math.Max(0, value[AxisColorIndex] - min) / diff * 255d));
                        dc.DrawLine(_plotPen[colorIndex], point1, point2);
                    }
                }
            }

            // The second pass joins the same points down each column, coloured the same way.
            for (int column = 0; column < _FieldCorrection.Columns; column+=_stepSize)
            {
                for (int row = 0; row < _FieldCorrection.Rows; row+=_stepSize)
                {
                    point1.X = point2.X; point1.Y = point2.Y;
                    double[] value = _FieldCorrection[row, column];
                    point2.X = value[0] * normX;
                    point2.Y = value[1] * normY;
                    if (row != 0)
                    {
                        int colorIndex = Math.Min(255, Convert.ToInt32(Math.Max(0, value[AxisColorIndex] - min) / diff * 255d));
                        dc.DrawLine(_plotPen[colorIndex], point1, point2);
                    }
                }
            }
        }
    }
}
