/*
 * Computes eased values for tweens: each function maps elapsed time t in 0..d onto a curve from b
 * to b + c, with Mathf used only by the sine variants.
 */
using UnityEngine;

namespace DALTETEC.Math
{
	/// <summary>
	/// Penner's easing equations: t is the elapsed time, b the start value, c the change, d the duration.
	/// </summary>
	public static class DALTETECEasing
	{
		public static float EaseNone (float t, float b, float c, float d)
		{
			return c * t / d + b;
		}

		public static float EaseInQuad (float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t + b;
		}

		public static float EaseOutQuad (float t, float b, float c, float d)
		{
			t /= d;
			return -c * t * (t - 2) + b;
		}

		public static float EaseInCubic (float t, float b, float c, float d)
		{
			t /= d;
			return c * t * t * t + b;
		}

		public static float EaseOutCubic (float t, float b, float c, float d)
		{
			t = t / d - 1;
			return c * (t * t * t + 1) + b;
		}

		public static float EaseInOutCubic (float t, float b, float c, float d)
		{
			// Halving d splits the curve at mid-time: for t = d/2, t becomes 1, skips the first
			// branch, turns into -1 and returns c/2 + b.
			t /= d / 2;
			if (t < 1)
			{
				return c / 2 * t * t * t + b;
			}
			t -= 2;
			return c / 2 * (t * t * t + 2) + b;
		}

		public static float EaseInOutQuint (float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1)
			{
				return c / 2 * t * t * t * t * t + b;
			}
			t -= 2;
			return c / 2 * (t * t * t * t * t + 2) + b;
		}

		public static float EaseOutSine (float t, float b, float c, float d)
		{
			return c * Mathf.Sin (t / d * (Mathf.PI / 2)) + b;
		}

		public static float EaseInOutSine (float t, float b, float c, float d)
		{
			return -c / 2 * (Mathf.Cos (Mathf.PI * t / d) - 1) + b;
		}

		public static float EaseOutBounce (float t, float b, float c, float d)
		{
			t /= d;
			// Four parabolic pieces share one scale factor; at t = d the last piece gives 0.984375
			// + 0.015625, so the result is exactly b + c.
			if (t < 1 / 2.75f)
			{
				return c * (7.5625f * t * t) + b;
			}
			if (t < 2 / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return c * (7.5625f * t * t + 0.75f) + b;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return c * (7.5625f * t * t + 0.9375f) + b;
			}
			t -= 2.625f / 2.75f;
			return c * (7.5625f * t * t + 0.984375f) + b;
		}

		public static float EaseInBounce (float t, float b, float c, float d)
		{
			// Runs the bounce backwards in time: at t = 0 it gives c - c + b = b, and at t = d it
			// gives c - 0 + b.
			return c - EaseOutBounce (d - t, 0, c, d) + b;
		}
	}
}
