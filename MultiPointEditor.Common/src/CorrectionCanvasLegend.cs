/*
 * Draws a vertical color-bar legend on a WPF Canvas: 256 stacked bands filled from a precomputed
 * brush table, evenly spaced value labels, and a title, all chosen by the legend type. Setting
 * LegendType rebuilds the brush table and redraws. DataScale, UpdateZRange and any size change
 * only redraw. Each draw first clears every child, so the canvas holds only what the latest draw
 * added. The constructor builds the brush table before hooking SizeChanged, so it exists before
 * any draw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MultiPointEditor.Common
{
    /// <summary>
    /// This component draw's a legend of colors and valve along with it
    /// </summary>
    public class CorrectionCanvasLegend : Canvas
    {
        private LegendType _legendType = LegendType.FieldCorrection;
        private Brush[] _legendBrush;

        public LegendType LegendType
        {
            get
            {
                return _legendType;
            }

            set
            {
                _legendType = value;
                RefreshCanvas();
            }
        }
        private const int _colors = 256;        // color bmp size
        private const double _height = 716.8;   // in pixel
        public Brush LabelBrush { get; private set; } = Brushes.White;

        private double _zMin = -524288d;
        private double _zMax = 524287d;

        private readonly double _defaultWidth = 100;

        private double _dataScale = 1.0;
        /// <summary>
        /// Above 0.01 the field labels are floored, otherwise rounded. For example, scale 0.001
        /// turns -524288 into -524.288, which becomes -524 rather than the floored -525.
        /// </summary>
        public double DataScale { get => _dataScale; set { _dataScale = value; _convertToInt = DataScale > 0.01 ? Math.Floor : (Func<double, double>)Math.Round; DrawLegend(); } }

        private Func<double, double> _convertToInt = Math.Floor;

        public CorrectionCanvasLegend()
        {
            Width = _defaultWidth;
            Background = (Brush)Application.Current.FindResource("MahApps.Brushes.Accent2");
            GenerateBrush();
            SizeChanged += (_, _) => DrawLegend();
        }

        private void RefreshCanvas()
        {
            // The power legend uses a narrower canvas, and its labels are drawn from a different
            // table.
            Width = LegendType == LegendType.PowerCorrection ? 55 : _defaultWidth;
            GenerateBrush();
            DrawLegend();
        }

        private void DrawLegend()
        {
            Children.Clear();
            // drawing legend
            int espace = LegendType == LegendType.PowerCorrection ? 9 : 11;
            // Before layout ActualHeight is 0, so the fixed 716.8 is used. The 70 subtracted
            // covers the 35 bottom offset and room for the title. For example, height 800 gives
            // 730 / 256 ≈ 2.85 per band.
            double heightRaw = ActualHeight > 70 ? ActualHeight - 70 : _height;
            double height1 = heightRaw / _colors;
            for (int i = 0; i < _colors; i++)
            {
                Rectangle r = new Rectangle();
                SetLeft(r, 5);
                SetBottom(r, i * height1 + 35);
                r.Fill = _legendBrush[i];
                r.Width = 25;
                // The extra pixel overlaps neighbouring bands so fractional heights leave no gaps.
                r.Height = height1 + 1;
                r.StrokeThickness = 0;
                Children.Add(r);
            }
            double rangez = _zMax - _zMin;

            for (int i = 0; i < espace; i++)
            {
                Label tb = new Label
                {
                    Foreground = LabelBrush
                };

                switch (LegendType)
                {
                    case LegendType.FieldCorrection:
                        {
                            // Labels step evenly from _zMin to _zMax. With the default range and
                            // 11 labels the step is 104857.5, so label 1 is -419430.5, floored to
                            // -419431 at scale 1.
                            tb.Content = _convertToInt((_zMin + rangez / (espace - 1) * i) * DataScale);
                            break;
                        }

                    case LegendType.PowerCorrection:
                        {
                            // Nine labels run from 0 to 4 in steps of 0.5, multiplied by
                            // DataScale.
                            tb.Content = 0 + i * 4.0 / (espace - 1) * DataScale;
                            break;
                        }

                    case LegendType.ErrorCloud:
                        {
                            // Eleven labels give 0 %, 10 %, … 100 %.
                            tb.Content = $"{100.0 * i / (espace - 1)} %";
                            break;
                        }
                }

                SetLeft(tb, 32);
                // The 0.99 factor keeps the top label slightly inside the bar's height.
                SetBottom(tb, i * heightRaw / (espace - 1) * 0.99 + 25);
                Children.Add(tb);
            }

            Label tbTitle = new Label
            {
                Foreground = LabelBrush
            };
            SetLeft(tbTitle, 2);
            SetTop(tbTitle, 5);
            switch (LegendType)
            {
                case LegendType.FieldCorrection:
                    {
                        tbTitle.Content = "Z Value";
                        break;
                    }

                case LegendType.PowerCorrection:
                    {
                        tbTitle.Content = "Factor";
                        break;
                    }

                case LegendType.ErrorCloud:
                    {
                        tbTitle.Content = "Radius";
                        break;
                    }
            }

            Children.Add(tbTitle);
        }

        private void GenerateBrush()
        {
            _legendBrush = new Brush[_colors];

            for (int i = 0; i < _colors; i++)
            {
                Color c1 = new Color
                {
                    A = 255
                };

                // In power mode the first quarter (0–63) fades blue from 255 to about 4 at a
                // constant green of 160. For example, i = 63 gives 255 − 251.0 ≈ 4.
                if (i < _colors / 4 && LegendType == LegendType.PowerCorrection)
                {
                    double b = 255 - 255 * ((double)i / 64);
                    c1.B = Convert.ToByte(b);
                    c1.G = 160;
                }
                else if (i < _colors / 2)
                {
                    // In power mode the divisor is 0.25, so red = (i − 64) × 4 (0 at 64, 252 at
                    // 127). Otherwise red = 2i, reaching 254 at 127.
                    double r = LegendType == LegendType.PowerCorrection ? (i - 64) / (1 - (1.0 / 4) - (1.0 / 2)) : i * 2;
                    c1.R = Convert.ToByte(r);
                    c1.G = 160;
                }
                else
                {
                    c1.R = 255;
                    // The upper half keeps red at 255 while green falls from 160 at i = 128 to
                    // about 0.63 at i = 255. Convert.ToByte rounds that to 1.
                    double g = 160 - 160.0 / 255 * (i - _colors / 2) * 2;
                    c1.G = Convert.ToByte(g);
                }

                Brush c2 = new SolidColorBrush(c1);
                // A frozen brush is immutable, so the one table can fill the bands on every
                // redraw.
                c2.Freeze();
                _legendBrush[i] = c2;
            }
        }

        /// <summary>
        /// Only the field-correction labels read this range. Band colors stay unchanged.
        /// </summary>
        internal void UpdateZRange(Tuple<double, double> range)
        {
            _zMin = range.Item1;
            _zMax = range.Item2;
            DrawLegend();
        }
    }
}
