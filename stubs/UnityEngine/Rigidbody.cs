// Part of the headless stand-in for the Unity engine: Rigidbody (physics-lite, see Physics.Simulate).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1f;

		// The body is its transform: position and rotation read and write it directly.
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		// Velocity before this step's contacts removed any of it (for Collision.relativeVelocity).
		internal Vector3 impactVelocity;

		internal void Integrate (float step)
		{
			if (isKinematic)
			{
				impactVelocity = velocity;
				return;
			}
			if (useGravity)
			{
				velocity += Physics.gravity * step;
			}
			impactVelocity = velocity;
			transform.position += velocity * step;
			Vector3 w = angularVelocity;
			if (w != Vector3.zero)
			{
				transform.rotation = Quaternion.AngleAxis (w.magnitude * step * Mathf.Rad2Deg, w.normalized) * transform.rotation;
			}
		}
	}
}
