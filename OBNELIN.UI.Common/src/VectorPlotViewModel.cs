using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace OBNELIN.UI.Common
{
    /// <summary>
    /// Error vectors for a <see cref="VectorPlot"/>. Each vector runs from its start (the measured point) to its end
    /// (the nominal point); the plot draws it magnified by <see cref="VectorScaling"/> about its end. Callers carry
    /// VectorScaling and <see cref="ViewRect"/> over to the next instance when they rebuild a plot, and start with 0
    /// and an empty rectangle: then the longest vector is drawn as 1/20 of the data's extent, and the view shows all
    /// end points.
    /// </summary>
    public class VectorPlotViewModel : BindableBase
    {
        public class Vector
        {
            public double StartX { get; set; }
            public double StartY { get; set; }
            public double EndX { get; set; }
            public double EndY { get; set; }
        }

        private List<Vector> _vectors = new List<Vector>();
        private double _vectorScaling;
        private Rect _viewRect = Rect.Empty;

        public List<Vector> Vectors
        {
            get => _vectors;
            set => SetProperty(ref _vectors, value);
        }

        public string XAxisTitle { get; set; }

        public string YAxisTitle { get; set; }

        /// <summary>The expert view lets the user change <see cref="VectorScaling"/>.</summary>
        public bool IsExpertView { get; set; }

        public double VectorScaling
        {
            get
            {
                if (_vectorScaling > 0)
                    return _vectorScaling;
                double longest = Vectors.Select(v => Math.Sqrt((v.StartX - v.EndX) * (v.StartX - v.EndX) + (v.StartY - v.EndY) * (v.StartY - v.EndY))).DefaultIfEmpty().Max();
                double extent = Math.Max(DataRect.Width, DataRect.Height);
                return longest > 0 && extent > 0 ? extent / 20 / longest : 1;
            }
            set
            {
                if (SetProperty(ref _vectorScaling, value))
                    RaisePropertyChanged(nameof(ScaledVectors));
            }
        }

        public Rect ViewRect
        {
            get => _viewRect.Width > 0 && _viewRect.Height > 0 ? _viewRect : DataRect;
            set => SetProperty(ref _viewRect, value);
        }

        /// <summary>The vectors as drawn: each keeps its end, its start moves away from it by VectorScaling.</summary>
        public List<Vector> ScaledVectors
        {
            get
            {
                double scaling = VectorScaling;
                return Vectors.Select(v => new Vector
                {
                    StartX = v.EndX + scaling * (v.StartX - v.EndX),
                    StartY = v.EndY + scaling * (v.StartY - v.EndY),
                    EndX = v.EndX,
                    EndY = v.EndY,
                }).ToList();
            }
        }

        /// <summary>The box around all end points.</summary>
        private Rect DataRect => Vectors.Aggregate(Rect.Empty, (rect, v) => Rect.Union(rect, new Point(v.EndX, v.EndY)));
    }
}
