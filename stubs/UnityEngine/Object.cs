// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int id;
		string objName = "";
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }

		public int GetInstanceID() { if (id == 0) id = ++nextId; return id; }

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal virtual void OnDestroyed() { }

		internal virtual Object Copy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.id = 0;
			return copy;
		}

		/// <summary>
		/// Takes effect at once here, so the object compares equal to null as soon as the call
		/// returns; Unity's Destroy defers it.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			obj.destroyed = true;
			obj.OnDestroyed();
		}
		public static void DestroyImmediate(Object obj) { Destroy(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }

		// Live components (and GameObjects) of active GameObjects that are of the given type.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.all)
			{
				if (!go.active) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}

		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			if (go == null) return original.Copy();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CopyTree(go, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is MonoBehaviour) CopyFields(pair.Key, pair.Value, map);
			return clone;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			GameObject go = copy as GameObject;
			if (go != null)
			{
				go.transform.position = position;
				go.transform.rotation = rotation;
			}
			return copy;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			// The copy keeps the source's name; Unity adds "(Clone)" to the name of an
			// instantiated object.
			GameObject go = new GameObject(src.name);
			go.tag = src.tag;
			go.layer = src.layer;
			go.activeSelf = src.activeSelf;
			Transform t = go.transform, st = src.transform;
			t.lpos = st.lpos; t.lrot = st.lrot; t.lscale = st.lscale;
			if (parent != null) t.SetParent(parent);
			map[src] = go;
			map[st] = t;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				// scripts get a fresh instance (their fields are copied afterwards); engine components are copied whole
				Component cc = c is MonoBehaviour ? (Component)Activator.CreateInstance(c.GetType(), true) : (Component)c.Copy();
				cc.go = go;
				go.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in st.kids)
				CopyTree(child.gameObject, t, map);
			return go;
		}

		// Copies the public fields of a script (and the stand-in's own state), pointing references into the
		// original hierarchy at their copies.
		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			for (Type type = src.GetType(); type != typeof(object); type = type.BaseType)
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool own = type.Assembly == typeof(Object).Assembly;
					if (!f.IsPublic && !own || own && (f.Name == "go" || f.Name == "id")) continue;
					object v = f.GetValue(src);
					Object o = v as Object;
					Object[] arr = v as Object[];
					if ((object)o != null && map.ContainsKey(o)) v = map[o];
					else if (arr != null)
					{
						Object[] copy = (Object[])arr.Clone();
						for (int i = 0; i < copy.Length; i++)
							if ((object)copy[i] != null && map.ContainsKey(copy[i])) copy[i] = map[copy[i]];
						v = copy;
					}
					f.SetValue(dst, v);
				}
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;

		public string tag = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
			all.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)components[0]; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public bool active { get { return activeSelf; } set { activeSelf = value; } }
		public void SetActive(bool value) { activeSelf = value; }
		public void SetActiveRecursively(bool state)
		{
			activeSelf = state;
			foreach (Transform child in transform.kids) child.gameObject.SetActiveRecursively(state);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		internal T Attach<T>(T c) where T : Component
		{
			c.go = this;
			components.Add(c);
			return c;
		}

		// Scripts are plain classes: the stand-in creates them with their (possibly non-public) constructor.
		public T AddComponent<T>() where T : Component
		{
			// Only constructs and attaches the component; Unity also calls its Awake and OnEnable
			// at once, which this stub never does.
			return Attach((T)Activator.CreateInstance(typeof(T), true));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		// By class name: the component's class or one of its base classes.
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == type) return c;
			return null;
		}

		// Calls the parameterless method of that name (public or not) on every component that has one.
		public void SendMessage(string methodName)
		{
			// This stub calls the method even on inactive objects and does nothing when no
			// component has it. Unity sends no messages to inactive objects and by default reports
			// a missing receiver as an error.
			foreach (Component c in components.ToArray())
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m == null) continue;
					try { m.Invoke(c, null); }
					catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
					break;
				}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in all)
				if (go.active && go.name == name) return go;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// An unknown tag gives an empty array here, unlike Unity, which throws for a tag that
			// is not defined.
			return all.FindAll(go => go.active && go.tag == tag).ToArray();
		}

		internal override void OnDestroyed()
		{
			foreach (Transform child in transform.kids.ToArray()) Destroy(child.gameObject);
			transform.SetParent(null);
			// Components are only marked destroyed; Unity also sends OnDestroy to the scripts of a
			// destroyed GameObject.
			foreach (Component c in components) c.destroyed = true;
			all.Remove(this);
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public override string name
		{
			get { return go != null ? go.name : base.name; }
			set { if (go != null) go.name = value; else base.name = value; }
		}

		// A component made with `new` has no GameObject until it is attached; a destroyed one keeps its Transform
		// (Unity destroys at the end of the frame, and the game reads the placement of what it has just destroyed).
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return (object)go == null ? null : go.transform; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public bool active { get { return go.active; } set { go.active = value; } }

		public T GetComponent<T>() { return go == null ? default(T) : go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go == null ? null : go.GetComponent(type); }
		public Component GetComponent(string type) { return go == null ? null : go.GetComponent(type); }
		public bool CompareTag(string tag) { return go != null && go.CompareTag(tag); }
		public void SendMessage(string methodName) { if (go != null) go.SendMessage(methodName); }

		internal override void OnDestroyed()
		{
			if (go != null) go.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}
}
