// Stand-in for the Unity engine: vectors, colours, maths, time, input and the console.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public struct Rect
	{
		public float width, height;
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1); } }
		public static Color red { get { return new Color(1, 0, 0); } }
	}

	public static class Mathf
	{
		public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float InverseLerp(float a, float b, float value) { return a == b ? 0f : Clamp01((value - a) / (b - a)); }

		/// <summary>2D gradient noise in 0..1: smooth, and 0.5 on every whole point.</summary>
		public static float PerlinNoise(float x, float y)
		{
			int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
			float fx = x - ix, fy = y - iy, u = Fade(fx);
			float bottom = Lerp(Gradient(ix, iy, fx, fy), Gradient(ix + 1, iy, fx - 1, fy), u);
			float top = Lerp(Gradient(ix, iy + 1, fx, fy - 1), Gradient(ix + 1, iy + 1, fx - 1, fy - 1), u);
			return Clamp01(0.5f + 0.5f * Lerp(bottom, top, Fade(fy)));
		}

		static float Fade(float t) { return t * t * t * (t * (t * 6 - 15) + 10); }

		static float Gradient(int x, int y, float dx, float dy)
		{
			int h = x * 73856093 ^ y * 19349663;
			h = (h ^ (h >> 13)) * 1274126177;
			h ^= h >> 16;
			return ((h & 1) == 0 ? dx : -dx) + ((h & 2) == 0 ? dy : -dy);
		}
	}

	public static class Random
	{
		static System.Random s_random = new System.Random();
		/// <summary>
		/// The result never reaches max here, while Unity's float Range can return max itself.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }
	}

	public static class Time
	{
		/// <summary>
		/// A constant 0.02 here; in Unity the fixed step is a setting that scripts can change.
		/// </summary>
		public const float fixedDeltaTime = 0.02f;
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public enum KeyCode { DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

	public static class Input
	{
		internal static HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_last = s_held;
		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_held.Contains(key) && !s_last.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_held.Contains(key) && s_last.Contains(key); }
	}

	public static class Application
	{
		public static bool isEditor;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine(message); }
	}
}
