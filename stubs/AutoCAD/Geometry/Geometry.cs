// Stand-in for the AutoCAD .NET API (host not available here).
using System;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Geometry;

public readonly record struct Point2d(double X, double Y)
{
    public static Point2d Origin => new(0, 0);

    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X},{Y})");
}

public readonly record struct Point3d(double X, double Y, double Z)
{
    public static Point3d Origin => new(0, 0, 0);

    public static Vector3d operator -(Point3d a, Point3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public static Point3d operator +(Point3d p, Vector3d v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

    public static Point3d operator -(Point3d p, Vector3d v) => new(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

    public Point3d TransformBy(Matrix3d transform) => transform.Apply(this, 1);

    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X},{Y},{Z})");
}

public readonly record struct Vector3d(double X, double Y, double Z)
{
    public static Vector3d XAxis => new(1, 0, 0);

    public static Vector3d YAxis => new(0, 1, 0);

    public static Vector3d ZAxis => new(0, 0, 1);

    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

    public static Vector3d operator -(Vector3d a, Vector3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public static Vector3d operator *(Vector3d a, double f) => new(a.X * f, a.Y * f, a.Z * f);

    public Vector3d GetNormal()
    {
        var length = Length;
        if (length == 0) throw Errors.New(ErrorStatus.InvalidInput, "zero-length vector");
        return this * (1 / length);
    }

    public Vector3d CrossProduct(Vector3d v) => new(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

    public Vector3d TransformBy(Matrix3d transform)
    {
        var p = transform.Apply(new Point3d(X, Y, Z), 0);
        return new Vector3d(p.X, p.Y, p.Z);
    }

    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X},{Y},{Z})");
}

/// <summary>A plane's origin and its two axes.</summary>
public readonly record struct CoordinateSystem3d(Point3d Origin, Vector3d Xaxis, Vector3d Yaxis);

/// <summary>A 4x4 transformation (row-major; points are columns, so a * b applies b first).</summary>
public readonly struct Matrix3d
{
    private readonly double[]? _m;

    private Matrix3d(double[] m) => _m = m;

    private double this[int row, int column] => _m?[row * 4 + column] ?? (row == column ? 1 : 0);

    public static Matrix3d Displacement(Vector3d vector)
    {
        var m = IdentityArray();
        m[3] = vector.X;
        m[7] = vector.Y;
        m[11] = vector.Z;
        return new Matrix3d(m);
    }

    /// <summary>Rotation by angle (radians, counter-clockwise seen against the axis) around the axis through center.</summary>
    public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
    {
        var u = axis.GetNormal();
        double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
        var r = new[]
        {
            t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
            t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X, 0,
            t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c, 0,
            0, 0, 0, 1,
        };
        return Displacement(center - Point3d.Origin) * new Matrix3d(r) * Displacement(Point3d.Origin - center);
    }

    /// <summary>Maps the XY plane whose normal is given (axes by the DXF arbitrary-axis rule) to world coordinates.</summary>
    public static Matrix3d PlaneToWorld(Vector3d normal)
    {
        var n = normal.GetNormal();
        var ax = (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(n).GetNormal();
        var ay = n.CrossProduct(ax);
        return new Matrix3d(new[] { ax.X, ay.X, n.X, 0, ax.Y, ay.Y, n.Y, 0, ax.Z, ay.Z, n.Z, 0, 0, 0, 0, 1 });
    }

    public static Matrix3d operator *(Matrix3d a, Matrix3d b)
    {
        var m = new double[16];
        for (var i = 0; i < 4; i++)
        for (var j = 0; j < 4; j++)
        for (var k = 0; k < 4; k++)
            m[i * 4 + j] += a[i, k] * b[k, j];
        return new Matrix3d(m);
    }

    public Matrix3d Inverse()
    {
        var a = new double[16];
        for (var i = 0; i < 16; i++) a[i] = this[i / 4, i % 4];
        var inv = IdentityArray();
        for (var c = 0; c < 4; c++)
        {
            var p = c;
            for (var r = c + 1; r < 4; r++)
                if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
            if (Math.Abs(a[p * 4 + c]) < 1e-12) throw Errors.New(ErrorStatus.InvalidInput, "singular matrix");
            for (var j = 0; j < 4; j++)
            {
                (a[c * 4 + j], a[p * 4 + j]) = (a[p * 4 + j], a[c * 4 + j]);
                (inv[c * 4 + j], inv[p * 4 + j]) = (inv[p * 4 + j], inv[c * 4 + j]);
            }
            var d = a[c * 4 + c];
            for (var j = 0; j < 4; j++)
            {
                a[c * 4 + j] /= d;
                inv[c * 4 + j] /= d;
            }
            for (var r = 0; r < 4; r++)
            {
                if (r == c) continue;
                var f = a[r * 4 + c];
                for (var j = 0; j < 4; j++)
                {
                    a[r * 4 + j] -= f * a[c * 4 + j];
                    inv[r * 4 + j] -= f * inv[c * 4 + j];
                }
            }
        }
        return new Matrix3d(inv);
    }

    /// <summary>How much the transform stretches lengths (taken along the X axis).</summary>
    internal double ScaleFactor => Vector3d.XAxis.TransformBy(this).Length;

    internal Point3d Apply(Point3d p, double w) => new(
        this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3] * w,
        this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3] * w,
        this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3] * w);

    private static double[] IdentityArray() => new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
}
