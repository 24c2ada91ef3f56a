// Stand-in for the Unity engine (Unity.Mathematics), not the engine: only what this project calls.
// System.Numerics does the arithmetic.
using System;
using SN = System.Numerics;

namespace Unity.Mathematics
{
    public record struct float2(float x, float y);
    public record struct int2(int x, int y);
    public record struct float4(float x, float y, float z, float w);
    public record struct bool4(bool x, bool y, bool z, bool w);

    public record struct float3(float x, float y, float z)
    {
        public static float3 operator +(float3 a, float3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float b) => new(a.x * b, a.y * b, a.z * b);
        public static float3 operator /(float3 a, float b) => new(a.x / b, a.y / b, a.z / b);
        public static implicit operator float3(UnityEngine.Vector3 v) => new(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new(v.x, v.y, v.z);
        public static implicit operator SN.Vector3(float3 v) => new(v.x, v.y, v.z);
        public static implicit operator float3(SN.Vector3 v) => new(v.X, v.Y, v.Z);
    }

    public record struct quaternion(float4 value)
    {
        public quaternion(float x, float y, float z, float w) : this(new float4(x, y, z, w)) { }
        public static quaternion identity => new(0, 0, 0, 1);
        public static quaternion RotateX(float angle) => SN.Quaternion.CreateFromAxisAngle(SN.Vector3.UnitX, angle);
        public static quaternion RotateY(float angle) => SN.Quaternion.CreateFromAxisAngle(SN.Vector3.UnitY, angle);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new(q.x, q.y, q.z, q.w);
        public static implicit operator SN.Quaternion(quaternion q) => new(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(SN.Quaternion q) => new(q.X, q.Y, q.Z, q.W);
    }

    public static class math
    {
        public static float floor(float x) => MathF.Floor(x);
        public static float abs(float x) => MathF.Abs(x);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float sin(float x) => MathF.Sin(x);
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static int min(int a, int b) => Math.Min(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        public static float max(float a, float b) => MathF.Max(a, b);
        public static float clamp(float x, float a, float b) => MathF.Max(a, MathF.Min(b, x));
        public static float dot(float3 a, float3 b) => SN.Vector3.Dot(a, b);
        public static float3 cross(float3 a, float3 b) => SN.Vector3.Cross(a, b);
        public static float distancesq(float3 a, float3 b) => SN.Vector3.DistanceSquared(a, b);
        /// <summary>
        /// Unity's normalizesafe returns the default only when the squared length is at most the
        /// smallest normal float (about 1.18e-38); this stub's larger cutoff of 1e-35 also returns
        /// zero for vectors that Unity would normalize.
        /// </summary>
        public static float3 normalizesafe(float3 v) => dot(v, v) > 1e-35f ? SN.Vector3.Normalize(v) : default;
        public static bool4 isfinite(float4 v) => new(float.IsFinite(v.x), float.IsFinite(v.y), float.IsFinite(v.z), float.IsFinite(v.w));
        public static bool all(bool4 b) => b.x && b.y && b.z && b.w;
        public static quaternion normalize(quaternion q) => SN.Quaternion.Normalize(q);
        public static quaternion inverse(quaternion q) => SN.Quaternion.Inverse(q);
        public static quaternion mul(quaternion a, quaternion b) => (SN.Quaternion)a * b;
        public static quaternion slerp(quaternion a, quaternion b, float t) => SN.Quaternion.Slerp(a, b, t);
        public static float3 rotate(quaternion q, float3 v) => SN.Vector3.Transform(v, (SN.Quaternion)q);
        public static float3 forward(quaternion q) => rotate(q, new float3(0, 0, 1));
    }

    // Only its name is used (EntityMoverSystem aliases it).
    public struct Random { }
}
