// Stand-in for Unity's math types: Vector2, Vector3, Quaternion, Mathf and Color, with the members the scripts call.
namespace UnityEngine;

/// <summary>
/// Value types doing the scripts' vector, rotation and colour math in single precision. Quaternion
/// hands products, Euler angles and vector rotation to System.Numerics.Quaternion, and each Lerp
/// clamps t to 0..1.
/// </summary>
public struct Vector2(float x, float y)
{
    public float x = x, y = y;

    public float magnitude => Mathf.Sqrt(x * x + y * y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static Vector3 zero => new Vector3(0f, 0f, 0f);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    /// <summary>
    /// Compares components exactly, unlike Unity, which counts vectors within about 1e-5 of each
    /// other as equal.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) => (a.x, a.y, a.z) == (b.x, b.y, b.z);
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;

    public static Quaternion identity => new(0f, 0f, 0f, 1f);

    System.Numerics.Quaternion Numeric => new(x, y, z, w);

    static Quaternion From(System.Numerics.Quaternion q) => new(q.X, q.Y, q.Z, q.W);

    // Unity's order: z, then x, then y, in degrees.
    internal static Quaternion Euler(float x, float y, float z) =>
        From(System.Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.PI / 180f, x * Mathf.PI / 180f, z * Mathf.PI / 180f));

    public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.Numeric * b.Numeric);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        System.Numerics.Vector3 r = System.Numerics.Vector3.Transform(new(v.x, v.y, v.z), q.Numeric);
        return new Vector3(r.X, r.Y, r.Z);
    }

    public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
}

public static class Mathf
{
    public const float PI = MathF.PI;

    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static int Min(int a, int b) => Math.Min(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
}

public struct Color(float r, float g, float b, float a = 1f)
{
    public float r = r, g = g, b = b, a = a;

    public static Color white => new Color(1f, 1f, 1f);

    public static Color Lerp(Color a, Color b, float t)
    {
        t = Mathf.Clamp01(t);
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    public static Color HSVToRGB(float H, float S, float V)
    {
        float Channel(float n)
        {
            float k = (n + H * 6f) % 6f;
            return V - V * S * Math.Max(0f, Math.Min(Math.Min(k, 4f - k), 1f));
        }
        return new Color(Channel(5f), Channel(3f), Channel(1f));
    }

    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}
