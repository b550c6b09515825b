/*
 * Appends triangles to WPF MeshGeometry3D objects to build half tubes, half spheres, thin square
 * bars, a box outline and axis marks. Every shape ends in AddTriangle, which adds three fresh
 * vertices per triangle, so no vertex is shared and each facet is shaded flat. AddCage and
 * AddOrdinates draw lines as thin bars through AddSegment. The box spans -0.5 to 0.5 in X and Y
 * and ±0.5·zScale in Z, and the axis marks sit on its back plane.
 */
using GlmSharp;
using OBNELIN.Marker.VectorGraphicElement;
using System;
using System.Diagnostics;
using System.Windows.Media.Media3D;

namespace MultiPointEditor.Common
{
    class MeshUtils
    {
        public static void AddCylinder(MeshGeometry3D mesh, Point3D end_point, Vector3D axis, double radius, int num_sides, bool isBottom)
        {
            // For an axis in the XY plane, the quarter turn about Z gives a perpendicular v1, and
            // v2 = v1 × axis is perpendicular to both. For example, axis (1,0,0) gives v1 (0,1,0)
            // and v2 (0,0,-1), which then span the cross-section circle once rescaled to radius.
            dvec3 transformPoint = Utils.TransformPoint(new dvec3(axis.X, axis.Y, axis.Z), dmat4.RotateZ(Math.PI / 2), false);
            Vector3D v1 = new Vector3D(transformPoint.x, transformPoint.y, transformPoint.z);
            Vector3D v2 = (Vector3D.CrossProduct(v1, axis));

            v1 *= radius / v1.Length;
            v2 *= radius / v2.Length;

            // Only num_sides/2 steps of 2π/num_sides are taken, covering half a turn. A bottom
            // call starts at 0 and a top call at π, so the two together close the tube. With
            // num_sides 16, each call adds 8 quads of π/8; an odd count loses a step to integer
            // division.
            double d_theta = 2 * Math.PI / num_sides;
            double start = isBottom ? 0 : Math.PI;
            for (int i = 0; i < num_sides / 2; i++)
            {
                Point3D p1 = end_point + Math.Cos(start) * v1 + Math.Sin(start) * v2;
                Debug.WriteLine($"{p1}");
                start += d_theta;
                Point3D p2 = end_point + Math.Cos(start) * v1 + Math.Sin(start) * v2;

                // The far edge is offset by the whole axis vector, so the tube runs from end_point
                // for the axis's length.
                Point3D p3 = p1 + axis;
                Point3D p4 = p2 + axis;

                AddTriangle(mesh, p1, p3, p2);
                AddTriangle(mesh, p2, p3, p4);
            }
        }

        public static void AddSphere(MeshGeometry3D mesh,
            Point3D center, double radius, int num_phi, int num_theta)
        {
            // phi runs from 0 at the +Y pole to π at the -Y pole; each ring sits at y offset
            // radius·cos phi with ring radius radius·sin phi.
            double d_phi = Math.PI / num_phi;
            double d_theta = 2 * Math.PI / num_theta;
            double phi0 = 0;
            double y0 = radius * Math.Cos(phi0);
            double r0 = radius * Math.Sin(phi0);
            for (int i = 0; i < num_phi; i++)
            {
                double phi1 = phi0 + d_phi;
                double y1 = radius * Math.Cos(phi1);
                double r1 = radius * Math.Sin(phi1);

                double theta0 = 0;
                Point3D pt00 = new Point3D(
                    center.X + r0 * Math.Cos(theta0),
                    center.Y + y0,
                    center.Z + r0 * Math.Sin(theta0));
                Point3D pt10 = new Point3D(
                    center.X + r1 * Math.Cos(theta0),
                    center.Y + y1,
                    center.Z + r1 * Math.Sin(theta0));
                // Only num_theta/2 steps are taken, so theta covers 0 to π and the result is the
                // half where Z ≥ center.Z. In the first band r0 is 0, so pt00 and pt01 coincide at
                // the pole and one triangle per step has zero area.
                for (int j = 0; j < num_theta / 2; j++)
                {
                    double theta1 = theta0 + d_theta;
                    Point3D pt01 = new Point3D(
                        center.X + r0 * Math.Cos(theta1),
                        center.Y + y0,
                        center.Z + r0 * Math.Sin(theta1));
                    Point3D pt11 = new Point3D(
                        center.X + r1 * Math.Cos(theta1),
                        center.Y + y1,
                        center.Z + r1 * Math.Sin(theta1));

                    AddTriangle(mesh, pt00, pt11, pt10);
                    AddTriangle(mesh, pt00, pt01, pt11);
                    theta0 = theta1;
                    pt00 = pt01;
                    pt10 = pt11;
                }

                phi0 = phi1;
                y0 = y1;
                r0 = r1;
            }
        }

