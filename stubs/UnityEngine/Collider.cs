// Part of the headless stand-in for the Unity engine: 3D colliders as world axis-aligned boxes and spheres.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody> ();
					if (rb != null)
					{
						return rb;
					}
				}
				return null;
			}
		}

		// World axis-aligned box; a rotated shape gets the box that encloses it.
		public virtual Bounds bounds
		{
			get { return new Bounds (transform.position, Vector3.zero); }
		}

		// World radius of a sphere; negative for shapes handled as their bounds.
		internal virtual float WorldRadius
		{
			get { return -1f; }
		}

		internal bool Live
		{
			get { return enabled && gameObject.activeInHierarchy; }
		}

		internal Bounds LocalBox (Vector3 localCenter, Vector3 halfExtents)
		{
			Quaternion r = transform.rotation;
			Vector3 ext = Abs (r * new Vector3 (halfExtents.x, 0f, 0f)) + Abs (r * new Vector3 (0f, halfExtents.y, 0f)) + Abs (r * new Vector3 (0f, 0f, halfExtents.z));
			return new Bounds (transform.TransformPoint (localCenter), ext * 2f);
		}

		internal static Vector3 Abs (Vector3 v)
		{
			return new Vector3 (Mathf.Abs (v.x), Mathf.Abs (v.y), Mathf.Abs (v.z));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return LocalBox (center, Abs (Vector3.Scale (size, transform.lossyScale)) * 0.5f); }
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds
		{
			get { return new Bounds (transform.TransformPoint (center), Vector3.one * (2f * WorldRadius)); }
		}

		internal override float WorldRadius
		{
			get
			{
				Vector3 s = Abs (transform.lossyScale);
				return radius * Mathf.Max (s.x, Mathf.Max (s.y, s.z));
			}
		}
	}

	// Handled as the box that encloses it (flat ends, square section).
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = Abs (transform.lossyScale);
				float along = s[direction];
				s[direction] = 0f;
				float r = radius * Mathf.Max (s.x, Mathf.Max (s.y, s.z));
				Vector3 half = Vector3.one * r;
				half[direction] = Mathf.Max (height * along * 0.5f, r);
				return LocalBox (center, half);
			}
		}
	}
}
