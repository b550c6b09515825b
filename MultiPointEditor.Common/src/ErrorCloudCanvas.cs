/*
 * Plots the error vectors of a measurement grid as a cloud of colored dots on a WPF canvas
 * centered on two axes. CalculateSize walks the grid, thinned to every _stepSize-th row and
 * column, and stores each point's x/y error together with that grid point's distance from the
 * field center. It then sets PlotWidth so the largest absolute error reaches the canvas edge.
 * OnRender reruns that calculation on every repaint, draws the axes, and places each dot by its
 * error with a color taken from its distance. Setting Measurements, Reduced or DarkMode recomputes
 * state where needed and requests a repaint.
 */
using GlmSharp;
using OBNELIN.Marker.Corrections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MultiPointEditor.Common
{
    public class ErrorCloudCanvas : Canvas, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting Measurements through the property, not this field, also recomputes _stepSize;
        /// CalculateSize rebuilds the error list later, during rendering.
        /// </summary>
        private MeasurementTable _measurements;
        public event PropertyChangedEventHandler PropertyChanged;
        public MeasurementTable Measurements
        {
            get => _measurements;
            set
            {
                _measurements = value;
                UpdateReduction();
                InvalidateVisual();
            }
        }

        private readonly Pen _pointPen;
        private readonly Pen _ordinatePen = new Pen(Brushes.Black, 1);
        /// <summary>
        /// Color ramp with _Colors entries, indexed by a grid point's relative distance from the
        /// field center; only the brushes are used when drawing.
        /// </summary>
        private readonly Pen[] _PlotPen;
        private readonly int _Colors = 128;

        /// <summary>
        /// Dot radius in device-independent pixels, set by CalculateSize from the column count and
        /// step size.
        /// </summary>
        private double _radius = 1;
        private double _plotWidth;
        /// <summary>
        /// One entry per sampled grid point, pairing its (x, y) error with the distance of its
        /// nominal position from the field center.
        /// </summary>
        private readonly List<Tuple<dvec2, double>> _errors = new List<Tuple<dvec2, double>>();

        private bool _darkMode;
        public bool DarkMode
        {
            get => _darkMode;
            set
            {
                _darkMode = value;
                // if _darkMode = true, the Accent-Ressource-Brush will be assigned, else the "white-Brush" will be assigned. 
                Background = _darkMode ? (SolidColorBrush)FindResource("MahApps.Brushes.Accent") : Brushes.White;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Stride through rows and columns when sampling; 1 means every grid point is drawn.
        /// </summary>
        private int _stepSize = 1;
        private bool _reduced;
        public bool Reduced
        {
            get => _reduced;
            set
            {
                _reduced = value;
                // The step size is recomputed when this property or the measurements are set.
                UpdateReduction();
                InvalidateVisual();
            }
        }

        private void UpdateReduction()
        {
            // For example, a 129 x 129 table gives min(128/64, 128/64) = 2, so about 65 points per
            // axis are drawn; a 65 x 65 table still gives 1.
            if (_reduced && _measurements != null && _measurements.Rows >= 65 && _measurements.Columns >= 65)
            {
                _stepSize = Math.Min((_measurements.Rows - 1) / 64, (_measurements.Columns - 1) / 64);
            }
            else
                _stepSize = 1;
        }

        public ErrorCloudCanvas()
        {
            _pointPen = new Pen((SolidColorBrush)FindResource("MahApps.Brushes.Highlight"), 0.5);
            _pointPen.Freeze();
            _ordinatePen.Freeze();

            // The first half of the ramp raises red from 0 while green stays at 160; the second
            // half keeps red at 255 and lowers green toward 0.
            _PlotPen = new Pen[_Colors];
            double thickness = 0.5;
            for (int index = 0; index < _Colors; ++index)
            {
                Color clr = new Color { A = 255 };
                if (index < _Colors / 2)
                {
                    double red = 256.0 * index / (_Colors / 2.0);
                    clr.R = Convert.ToByte(red);
                    clr.G = 160;
                }
                else
                {
                    clr.R = 255;
                    // With 128 colors, index 64 gives green 160 and index 127 gives 160 - 160/127
                    // * 126, about 1.26, which Convert.ToByte rounds to 1.
                    double green = 160.0 - 160.0 / (_Colors - 1) * (index - _Colors / 2) * 2;
                    clr.G = Convert.ToByte(green);
                }
                Pen pen = new Pen(new SolidColorBrush(clr), thickness);
                pen.Freeze();
                _PlotPen[index] = pen;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // In the designer no measurement data exists, so only the base background is painted.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // The sample list and PlotWidth are rebuilt here on every render, so pointFunction
            // below always uses the current scale.
            CalculateSize();
            drawOrdinates(dc);

            if (Measurements == null)
                return;

            double canvasWidth = ActualWidth;
            double canvasHeight = ActualHeight;
            // Maps error space to canvas pixels, with zero at the canvas center and PlotWidth
            // spanning the full width and height; y is negated because WPF's y axis points down.
            Func<dvec2, Point> pointFunction = point =>
                new Point(
                    point.x / PlotWidth * canvasWidth + canvasWidth / 2d,
                    -point.y / PlotWidth * canvasHeight + canvasHeight / 2d);

            // Half the field diagonal is the largest possible distance of a grid point from the
            // center, so each ratio below lies between 0 and 1.
            double maxDist = (Math.Sqrt(Measurements.FieldParameter.FieldSizeX * Measurements.FieldParameter.FieldSizeX
                                        + Measurements.FieldParameter.FieldSizeY * Measurements.FieldParameter.FieldSizeY) / 2);
            foreach (var point in _errors)
            {
                // A corner point has distance equal to maxDist and gets index 127, the last color;
                // the center point gets index 0.
                int _Index = (int)((point.Item2 / maxDist) * (_Colors - 1));
                dc.DrawEllipse(_PlotPen[_Index].Brush, null, pointFunction(point.Item1), _radius, _radius);
            }
        }

        /// <summary>
        /// draws the two ordinates of the seizure curve
        /// </summary>
        private void drawOrdinates(DrawingContext dc)
        {
            // horizontal line
            dc.DrawLine(
                _ordinatePen,
                new Point(0, ActualHeight / 2),
                new Point(ActualWidth, ActualHeight / 2));

            // vertical line
            dc.DrawLine(
                _ordinatePen,
                new Point(ActualWidth / 2, 0),
                new Point(ActualWidth / 2, ActualHeight));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so PlotWidth's setter reports
        /// "PlotWidth".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public double PlotWidth
        {
            get => _plotWidth;
            set
            {
                _plotWidth = value;
                OnPropertyChanged();
            }
        }

        public void CalculateSize()
        {
            if (Measurements == null) return;
            // For example, 129 columns with step 2 give 65 / 129 * 2, about 1.01 pixels.
            _radius = 65.0 / Measurements.Columns * _stepSize;
            _errors.Clear();
            {
                double maxX = double.MinValue;
                double minX = double.MaxValue;
                double maxY = double.MinValue;
                double minY = double.MaxValue;
                for (int row = 0; row < Measurements.Rows; row += _stepSize)
                {
                    for (int column = 0; column < Measurements.Columns; column += _stepSize)
                    {
                        double valueX = Measurements.GetErrorAt(0, row, column);
                        double valueY = Measurements.GetErrorAt(1, row, column);

                        if (valueX > maxX)
                            maxX = valueX;
                        if (valueX < minX)
                            minX = valueX;
                        if (valueY > maxY)
                            maxY = valueY;
                        if (valueY < minY)
                            minY = valueY;

                        // Spreads columns evenly from -FieldSizeX/2 at column 0 to +FieldSizeX/2
                        // at the last column; rows do the same in y.
                        double posX = -Measurements.FieldParameter.FieldSizeX / 2 + column * Measurements.FieldParameter.FieldSizeX / (Measurements.Columns - 1.0);
                        double posY = -Measurements.FieldParameter.FieldSizeY / 2 + row * Measurements.FieldParameter.FieldSizeY / (Measurements.Rows - 1.0);
                        double distance = Math.Sqrt(posX * posX + posY * posY);

                        _errors.Add(new Tuple<dvec2, double>(new dvec2(valueX, valueY), distance));
                    }
                }
                // Twice the largest absolute error component, so that error sits exactly at a
                // canvas edge; errors from -3 to 5 give a PlotWidth of 10.
                PlotWidth = 2 * Math.Max(maxX, Math.Max(maxY, Math.Max(Math.Abs(minX), Math.Abs(minY))));
            }
        }
    }
}
