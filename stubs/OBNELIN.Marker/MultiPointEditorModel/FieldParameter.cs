// Stand-in for the marking host's field parameters (OBNELIN.Marker.Corrections.FieldParameter): the size of a
// correction's field (µm), and the sub field (rectangle or ellipse, with its offset) that measurements and patterns
// are restricted to.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GlmSharp;
using OBNELIN.SPICE3.Utils;

namespace OBNELIN.Marker.Corrections
{
    public class FieldParameter : INotifyPropertyChanged
    {
        private double _fieldSizeX, _fieldSizeY, _fieldSizeZ, _subFieldSizeX, _subFieldSizeY, _offsetX, _offsetY;
        private double _maxAngleX = double.NaN, _maxAngleY = double.NaN;
        private bool _useSubField, _isCircularField;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Columns { get; set; }
        public int Rows { get; set; }
        public int Layers { get; set; }
        public int Magnifications { get; set; }
        public ivec3 Dimensions => new ivec3(Columns, Rows, Layers);
        public dvec3 FieldSizes => new dvec3(FieldSizeX, FieldSizeY, FieldSizeZ);

        public double FieldSizeX { get => _fieldSizeX; set => Set(ref _fieldSizeX, value); }
        public double FieldSizeY { get => _fieldSizeY; set => Set(ref _fieldSizeY, value); }
        public double FieldSizeZ { get => _fieldSizeZ; set => Set(ref _fieldSizeZ, value); }
        public double SubFieldSizeX { get => _subFieldSizeX; set => Set(ref _subFieldSizeX, value); }
        public double SubFieldSizeY { get => _subFieldSizeY; set => Set(ref _subFieldSizeY, value); }
        public double OffsetX { get => _offsetX; set => Set(ref _offsetX, value); }
        public double OffsetY { get => _offsetY; set => Set(ref _offsetY, value); }
        public bool UseSubField { get => _useSubField; set => Set(ref _useSubField, value); }
        public bool IsCircularField { get => _isCircularField; set => Set(ref _isCircularField, value); }
        /// <summary>Largest scan angles (radians); NaN where the correction does not give them.</summary>
        public double MaxAngleX { get => _maxAngleX; set => Set(ref _maxAngleX, value); }
        public double MaxAngleY { get => _maxAngleY; set => Set(ref _maxAngleY, value); }

        /// <summary>A sub field that differs from the whole field.</summary>
        public bool IsCustomField => UseSubField && (SubFieldSizeX != FieldSizeX || SubFieldSizeY != FieldSizeY || OffsetX != 0 || OffsetY != 0 || IsCircularField);
        public bool IsStandardField => !IsCustomField;
        public bool IsCustomMaxAngle => !double.IsNaN(MaxAngleX) || !double.IsNaN(MaxAngleY);
        public bool IsStandardMaxAngle => !IsCustomMaxAngle;

        public dvec2 BottomLeft => new dvec2(OffsetX - SubFieldSizeX / 2, OffsetY - SubFieldSizeY / 2);
        public dvec2 TopRight => new dvec2(OffsetX + SubFieldSizeX / 2, OffsetY + SubFieldSizeY / 2);

        public object Clone()
        {
            var clone = new FieldParameter();
            clone.CopyFrom(this);
            return clone;
        }

        public void CopyFrom(FieldParameter other)
        {
            Columns = other.Columns;
            Rows = other.Rows;
            Layers = other.Layers;
            Magnifications = other.Magnifications;
            FieldSizeX = other.FieldSizeX;
            FieldSizeY = other.FieldSizeY;
            FieldSizeZ = other.FieldSizeZ;
            MaxAngleX = other.MaxAngleX;
            MaxAngleY = other.MaxAngleY;
            CopySubfieldFrom(other);
        }

        public void CopySubfieldFrom(FieldParameter other)
        {
            UseSubField = other.UseSubField;
            IsCircularField = other.IsCircularField;
            SubFieldSizeX = other.SubFieldSizeX;
            SubFieldSizeY = other.SubFieldSizeY;
            OffsetX = other.OffsetX;
            OffsetY = other.OffsetY;
        }

