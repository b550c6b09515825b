/*
 * Draws a measurement grid as an error-vector plot. Each grid point gets a dot at its nominal
 * position and a green dot at its measured position, plus a red arrow from the measured point
 * through the nominal one, with the error magnified by Scale. The Measurements, Reduced, Zoom,
 * Scale and DarkMode setters each trigger a redraw. Measurements and Reduced also recompute the
 * step used to thin dense grids before OnRender walks the rows and columns. OnRender maps field
 * coordinates onto a square viewport so the field plus a border fits the smaller of the actual
 * width and height, with y pointing up.
 */
using GlmSharp;
using OBNELIN.Marker.Corrections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MultiPointEditor.Common
{
    public class ErrorVectorCanvas : Canvas
    {
        private MeasurementTable _measurements;
        private double _scale = 1.0;
        private double _zoom = 1.0;
        private const double _originalRadius = 200;
        private const double _minimumRadius = 10;
        private const double _maximumArrowSize = 400;
        /// <summary>
        /// Grid index increment used by both loops in OnRender and as a multiplier on the dot
        /// radius; 1 means every point is drawn.
        /// </summary>
        private int _stepSize = 1;

        public MeasurementTable Measurements
        {
            get { return _measurements; }
            set
            {
                _measurements = value;
                UpdateReduction();
                InvalidateVisual();
            }
        }

        public double Zoom
        {
            get => _zoom;
            set { _zoom = value; InvalidateVisual(); }
        }

        public double Scale
        {
            get => _scale;
            set { _scale = value; InvalidateVisual(); }
        }

        private bool _darkMode = false;
        public bool DarkMode
        {
            get => _darkMode;
            set
            {
                _darkMode = value;
                // Dark mode paints the accent brush as background and switches grid dots to
                // DodgerBlue; light mode uses white with plain blue dots.
                Background = _darkMode ? (SolidColorBrush)FindResource("MahApps.Brushes.Accent") : Brushes.White;
                InvalidateVisual();
            }
        }

        public ErrorVectorCanvas()
        {
            this.Width = PreferredWidth;
            this.Height = PreferredHeight;
            // Frozen so the single pen shared by every arrowhead outline is immutable while
            // rendering.
            _arrowPen = new Pen((SolidColorBrush)FindResource("MahApps.Brushes.Highlight"), 0.5);
            _arrowPen.Freeze();
            Background = (SolidColorBrush)FindResource("MahApps.Brushes.Accent");
        }

        public static readonly double PreferredWidth = 730;
        public static readonly double PreferredHeight = 730;
        /// <summary>
        /// Border, in field units, added on each side of the field when the window mapping is built
        /// in OnRender.
        /// </summary>
        public static readonly double DistanceToBorder = 50;

        /// <summary>
        /// Window-to-viewport mapping, recomputed at the start of every render; window values are
        /// in field units, viewport values in device-independent pixels.
        /// </summary>
        private double viewportOrgX;
        private double viewportOrgY;
        private double viewportWidth;
        private double viewportHeight;
        private double windowOrgX;
        private double windowOrgY;
        private double windowWidth;
        private double windowHeight;
        private readonly Pen _arrowPen;
        private bool _reduced = false;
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

        /// <summary>
        /// Drawing is thinned only when both dimensions reach 65, keeping roughly 65 points per
        /// axis. For example, 257 rows and 129 columns give min(256/64, 128/64) = 2, so every
        /// second point is drawn. Without measurements nothing is thinned.
        /// </summary>
        private void UpdateReduction()
        {
            if (!_reduced || _measurements == null || _measurements.Rows < 65 || _measurements.Columns < 65)
                _stepSize = 1;
            else
                _stepSize = Math.Min((_measurements.Rows - 1) / 64, (_measurements.Columns - 1) / 64);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (Measurements == null)
                return;

            // Nothing is drawn while the control is hosted by a designer.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            double size = ActualWidth;
            double height = ActualHeight;
            // Using the smaller side keeps the plot square, so x and y share one scale and vectors
            // are not distorted.
            double minSize = Math.Min(size, height);

            viewportOrgX = 0;
            viewportOrgY = 0;
            viewportWidth = minSize;
            viewportHeight = minSize;
            // The window's top-left corner is (-FieldSizeX/2 - border, FieldSizeY/2 + border) and
            // its height is negative, which flips the y axis so field y increases upward on
            // screen.
            windowOrgX = -Measurements.FieldParameter.FieldSizeX / 2 - DistanceToBorder;
            windowOrgY = Measurements.FieldParameter.FieldSizeY / 2 + DistanceToBorder;
            windowWidth = Measurements.FieldParameter.FieldSizeX + 2 * DistanceToBorder;
            windowHeight = -(Measurements.FieldParameter.FieldSizeY + 2 * DistanceToBorder);

            // Pushed in this order, a field point is first shifted by -windowOrg, then scaled,
            // then shifted by the viewport origin; with FieldSizeX 1000 and border 50 the window
            // is 1100 wide and x = -550 lands at pixel 0.
            dc.PushTransform(new TranslateTransform(viewportOrgX, viewportOrgY));
            dc.PushTransform(new ScaleTransform(viewportWidth / windowWidth, viewportHeight / windowHeight));
            dc.PushTransform(new TranslateTransform(-windowOrgX, -windowOrgY));

            // Dot radius in field units shrinks as the grid gets denser and grows with the
            // thinning step; FieldSizeX 160000 with 65 columns at step 1 gives 1 * 200 * 65 / 65 =
            // 200.
            double radius = (Measurements.FieldParameter.FieldSizeX / 2) / 80000 * _originalRadius * 65 / Measurements.Columns * _stepSize;
            double minRadius = (Measurements.FieldParameter.FieldSizeX / 2) / 80000 * _minimumRadius;
            // Zoom divides the radius, but minRadius (10 in the example above) keeps dots from
            // vanishing: at Zoom 40 the computed 5 is raised to 10.
            double rMax = Math.Max(radius * 1.0 / Zoom, minRadius);

            // Spacing spreads SubFieldSizeX over Columns - 1 gaps, so column 0 sits at
            // -SubFieldSizeX/2 and the last column at +SubFieldSizeX/2, centring the grid on the
            // origin.
            double dx = Measurements.FieldParameter.SubFieldSizeX / (Measurements.Columns - 1.0);
            double dy = Measurements.FieldParameter.SubFieldSizeY / (Measurements.Rows - 1.0);

            double m = _scale - 1;

            System.Windows.Point pN = new System.Windows.Point();
            System.Windows.Point pS = new System.Windows.Point();
            System.Windows.Point pM = new System.Windows.Point();
            System.Windows.Point pL = new System.Windows.Point();
            System.Windows.Point pR = new System.Windows.Point();

            // Values are indexed [component, magnification, layer, row, column]; components 0 and
            // 1 are read as the x and y of the measured position.
            var values = Measurements.GetValues3D();

            var gridColor = DarkMode ? Brushes.DodgerBlue : Brushes.Blue;
            for (int y = 0; y < Measurements.Rows; y += _stepSize)
            {
                for (int x = 0; x < Measurements.Columns; x += _stepSize)
                {
                    dvec2 p = new dvec2(dx * x - 0.5 * Measurements.FieldParameter.SubFieldSizeX,dy * y - 0.5 * Measurements.FieldParameter.SubFieldSizeY);
                    // The nominal dot is drawn before the value check, so points without a
                    // measurement still appear on the grid.
                    dc.DrawEllipse(gridColor, null, new Point(p.x, p.y), rMax, rMax);

                    // A point needs both x and y for the active magnification and layer; otherwise
                    // only its nominal dot is shown.
                    if (!values[0, Measurements.ActiveMagnification, Measurements.ActiveLayer, y, x].HasValue || !values[1, Measurements.ActiveMagnification, Measurements.ActiveLayer, y, x].HasValue)
                        continue;

                    dvec2 workingPosition = new dvec2(
                        values[0, Measurements.ActiveMagnification, Measurements.ActiveLayer, y, x].Value,
                        values[1, Measurements.ActiveMagnification, Measurements.ActiveLayer, y, x].Value);

                    pM.X = workingPosition.x;
                    pM.Y = workingPosition.y;

                    // draw arrow
                    dvec2 target = p + m * (p - workingPosition);
                    
                    dc.DrawEllipse(Brushes.Green, null, new Point(workingPosition.x, workingPosition.y), rMax, rMax);

                    dvec2 dir = target - workingPosition;
                    var distance = dir.Length;
                    dir = dir.Normalized;
                    dvec2 rDir = new dvec2(-dir.y, dir.x);
                    // Head size is a third of the arrow length, capped at 400 field units, so
                    // short vectors keep their proportions and long ones do not get oversized
                    // heads.
                    var arrowSize = Math.Min(distance / 3, _maximumArrowSize);

                    // The head is a triangle with its tip at target and its two back corners one
                    // arrowSize behind the tip and one arrowSize to either side along the
                    // perpendicular rDir.
                    dvec2 endP = target - arrowSize * dir - arrowSize * rDir;
                    dvec2 endQ = target - arrowSize * dir + arrowSize * rDir;
                    pL.X = target.x; 
                    pL.Y = target.y;
                    pR.X = endP.x;
                    pR.Y = endP.y;
                    pS.X = endQ.x;
                    pS.Y = endQ.y;

                    PathFigure myPathFigure = new PathFigure();
                    myPathFigure.IsClosed = true;
                    myPathFigure.StartPoint = pL;
                    myPathFigure.Segments.Add(new LineSegment(pR, false));
                    myPathFigure.Segments.Add(new LineSegment(pS, false));
                    PathGeometry myPathGeometry = new PathGeometry(new List<PathFigure> { myPathFigure });

                    // The shaft stops at the base of the head and is half the head size wide, so
                    // it does not poke through the tip.
                    var baseEndPoint = target - arrowSize * dir;
                    pN.X = baseEndPoint.x;
                    pN.Y = baseEndPoint.y;

                    dc.DrawLine(new Pen(Brushes.Red, arrowSize / 2), pM, pN);

                    // The head is filled red and outlined with the shared thin highlight pen.
                    dc.DrawGeometry(Brushes.Red, _arrowPen, myPathGeometry);
                }
            }
        }
    }
}
