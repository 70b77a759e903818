// Part of the headless stand-in for the Unity engine: Physics (raycasts and the fixed-step simulation), RaycastHit, Collision, ContactPoint.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		// Points out of the other collider, towards this one.
		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
		// The other body's velocity minus this one's, before the contact took any of it.
		public Vector3 relativeVelocity { get; internal set; }

		public GameObject gameObject
		{
			get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; }
		}
	}

	public static class Physics
	{
		// Solid shapes closer than this are in contact.
		const float ContactOffset = 0.01f;

		public static Vector3 gravity { get; } = new Vector3 (0f, -9.81f, 0f);

		class Pair
		{
			internal Collider a, b;
			internal Rigidbody ra, rb;
			internal bool trigger;
			// Out of b towards a.
			internal Vector3 normal, point;
		}

		static Dictionary<long, Pair> pairs = new Dictionary<long, Pair> ();

		// Hits triggers too (Unity 4's default); a ray starting inside a collider does not hit it.
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit ();
			Vector3 dir = direction.normalized;
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider> ())
			{
				if (0 == (layerMask & (1 << c.gameObject.layer)))
				{
					continue;
				}
				float t;
				Vector3 n;
				float r = c.WorldRadius;
				bool got = r >= 0f ? CastSphere (origin, dir, c.bounds.center, r, out t, out n) : CastBox (origin, dir, c.bounds, out t, out n);
				if (got && t <= maxDistance && (!found || t < hitInfo.distance))
				{
					found = true;
					hitInfo = new RaycastHit { point = origin + dir * t, normal = n, distance = t };
				}
			}
			return found;
		}

		static bool CastBox (Vector3 o, Vector3 d, Bounds box, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.zero;
			Vector3 min = box.min, max = box.max;
			float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
			int axis = -1;
			for (int k = 0; k < 3; ++k)
			{
				if (0f == d[k])
				{
					if (o[k] < min[k] || o[k] > max[k])
					{
						return false;
					}
					continue;
				}
				float t1 = (min[k] - o[k]) / d[k], t2 = (max[k] - o[k]) / d[k];
				if (t1 > t2)
				{
					float s = t1;
					t1 = t2;
					t2 = s;
				}
				if (t1 > tin)
				{
					tin = t1;
					axis = k;
				}
				tout = Mathf.Min (tout, t2);
			}
			if (axis < 0 || tin > tout || tin < 0f)
			{
				return false;
			}
			t = tin;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			return true;
		}

		static bool CastSphere (Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n)
		{
			t = 0f;
			n = Vector3.zero;
			Vector3 oc = o - c;
			float b = Vector3.Dot (oc, d), cc = Vector3.Dot (oc, oc) - r * r;
			float disc = b * b - cc;
			if (cc <= 0f || disc < 0f)
			{
				return false;
			}
			t = -b - Mathf.Sqrt (disc);
			if (t < 0f)
			{
				return false;
			}
			n = (o + d * t - c) / r;
			return true;
		}

		// One fixed step: move the bodies, push them out of static and kinematic solids, send the messages.
		internal static void Simulate (float step)
		{
			Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody> ();
			foreach (Rigidbody body in bodies)
			{
				body.Integrate (step);
			}
			List<Collider> cols = new List<Collider> ();
			List<Rigidbody> rbs = new List<Rigidbody> ();
			foreach (Collider c in Object.FindObjectsOfType<Collider> ())
			{
				cols.Add (c);
				rbs.Add (c.attachedRigidbody);
			}
			foreach (Rigidbody body in bodies)
			{
				if (!body.isKinematic)
				{
					Solve (body, cols, rbs);
				}
			}

			Dictionary<long, Pair> now = new Dictionary<long, Pair> ();
			for (int i = 0; i < cols.Count; ++i)
			{
				if (null == rbs[i])
				{
					continue;
				}
				for (int j = 0; j < cols.Count; ++j)
				{
					if (j == i || rbs[j] == rbs[i] || (null != rbs[j] && j < i))
					{
						continue;
					}
					Pair p = new Pair { a = cols[i], b = cols[j], ra = rbs[i], rb = rbs[j] };
					p.trigger = p.a.isTrigger || p.b.isTrigger;
					if (!p.trigger && p.ra.isKinematic && (null == p.rb || p.rb.isKinematic))
					{
						continue;
					}
					if (Overlap (p.a.bounds, p.b.bounds, ContactOffset) < 0f || Touch (p.a, p.b, out p.normal, out p.point) < (p.trigger ? 0f : -ContactOffset))
					{
						continue;
					}
					if (p.a.GetInstanceID () > p.b.GetInstanceID ())
					{
						p = new Pair { a = p.b, b = p.a, ra = p.rb, rb = p.ra, trigger = p.trigger, normal = -p.normal, point = p.point };
					}
					now[((long)p.a.GetInstanceID () << 32) | (uint)p.b.GetInstanceID ()] = p;
				}
			}

			Dictionary<long, Pair> before = pairs;
			pairs = now;
			foreach (KeyValuePair<long, Pair> kv in now)
			{
				Pair p = kv.Value;
				bool enter = !before.ContainsKey (kv.Key);
				if (p.trigger)
				{
					if (enter)
					{
						Send (p.a, p.ra, "OnTriggerEnter", p.b);
						Send (p.b, p.rb, "OnTriggerEnter", p.a);
					}
					continue;
				}
				string msg = enter ? "OnCollisionEnter" : "OnCollisionStay";
				Send (p.a, p.ra, msg, Hit (p.ra, p.b, p.rb, p.normal, p.point, true));
				Send (p.b, p.rb, msg, Hit (p.rb, p.a, p.ra, -p.normal, p.point, true));
			}
			// A pair ends with messages only while both sides are live (none when one is deactivated or destroyed).
			foreach (KeyValuePair<long, Pair> kv in before)
			{
				Pair p = kv.Value;
				if (now.ContainsKey (kv.Key) || !Live (p.a) || !Live (p.b))
				{
					continue;
				}
				if (p.trigger)
				{
					Send (p.a, p.ra, "OnTriggerExit", p.b);
					Send (p.b, p.rb, "OnTriggerExit", p.a);
					continue;
				}
				Send (p.a, p.ra, "OnCollisionExit", Hit (p.ra, p.b, p.rb, p.normal, p.point, false));
				Send (p.b, p.rb, "OnCollisionExit", Hit (p.rb, p.a, p.ra, -p.normal, p.point, false));
			}
		}

		// Contacts are resolved largest overlap first, so a body on a row of flush boxes is lifted by
		// the one it stands on before it can catch the next one's edge.
		static void Solve (Rigidbody body, List<Collider> cols, List<Rigidbody> rbs)
		{
			List<KeyValuePair<float, Pair>> hits = new List<KeyValuePair<float, Pair>> ();
			for (int i = 0; i < cols.Count; ++i)
			{
				if (rbs[i] != body || cols[i].isTrigger)
				{
					continue;
				}
				for (int j = 0; j < cols.Count; ++j)
				{
					if (rbs[j] == body || cols[j].isTrigger || (null != rbs[j] && !rbs[j].isKinematic))
					{
						continue;
					}
					float v = Overlap (cols[i].bounds, cols[j].bounds, 0f);
					if (v > 0f)
					{
						hits.Add (new KeyValuePair<float, Pair> (v, new Pair { a = cols[i], b = cols[j] }));
					}
				}
			}
			for (int k = 1; k < hits.Count; ++k)
			{
				for (int m = k; m > 0 && hits[m - 1].Key < hits[m].Key; --m)
				{
					KeyValuePair<float, Pair> s = hits[m];
					hits[m] = hits[m - 1];
					hits[m - 1] = s;
				}
			}
			foreach (KeyValuePair<float, Pair> h in hits)
			{
				Vector3 n, point;
				float depth = Touch (h.Value.a, h.Value.b, out n, out point);
				if (depth > 0f)
				{
					body.transform.position += n * depth;
					float into = Vector3.Dot (body.velocity, n);
					if (into < 0f)
					{
						body.velocity -= n * into;
					}
				}
			}
		}

		// Volume of the boxes' intersection once grown by pad, or a negative number when they stay apart.
		static float Overlap (Bounds a, Bounds b, float pad)
		{
			Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
			float v = 1f;
			for (int k = 0; k < 3; ++k)
			{
				float o = Mathf.Min (amax[k], bmax[k]) - Mathf.Max (amin[k], bmin[k]) + pad;
				if (o < 0f)
				{
					return -1f;
				}
				v *= o;
			}
			return v;
		}

		// Penetration depth of a into b (negative: the gap), with the normal out of b towards a and a contact point on b.
		static float Touch (Collider a, Collider b, out Vector3 normal, out Vector3 point)
		{
			float ra = a.WorldRadius, rb = b.WorldRadius;
			Bounds ba = a.bounds, bb = b.bounds;
			if (ra >= 0f && rb >= 0f)
			{
				Vector3 d = ba.center - bb.center;
				float dist = d.magnitude;
				normal = dist > 0f ? d / dist : Vector3.up;
				point = bb.center + normal * rb;
				return ra + rb - dist;
			}
			if (ra >= 0f)
			{
				return SphereBox (ba.center, ra, bb, out normal, out point);
			}
			if (rb >= 0f)
			{
				float depth = SphereBox (bb.center, rb, ba, out normal, out point);
				point -= normal * depth;
				normal = -normal;
				return depth;
			}
			Vector3 amin = ba.min, amax = ba.max, bmin = bb.min, bmax = bb.max;
			float best = float.PositiveInfinity;
			int axis = 0, thin = 0;
			point = Vector3.zero;
			for (int k = 0; k < 3; ++k)
			{
				float lo = Mathf.Max (amin[k], bmin[k]), hi = Mathf.Min (amax[k], bmax[k]);
				point[k] = (lo + hi) * 0.5f;
				thin += hi - lo < ContactOffset ? 1 : 0;
				if (hi - lo < best)
				{
					best = hi - lo;
					axis = k;
				}
			}
			normal = Vector3.zero;
			normal[axis] = ba.center[axis] >= bb.center[axis] ? 1f : -1f;
			point[axis] = normal[axis] > 0f ? bmax[axis] : bmin[axis];
			// Boxes apart that only meet edge to edge (a body on flush boxes nearing the next one) do not touch.
			return best <= 0f && thin > 1 ? -2f * ContactOffset : best;
		}

		// Depth of the sphere into the box, the normal out of the box and the contact point on the box.
		static float SphereBox (Vector3 c, float r, Bounds box, out Vector3 normal, out Vector3 point)
		{
			Vector3 min = box.min, max = box.max;
			Vector3 q = new Vector3 (Mathf.Clamp (c.x, min.x, max.x), Mathf.Clamp (c.y, min.y, max.y), Mathf.Clamp (c.z, min.z, max.z));
			Vector3 d = c - q;
			float dist = d.magnitude;
			if (dist > 0f)
			{
				normal = d / dist;
				point = q;
				return r - dist;
			}
			// The centre is inside: leave through the nearest face.
			float best = float.PositiveInfinity;
			normal = Vector3.zero;
			point = c;
			for (int k = 0; k < 3; ++k)
			{
				for (int s = -1; s <= 1; s += 2)
				{
					float face = s > 0 ? max[k] : min[k];
					float gap = s * (face - c[k]);
					if (gap < best)
					{
						best = gap;
						normal = Vector3.zero;
						normal[k] = s;
						point = c;
						point[k] = face;
					}
				}
			}
			return r + best;
		}

		static Collision Hit (Rigidbody selfBody, Collider other, Rigidbody otherBody, Vector3 normal, Vector3 point, bool touching)
		{
			Vector3 v = (null != otherBody ? otherBody.impactVelocity : Vector3.zero) - (null != selfBody ? selfBody.impactVelocity : Vector3.zero);
			ContactPoint[] contacts = touching ? new ContactPoint[] { new ContactPoint { point = point, normal = normal } } : new ContactPoint[0];
			return new Collision { collider = other, rigidbody = otherBody, contacts = contacts, relativeVelocity = v };
		}

		static bool Live (Collider c)
		{
			return c != null && c.gameObject.activeInHierarchy;
		}

		// To the collider's object and, when the body sits on another object, to the body's object too.
		static void Send (Collider c, Rigidbody body, string message, object arg)
		{
			if (!Live (c))
			{
				return;
			}
			c.gameObject.SendMessage (message, arg, SendMessageOptions.DontRequireReceiver);
			if (null != body && body.gameObject != c.gameObject && body.gameObject.activeInHierarchy)
			{
				body.gameObject.SendMessage (message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
