// Part of the headless stand-in for the Unity engine: Vector4.
namespace UnityEngine
{
	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4 (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Vector4 one { get { return new Vector4 (1f, 1f, 1f, 1f); } }

		public static implicit operator Vector3 (Vector4 v)
		{
			return new Vector3 (v.x, v.y, v.z);
		}
	}
}
