// Stand-in for the Navisworks .NET API (Autodesk.Navisworks.Api.*) used by the DalnoLor plug-in; in memory, no rendering.
using System;

namespace Autodesk.Navisworks.Api
{
    public enum ViewpointProjection { Perspective, Orthographic }

    public enum ViewpointRenderStyle { Shaded }

    public enum ViewpointLighting { None }

    /// <summary>A camera: it looks along its local -Z with its local +Y up, turned by Rotation.</summary>
    public class Viewpoint
    {
        public Point3D Position { get; set; } = new Point3D(0, 0, 0);

        public Rotation3D Rotation { get; set; } = new Rotation3D(0, 0, 0, 1);

        public ViewpointProjection Projection { get; set; }

        /// <summary>Vertical field of view in radians.</summary>
        public double HeightField { get; set; } = Math.PI / 4;

        public double AspectRatio { get; set; } = 1;

        public double FocalDistance { get; set; } = 1;

        public double VerticalExtentAtFocalDistance => 2 * FocalDistance * Math.Tan(HeightField / 2);

        public ViewpointRenderStyle RenderStyle { get; set; }

        public ViewpointLighting Lighting { get; set; }

        public Viewpoint CreateCopy() => (Viewpoint)MemberwiseClone();

        public void SetExtentsAtFocalDistance(double width, double height)
        {
            HeightField = 2 * Math.Atan(height / (2 * FocalDistance));
            AspectRatio = width / height;
        }

        public void AlignUp(Vector3D up) => Turn(new Vector3D(0, 1, 0), up, new Vector3D(0, 0, -1));

        public void AlignDirection(Vector3D direction) => Turn(new Vector3D(0, 0, -1), direction, new Vector3D(0, 1, 0));

        // Turns the camera by the shortest arc that brings its local axis onto the given world vector
        // (half a turn about its other axis when they are opposite).
        private void Turn(Vector3D axis, Vector3D target, Vector3D otherAxis)
        {
            var f = Rotate(axis);
            var t = target.Normalize();
            var dot = f.X * t.X + f.Y * t.Y + f.Z * t.Z;
            Rotation3D turn;
            if (dot < -0.999999)
            {
                var o = Rotate(otherAxis);
                turn = new Rotation3D(o.X, o.Y, o.Z, 0);
            }
            else
            {
                turn = new Rotation3D(f.Y * t.Z - f.Z * t.Y, f.Z * t.X - f.X * t.Z, f.X * t.Y - f.Y * t.X, 1 + dot).Normalize();
            }

            var r = Rotation;
            Rotation = new Rotation3D(turn.D * r.A + turn.A * r.D + turn.B * r.C - turn.C * r.B,
                                      turn.D * r.B + turn.B * r.D + turn.C * r.A - turn.A * r.C,
                                      turn.D * r.C + turn.C * r.D + turn.A * r.B - turn.B * r.A,
                                      turn.D * r.D - turn.A * r.A - turn.B * r.B - turn.C * r.C).Normalize();
        }

        // v' = q v q^-1 for the unit quaternion q = Rotation.
        private Vector3D Rotate(Vector3D v)
        {
            var q = Rotation;
            double tx = 2 * (q.B * v.Z - q.C * v.Y), ty = 2 * (q.C * v.X - q.A * v.Z), tz = 2 * (q.A * v.Y - q.B * v.X);
            return new Vector3D(v.X + q.D * tx + q.B * tz - q.C * ty,
                                v.Y + q.D * ty + q.C * tx - q.A * tz,
                                v.Z + q.D * tz + q.A * ty - q.B * tx);
        }
    }

    /// <summary>A quaternion: (A, B, C) the vector part, D the scalar part.</summary>
    public class Rotation3D
    {
        public Rotation3D(double a, double b, double c, double d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public double A { get; }

        public double B { get; }

        public double C { get; }

        public double D { get; }

        public Rotation3D Invert()
        {
            var n = A * A + B * B + C * C + D * D;
            return new Rotation3D(-A / n, -B / n, -C / n, D / n);
        }

        public Rotation3D Normalize()
        {
            var n = Math.Sqrt(A * A + B * B + C * C + D * D);
            return new Rotation3D(A / n, B / n, C / n, D / n);
        }
    }

    public class Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Vector3D Multiply(double factor) => new Vector3D(X * factor, Y * factor, Z * factor);

        public UnitVector3D Normalize() => new UnitVector3D(X, Y, Z);
    }

    public class UnitVector3D
    {
        public UnitVector3D(double x, double y, double z)
        {
            var length = Math.Sqrt(x * x + y * y + z * z);
            X = x / length;
            Y = y / length;
            Z = z / length;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }

    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Point3D Add(Vector3D vector) => new Point3D(X + vector.X, Y + vector.Y, Z + vector.Z);

        public double DistanceTo(Point3D point) => Math.Sqrt(Math.Pow(X - point.X, 2) + Math.Pow(Y - point.Y, 2) + Math.Pow(Z - point.Z, 2));
    }
}
