// Stand-in for GTA IV and its .NET ScriptHook: positions and headings.
using System;

namespace GTA
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }

        public float DistanceTo(Vector3 other) { return (this - other).Length(); }

        public float DistanceTo2D(Vector3 other) { return new Vector3(X - other.X, Y - other.Y, 0).Length(); }

        public static Vector3 Normalize(Vector3 v)
        {
            float length = v.Length();
            return length == 0 ? Zero : v * (1 / length);
        }

        /// <summary>Degrees in (-180, 180]: 0 is +Y (north), +90 is -X (west).</summary>
        public float ToHeading()
        {
            float heading = (float)(Math.Atan2(-X, Y) * 180 / Math.PI);
            return heading <= -180 ? heading + 360 : heading;
        }

        /// <summary>The world has no terrain: every point already stands on the ground.</summary>
        public Vector3 ToGround() { return this; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.X * f, a.Y * f, a.Z * f); }

        public override string ToString() { return X + ", " + Y + ", " + Z; }
    }

    public static class Helper
    {
        /// <summary>The unit vector of a heading, the inverse of <see cref="Vector3.ToHeading"/>.</summary>
        public static Vector3 HeadingToDirection(float heading)
        {
            double radians = heading * Math.PI / 180;
            return new Vector3((float)-Math.Sin(radians), (float)Math.Cos(radians), 0);
        }

        /// <summary>An offset (X right, Y forward) turned by a heading.</summary>
        internal static Vector3 Turn(Vector3 offset, float heading)
        {
            Vector3 forward = HeadingToDirection(heading), right = new Vector3(forward.Y, -forward.X, 0);
            return right * offset.X + forward * offset.Y + new Vector3(0, 0, offset.Z);
        }
    }
}
