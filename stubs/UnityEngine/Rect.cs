// Part of the headless stand-in for the Unity engine: Rect and RectOffset.
namespace UnityEngine
{
	/// <summary>
	/// Holds a corner plus a width and height. The yMin setter moves the bottom edge while keeping
	/// yMax fixed, and the yMax setter keeps yMin fixed. Contains counts the min edges as inside
	/// and the max edges as outside.
	/// </summary>
	public struct Rect
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect (float left, float top, float width, float height)
		{
			m_XMin = left;
			m_YMin = top;
			m_Width = width;
			m_Height = height;
		}

		public static Rect MinMaxRect (float left, float top, float right, float bottom)
		{
			return new Rect (left, top, right - left, bottom - top);
		}

		// Resources sets these when it reads a rect from a data file.
		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public float xMin { get { return m_XMin; } }
		public float xMax { get { return m_Width + m_XMin; } }

		public float yMin
		{
			get { return m_YMin; }
			set
			{
				float oldymax = yMax;
				m_YMin = value;
				m_Height = oldymax - m_YMin;
			}
		}

		public float yMax
		{
			get { return m_Height + m_YMin; }
			set { m_Height = value - m_YMin; }
		}

		public Vector2 min { get { return new Vector2 (xMin, yMin); } }
		public Vector2 max { get { return new Vector2 (xMax, yMax); } }
		public Vector2 center { get { return new Vector2 (x + m_Width / 2f, y + m_Height / 2f); } }

		public bool Contains (Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains (Vector3 point)
		{
			return Contains ((Vector2)point);
		}
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset ()
		{
		}

		public RectOffset (int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}
}
