using UnityEngine;

namespace DALTETEC.Math
{
	public static class DALTETECMath
	{
		public const float Epsilon = 1e-5f;
		public const float SqrEpsilon = Epsilon * Epsilon;

		/// <summary>Writes the normalized vector (zero for a zero vector) to result and returns the length.</summary>
		public static float NormalizeRetMag (this Vector3 v, ref Vector3 result)
		{
			float mag = v.magnitude;
			result = mag > Epsilon ? v / mag : Vector3.zero;
			return mag;
		}

		public static void ScaleBy (this Quaternion q, float s, ref Quaternion result)
		{
			result = new Quaternion (q.x * s, q.y * s, q.z * s, q.w * s);
		}

		public static void Add (this Quaternion q, Quaternion other, ref Quaternion result)
		{
			result = new Quaternion (q.x + other.x, q.y + other.y, q.z + other.z, q.w + other.w);
		}

		public static void Normalize (this Quaternion q, ref Quaternion result)
		{
			float mag = Mathf.Sqrt (q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			result = mag > Epsilon ? new Quaternion (q.x / mag, q.y / mag, q.z / mag, q.w / mag) : Quaternion.identity;
		}

		/// <summary>Inverse of a rotation plus translation (no scale): the transposed rotation and the translation taken back through it.</summary>
		public static Matrix4x4 GetFastInverse (this Matrix4x4 m)
		{
			Matrix4x4 r = Matrix4x4.identity;
			r.m00 = m.m00; r.m01 = m.m10; r.m02 = m.m20;
			r.m10 = m.m01; r.m11 = m.m11; r.m12 = m.m21;
			r.m20 = m.m02; r.m21 = m.m12; r.m22 = m.m22;
			r.m03 = -(r.m00 * m.m03 + r.m01 * m.m13 + r.m02 * m.m23);
			r.m13 = -(r.m10 * m.m03 + r.m11 * m.m13 + r.m12 * m.m23);
			r.m23 = -(r.m20 * m.m03 + r.m21 * m.m13 + r.m22 * m.m23);
			return r;
		}

		public static Vector3 GetZAxis (this Matrix4x4 m)
		{
			return new Vector3 (m.m02, m.m12, m.m22);
		}
	}
}
