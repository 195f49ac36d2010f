// Stand-in for UnityEngine.Object: instance ids, names, the "destroyed is null" comparison, Instantiate (copying a
// hierarchy with its serialized fields), Destroy / DestroyImmediate, DontDestroyOnLoad and FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		/// <summary>
		/// Ids count up from 1 for every object in this stub, so objects made at runtime get
		/// positive ids too, unlike Unity, which gives objects made at runtime negative ids.
		/// </summary>
		static int s_nextInstanceId = 1;

		int m_instanceId;
		string m_name = "";
		internal bool m_destroyed;
		internal bool m_destroyQueued;

		public Object()
		{
			m_instanceId = NewInstanceId();
		}

		internal static int NewInstanceId()
		{
			return s_nextInstanceId++;
		}

		public string name
		{
			get { return GetNameInternal(); }
			set { SetNameInternal(value); }
		}

		internal virtual string GetNameInternal() { return m_name; }
		internal virtual void SetNameInternal(string value) { m_name = value ?? ""; }

		public int GetInstanceID()
		{
			return m_instanceId;
		}

		// Copy used by Instantiate for objects that are not GameObjects or components (materials, textures, clips...).
		internal virtual Object CloneObject()
		{
			// MemberwiseClone makes a shallow copy, so reference-type fields such as arrays stay
			// shared with the original, whereas Unity's Instantiate of an asset copies its
			// serialized data into the new object.
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = NewInstanceId();
			copy.m_destroyed = false;
			copy.m_destroyQueued = false;
			return copy;
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a);
			bool bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if ((object)o == null && other != null)
				return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// --- Instantiate ---

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, default(Vector3), default(Quaternion));
		}

		// --- Destroy ---

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj) || IsAsset(obj))
				return;
			EngineHost.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj) || IsAsset(obj))
				return;
			EngineHost.DestroyNow(obj);
		}

		// Prefabs built by the host are assets: like the engine, refuse to destroy them.
		static bool IsAsset(Object obj)
		{
			GameObject go = obj as GameObject;
			if ((object)go == null && obj is Component)
				go = ((Component)obj).m_gameObject;
			if ((object)go == null || !go.m_isAsset || EngineHost.BuildingPrefab)
				return false;
			Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			return true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target))
				return;
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
				go = ((Component)target).gameObject;
			if ((object)go == null)
				return;
			// The stub walks up to the root and marks it, so a child, or a component on a child,
			// keeps its whole hierarchy. Unity only accepts root objects (or components on them),
			// logs a warning for a child and leaves it to be unloaded.
			Transform root = go.transform;
			while ((object)root.parent != null)
				root = root.parent;
			root.gameObject.m_dontDestroyOnLoad = true;
		}

		// --- Find ---

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (Object o in EngineHost.FindSceneObjects(typeof(T), false))
				return (T)o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineHost.FindSceneObjects(typeof(T), false))
				list.Add((T)o);
			return list.ToArray();
		}

		// Components of active scene objects (enabled or not), for the physics and audio stand-ins.
		internal static IEnumerable<T> ActiveComponents<T>() where T : Component
		{
			List<Component> all = EngineHost.s_components;
			int count = all.Count;
			for (int i = 0; i < count && i < all.Count; i++)
			{
				T c = all[i] as T;
				if ((object)c == null || c.m_destroyed)
					continue;
				GameObject go = c.gameObject;
				if (go.m_isAsset || !go.activeInHierarchy)
					continue;
				yield return c;
			}
		}
	}

	// Copies GameObject hierarchies and components the way Instantiate does.
	internal static class Cloner
	{
		static Dictionary<Type, FieldInfo[]> s_componentFields = new Dictionary<Type, FieldInfo[]>();
		static Dictionary<Type, FieldInfo[]> s_plainFields = new Dictionary<Type, FieldInfo[]>();
		static Assembly s_engineAssembly = typeof(Object).Assembly;

		internal static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");

			GameObject go = original as GameObject;
			Component comp = original as Component;
			if ((object)go == null && (object)comp == null)
			{
				Object copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			if ((object)go == null)
				go = comp.gameObject;

			Object result;
			EngineHost.BeginDefer();
			try
			{
				Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
				GameObject copyRoot = CopyTree(go, null, map, pairs);
				copyRoot.name = go.name + "(Clone)";
				for (int i = 0; i < pairs.Count; i++)
					CopyComponentFields(pairs[i].Key, pairs[i].Value, map);
				Transform t = copyRoot.transform;
				if ((object)parent != null)
					t.SetParent(parent, false);
				if (setPose)
				{
					t.position = position;
					t.rotation = rotation;
				}
				result = (object)comp == null ? (Object)copyRoot : (Object)map[comp];
			}
			finally
			{
				EngineHost.EndDefer();
			}
			return result;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, src.transform is RectTransform, src.m_activeSelf);
			dst.tag = src.tag;
			dst.layer = src.layer;
			map[src] = dst;
			Transform st = src.transform;
			Transform dt = dst.transform;
			map[st] = dt;
			dt.CopyLocalFrom(st);
			if ((object)parent != null)
				dt.AttachToParentRaw(parent);
			List<Component> comps = src.m_components;
			for (int i = 0; i < comps.Count; i++)
			{
				Component sc = comps[i];
				if (sc is Transform || sc.m_destroyed)
					continue;
				Component dc = dst.AddComponentRaw(sc.GetType(), true);
				if (sc is Behaviour)
					((Behaviour)dc).m_enabled = ((Behaviour)sc).m_enabled;
				map[sc] = dc;
				pairs.Add(new KeyValuePair<Component, Component>(sc, dc));
			}
			for (int i = 0; i < st.m_children.Count; i++)
				CopyTree(st.m_children[i].gameObject, dt, map, pairs);
			return dst;
		}

		static void CopyComponentFields(Component src, Component dst, Dictionary<object, object> map)
		{
			FieldInfo[] fields = GetComponentFields(src.GetType());
			for (int i = 0; i < fields.Length; i++)
			{
				FieldInfo f = fields[i];
				object value = f.GetValue(src);
				bool ok;
				object copy = CopyValue(value, f.FieldType, map, f.DeclaringType.Assembly == s_engineAssembly, out ok, 0);
				if (ok)
					f.SetValue(dst, copy);
			}
		}

		static FieldInfo[] GetComponentFields(Type type)
		{
			FieldInfo[] result;
			if (s_componentFields.TryGetValue(type, out result))
				return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; (object)t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool engine = t.Assembly == s_engineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;
					list.Add(f);
				}
			}
			result = list.ToArray();
			s_componentFields[type] = result;
			return result;
		}

		static FieldInfo[] GetPlainFields(Type type)
		{
			FieldInfo[] result;
			if (s_plainFields.TryGetValue(type, out result))
				return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; (object)t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;
					list.Add(f);
				}
			}
			result = list.ToArray();
			s_plainFields[type] = result;
			return result;
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& !t.IsGenericType && t.Assembly != typeof(object).Assembly;
		}

		// Copies one serialized value. ok=false: leave the new object's own value (not serialized by Unity).
		// engine: the field belongs to a stand-in component (all its state is copied, mutable containers are not shared).
		static object CopyValue(object value, Type fieldType, Dictionary<object, object> map, bool engine, out bool ok, int depth)
		{
			ok = true;
			if (fieldType.IsPrimitive || fieldType.IsEnum || fieldType == typeof(string) || fieldType == typeof(decimal))
				return value;
			if (typeof(Object).IsAssignableFrom(fieldType))
			{
				if (value == null)
					return null;
				object mapped;
				if (map.TryGetValue(value, out mapped))
					return mapped;
				return value;
			}
			if (fieldType.IsValueType)
				return value;
			if (depth > 8)
			{
				ok = false;
				return null;
			}
			if (fieldType.IsArray && fieldType.GetArrayRank() == 1)
			{
				if (value == null)
					return null;
				Type et = fieldType.GetElementType();
				if (!engine && !IsSerializableType(et))
				{
					ok = false;
					return null;
				}
				Array src = (Array)value;
				Array dst = Array.CreateInstance(et, src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					bool eok;
					object e = CopyValue(src.GetValue(i), et, map, engine, out eok, depth + 1);
					dst.SetValue(eok ? e : src.GetValue(i), i);
				}
				return dst;
			}
			if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (value == null)
					return null;
				Type et = fieldType.GetGenericArguments()[0];
				if (!engine && !IsSerializableType(et))
				{
					ok = false;
					return null;
				}
				IList src = (IList)value;
				IList dst = (IList)Activator.CreateInstance(fieldType);
				for (int i = 0; i < src.Count; i++)
				{
					bool eok;
					object e = CopyValue(src[i], et, map, engine, out eok, depth + 1);
					dst.Add(eok ? e : src[i]);
				}
				return dst;
			}
			// The copy takes the value's runtime type, so a derived instance stays derived. Unity
			// serializes such a field as its declared type, so a derived instance comes back as
			// the base class.
			if (value != null && IsSerializableClass(value.GetType()) && fieldType.IsAssignableFrom(value.GetType()))
			{
				Type vt = value.GetType();
				object dst = CreatePlain(vt);
				if (dst == null)
				{
					ok = false;
					return null;
				}
				FieldInfo[] fields = GetPlainFields(vt);
				for (int i = 0; i < fields.Length; i++)
				{
					bool fok;
					object fv = CopyValue(fields[i].GetValue(value), fields[i].FieldType, map, false, out fok, depth + 1);
					if (fok)
						fields[i].SetValue(dst, fv);
				}
				return dst;
			}
			// A null field of a serializable class stays null in the copy. Unity's serializer
			// cannot store null there and gives the clone a new default instance instead.
			if (value == null && !engine && IsSerializableClass(fieldType))
				return null;
			ok = false;
			return null;
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType)
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return false;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return false;
			return IsSerializableClass(t);
		}

		static object CreatePlain(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}
}
