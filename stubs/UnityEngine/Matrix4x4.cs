// Part of the headless stand-in for the Unity engine: Matrix4x4, its top three rows (the game builds and reads rotations and translations only).
namespace UnityEngine
{
	public struct Matrix4x4
	{
		public float m00;
		public float m10;
		public float m20;
		public float m01;
		public float m11;
		public float m21;
		public float m02;
		public float m12;
		public float m22;
		public float m03;
		public float m13;
		public float m23;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4 ();
				m.m00 = m.m11 = m.m22 = 1f;
				return m;
			}
		}

		public static Matrix4x4 TRS (Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 x = q * new Vector3 (s.x, 0f, 0f);
			Vector3 y = q * new Vector3 (0f, s.y, 0f);
			Vector3 z = q * new Vector3 (0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4 ();
			m.m00 = x.x; m.m10 = x.y; m.m20 = x.z;
			m.m01 = y.x; m.m11 = y.y; m.m21 = y.z;
			m.m02 = z.x; m.m12 = z.y; m.m22 = z.z;
			m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
			return m;
		}

		public Vector3 MultiplyPoint3x4 (Vector3 v)
		{
			return new Vector3 (
				m00 * v.x + m01 * v.y + m02 * v.z + m03,
				m10 * v.x + m11 * v.y + m12 * v.z + m13,
				m20 * v.x + m21 * v.y + m22 * v.z + m23);
		}
	}
}
