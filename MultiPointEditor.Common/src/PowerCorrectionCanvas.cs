/*
 * Canvas that draws a power correction table as a colour map, one rectangle per drawn grid point,
 * coloured from the chosen channel's value. Setting FieldCorrection recomputes the reduction step
 * and scales the canvas to fit its parent with the Y axis flipped. Changing Reduced or Channel
 * triggers a redraw. OnRender tiles rectangles centred on each point's position and halves the
 * edge ones so the map ends at the field border.
 */
using OBNELIN.Marker.Corrections;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MultiPointEditor.Common {
    public class PowerCorrectionCanvas : Canvas {
        private FieldCorrection _FieldCorrection;
        private bool _IsValid;
        private readonly Brush[] _PowerBrush;

        public FieldCorrection FieldCorrection
        {
            get { return _FieldCorrection; }
            set
            {
                _FieldCorrection = value;
                _IsValid = false;
                UpdateReduction();
                this.InvalidateVisual();
                if (this.Parent is FrameworkElement p) {
                    var w = p.Width - this.Margin.Right - this.Margin.Left;
                    var h = p.Height - this.Margin.Top - this.Margin.Bottom;
                    var xzoom = w / _FieldCorrection.FieldSizeX;
                    var yzoom = h / _FieldCorrection.FieldSizeY;
                    var zoom=Math.Min(xzoom,yzoom);
                    // A uniform zoom keeps the aspect ratio, the negative Y factor flips the
                    // drawing so Y grows upward, and the centre of the available area stays fixed.
                    this.RenderTransform = new ScaleTransform(zoom, -zoom, 0.5 * w, 0.5 * h);
                }
            }
        }

        private bool _reduced;
        /// <summary>
        /// Indicates whether the representation should be reduced to 65x65 powerpoints
        /// if there are more of those.
        /// </summary>
        public bool Reduced {
            get => _reduced; 
            set {
                _reduced = value;
                UpdateReduction();
                this.InvalidateVisual();
            }
        }

        private int _channel;
        public int Channel {
            get => _channel;
            internal set {
                _channel = value;
                this.InvalidateVisual();
            }
        }

        private int _stepSize = 1;
        public PowerCorrectionCanvas() {
            _PowerBrush = new Brush[256];
            for (int i = 0; i < 256; i++) {
                var color = new Color {
                    A = 255,
                };
                var stepCount=2;
                var stepLocalCount=4;
                // Across the 256 brushes, indices 0-63 have blue falling from 255 to 4 over green
                // 160. Indices 64-127 have red = 4 * (i - 64), rising from 0 to 252, over green
                // 160. From 128 to 255, red is full and green falls from 160 to about 1.
                if (i < 256/stepLocalCount) {
                    var blue = 255.0 - 255.0 * (i / 64.0);
                    color.B = Convert.ToByte(blue);
                    color.G = 160;
                } else if (i < 256/stepCount) {
                    var red = (i - 64.0) / (1.0 - 1 / (double)stepLocalCount - 1 / (double)stepCount);
                    color.R = Convert.ToByte(red);
                    color.G = 160;
                } else {
                    color.R = 255;
                    var green = 160.0 - 0.6274509803921569 * (i - 256/stepCount) * 2;
                    color.G = Convert.ToByte(green);
                }
                var brush = new SolidColorBrush(color);
                // Frozen brushes are read-only and can be shared while rendering.
                brush.Freeze();
                _PowerBrush[i] = brush;
            }
        }

        /// <summary>
        /// With reduction on and at least 65 rows and columns, only every step-th point is drawn;
        /// e.g. 129 points per axis give step (129 - 1) / 64 = 2 and 65 drawn points, while 200
        /// points give step 3.
        /// </summary>
        private void UpdateReduction() {
            if (!_reduced || _FieldCorrection == null || _FieldCorrection.Rows < 65 || _FieldCorrection.Columns < 65)
                _stepSize = 1;
            else 
                _stepSize = Math.Min((_FieldCorrection.Rows-1) / 64, (_FieldCorrection.Columns-1) / 64 );
        }

        protected override void OnRender(DrawingContext dc) {
            if (_FieldCorrection == null || _IsValid) return;
            var width = _FieldCorrection.FieldSizeX / (_FieldCorrection.Columns - 1.0) * _stepSize;
            var height = _FieldCorrection.FieldSizeY / (_FieldCorrection.Rows - 1.0) * _stepSize;
            for (int row = 0; row < _FieldCorrection.Rows; row += _stepSize) {
                for (int column = 0; column < _FieldCorrection.Columns; column += _stepSize) {
                    var pos = _FieldCorrection.ToPosition(row, column);
                    // The channel value maps linearly to a brush index, with 4 at the top: 0 or
                    // below gives 0, 2 gives 128 after rounding, and 4 or above gives 255.
                    var myBrush = Math.Min(255, Convert.ToInt32(Math.Max(0, _FieldCorrection[row, column][Channel] - 0) / 4 * 255.0));
                    // Edge points get half a cell, starting at the point itself for the first row
                    // or column, so together with the interior cells centred on their points the
                    // rectangles fill the field.
                    var sizex = width / (0 == column || (_FieldCorrection.Columns - 1) == column ? 2 : 1);
                    var sizey = height / (0 == row || (_FieldCorrection.Rows - 1) == row ? 2 : 1);
                    dc.DrawRectangle(_PowerBrush[myBrush], null, new Rect(
                                    new Point(pos[0]- (0 == column ? 0: width/2), pos[1] - (0 == row ? 0: height/2)),
                                    new Vector(sizex, sizey)
                                    ));
                }
            }
        }
    }
}
