// Part of the headless stand-in for the Unity engine: 2D colliders for point hit tests (no 2D simulation).
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }

		// The point is taken into the collider's local space, so position, rotation and scale all count.
		public bool OverlapPoint (Vector2 point)
		{
			if (!enabled || !gameObject.activeInHierarchy)
			{
				return false;
			}
			Vector3 p = transform.InverseTransformPoint (new Vector3 (point.x, point.y, transform.position.z));
			return Contains (new Vector2 (p.x - offset.x, p.y - offset.y));
		}

		internal virtual bool Contains (Vector2 p)
		{
			return false;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2 (1f, 1f);

		internal override bool Contains (Vector2 p)
		{
			return Mathf.Abs (p.x) <= size.x * 0.5f && Mathf.Abs (p.y) <= size.y * 0.5f;
		}
	}

	// Named by the game's code; no object here carries one.
	public class PolygonCollider2D : Collider2D
	{
	}
}
