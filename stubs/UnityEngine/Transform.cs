// Stand-in for the Unity engine: Transform, the parent/child hierarchy with local and world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 lpos, lscale = new Vector3(1f, 1f, 1f);
		internal Quaternion lrot = Quaternion.identity;
		internal Transform par;
		internal readonly List<Transform> kids = new List<Transform>();

		public Vector3 localPosition { get { return lpos; } set { lpos = value; } }
		public Quaternion localRotation { get { return lrot; } set { lrot = value.Normalized(); } }
		public Vector3 localScale { get { return lscale; } set { lscale = value; } }
		public Vector3 localEulerAngles { get { return lrot.eulerAngles; } set { lrot = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return par == null ? lpos : par.TransformPoint(lpos); }
			set { lpos = par == null ? value : par.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return par == null ? lrot : par.rotation * lrot; }
			set { lrot = par == null ? value.Normalized() : (par.rotation.Inverse() * value).Normalized(); }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		internal Vector3 lossyScale { get { return par == null ? lscale : Scale(par.lossyScale, lscale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * new Vector3(1f, 0f, 0f); } }

		// Setting the parent keeps the world placement, as Unity does.
		public Transform parent
		{
			get { return par; }
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				SetParent(value);
				position = p;
				rotation = r;
				Vector3 ps = par == null ? new Vector3(1f, 1f, 1f) : par.lossyScale;
				lscale = new Vector3(Div(s.x, ps.x, lscale.x), Div(s.y, ps.y, lscale.y), Div(s.z, ps.z, lscale.z));
			}
		}

		internal void SetParent(Transform p)
		{
			if (par != null) par.kids.Remove(this);
			par = p;
			if (p != null) p.kids.Add(this);
		}

		public int childCount { get { return kids.Count; } }
		public Transform GetChild(int index) { return kids[index]; }
		/// <summary>
		/// Iterates a copy of the child list, so children can be reparented inside the loop; Unity
		/// walks the live list by index, where that skips children.
		/// </summary>
		public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }

		// A child by name, or a path of names separated by '/'.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform k in t.kids)
					if (k.name == part) { next = k; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = lrot * Scale(lscale, p) + lpos;
			return par == null ? v : par.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = lrot.Inverse() * ((par == null ? p : par.InverseTransformPoint(p)) - lpos);
			return new Vector3(v.x / lscale.x, v.y / lscale.y, v.z / lscale.z);
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		// Degrees, about the transform's own axes.
		public void Rotate(float x, float y, float z) { lrot = (lrot * Quaternion.Euler(x, y, z)).Normalized(); }

		public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
		public void LookAt(Vector3 target, Vector3 worldUp)
		{
			Vector3 d = target - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		// A Transform goes only with its GameObject.
		internal override void OnDestroyed() { destroyed = false; }

		static float Div(float a, float b, float otherwise) { return b == 0f ? otherwise : a / b; }
		static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
	}
}
