// Part of the headless stand-in for the Unity engine: Random (xorshift128, seedable).
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static uint s0, s1, s2, s3;

		static Random ()
		{
			seed = Environment.TickCount;
		}

		public static int seed
		{
			set
			{
				s0 = (uint)value;
				s1 = s0 * 1812433253u + 1u;
				s2 = s1 * 1812433253u + 1u;
				s3 = s2 * 1812433253u + 1u;
			}
		}

		static uint Next ()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// In [0, 1], both ends included.
		public static float value
		{
			get { return (Next () & 0x7FFFFF) * (1f / 8388607f); }
		}

		public static float Range (float min, float max)
		{
			return min + (max - min) * value;
		}

		// min included, max excluded; min when they are equal; (max, min] when max < min.
		public static int Range (int min, int max)
		{
			if (min < max)
				return (int)(min + (long)(Next () % (uint)((long)max - min)));
			if (min > max)
				return (int)(min - (long)(Next () % (uint)((long)min - max)));
			return min;
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range (-1f, 1f);
				float a = Range (0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt (1f - z * z);
				return new Vector3 (r * Mathf.Cos (a), r * Mathf.Sin (a), z);
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range (0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt (value);
				return new Vector2 (r * Mathf.Cos (a), r * Mathf.Sin (a));
			}
		}
	}
}
