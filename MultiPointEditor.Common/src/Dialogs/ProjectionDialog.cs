/*
 * Lets the user pick a projection body and previews it in a 3D viewport next to a cage and axes of
 * the marking field. The body is either an STL mesh, which is scaled, rotated and offset by the
 * bound points, or a sphere given by its center and radius. Changes to those inputs call Render,
 * which rebuilds the preview mesh and, for STL, refreshes the Min/Max/Center/Size bounding box.
 * Vertices go through Transformation into field coordinates, then through _renderTrafo into
 * viewport units. The sliders move the camera, and Apply closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using GlmSharp;
using Microsoft.Win32;

using OBNELIN.Marker.Common;
using OBNELIN.Marker.Job;
using OBNELIN.Marker.VectorGraphicElement;
using OBNELIN.Marker.VectorGraphicElement.Importer;
using OBNELIN.Marker.VectorGraphicElement.Solid;
using OBNELIN.Marker.VectorGraphicElement.VectorList;
using OBNELIN.Shared;
using OBNELIN.Shared.GUI;
using OBNELIN.SPICE3.Utils;

using MultiPointEditor.Common.Controls;
using MPoint3D = System.Windows.Media.Media3D.Point3D;

namespace MultiPointEditor.Common.Dialogs
{
    /// <summary>
    /// Interaktionslogik für ProjectionDialog.xaml
    /// </summary>
    public partial class ProjectionDialog : MetroDialog, INotifyPropertyChanged
    {
        private string _stlPath;
        private string _bitmapPath;
        /// <summary>
        /// Maps field coordinates to viewport units by dividing by the field width (x), mirroring x
        /// and y, and shifting z by the field offset.
        /// </summary>
        private dmat4 _renderTrafo;

        private List<Facet> _facets = new List<Facet>();

        /// <summary>
        /// Bounding box of the transformed STL vertices in field coordinates, taken before
        /// _renderTrafo is applied.
        /// </summary>
        private dvec3 _min;
        private dvec3 _max;

        private readonly dvec3 _fieldSize;
        private readonly dvec3 _fieldOffset;

        public event PropertyChangedEventHandler PropertyChanged;


        public string StlPath
        {
            get { return _stlPath; }
            set
            {
                _stlPath = value;
                RaisePropertyChanged(nameof(StlPath));
            }
        }

        public string BitmapPath
        {
            get { return _bitmapPath; }
            set
            {
                _bitmapPath = value;
                RaisePropertyChanged(nameof(BitmapPath));
            }
        }

        private double _radius = 100000;

        public double Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                // Only re-renders and raises no PropertyChanged.
                Render();
            }
        }

        public BindablePoint Offset { get; set; } = new BindablePoint();
        public BindablePoint SphereCenter { get; set; } = new BindablePoint();

        public BindablePoint Rotation { get; set; } = new BindablePoint();

        /// <summary>
        /// Starts at 1000 on every axis, with the ratio locked.
        /// </summary>
        public BindablePoint Scale { get; set; } = new BindablePoint(1000) { LockRatio = true };

        public BindablePoint Min { get; set; } = new BindablePoint();
        public BindablePoint Max { get; set; } = new BindablePoint();

        public BindablePoint Center { get; set; } = new BindablePoint();
        public BindablePoint Size { get; set; } = new BindablePoint();

        /// <summary>
        /// Rebuilt from the current bindable points on every read.
        /// </summary>
        public dmat4 Transformation => Utils.GetTransformation(Scale.ToDvec3(), Rotation.ToDvec3(), Offset.ToDvec3());

        public double TargetZ { get; set; }

        private bool _isSTL = true;

        public bool IsSTL
        {
            get { return _isSTL; }
            set
            {
                _isSTL = value;
                Render();

                RaisePropertyChanged(nameof(ViewPortRow));
                RaisePropertyChanged(nameof(CameraAzimuthRow));
            }
        }

        /// <summary>
        /// Grid rows used to move the viewport and the azimuth slider when the mode changes.
        /// </summary>
        public int ViewPortRow => IsSTL ? 1 : 0;
        public int CameraAzimuthRow => IsSTL ? 6 : 5;

        public ProjectionDialog(dvec3 fieldSize, dvec3 fieldOffset)
        {
            InitializeComponent();

            _fieldSize = fieldSize;
            _fieldOffset = fieldOffset;

            _renderTrafo = dmat4.Scale(1 / _fieldSize.x * new dvec3(-1, -1, 1)) * dmat4.Translate(0, 0, _fieldOffset.z);
            TargetZ = -fieldSize.z / 2 - fieldOffset.z;
            // Places the sphere so its top touches z = fieldSize.z/2 - fieldOffset.z; with a field
            // height of 200, no offset and radius 100000, the center z is 100 - 100000 = -99900.
            SphereCenter.Z = fieldSize.z / 2 - fieldOffset.z - Radius;

            // DataContext is set and a first Render runs before the change handlers are hooked up.
            DataContext = this;
            Render();

            Offset.PointChanged += Render;
            Rotation.PointChanged += Render;
            Scale.PointChanged += Render;

            SphereCenter.PointChanged += Render;

            CreateBox();
        }

        private void btLoadSTL_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = "STL Files|*.stl|All Files (*.*)|*.*"
            };

            // ShowDialog returns a nullable bool; a cancelled dialog gives false here and the
            // method leaves early.
            if (!ofd.ShowDialog().Value) return;

            StlPath = ofd.FileName;

            // A fresh list replaces earlier facets, and the importer fills it.
            _facets = new List<Facet>();

            var stl = new CadSurfaceImporter();
            stl.Import(new SolidImportSettings
            {
                FilePath = StlPath,
            }, _facets);

            Render();
        }

        private void Bitmap_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new SaveFileDialog
            {
                Filter = "all|*.*|jpeg|*.jpg;*.jpeg|png|*.png|bmp|*.bmp|gif|*.gif"
            };

            if (!ofd.ShowDialog().Value) return;

            BitmapPath = ofd.FileName;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CreateBox()
        {
            var mesh = new MeshGeometry3D();
            // The cage height is given relative to the width, because the viewport is scaled by
            // the field width.
            MeshUtils.AddCage(mesh, _fieldSize.z / _fieldSize.x);
            geometryModelGrid.Geometry = mesh;
            geometryModelGrid.BackMaterial = geometryModelGrid.Material;

            mesh = new MeshGeometry3D();
            MeshUtils.AddOrdinates(mesh, _fieldSize.z / _fieldSize.x);
            geometryModelOrdinates.Geometry = mesh;
            geometryModelOrdinates.BackMaterial = geometryModelOrdinates.Material;
        }

        private void Render()
        {
            var mesh = new MeshGeometry3D();

            if (IsSTL)
            {
                // With no facets, _min and _max keep their last values, so the displayed bounds
                // are not reset.
                if (_facets.Any())
                {
                    // Starting from inverted extremes lets the first vertex set both corners.
                    _min = dvec3.MaxValue;
                    _max = dvec3.MinValue;

                    AddFacets(mesh);
                }

                Min.CopyFrom(_min);
                Max.CopyFrom(_max);
                Center.CopyFrom((_min + _max) / 2);
                Size.CopyFrom(_max - _min);
            }
            else
            {
                // Applies the same mapping as _renderTrafo, written out for the sphere center.
                var center = new MPoint3D(
                    -SphereCenter.X / _fieldSize.x,
                    -SphereCenter.Y / _fieldSize.x,
                    (_fieldOffset.z + SphereCenter.Z) / _fieldSize.x);

                // The last two arguments are 20 and 20 mesh subdivisions.
                MeshUtils.AddSphere(mesh, center, Radius / _fieldSize.x, 20, 20);
            }

            geometryModel.Geometry = mesh;
            // Using the front material on the back keeps faces visible from inside and behind.
            geometryModel.BackMaterial = geometryModel.Material;
        }

        private void AddFacets(MeshGeometry3D mesh)
        {
            var trafo = Transformation;
            // Each vertex is transformed by the user transform, widens the bounding box, and is
            // then mapped into viewport units.
            MPoint3D at(Facet facet, int index)
            {
                var pos = Utils.TransformPoint(facet[index], trafo, true);
                _min = dvec3.Min(_min, pos);
                _max = dvec3.Max(_max, pos);

                pos = Utils.TransformPoint(pos, _renderTrafo, true);
                return new MPoint3D(pos.x, pos.y, pos.z);
            }

            foreach (var facet in _facets)
                MeshUtils.AddTriangle(mesh, at(facet, 0), at(facet, 1), at(facet, 2));
        }

        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider events can fire while InitializeComponent is still running, before both named
            // sliders exist.
            if (slElevation == null || slAzimuth == null) return;

            // The azimuth value is multiplied by 2π, so a slider value of 1 is one full turn of
            // the horizontal vector (6, 0).
            var dir = new dvec2(6, 0).Rotated(slAzimuth.Value * 2 * Math.PI);
            var elev = slElevation.Value;

            // Elevation becomes the z part before normalizing, so the camera stays at distance 7;
            // azimuth 0 with elevation 6 gives (6,0,6), which normalizes to about (4.95, 0, 4.95).
            var pos = new dvec3(dir, elev).Normalized * 7;

            camera.Position = new MPoint3D(pos.x, pos.y, pos.z);
            // The camera always looks at the origin.
            camera.LookDirection = new Vector3D(-pos.x, -pos.y, -pos.z);
        }

        /// <summary>
        /// Subtracts the current bounding-box center from Offset, so the center moves to x = y = 0
        /// and to z = -fieldOffset.z.
        /// </summary>
        private void ResetCenter_Click(object sender, RoutedEventArgs e) => Offset.CopyFrom(Offset.X - Center.X, Offset.Y - Center.Y, Offset.Z - Center.Z - _fieldOffset.z);
        private void ClearBitmap_Click(object sender, RoutedEventArgs e) => BitmapPath = null;
    }

}
