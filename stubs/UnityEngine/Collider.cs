// Part of the headless stand-in for the Unity engine: 3D colliders as world axis-aligned boxes and spheres.
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody> (); }
		}

		// World axis-aligned box; a rotated shape gets the box that encloses it.
		public abstract Bounds bounds { get; }

		// World radius of a sphere; negative for shapes handled as their bounds.
		internal virtual float WorldRadius
		{
			get { return -1f; }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return transform.WorldBox (center, Vector3.Scale (size, transform.lossyScale) * 0.5f); }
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
				Vector3 s = Vector3.Abs (transform.lossyScale);
				return radius * Mathf.Max (s.x, Mathf.Max (s.y, s.z));
			}
		}
	}

	// Upright (along Y, as a new capsule is), handled as the box that encloses it: flat ends, square section.
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Abs (transform.lossyScale);
				float r = radius * Mathf.Max (s.x, s.z);
				return transform.WorldBox (center, new Vector3 (r, Mathf.Max (height * s.y * 0.5f, r), r));
			}
		}
	}
}
