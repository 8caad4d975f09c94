/*
 * Stand-in for UnityEngine's math types (vectors, matrices, Mathf) and Color, with the members the
 * mod and the host use, computed as Unity computes them.
 */
using System.Runtime.InteropServices;

namespace UnityEngine;

[StructLayout(LayoutKind.Sequential)]
public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public override string ToString() => $"({x:F3}, {y:F3})";
}

[StructLayout(LayoutKind.Sequential)]
public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 one => new(1f, 1f, 1f);

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public Vector3 normalized
    {
        get
        {
            var length = magnitude;
            return length > 1e-5f ? new Vector3(x / length, y / length, z / length) : default;
        }
    }

    public static float Distance(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z).magnitude;

    public override string ToString() => $"({x:F3}, {y:F3}, {z:F3})";
}

[StructLayout(LayoutKind.Sequential)]
public struct Vector4
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Vector4(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public override string ToString() => $"({x:F3}, {y:F3}, {z:F3}, {w:F3})";
}

/// <summary>A 4x4 matrix stored column by column, as Unity stores it.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct Matrix4x4
{
    public float m00, m10, m20, m30;
    public float m01, m11, m21, m31;
    public float m02, m12, m22, m32;
    public float m03, m13, m23, m33;

    public static Matrix4x4 Scale(Vector3 scale) => new()
    {
        m00 = scale.x, m11 = scale.y, m22 = scale.z, m33 = 1f,
    };

    /// <summary>An OpenGL-style perspective projection; the field of view is vertical, in degrees.</summary>
    public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
    {
        var cotangent = 1f / MathF.Tan(fov * MathF.PI / 360f);
        return new Matrix4x4
        {
            m00 = cotangent / aspect,
            m11 = cotangent,
            m22 = -(zFar + zNear) / (zFar - zNear),
            m23 = -2f * zFar * zNear / (zFar - zNear),
            m32 = -1f,
        };
    }

    public Vector3 MultiplyVector(Vector3 v) => new(
        m00 * v.x + m01 * v.y + m02 * v.z,
        m10 * v.x + m11 * v.y + m12 * v.z,
        m20 * v.x + m21 * v.y + m22 * v.z);

    public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new(
        m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
        m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
        m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
        m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);
    public static float Min(float a, float b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static float Exp(float power) => MathF.Exp(power);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a = 1f)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white => new(1f, 1f, 1f);
    public static Color red => new(1f, 0f, 0f);
    public static Color green => new(0f, 1f, 0f);
    public static Color blue => new(0f, 0f, 1f);
    public static Color yellow => new(1f, 0.92156863f, 0.015686275f);
    public static Color cyan => new(0f, 1f, 1f);
    public static Color magenta => new(1f, 0f, 1f);
}

/// <summary>
/// Unity's Time.unscaledDeltaTime has no setter and is advanced by the engine; here it is a plain
/// static property that keeps whatever was last assigned and starts at 0.
/// </summary>
public static class Time
{
    /// <summary>Seconds since the last frame, set by the host each frame.</summary>
    public static float unscaledDeltaTime { get; set; }
}
