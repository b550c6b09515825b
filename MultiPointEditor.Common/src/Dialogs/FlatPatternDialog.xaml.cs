/*
 * Previews a flattening surface inside a wireframe of the marking field and lets the user confirm
 * it; the surface is a cylinder or a tilted plane. Every geometry coordinate is divided by the
 * field's x size, so the field is one unit wide and z/x units tall. Each property setter stores
 * its value and rebuilds the surface mesh through Render. CreateBox builds the static cage once,
 * and the camera follows two view sliders independently of the surface. Apply checks that a
 * cylinder's tip stays inside the field before closing with a true result.
 */
using GlmSharp;
using MultiPointEditor.Common.Controls;
using OBNELIN.Marker.VectorGraphicElement;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;

namespace MultiPointEditor.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for FlatPatternDialog.xaml
    /// </summary>
    public partial class FlatPatternDialog : MetroDialog, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These setters assign the backing field and re-render but raise no PropertyChanged, so a
        /// change made in code is not pushed back to the bindings.
        /// </summary>
        public double Radius
        {
            get => _radius;
            set
            {
                _radius = value;
                Render();
            }
        }
        
        public double OffsetSecondary
        {
            get => _offsetSecondary;
            set
            {
                _offsetSecondary = value;
                Render();
            }
        }

        public double OffsetZ
        {
            get => _offsetZ;
            set
            {
                _offsetZ = value;
                Render();
            }
        }

        public double Elevation
        {
            get => _elevation;
            set
            {
                _elevation = value;
                Render();
            }
        }

        public double Azimuth
        {
            get => _azimuth;
            set
            {
                _azimuth = value;
                Render();
            }
        }

        public bool IsHorizontal
        {
            get => _isHorizontal;
            set
            {
                _isHorizontal = value;
                Render();
            }
        }

        public bool IsCylinder
        {
            get => _isCylinder;
            set
            {
                _isCylinder = value;
                Render();
                // The angle bounds depend on the shape: a cylinder allows ±10 degrees and a plane
                // ±360. Bindings on MaxAngle and MinAngle are notified here, the only place
                // RaisePropertyChanged is called.
                RaisePropertyChanged(nameof(MaxAngle));
                RaisePropertyChanged(nameof(MinAngle));
            }
        }

        public bool IsBottom
        {
            get => _isBottom;
            set
            {
                _isBottom = value;
                Render();
            }
        }

        public double MaxAngle => IsCylinder ? 10 : 360;
        public double MinAngle => IsCylinder ? -10 : -360;
        
        // in μm
        private double _radius = 100000;
        private bool _isHorizontal = true;
        private bool _isCylinder = true;
        private bool _isBottom;
        private double _offsetSecondary;
        private double _offsetZ;
        private double _elevation;
        private double _azimuth;

        readonly dvec3 _fieldSize;
        readonly dvec3 _fieldOffset;

        public FlatPatternDialog(dvec3 fieldSize, dvec3 fieldOffset)
        {
            InitializeComponent();
            // Backing fields are assigned directly so no Render runs before _fieldSize and
            // _fieldOffset are set. With fieldSize.z 50000 and fieldOffset.z 0, Radius becomes
            // 50000 and OffsetZ becomes -25000. That puts OffsetZ + Radius at 25000, the field's
            // upper edge.
            _radius = Math.Min(100000, fieldSize.z);
            _offsetZ = fieldSize.z / 2 - fieldOffset.z - Radius;
            DataContext = this;
            _fieldSize = fieldSize;
            _fieldOffset = fieldOffset;
            CreateBox();
            Render();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // With IsBottom the lowest point of the cylinder is checked; otherwise the highest
            // point is checked.
            double cylinderEndZ = IsBottom ? OffsetZ - Radius : OffsetZ + Radius;

            // In these coordinates the field runs in z from -fieldSize.z/2 - fieldOffset.z to
            // fieldSize.z/2 - fieldOffset.z, and a plane is never checked. The message divides by
            // 1000 to turn μm into mm. Cancel leaves the dialog open, while OK accepts the
            // cylinder anyway.
            if (IsCylinder && ((IsBottom && cylinderEndZ < -_fieldSize.z / 2 - _fieldOffset.z) || (!IsBottom && cylinderEndZ > _fieldSize.z / 2 - _fieldOffset.z)))
            {
                string message = $"Cylinder tip is out of field (z: {cylinderEndZ / 1000:N3})";
                var fieldTipResult = MessageBox.Show(message, "Out of field", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (fieldTipResult != MessageBoxResult.OK)
                {
                    return;
                }
            }
            DialogResult = true;
            Close();
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider events can arrive before both named sliders exist, so the handler waits until
            // both are assigned.
            if (slElevation == null || slAzimuth == null)
                return;

            // An azimuth value of 1 is a full turn. The camera sits 7 units from the origin and
            // looks at it: azimuth 0 with elevation 0 gives (7,0,0), and elevation 6 gives about
            // (4.95,0,4.95).
            dvec2 c = new dvec2(6, 0).Rotated(2 * Math.PI * slAzimuth.Value);
            double b = slElevation.Value;
            dvec3 pos = new dvec3(c, b).Normalized * 7;
            camera.Position = new Point3D(pos.x, pos.y, pos.z);
            camera.LookDirection = new Vector3D(-pos.x, -pos.y, -pos.z);
        }        

        private void CreateBox()
        {
            var mesh = new MeshGeometry3D();
            // Heights are passed as z/x because the meshes use field-x units. Copying Material to
            // BackMaterial draws the faces from both sides.
            MeshUtils.AddCage(mesh, _fieldSize.z / _fieldSize.x);
            geometryModelGrid.Geometry = mesh;
            geometryModelGrid.BackMaterial = geometryModelGrid.Material;
            // Ordinates
            var mesh2 = new MeshGeometry3D();
            MeshUtils.AddOrdinates(mesh2, _fieldSize.z / _fieldSize.x);
            geometryModelOrdinates.Geometry = mesh2;
            geometryModelOrdinates.BackMaterial = geometryModelOrdinates.Material;
        }

        private void Render()
        {
            var mesh = new MeshGeometry3D();

            if (IsCylinder)
            {
                dvec3 mainAxe = IsHorizontal ? dvec3.UnitX : dvec3.UnitY;
                dvec3 secondaryAxe = IsHorizontal ? dvec3.UnitY : dvec3.UnitX;

                // The cylinder starts at the field's edge, -0.5 along the main axis, and is
                // shifted against OffsetSecondary along the secondary axis. It sits at OffsetZ
                // plus the field offset in z, all divided by the field's x size.
                dvec3 p = -0.5 * mainAxe - (OffsetSecondary / _fieldSize.x) * secondaryAxe + new dvec3(0, 0, (OffsetZ + _fieldOffset.z) / _fieldSize.x);
                dvec3 n = mainAxe;

                // Elevation tilts about the secondary axis first, then azimuth turns about Z. The
                // matrix has no translation, so the axis direction n can go through the same point
                // transform.
                dmat4 m = dmat4.RotateZ(Azimuth * Math.PI / 180) * dmat4.Rotate(-Elevation * Math.PI / 180, secondaryAxe);

                p = Utils.TransformPoint(p, m);
                n = Utils.TransformPoint(n, m);

                double r = Radius / _fieldSize.x;
                // The cylinder mesh is built with 50 segments, and IsBottom is passed through to
                // the mesh builder.
                MeshUtils.AddCylinder(mesh, new Point3D(p.x, p.y, p.z), new Vector3D(n.x, n.y, n.z), r, 50, IsBottom);
            }
            else
            {
                // The tilt axis is (0,-1) turned by Azimuth, so at azimuth 0 the plane tilts about
                // -Y.
                dvec3 rotationAxe = new dvec3(new dvec2(0, -1).Rotated(Azimuth * Math.PI / 180), 0);
                dmat4 m = dmat4.Rotate(-Elevation * Math.PI / 180, rotationAxe);
                double z = (_fieldOffset.z + OffsetZ) / _fieldSize.x;
                // The four corners of the unit square at height z are rotated, then split into
                // triangles p0-p1-p2 and p2-p3-p0 that cover it.
                dvec3 p0 = Utils.TransformPoint(new dvec3(0.5, 0.5, z), m, true);
                dvec3 p1 = Utils.TransformPoint(new dvec3(0.5, -0.5, z), m, true);
                dvec3 p2 = Utils.TransformPoint(new dvec3(-0.5, -0.5, z), m, true);
                dvec3 p3 = Utils.TransformPoint(new dvec3(-0.5, 0.5, z), m, true);

                MeshUtils.AddTriangle(mesh, new Point3D(p0.x, p0.y, p0.z), new Point3D(p1.x, p1.y, p1.z), new Point3D(p2.x, p2.y, p2.z));
                MeshUtils.AddTriangle(mesh, new Point3D(p2.x, p2.y, p2.z), new Point3D(p3.x, p3.y, p3.z), new Point3D(p0.x, p0.y, p0.z));
            }
            
            // A new mesh replaces the old one on every call rather than being edited in place, and
            // the back material mirrors the front.
            geometryModel.Geometry = mesh;
            geometryModel.BackMaterial = geometryModel.Material;
        }
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
