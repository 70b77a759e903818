// Part of the headless stand-in for the Unity engine: Bounds (an axis-aligned box).
namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds (Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		/// <summary>
		/// center and size are read-only in this stub, while Unity's Bounds also lets both be set.
		/// </summary>
		public Vector3 center { get { return m_Center; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		public void SetMinMax (Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		public void Encapsulate (Vector3 point)
		{
			Vector3 lo = min, hi = max;
			SetMinMax (new Vector3 (Mathf.Min (lo.x, point.x), Mathf.Min (lo.y, point.y), Mathf.Min (lo.z, point.z)),
				new Vector3 (Mathf.Max (hi.x, point.x), Mathf.Max (hi.y, point.y), Mathf.Max (hi.z, point.z)));
		}
	}
}
