// Stand-in for the XNA Framework 4.0 math types (Vector2, Vector3, Matrix, MathHelper, Color):
// the math hands on to System.Numerics, which uses the same row-vector conventions.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 V => new N.Vector3(X, Y, Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.V - b.V);
        public static Vector3 Transform(Vector3 position, Matrix matrix) => new Vector3(N.Vector3.Transform(position.V, matrix.M));
        public static float DistanceSquared(Vector3 a, Vector3 b) => N.Vector3.DistanceSquared(a.V, b.V);
    }

    public struct Matrix
    {
        internal N.Matrix4x4 M;
        Matrix(N.Matrix4x4 m) { M = m; }

        public static Matrix CreateRotationX(float radians) => new Matrix(N.Matrix4x4.CreateRotationX(radians));
        public static Matrix CreateRotationY(float radians) => new Matrix(N.Matrix4x4.CreateRotationY(radians));
        public static Matrix CreateRotationZ(float radians) => new Matrix(N.Matrix4x4.CreateRotationZ(radians));
        public static Matrix CreateTranslation(float x, float y, float z) => new Matrix(N.Matrix4x4.CreateTranslation(x, y, z));
        public static Matrix CreateScale(float scale) => new Matrix(N.Matrix4x4.CreateScale(scale));
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector) =>
            new Matrix(N.Matrix4x4.CreateLookAt(cameraPosition.V, cameraTarget.V, cameraUpVector.V));
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance) =>
            new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4.Invert(matrix.M, out N.Matrix4x4 result);
            return new Matrix(result);
        }
        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(a.M * b.M);
    }

    public static class MathHelper
    {
        public static float ToRadians(float degrees) => (float)(degrees * Math.PI / 180.0);
    }

    /// <summary>
    /// Unlike XNA's Color, which has public constructors from components and many named colors,
    /// this stub can only give the six named colors below, each wrapping the System.Drawing color
    /// of the same name.
    /// </summary>
    public struct Color
    {
        internal System.Drawing.Color C;
        Color(System.Drawing.Color c) { C = c; }

        public static Color White => new Color(System.Drawing.Color.White);
        public static Color Blue => new Color(System.Drawing.Color.Blue);
        public static Color Red => new Color(System.Drawing.Color.Red);
        public static Color Green => new Color(System.Drawing.Color.Green);
        public static Color Yellow => new Color(System.Drawing.Color.Yellow);
        public static Color Black => new Color(System.Drawing.Color.Black);
    }
}
