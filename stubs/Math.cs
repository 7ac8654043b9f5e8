// Stand-in for the XNA 3.1 math types (Microsoft.Xna.Framework): Vector2, Vector3, Matrix, MathHelper, Rectangle, BoundingSphere.
using System;
using Num = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float ToRadians(float degrees) { return (float)(degrees * Math.PI / 180.0); }
        public static float ToDegrees(float radians) { return (float)(radians * 180.0 / Math.PI); }
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }
        public static Vector2 One { get { return new Vector2(1, 1); } }

        public static float Distance(Vector2 a, Vector2 b) { return Num.Vector2.Distance(new Num.Vector2(a.X, a.Y), new Num.Vector2(b.X, b.Y)); }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        public static Vector2 operator /(Vector2 v, float s) { return new Vector2(v.X / s, v.Y / s); }

        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float value) { X = Y = Z = value; }
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero { get { return new Vector3(0); } }

        internal Num.Vector3 ToNumerics() { return new Num.Vector3(X, Y, Z); }
        internal static Vector3 FromNumerics(Num.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public float Length() { return ToNumerics().Length(); }

        // As in XNA, a zero vector normalizes to NaN components.
        public void Normalize() { this = Normalize(this); }
        public static Vector3 Normalize(Vector3 v) { return FromNumerics(Num.Vector3.Normalize(v.ToNumerics())); }

        public static float Distance(Vector3 a, Vector3 b) { return Num.Vector3.Distance(a.ToNumerics(), b.ToNumerics()); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return v * s; }

        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
    }

    /// <summary>
    /// Row-vector matrix as in XNA; System.Numerics.Matrix4x4 uses the same convention and does the work.
    /// </summary>
    public struct Matrix
    {
        /// <summary>
        /// The matrix sits in an internal System.Numerics field, while XNA's Matrix exposes M11 to
        /// M44 as public fields and has a public sixteen-value constructor, so outside this
        /// assembly a matrix can only come from the Create methods, Identity or multiplication.
        /// </summary>
        internal Num.Matrix4x4 m;

        internal Matrix(Num.Matrix4x4 m) { this.m = m; }

        public static Matrix Identity { get { return new Matrix(Num.Matrix4x4.Identity); } }

        public static Matrix CreateScale(float scale) { return new Matrix(Num.Matrix4x4.CreateScale(scale)); }
        public static Matrix CreateTranslation(Vector3 position) { return new Matrix(Num.Matrix4x4.CreateTranslation(position.ToNumerics())); }
        public static Matrix CreateTranslation(float x, float y, float z) { return new Matrix(Num.Matrix4x4.CreateTranslation(x, y, z)); }
        public static Matrix CreateRotationX(float radians) { return new Matrix(Num.Matrix4x4.CreateRotationX(radians)); }
        public static Matrix CreateRotationY(float radians) { return new Matrix(Num.Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateRotationZ(float radians) { return new Matrix(Num.Matrix4x4.CreateRotationZ(radians)); }
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) { return new Matrix(Num.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll)); }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(Num.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(Num.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        public static Matrix CreateBillboard(Vector3 objectPosition, Vector3 cameraPosition, Vector3 cameraUpVector, Vector3? cameraForwardVector)
        {
            Num.Vector3 forward = cameraForwardVector.HasValue ? cameraForwardVector.Value.ToNumerics() : -Num.Vector3.UnitZ;
            return new Matrix(Num.Matrix4x4.CreateBillboard(objectPosition.ToNumerics(), cameraPosition.ToNumerics(), cameraUpVector.ToNumerics(), forward));
        }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.m * b.m); }

        internal Vector3 TransformPoint(Vector3 v) { return Vector3.FromNumerics(Num.Vector3.Transform(v.ToNumerics(), m)); }

        public override string ToString() { return m.ToString(); }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }

        public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
    }

    public struct BoundingSphere
    {
        internal Vector3 Center;
        internal float Radius;

        internal BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public bool Intersects(BoundingSphere sphere)
        {
            float reach = Radius + sphere.Radius;
            Vector3 d = Center - sphere.Center;
            return d.X * d.X + d.Y * d.Y + d.Z * d.Z <= reach * reach;
        }

        /// <summary>
        /// Moves the centre through the matrix and scales the radius by the matrix's largest axis scale.
        /// </summary>
        public BoundingSphere Transform(Matrix matrix)
        {
            Num.Matrix4x4 m = matrix.m;
            float x = m.M11 * m.M11 + m.M12 * m.M12 + m.M13 * m.M13;
            float y = m.M21 * m.M21 + m.M22 * m.M22 + m.M23 * m.M23;
            float z = m.M31 * m.M31 + m.M32 * m.M32 + m.M33 * m.M33;
            return new BoundingSphere(matrix.TransformPoint(Center), Radius * (float)Math.Sqrt(Math.Max(x, Math.Max(y, z))));
        }
    }
}
