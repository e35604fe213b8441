// Stand-in for Unity's engine API: Mathf and Random.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}
	}

	public static class Random
	{
		private static readonly System.Random s_random = new System.Random();
		private static readonly object s_lock = new object();

		/// <summary>A whole number from min (inclusive) to max (exclusive); min when max is not above it.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
			{
				return min;
			}
			lock (s_lock)
			{
				return s_random.Next(min, max);
			}
		}

		/// <summary>A number from min to max, both inclusive.</summary>
		public static float Range(float min, float max)
		{
			lock (s_lock)
			{
				return min + (float)s_random.NextDouble() * (max - min);
			}
		}
	}
}
