// Stand-in for UnityEngine.GameObject (components, activation, tag and layer, Find, CreatePrimitive) and PrimitiveType.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5,
	}

	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>(4);
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_dontDestroyOnLoad;
		string m_tag = "Untagged";
		int m_layer;
		int m_activeVersion = -1;
		bool m_activeCached;

		public GameObject(string name) : this(name, false, true)
		{
		}

		internal GameObject(string name, bool rect, bool active)
		{
			this.name = name;
			m_activeSelf = active;
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			EngineHost.RegisterGameObject(this);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return m_tag; }
			// Any string is taken here, and null becomes "Untagged"; Unity throws for a tag that
			// is not defined in its tag list.
			set { m_tag = value ?? "Untagged"; }
		}

		public int layer
		{
			get { return m_layer; }
			// No range check in this stub; Unity takes only layers 0 to 31 and logs an error for
			// any other value.
			set { m_layer = value; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				int version = EngineHost.s_hierarchyVersion;
				if (m_activeVersion != version)
				{
					Transform p = m_transform.m_parent;
					m_activeCached = m_activeSelf && !m_destroyed && ((object)p == null || p.m_gameObject.activeInHierarchy);
					m_activeVersion = version;
				}
				return m_activeCached;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed)
				return;
			bool before = activeInHierarchy;
			m_activeSelf = value;
			EngineHost.s_hierarchyVersion++;
			bool after = activeInHierarchy;
			if (before != after)
			{
				if (after)
					EngineHost.ActivateTree(this);
				else
					EngineHost.DeactivateTree(this);
			}
		}

		// --- components ---

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: " + type + " is not a component type that can be added");
				return null;
			}
			if (type == typeof(Transform))
				return m_transform;
			if (type == typeof(RectTransform))
			{
				if (!(m_transform is RectTransform))
					ReplaceTransformWithRect();
				return m_transform;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type r in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if ((object)r != null && GetComponent(r) == null)
						AddComponent(r);
				}
			}
			return AddComponentRaw(type, true);
		}

		// Creates the component; lifecycle only when lifecycle is true (Instantiate runs it later).
		internal Component AddComponentRaw(Type type, bool lifecycle)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			EngineHost.RegisterComponent(c);
			if (lifecycle)
				EngineHost.OnComponentAdded(c);
			return c;
		}

		void ReplaceTransformWithRect()
		{
			Transform old = m_transform;
			RectTransform rt = new RectTransform();
			rt.m_gameObject = this;
			rt.CopyLocalFrom(old);
			rt.m_parent = old.m_parent;
			if ((object)old.m_parent != null)
			{
				int i = old.m_parent.m_children.IndexOf(old);
				old.m_parent.m_children[i] = rt;
			}
			foreach (Transform child in old.m_children)
			{
				child.m_parent = rt;
				rt.m_children.Add(child);
			}
			old.m_children.Clear();
			old.m_parent = null;
			old.m_destroyed = true;
			EngineHost.MarkListsDirty();
			m_components[m_components.IndexOf(old)] = rt;
			m_transform = rt;
			EngineHost.RegisterComponent(rt);
		}

		public T GetComponent<T>()
		{
			List<Component> comps = m_components;
			for (int i = 0; i < comps.Count; i++)
			{
				if (comps[i] is T && !comps[i].m_destroyed)
					return (T)(object)comps[i];
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			List<Component> comps = m_components;
			for (int i = 0; i < comps.Count; i++)
			{
				if (type.IsInstanceOfType(comps[i]) && !comps[i].m_destroyed)
					return comps[i];
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return default(T);
			T c = GetComponent<T>();
			if ((object)c != null)
				return c;
			List<Transform> children = m_transform.m_children;
			for (int i = 0; i < children.Count; i++)
			{
				c = children[i].m_gameObject.GetComponentInChildren<T>(includeInactive);
				if ((object)c != null)
					return c;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_components)
			{
				if (c is T && !c.m_destroyed)
					list.Add((T)(object)c);
			}
			List<Transform> children = m_transform.m_children;
			for (int i = 0; i < children.Count; i++)
				children[i].m_gameObject.CollectInChildren(list, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentInParent<T>(false);
		}

		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = m_transform; (object)t != null; t = t.m_parent)
			{
				GameObject go = t.m_gameObject;
				if (!includeInactive && !go.activeInHierarchy)
					continue;
				T c = go.GetComponent<T>();
				if ((object)c != null)
					return c;
			}
			return default(T);
		}

		// Calls a message (any visibility, 0 or 1 parameter) on every enabled MonoBehaviour of this active object.
		internal void SendMessageInternal(string method, object arg)
		{
			if (m_destroyed || !activeInHierarchy)
				return;
			Component[] comps = m_components.ToArray();
			for (int i = 0; i < comps.Length; i++)
			{
				MonoBehaviour mb = comps[i] as MonoBehaviour;
				if ((object)mb == null || mb.m_destroyed || !mb.m_enabled)
					continue;
				Messages.Send(mb, method, arg);
			}
		}

		// --- Find ---

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			bool fromRoot = name[0] == '/';
			string[] parts = name.Trim('/').Split('/');
			string last = parts[parts.Length - 1];
			List<GameObject> all = EngineHost.s_gameObjects;
			for (int i = 0; i < all.Count; i++)
			{
				GameObject go = all[i];
				if (go.m_destroyed || go.m_isAsset || go.name != last || !go.activeInHierarchy)
					continue;
				Transform t = go.m_transform;
				bool match = true;
				for (int p = parts.Length - 2; p >= 0; p--)
				{
					t = t.m_parent;
					if ((object)t == null || t.m_gameObject.name != parts[p])
					{
						match = false;
						break;
					}
				}
				if (match && fromRoot && (object)t.m_parent != null)
					match = false;
				if (match)
					return go;
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go;
			Mesh mesh = new Mesh();
			if (type == PrimitiveType.Quad)
			{
				go = new GameObject("Quad");
				mesh.name = "Quad";
				mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
				mesh.uv = new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
				mesh.triangles = new int[] { 0, 3, 1, 3, 0, 2 };
			}
			else if (type == PrimitiveType.Cube)
			{
				go = new GameObject("Cube");
				mesh.name = "Cube";
				// This stub's cube has eight shared corners and no UVs, unlike Unity's cube, which
				// has 24 vertices, four per face, with UVs.
				Vector3[] v = new Vector3[8];
				for (int i = 0; i < 8; i++)
					v[i] = new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f);
				mesh.vertices = v;
				mesh.triangles = new int[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
			}
			else
			{
				// Only Quad and Cube are built in this stub; Unity creates all six primitive
				// types.
				throw new NotSupportedException("CreatePrimitive(" + type + ") is not in this stand-in");
			}
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Quad)
				go.AddComponent<MeshCollider>();
			else
				go.AddComponent<BoxCollider>();
			return go;
		}
	}
}
