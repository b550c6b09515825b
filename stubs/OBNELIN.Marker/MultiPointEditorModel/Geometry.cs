// Stand-in for the marking host's geometry helpers the Multi Point Editor uses: point transformation (OBNELIN.Marker.
// VectorGraphicElement.Utils), the STL surface importer and its facets, the bindable 3D point of the host's dialogs
// (OBNELIN.Shared.GUI) and the angle and matrix extensions (OBNELIN.Shared).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GlmSharp;
using OBNELIN.Marker.VectorGraphicElement.Solid;

namespace OBNELIN.Marker.VectorGraphicElement
{
    public static class Utils
    {
        /// <summary>Transforms a point (or, with isPoint false, a direction, which no translation moves).</summary>
        public static dvec3 TransformPoint(dvec3 point, dmat4 transformation, bool isPoint = true)
        {
            var p = transformation * new dvec4(point.x, point.y, point.z, isPoint ? 1 : 0);
            return new dvec3(p.x, p.y, p.z);
        }

        /// <summary>Scales, then rotates about X, Y and Z (degrees), then shifts.</summary>
        public static dmat4 GetTransformation(dvec3 scale, dvec3 rotation, dvec3 offset) =>
            dmat4.Translate(offset.x, offset.y, offset.z)
            * dmat4.Rotate(rotation.z * Math.PI / 180, dvec3.UnitZ)
            * dmat4.Rotate(rotation.y * Math.PI / 180, dvec3.UnitY)
            * dmat4.Rotate(rotation.x * Math.PI / 180, dvec3.UnitX)
            * dmat4.Scale(scale);
    }
}

namespace OBNELIN.Marker.VectorGraphicElement.Solid
{
    /// <summary>A triangle of a surface.</summary>
    public class Facet
    {
        private readonly dvec3[] _vertices;

        public Facet(dvec3 a, dvec3 b, dvec3 c)
        {
            _vertices = new[] { a, b, c };
        }

        public dvec3 this[int index] => _vertices[index];
    }

    public class SolidImportSettings
    {
        public string FilePath { get; set; }
    }
}

namespace OBNELIN.Marker.VectorGraphicElement.VectorList
{
    internal static class NamespaceMarker { }
}

namespace OBNELIN.Marker.VectorGraphicElement.Importer
{
    /// <summary>Reads the triangles of an STL file (ASCII or binary).</summary>
    public class CadSurfaceImporter
    {
        public void Import(SolidImportSettings settings, List<Facet> facets)
        {
            var bytes = File.ReadAllBytes(settings.FilePath);
            var text = Encoding.ASCII.GetString(bytes);
            if (text.TrimStart().StartsWith("solid") && text.Contains("vertex"))
            {
                var vertices = text.Split('\n').Select(n => n.Trim()).Where(n => n.StartsWith("vertex"))
                    .Select(n => n.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                    .Select(v => new dvec3(v[0], v[1], v[2])).ToList();
                for (int i = 0; i + 2 < vertices.Count; i += 3)
                    facets.Add(new Facet(vertices[i], vertices[i + 1], vertices[i + 2]));
                return;
            }
            var count = BitConverter.ToUInt32(bytes, 80);
            dvec3 Vertex(int offset) => new dvec3(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8));
            for (int i = 0; i < count; i++)
            {
                var offset = 84 + i * 50 + 12;
                facets.Add(new Facet(Vertex(offset), Vertex(offset + 12), Vertex(offset + 24)));
            }
        }
    }
}

namespace OBNELIN.Shared
{
    public static class MathExtensions
    {
        public static double ToRadians(this double degrees) => degrees * Math.PI / 180;

        /// <summary>The scale of X and Y and the rotation (radians) of an affine transformation's XY part.</summary>
        public static void GetScaleAbsRotation(this dmat4 transformation, out dvec2 scale, out double rotation)
        {
            var x = new dvec2(transformation.m00, transformation.m01);
            var y = new dvec2(transformation.m10, transformation.m11);
            scale = new dvec2(x.Length, y.Length);
            rotation = Math.Atan2(x.y, x.x);
        }
    }
}

namespace OBNELIN.Shared.GUI
{
    /// <summary>
    /// A 3D point whose coordinates a view binds to. With LockXyRatio a change of X or Y scales the other in proportion;
    /// with LockRatio a change of any coordinate scales all three.
    /// </summary>
    public class BindablePoint : INotifyPropertyChanged
    {
        private double _x, _y, _z;

        public BindablePoint()
        {
        }

        public BindablePoint(double value) : this(value, value, value)
        {
        }

        public BindablePoint(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public BindablePoint(BindablePoint point) : this(point.X, point.Y, point.Z)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action PointChanged;

        public bool LockXyRatio { get; set; }
        public bool LockRatio { get; set; }

        public double X { get => _x; set => Change(value / _x, value, _y, _z, true); }
        public double Y { get => _y; set => Change(value / _y, _x, value, _z, true); }
        public double Z { get => _z; set => Change(value / _z, _x, _y, value, false); }

        public void CopyFrom(BindablePoint point) => CopyFrom(point.X, point.Y, point.Z);

        public void CopyFrom(dvec3 point) => CopyFrom(point.x, point.y, point.z);

        public void CopyFrom(double x, double y, double z) => Set(x, y, z);

        public dvec3 ToDvec3() => new dvec3(X, Y, Z);

        public static BindablePoint operator +(BindablePoint a, BindablePoint b) => new BindablePoint(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static BindablePoint operator -(BindablePoint a, BindablePoint b) => new BindablePoint(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static BindablePoint operator /(BindablePoint a, double b) => new BindablePoint(a.X / b, a.Y / b, a.Z / b);

        private void Change(double factor, double x, double y, double z, bool isXy)
        {
            var scale = !double.IsNaN(factor) && !double.IsInfinity(factor);
            if (scale && LockRatio)
                Set(_x * factor, _y * factor, _z * factor);
            else if (scale && LockXyRatio && isXy)
                Set(_x * factor, _y * factor, z);
            else
                Set(x, y, z);
        }

        private void Set(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
            OnPropertyChanged(nameof(X));
            OnPropertyChanged(nameof(Y));
            OnPropertyChanged(nameof(Z));
            PointChanged?.Invoke();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
