// Part of the headless stand-in for the Unity engine: Rigidbody (physics-lite, see Physics.Simulate).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }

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
			if (!isKinematic)
			{
				if (useGravity)
				{
					velocity += Physics.gravity * step;
				}
				transform.position += velocity * step;
			}
			impactVelocity = velocity;
		}
	}
}