        /// <summary>No sub field: it covers the whole field.</summary>
        public void ResetSubfield()
        {
            UseSubField = false;
            IsCircularField = false;
            SubFieldSizeX = FieldSizeX;
            SubFieldSizeY = FieldSizeY;
            OffsetX = OffsetY = 0;
        }

        /// <summary>Takes field size, grid and scan angles from the correction; without a sub field it covers the field.</summary>
        public void SetDefaultsFrom(FieldCorrection fieldCorrection)
        {
            FieldSizeX = fieldCorrection.FieldSizeX;
            FieldSizeY = fieldCorrection.FieldSizeY;
            FieldSizeZ = fieldCorrection.FieldSizeZ;
            Columns = fieldCorrection.Columns;
            Rows = fieldCorrection.Rows;
            Layers = fieldCorrection.Layers;
            Magnifications = fieldCorrection.Magnifications;
            MaxAngleX = fieldCorrection.MaxAngleX;
            MaxAngleY = fieldCorrection.MaxAngleY;
            if (!UseSubField)
            {
                SubFieldSizeX = FieldSizeX;
                SubFieldSizeY = FieldSizeY;
            }
        }

        /// <summary>Writes the field size and scan angles into the correction.</summary>
        public void ApplyTo(FieldCorrection fieldCorrection)
        {
            fieldCorrection.OpticalParam.FieldSize = new Point3D(FieldSizeX, FieldSizeY, FieldSizeZ);
            fieldCorrection.MaxAngleX = MaxAngleX;
            fieldCorrection.MaxAngleY = MaxAngleY;
        }

        /// <summary>X range (field coordinates) of the sub field (or the field) at height y; empty (min > max) outside it.</summary>
        public (double, double) GetXBounds(double y) => Bounds(y, UseSubField ? OffsetY : 0, UseSubField ? OffsetX : 0, UseSubField ? SubFieldSizeY : FieldSizeY, UseSubField ? SubFieldSizeX : FieldSizeX);

        /// <summary>Y range (field coordinates) of the sub field (or the field) at x; empty (min > max) outside it.</summary>
        public (double, double) GetYBounds(double x) => Bounds(x, UseSubField ? OffsetX : 0, UseSubField ? OffsetY : 0, UseSubField ? SubFieldSizeX : FieldSizeX, UseSubField ? SubFieldSizeY : FieldSizeY);

        /// <summary>
        /// The window of a columns × rows grid spread over the sub field whose nodes lie inside it: its size, and its
        /// first column and row in <paramref name="start"/>.
        /// </summary>
        public ivec2 GetTruncatedGridPointCount(int columns, int rows, out ivec2 start)
        {
            double X(int c) => OffsetX + (columns < 2 ? 0 : SubFieldSizeX * (c / (columns - 1.0) - 0.5));
            double Y(int r) => OffsetY + (rows < 2 ? 0 : SubFieldSizeY * (r / (rows - 1.0) - 0.5));
            bool Inside(int c, int r)
            {
                var (xMin, xMax) = GetXBounds(Y(r));
                return X(c) >= xMin - 1e-6 && X(c) <= xMax + 1e-6;
            }
            int first = columns, last = -1, bottom = rows, top = -1;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    if (Inside(c, r))
                    {
                        first = Math.Min(first, c);
                        last = Math.Max(last, c);
                        bottom = Math.Min(bottom, r);
                        top = Math.Max(top, r);
                    }
            start = last < 0 ? new ivec2(0, 0) : new ivec2(first, bottom);
            return last < 0 ? new ivec2(0, 0) : new ivec2(last - first + 1, top - bottom + 1);
        }

        private (double, double) Bounds(double at, double centerAt, double center, double sizeAt, double size)
        {
            var t = (at - centerAt) / (sizeAt / 2);
            if (Math.Abs(t) > 1 + 1e-9)
                return (double.PositiveInfinity, double.NegativeInfinity);
            var half = IsCircularField ? size / 2 * Math.Sqrt(Math.Max(0, 1 - t * t)) : size / 2;
            return (center - half, center + half);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
