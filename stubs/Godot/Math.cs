// Stands in for the Godot engine's math types: Vector2, Vector2I, Rect2, Rect2I, Color, Colors, Mathf and
// RandomNumberGenerator.
using System;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 Zero => new(0, 0);
        public static Vector2 One => new(1, 1);
        public static Vector2 Up => new(0, -1);
        public static Vector2 Down => new(0, 1);
        public static Vector2 Left => new(-1, 0);
        public static Vector2 Right => new(1, 0);
        public float Length() => MathF.Sqrt(X * X + Y * Y);
        public Vector2 Normalized() { float l = Length(); return l == 0 ? this : new Vector2(X / l, Y / l); }
        public float DistanceTo(Vector2 to) => (to - this).Length();
        public float AngleTo(Vector2 to) => MathF.Atan2(X * to.Y - Y * to.X, X * to.X + Y * to.Y);
        public Vector2 MoveToward(Vector2 to, float delta) { var d = to - this; float l = d.Length(); return l <= delta || l < 1e-6f ? to : this + d / l * delta; }
        public static Vector2 operator +(Vector2 left, Vector2 right) => new(left.X + right.X, left.Y + right.Y);
        public static Vector2 operator -(Vector2 left, Vector2 right) => new(left.X - right.X, left.Y - right.Y);
        public static Vector2 operator *(Vector2 vec, float scale) => new(vec.X * scale, vec.Y * scale);
        public static Vector2 operator *(Vector2 left, Vector2 right) => new(left.X * right.X, left.Y * right.Y);
        public static Vector2 operator /(Vector2 vec, float divisor) => new(vec.X / divisor, vec.Y / divisor);
        public static Vector2 operator /(Vector2 vec, Vector2 divisorv) => new(vec.X / divisorv.X, vec.Y / divisorv.Y);
        public static bool operator ==(Vector2 left, Vector2 right) => left.Equals(right);
        public static bool operator !=(Vector2 left, Vector2 right) => !left.Equals(right);
        public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({Variant.Num(X)}, {Variant.Num(Y)})";
    }

    public struct Vector2I : IEquatable<Vector2I>
    {
        public int X, Y;
        public Vector2I(int x, int y) { X = x; Y = y; }
        public static implicit operator Vector2(Vector2I value) => new(value.X, value.Y);
        public static Vector2I operator +(Vector2I left, Vector2I right) => new(left.X + right.X, left.Y + right.Y);
        public static Vector2I operator -(Vector2I left, Vector2I right) => new(left.X - right.X, left.Y - right.Y);
        public static Vector2I operator *(Vector2I vec, int scale) => new(vec.X * scale, vec.Y * scale);
        public static Vector2I operator /(Vector2I vec, int divisor) => new(vec.X / divisor, vec.Y / divisor);
        public static bool operator ==(Vector2I left, Vector2I right) => left.Equals(right);
        public static bool operator !=(Vector2I left, Vector2I right) => !left.Equals(right);
        public bool Equals(Vector2I other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is Vector2I v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }

    public struct Rect2 : IEquatable<Rect2>
    {
        public Vector2 Position { get; set; }
        public Vector2 Size { get; set; }
        public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }
        public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height)) { }
        public bool HasPoint(Vector2 point) => point.X >= Position.X && point.Y >= Position.Y && point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;
        public bool Equals(Rect2 other) => Position == other.Position && Size == other.Size;
        public override bool Equals(object obj) => obj is Rect2 r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(Position, Size);
        public override string ToString() => $"[P: {Position}, S: {Size}]";
    }

    public struct Rect2I : IEquatable<Rect2I>
    {
        public Vector2I Position { get; set; }
        public Vector2I Size { get; set; }
        public Rect2I(Vector2I position, Vector2I size) { Position = position; Size = size; }
        public Rect2I(int x, int y, int width, int height) : this(new Vector2I(x, y), new Vector2I(width, height)) { }
        public bool Equals(Rect2I other) => Position == other.Position && Size == other.Size;
        public override bool Equals(object obj) => obj is Rect2I r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(Position, Size);
        public override string ToString() => $"[P: {Position}, S: {Size}]";
    }

    public struct Color : IEquatable<Color>
    {
        public float R, G, B, A;
        public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);
        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override string ToString() => $"({R}, {G}, {B}, {A})";
    }

    public static class Colors
    {
        public static Color Aqua => new(0f, 1f, 1f);
        public static Color Beige => new(0.96f, 0.96f, 0.86f);
        public static Color CornflowerBlue => new(0.39f, 0.58f, 0.93f);
        public static Color Crimson => new(0.86f, 0.08f, 0.24f);
        public static Color DarkGray => new(0.66f, 0.66f, 0.66f);
        public static Color Red => new(1f, 0f, 0f);
        public static Color WebPurple => new(0.5f, 0f, 0.5f);
        public static Color White => new(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public const float Tau = MathF.PI * 2;
        public static int Abs(int s) => Math.Abs(s);
        public static float Abs(float s) => MathF.Abs(s);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Cos(float s) => MathF.Cos(s);
        public static float Sin(float s) => MathF.Sin(s);
        public static float Sqrt(float s) => MathF.Sqrt(s);
        public static float Log(float s) => MathF.Log(s);
        public static bool IsEqualApprox(float a, float b) => a == b || MathF.Abs(a - b) < Math.Max(1e-5f * MathF.Abs(a), 1e-5f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static int PosMod(int a, int b) { int c = a % b; return (c < 0 && b > 0) || (c > 0 && b < 0) ? c + b : c; }
        public static float PosMod(float a, float b) { float c = a % b; return (c < 0 && b > 0) || (c > 0 && b < 0) ? c + b : c; }
        public static int RoundToInt(float s) => (int)MathF.Round(s);
    }

    public partial class RandomNumberGenerator : RefCounted
    {
        private Random _rng = new();
        public void Randomize() => _rng = new Random();
        public float RandfRange(float from, float to) => from + (float)_rng.NextDouble() * (to - from);
        public int RandiRange(int from, int to) => (int)_rng.NextInt64(Math.Min(from, to), (long)Math.Max(from, to) + 1);
    }
}