        public static void AddTriangle(MeshGeometry3D mesh,
            Point3D point1, Point3D point2, Point3D point3)
        {
            // index is the vertex count before adding, so the three new indices point at the
            // positions just appended. Vertex order sets the winding that WPF uses to decide the
            // front face.
            int index = mesh.Positions.Count;
            mesh.Positions.Add(point1);
            mesh.Positions.Add(point2);
            mesh.Positions.Add(point3);
            mesh.TriangleIndices.Add(index++);
            mesh.TriangleIndices.Add(index++);
            mesh.TriangleIndices.Add(index);
        }

        public static void AddCage(MeshGeometry3D mesh, double zScale)
        {
            Vector3D up;

            // Front
            up = new Vector3D(0, 0.5, 0);
            // These eight edges lie in the planes y = 0.5 and y = -0.5. They are lengthened at
            // both ends so the bars overlap at the corners; an up vector along Y is perpendicular
            // to each of them.
            AddSegment(mesh,
                new Point3D(0.5, 0.5, 0.5 * zScale), new Point3D(0.5, 0.5, -0.5 * zScale),
                    up, true);
            AddSegment(mesh,
                new Point3D(0.5, 0.5, -0.5 * zScale), new Point3D(-0.5, 0.5, -0.5 * zScale),
                    up, true);
            AddSegment(mesh,
                new Point3D(-0.5, 0.5, -0.5 * zScale), new Point3D(-0.5, 0.5, 0.5 * zScale),
                    up, true);
            AddSegment(mesh,
                new Point3D(-0.5, 0.5, 0.5 * zScale), new Point3D(0.5, 0.5, 0.5 * zScale),
                    up, true);

            // Back
            AddSegment(mesh,
                new Point3D(0.5, -0.5, 0.5 * zScale), new Point3D(0.5, -0.5, -0.5 * zScale),
                    up, true);
            AddSegment(mesh,
                new Point3D(0.5, -0.5, -0.5 * zScale), new Point3D(-0.5, -0.5, -0.5 * zScale),
                    up, true);
            AddSegment(mesh,
                new Point3D(-0.5, -0.5, -0.5 * zScale), new Point3D(-0.5, -0.5, 0.5 * zScale),
                    up, true);
            AddSegment(mesh,
                new Point3D(-0.5, -0.5, 0.5 * zScale), new Point3D(0.5, -0.5, 0.5 * zScale),
                    up, true);

            // Side
            up = new Vector3D(0.5, 0, 0);
            // Edges parallel to Y need an up vector off the Y axis, since a parallel up would make
            // AddSegment's cross product zero. These edges are not extended.
            AddSegment(mesh,
                new Point3D(0.5, -0.5, 0.5 * zScale), new Point3D(0.5, 0.5, 0.5 * zScale), up);
            AddSegment(mesh,
                new Point3D(0.5, -0.5, -0.5 * zScale), new Point3D(0.5, 0.5, -0.5 * zScale), up);
            AddSegment(mesh,
                new Point3D(-0.5, -0.5, 0.5 * zScale), new Point3D(-0.5, 0.5, 0.5 * zScale), up);
            AddSegment(mesh,
                new Point3D(-0.5, -0.5, -0.5 * zScale), new Point3D(-0.5, 0.5, -0.5 * zScale), up);
        }

