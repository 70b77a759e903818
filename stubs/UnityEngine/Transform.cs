// Part of the headless stand-in for the Unity engine: Transform (hierarchy, local and world position, rotation and scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parent_;
		internal readonly List<Transform> children = new List<Transform> ();
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; }
		}

		public Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 position
		{
			get { return (object)parent_ == null ? localPos : parent_.TransformPoint (localPos); }
			set { localPos = (object)parent_ == null ? value : parent_.InverseTransformPoint (value); }
		}

		public Quaternion rotation
		{
			get { return (object)parent_ == null ? localRot : parent_.rotation * localRot; }
			set { localRot = (object)parent_ == null ? value : Quaternion.Inverse (parent_.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			set { rotation = Quaternion.Euler (value); }
		}

		public Vector3 localEulerAngles
		{
			set { localRot = Quaternion.Euler (value); }
		}

		// Exact without rotations, approximate with them (as in Unity).
		public Vector3 lossyScale
		{
			// This multiplies the parent's lossyScale by localScale axis by axis and ignores the
			// child's own rotation, unlike Unity: with a parent scaled (2, 1, 1) and a child
			// turned 90° about z, Unity gives about (1, 2, 1), while this stub gives (2, 1, 1).
			get { return (object)parent_ == null ? localScl : Vector3.Scale (parent_.lossyScale, localScl); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		// Setting the parent keeps the world position, rotation and (as far as it can) scale.
		public Transform parent
		{
			get { return parent_; }
			set { SetParent (value, true); }
		}

		public void SetParent (Transform parent, bool worldPositionStays = true)
		{
			if (ReferenceEquals (parent, parent_))
			{
				return;
			}
			bool was = owner.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			Detach ();
			parent_ = parent;
			if ((object)parent != null)
			{
				parent.children.Add (this);
			}
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				localScl = (object)parent == null ? scale : Divide (scale, parent.lossyScale);
			}
			Scripts.ActiveChanged (owner, was);
		}

		internal void Detach ()
		{
			if ((object)parent_ != null)
			{
				parent_.children.Remove (this);
				parent_ = null;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild (int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator ()
		{
			// This stub walks a copy of the child list, so reparenting children during a foreach
			// still visits every original child; Unity reads children by index as it goes, so it
			// can skip some.
			return children.ToArray ().GetEnumerator ();
		}

		// A child by name, or a descendant by a path of names ("a/b"), inactive ones included.
		public Transform FindChild (string name)
		{
			Transform t = this;
			foreach (string part in name.Split ('/'))
			{
				t = t.children.Find (c => c.owner.objectName == part);
				if ((object)t == null)
				{
					return null;
				}
			}
			return t;
		}

		public Vector3 TransformPoint (Vector3 position)
		{
			Vector3 p = localPos + localRot * Vector3.Scale (localScl, position);
			return (object)parent_ == null ? p : parent_.TransformPoint (p);
		}

		public Vector3 TransformPoint (float x, float y, float z)
		{
			return TransformPoint (new Vector3 (x, y, z));
		}

		public Vector3 InverseTransformPoint (Vector3 position)
		{
			Vector3 p = (object)parent_ == null ? position : parent_.InverseTransformPoint (position);
			return Divide (Quaternion.Inverse (localRot) * (p - localPos), localScl);
		}

		public Vector3 TransformDirection (Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection (Vector3 direction)
		{
			return Quaternion.Inverse (rotation) * direction;
		}

		public void LookAt (Vector3 worldPosition)
		{
			LookAt (worldPosition, Vector3.up);
		}

		public void LookAt (Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f)
			{
				rotation = Quaternion.LookRotation (dir, worldUp);
			}
		}

		// The world axis-aligned box around a box centred at localCenter, with half extents in world units, turned as this transform.
		internal Bounds WorldBox (Vector3 localCenter, Vector3 halfExtents)
		{
			Quaternion r = rotation;
			Vector3 ext = Vector3.Abs (r * new Vector3 (halfExtents.x, 0f, 0f)) + Vector3.Abs (r * new Vector3 (0f, halfExtents.y, 0f)) + Vector3.Abs (r * new Vector3 (0f, 0f, halfExtents.z));
			return new Bounds (TransformPoint (localCenter), ext * 2f);
		}

		static Vector3 Divide (Vector3 a, Vector3 b)
		{
			return new Vector3 (b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}
}
