// Part of the headless stand-in for the Unity engine: Physics2D point queries.
namespace UnityEngine
{
	public static class Physics2D
	{
		// Fills results with the live colliders under the point whose layer is in the mask, in scene order.
		public static int OverlapPointNonAlloc (Vector2 point, Collider2D[] results, int layerMask)
		{
			int count = 0;
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D> ())
			{
				if (count == results.Length)
				{
					break;
				}
				if (0 != (layerMask & (1 << c.gameObject.layer)) && c.OverlapPoint (point))
				{
					results[count++] = c;
				}
			}
			return count;
		}
	}
}
