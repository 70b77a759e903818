// Part of the headless stand-in for the Unity engine: Physics2D point queries.
namespace UnityEngine
{
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = Physics.DefaultRaycastLayers;

		// Fills results with the live colliders under the point whose layer is in the mask, in scene order.
		public static int OverlapPointNonAlloc (Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers)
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

		public static Collider2D OverlapPoint (Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			Collider2D[] one = new Collider2D[1];
			return OverlapPointNonAlloc (point, one, layerMask) > 0 ? one[0] : null;
		}
	}
}
