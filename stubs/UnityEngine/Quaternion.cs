// Part of the headless stand-in for the Unity engine: Quaternion.
namespace UnityEngine
{
	/// <summary>
	/// Holds a rotation as x, y, z and w. Euler, AngleAxis, FromToRotation and LookRotation
	/// (through FromAxes) build one, the first product composes two rotations, and the second turns
	/// a vector. Lerp and Slerp blend along the shorter arc by negating to when the dot product is
	/// negative. FromToRotation, FromAxes, Lerp and Slerp end in Normalized, which gives identity
	/// for a near-zero length, so a zero axis or zero look vector yields identity.
	/// </summary>
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion (0f, 0f, 0f, 1f); } }

		public static Quaternion Euler (float x, float y, float z)
		{
			float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
			Quaternion qx = new Quaternion (Mathf.Sin (hx), 0f, 0f, Mathf.Cos (hx));
			Quaternion qy = new Quaternion (0f, Mathf.Sin (hy), 0f, Mathf.Cos (hy));
			Quaternion qz = new Quaternion (0f, 0f, Mathf.Sin (hz), Mathf.Cos (hz));
			return qy * qx * qz;
		}

		public static Quaternion Euler (Vector3 euler)
		{
			return Euler (euler.x, euler.y, euler.z);
		}

		public static Quaternion AngleAxis (float angle, Vector3 axis)
		{
			float mag = axis.magnitude;
			if (mag < 1E-06f)
				return identity;
			float half = angle * Mathf.Deg2Rad * 0.5f;
			Vector3 v = axis * (Mathf.Sin (half) / mag);
			return new Quaternion (v.x, v.y, v.z, Mathf.Cos (half));
		}

		public void ToAngleAxis (out float angle, out Vector3 axis)
		{
			Quaternion q = Normalized (this);
			if (q.w < 0f)
				q = new Quaternion (-q.x, -q.y, -q.z, -q.w);
			float sinHalf = Mathf.Sqrt (q.x * q.x + q.y * q.y + q.z * q.z);
			if (sinHalf < 1E-06f)
			{
				angle = 0f;
				axis = Vector3.right;
				return;
			}
			angle = 2f * Mathf.Atan2 (sinHalf, q.w) * Mathf.Rad2Deg;
			axis = new Vector3 (q.x / sinHalf, q.y / sinHalf, q.z / sinHalf);
		}

		public static Quaternion FromToRotation (Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			float d = Vector3.Dot (from, to);
			if (d < -0.999999f)
			{
				Vector3 axis = Vector3.Cross (Vector3.right, from);
				if (axis.sqrMagnitude < 1E-06f)
					axis = Vector3.Cross (Vector3.up, from);
				return AngleAxis (180f, axis);
			}
			Vector3 c = Vector3.Cross (from, to);
			return Normalized (new Quaternion (c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion LookRotation (Vector3 forward)
		{
			return LookRotation (forward, Vector3.up);
		}

		public static Quaternion LookRotation (Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			if (f.sqrMagnitude < 0.5f)
			{
				Debug.Log ("Look rotation viewing vector is zero");
				return identity;
			}
			Vector3 r = Vector3.Cross (upwards, f);
			if (r.sqrMagnitude < 1E-10f)
				return FromToRotation (Vector3.forward, f);
			r.Normalize ();
			Vector3 u = Vector3.Cross (f, r);
			return FromAxes (r, u, f);
		}

		// The rotation whose matrix has the given (orthonormal) columns.
		static Quaternion FromAxes (Vector3 r, Vector3 u, Vector3 f)
		{
			float trace = r.x + u.y + f.z;
			Quaternion q;
			if (trace > 0f)
			{
				float s = Mathf.Sqrt (trace + 1f) * 2f;
				q = new Quaternion ((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}
			else if (r.x > u.y && r.x > f.z)
			{
				float s = Mathf.Sqrt (1f + r.x - u.y - f.z) * 2f;
				q = new Quaternion (0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			else if (u.y > f.z)
			{
				float s = Mathf.Sqrt (1f + u.y - r.x - f.z) * 2f;
				q = new Quaternion ((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			else
			{
				float s = Mathf.Sqrt (1f + f.z - r.x - u.y) * 2f;
				q = new Quaternion ((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
			}
			return Normalized (q);
		}

		public static float Dot (Quaternion a, Quaternion b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static Quaternion Inverse (Quaternion rotation)
		{
			float n = Dot (rotation, rotation);
			if (n == 0f)
				return rotation;
			return new Quaternion (-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
		}

		public static Quaternion Lerp (Quaternion from, Quaternion to, float t)
		{
			t = Mathf.Clamp01 (t);
			float sign = Dot (from, to) < 0f ? -1f : 1f;
			float s = 1f - t;
			return Normalized (new Quaternion (from.x * s + to.x * t * sign, from.y * s + to.y * t * sign, from.z * s + to.z * t * sign, from.w * s + to.w * t * sign));
		}

		public static Quaternion Slerp (Quaternion from, Quaternion to, float t)
		{
			t = Mathf.Clamp01 (t);
			float d = Dot (from, to);
			if (d < 0f)
			{
				d = -d;
				to = new Quaternion (-to.x, -to.y, -to.z, -to.w);
			}
			if (d > 0.9995f)
				return Lerp (from, to, t);
			float theta = Mathf.Acos (d);
			float sinTheta = Mathf.Sin (theta);
			float a = Mathf.Sin ((1f - t) * theta) / sinTheta;
			float b = Mathf.Sin (t * theta) / sinTheta;
			return Normalized (new Quaternion (from.x * a + to.x * b, from.y * a + to.y * b, from.z * a + to.z * b, from.w * a + to.w * b));
		}

		static Quaternion Normalized (Quaternion q)
		{
			float mag = Mathf.Sqrt (Dot (q, q));
			if (mag < 1E-06f)
				return identity;
			return new Quaternion (q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		public static Quaternion operator * (Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion (
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator * (Quaternion rotation, Vector3 point)
		{
			float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
			float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
			float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
			float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
			return new Vector3 (
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}
	}
}