        public static void AddOrdinates(MeshGeometry3D mesh, double zScale)
        {
            Vector3D up;

            up = new Vector3D(0, 0.5, 0);

            // X axis line at y = 0, followed by two crossing short bars beyond its -X end.
            AddSegment(mesh,
                new Point3D(0.5, 0, -0.5 * zScale), new Point3D(-0.5, 0, -0.5 * zScale), up, true);
            AddSegment(mesh,
                new Point3D(-0.65, -0.1, -0.5 * zScale), new Point3D(-0.55, 0.1, -0.5 * zScale), up, true);
            AddSegment(mesh,
                new Point3D(-0.55, -0.1, -0.5 * zScale), new Point3D(-0.65, 0.1, -0.5 * zScale), up, true);

            // Near-vertical Y axis line at x ≈ 0, followed by two short bars below its -Y end.
            AddSegment(mesh,
                new Point3D(0.01, 0.5, -0.5 * zScale), new Point3D(-0.01, -0.5, -0.5 * zScale), up, true);
            AddSegment(mesh,
                new Point3D(0.05, -0.55, -0.5 * zScale), new Point3D(-0.05, -0.75, -0.5 * zScale), up, true);
            AddSegment(mesh,
                new Point3D(0, -0.65, -0.5 * zScale), new Point3D(0.05, -0.75, -0.5 * zScale), up, true);
        }

        static void AddSegment(MeshGeometry3D mesh,
            Point3D point1, Point3D point2, Vector3D up)
            => AddSegment(mesh, point1, point2, up, false);

        static void AddSegment(MeshGeometry3D mesh,
            Point3D point1, Point3D point2, Vector3D up, bool extend)
        {
            // Builds a square bar of half-width 0.0075 around the segment. p1 is up rescaled to
            // 0.0075 and p2 is v × p1 rescaled likewise, so both are perpendicular to the segment
            // when up is; their sign combinations at each end give eight corners. If extend is
            // set, each end first moves outward by 0.0075.
            Vector3D v = point2 - point1;

            if (extend)
            {
                Vector3D scaled = ScaleVector(v, 0.0075);
                point1 -= scaled;
                point2 += scaled;
            }

            Vector3D p1 = ScaleVector(up, 0.0075);
            Vector3D p2 = Vector3D.CrossProduct(v, p1);
            p2 = ScaleVector(p2, 0.0075);

            Point3D pp1 = point1 + p1 + p2;
            Point3D pp2 = point1 - p1 + p2;
            Point3D pp3 = point1 + p1 - p2;
            Point3D pp4 = point1 - p1 - p2;
            Point3D pp5 = point2 + p1 + p2;
            Point3D pp6 = point2 - p1 + p2;
            Point3D pp7 = point2 + p1 - p2;
            Point3D pp8 = point2 - p1 - p2;

            // Twelve triangles form the bar's six faces: four sides, then the caps at point1 and
            // point2.
            AddTriangle(mesh, pp1, pp2, pp6);
            AddTriangle(mesh, pp1, pp6, pp5);
            AddTriangle(mesh, pp1, pp5, pp7);
            AddTriangle(mesh, pp1, pp7, pp3);

            AddTriangle(mesh, pp3, pp7, pp8);
            AddTriangle(mesh, pp3, pp8, pp4);
            AddTriangle(mesh, pp4, pp8, pp6);
            AddTriangle(mesh, pp4, pp6, pp2);

            AddTriangle(mesh, pp1, pp3, pp4);
            AddTriangle(mesh, pp1, pp4, pp2);

            AddTriangle(mesh, pp5, pp6, pp8);
            AddTriangle(mesh, pp5, pp8, pp7);
        }

        static Vector3D ScaleVector(Vector3D vector, double length)
        {
            // Returns a vector in the same direction with the given length. For example, (0, 0.5,
            // 0) with length 0.0075 gives factor 0.015 and (0, 0.0075, 0); a zero vector yields
            // NaN components.
            double factor = length / vector.Length;
            return new Vector3D(vector.X * factor, vector.Y * factor, vector.Z * factor);
        }
    }
}
