// Stand-in for the Unity player loop: the host's API (frame step, input, scene and prefab registration, reset) and the
// engine's bookkeeping behind it (scene objects, lifecycle messages, coroutines, Invoke, destroys, scene loads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		struct InvokeEntry
		{
			public MonoBehaviour Owner;
			public MethodInfo Method;
			public double Due;
		}

		struct DelayedDestroy
		{
			public Object Target;
			public double Due;
		}

		// scene objects (assets built inside BuildPrefab are not listed)
		internal static List<GameObject> s_gameObjects = new List<GameObject>();
		internal static List<Component> s_components = new List<Component>();
		internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> s_coroutines = new List<Coroutine>();
		static List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static List<Object> s_destroyQueue = new List<Object>();
		static List<DelayedDestroy> s_delayedDestroys = new List<DelayedDestroy>();
		static bool s_listsDirty;

		internal static int s_hierarchyVersion;
		internal static int s_frame;
		internal static int s_exceptionCount;
		static int s_prefabDepth;
		static int s_deferDepth;
		static List<Component> s_deferred = new List<Component>();

		static Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		static string s_pendingScene;
		internal static string s_activeScene = "";

		static HashSet<KeyCode> s_keysHeld = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_keysHeldLastFrame = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
		internal static Touch[] s_touches = new Touch[0];

		static bool s_quitRequested;
		static string s_resourcesFolder;

		// Other stand-in files may add their own static state clearing here (called by Reset).
		internal static event Action ResetHooks;

		static MonoBehaviour[] s_buffer = new MonoBehaviour[64];

		// ---------------------------------------------------------------- host API

		public static void Reset()
		{
			s_pendingScene = null;
			s_deferDepth = 0;
			s_deferred.Clear();
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null)
					DestroyNow(go);
			}
			foreach (GameObject go in s_gameObjects)
				go.m_destroyed = true;
			foreach (Component c in s_components)
				c.m_destroyed = true;
			s_gameObjects.Clear();
			s_components.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroyQueue.Clear();
			s_delayedDestroys.Clear();
			s_listsDirty = false;
			s_hierarchyVersion++;
			s_frame = 0;
			s_prefabDepth = 0;
			s_scenes.Clear();
			s_prefabs.Clear();
			s_activeScene = "";
			s_keysHeld.Clear();
			s_keysHeldLastFrame.Clear();
			s_keysDown.Clear();
			s_touches = new Touch[0];
			s_quitRequested = false;
			s_resourcesFolder = null;
			Time.ResetInternal();
			Resources.ResetInternal();
			PlayerPrefs.ResetInternal();
			Physics.ResetState();
			AudioSource.ResetState();
			RenderingState.Reset();
			if (ResetHooks != null)
				ResetHooks();
		}

		public static void RegisterScene(string name, Action build)
		{
			s_scenes[name] = build;
		}

		public static GameObject BuildPrefab(Func<GameObject> build)
		{
			s_prefabDepth++;
			try
			{
				return build();
			}
			finally
			{
				s_prefabDepth--;
			}
		}

		public static void RegisterPrefab(string resourcePath, GameObject prefab)
		{
			s_prefabs[resourcePath.Replace('\\', '/')] = prefab;
		}

		public static void Step(float dt = 1f / 30f)
		{
			if (dt < 0f)
				dt = 0f;
			s_frame++;
			Time.BeginFrame(dt);
			s_keysDown.Clear();
			foreach (KeyCode k in s_keysHeld)
			{
				if (!s_keysHeldLastFrame.Contains(k))
					s_keysDown.Add(k);
			}

			RunStarts();

			float fixedDt = Time.fixedDeltaTime;
			if (fixedDt > 0f)
			{
				Time.s_fixedAccumulator += Time.s_deltaTime;
				while (Time.s_fixedAccumulator >= fixedDt - 1e-7)
				{
					Time.s_fixedAccumulator -= fixedDt;
					Time.s_fixedTime += fixedDt;
					Time.s_inFixedStep = true;
					try
					{
						RunFixedUpdate();
						Physics.Simulate(fixedDt);
					}
					finally
					{
						Time.s_inFixedStep = false;
					}
				}
			}

			RunStarts();
			RunUpdate();
			RunCoroutines(false);
			RunInvokes();
			RunLateUpdate();
			AudioSource.InternalUpdate(Time.s_unscaledDeltaTime);
			Canvas.ForceUpdateCanvases();

			// The end-of-frame pass follows the canvas update directly, with no camera drawn in
			// between. Unity renders the frame first and only then resumes WaitForEndOfFrame
			// coroutines.
			RunCoroutines(true);
			ProcessDestroys();
			if (s_pendingScene != null)
			{
				string scene = s_pendingScene;
				s_pendingScene = null;
				LoadSceneNow(scene);
			}
			Compact();

			s_keysHeldLastFrame.Clear();
			s_keysHeldLastFrame.UnionWith(s_keysHeld);
		}

		public static void SetKey(KeyCode key, bool held)
		{
			if (held)
				s_keysHeld.Add(key);
			else
				s_keysHeld.Remove(key);
		}

		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
		}

		public static bool QuitRequested
		{
			get { return s_quitRequested; }
		}

		public static string ResourcesFolder
		{
			get { return s_resourcesFolder ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_resourcesFolder = value; }
		}

		// ---------------------------------------------------------------- input, quit, scenes (for the stand-in's classes)

		internal static bool KeyHeld(KeyCode key)
		{
			return s_keysHeld.Contains(key);
		}

		internal static bool KeyDown(KeyCode key)
		{
			return s_keysDown.Contains(key);
		}

		internal static void RequestQuit()
		{
			s_quitRequested = true;
		}

		internal static GameObject FindPrefab(string path)
		{
			GameObject go;
			if (s_prefabs.TryGetValue(path.Replace('\\', '/'), out go))
				return go;
			return null;
		}

		internal static void RequestSceneLoad(string name)
		{
			if (name == null || !s_scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			s_pendingScene = name;
		}

		static void LoadSceneNow(string name)
		{
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed && (object)go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad)
					DestroyNow(go);
			}
			s_activeScene = name;
			Compact();
			BeginDefer();
			try
			{
				s_scenes[name]();
			}
			finally
			{
				EndDefer();
			}
		}

		// ---------------------------------------------------------------- registration

		internal static bool BuildingPrefab
		{
			get { return s_prefabDepth > 0; }
		}

		internal static void RegisterGameObject(GameObject go)
		{
			if (s_prefabDepth > 0)
				go.m_isAsset = true;
			else
				s_gameObjects.Add(go);
		}

		internal static void RegisterComponent(Component c)
		{
			if (c.m_gameObject.m_isAsset)
				return;
			s_components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
				s_behaviours.Add(mb);
		}

		// Scene objects of a type (GameObjects or components); includeInactive: also those of inactive objects.
		internal static IEnumerable<Object> FindSceneObjects(Type type, bool includeInactive)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				GameObject[] gos = s_gameObjects.ToArray();
				foreach (GameObject go in gos)
				{
					if (!go.m_destroyed && (includeInactive || go.activeInHierarchy))
						yield return go;
				}
				if (type == typeof(GameObject))
					yield break;
			}
			Component[] comps = s_components.ToArray();
			foreach (Component c in comps)
			{
				if (c.m_destroyed || !type.IsInstanceOfType(c))
					continue;
				if (!includeInactive && !c.m_gameObject.activeInHierarchy)
					continue;
				yield return c;
			}
		}

		// ---------------------------------------------------------------- lifecycle

		internal static void BeginDefer()
		{
			s_deferDepth++;
		}

		internal static void EndDefer()
		{
			s_deferDepth--;
			if (s_deferDepth > 0)
				return;
			s_deferDepth = 0;
			if (s_deferred.Count == 0)
				return;
			Component[] list = s_deferred.ToArray();
			s_deferred.Clear();
			for (int i = 0; i < list.Length; i++)
				list[i].m_pending = false;
			for (int i = 0; i < list.Length; i++)
			{
				Component c = list[i];
				if (!c.m_destroyed && c.m_gameObject.activeInHierarchy)
					ActivateComponent(c);
			}
		}

		internal static void OnComponentAdded(Component c)
		{
			GameObject go = c.m_gameObject;
			if (go.m_isAsset)
				return;
			if (s_deferDepth > 0)
			{
				c.m_pending = true;
				s_deferred.Add(c);
				return;
			}
			if (go.activeInHierarchy)
				ActivateComponent(c);
		}

		// Awake (once) then OnEnable when enabled.
		static void ActivateComponent(Component c)
		{
			if (c.m_destroyed || c.m_pending)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (!c.m_awakeCalled)
			{
				c.m_awakeCalled = true;
				c.InternalAwake();
				if ((object)mb != null && mb.m_messages.Awake != null)
					Messages.Call(mb, mb.m_messages.Awake);
			}
			Behaviour b = c as Behaviour;
			if (c.m_live || c.m_destroyed || ((object)b != null && !b.m_enabled) || !c.m_gameObject.activeInHierarchy)
				return;
			c.m_live = true;
			c.InternalOnEnable();
			if ((object)mb != null && mb.m_messages.OnEnable != null)
				Messages.Call(mb, mb.m_messages.OnEnable);
		}

		static void DeactivateComponent(Component c)
		{
			if (!c.m_live)
				return;
			c.m_live = false;
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null && mb.m_messages.OnDisable != null)
				Messages.Call(mb, mb.m_messages.OnDisable);
			c.InternalOnDisable();
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			GameObject go = b.m_gameObject;
			if ((object)go == null || go.m_isAsset || b.m_destroyed || b.m_pending)
				return;
			if (b.m_enabled)
			{
				if (go.activeInHierarchy)
					ActivateComponent(b);
			}
			else
			{
				DeactivateComponent(b);
			}
		}

		internal static void ActivateTree(GameObject go)
		{
			if (go.m_isAsset || go.m_destroyed)
				return;
			Component[] comps = go.m_components.ToArray();
			for (int i = 0; i < comps.Length; i++)
			{
				if (!go.activeInHierarchy)
					return;
				ActivateComponent(comps[i]);
			}
			Transform[] children = go.m_transform.m_children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				if (!go.activeInHierarchy)
					return;
				GameObject child = children[i].m_gameObject;
				if (child.m_activeSelf && child.m_transform.m_parent == go.m_transform)
					ActivateTree(child);
			}
		}

		internal static void DeactivateTree(GameObject go)
		{
			DeactivateTreeInner(go);
			StopCoroutinesOfInactive();
		}

		static void DeactivateTreeInner(GameObject go)
		{
			if (go.m_isAsset)
				return;
			Component[] comps = go.m_components.ToArray();
			for (int i = 0; i < comps.Length; i++)
				DeactivateComponent(comps[i]);
			Transform[] children = go.m_transform.m_children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				if (children[i].m_gameObject.m_activeSelf)
					DeactivateTreeInner(children[i].m_gameObject);
			}
		}

		static void StopCoroutinesOfInactive()
		{
			for (int i = 0; i < s_coroutines.Count; i++)
			{
				Coroutine c = s_coroutines[i];
				if (!c.m_done && (c.m_owner.m_destroyed || !c.m_owner.m_gameObject.activeInHierarchy))
					c.m_done = true;
			}
		}

		// ---------------------------------------------------------------- destroy

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (delay > 0f)
			{
				DelayedDestroy d;
				d.Target = obj;
				d.Due = Time.s_time + delay;
				s_delayedDestroys.Add(d);
				return;
			}
			if (obj.m_destroyQueued)
				return;
			obj.m_destroyQueued = true;
			s_destroyQueue.Add(obj);
		}

		static void ProcessDestroys()
		{
			for (int i = s_delayedDestroys.Count - 1; i >= 0; i--)
			{
				if (s_delayedDestroys[i].Due <= Time.s_time)
				{
					Object o = s_delayedDestroys[i].Target;
					s_delayedDestroys.RemoveAt(i);
					if (!o.m_destroyed)
						QueueDestroy(o, 0f);
				}
			}
			int guard = 0;
			while (s_destroyQueue.Count > 0 && guard++ < 100)
			{
				Object[] list = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (Object o in list)
				{
					o.m_destroyQueued = false;
					if (!o.m_destroyed)
						DestroyNow(o);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed)
				return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if ((object)c == null)
			{
				obj.m_destroyed = true;
				return;
			}
			if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			if (!c.m_gameObject.m_isAsset)
			{
				DeactivateComponent(c);
				SendDestroy(c);
			}
			c.m_destroyed = true;
			c.m_gameObject.m_components.Remove(c);
			s_listsDirty = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (!go.m_isAsset && go.activeInHierarchy)
				DeactivateTree(go);
			go.m_transform.DetachRaw();
			DestroySubtree(go);
			s_hierarchyVersion++;
			s_listsDirty = true;
			StopCoroutinesOfInactive();
		}

		static void DestroySubtree(GameObject go)
		{
			if (go.m_destroyed)
				return;
			go.m_destroyed = true;
			Component[] comps = go.m_components.ToArray();
			if (!go.m_isAsset)
			{
				for (int i = 0; i < comps.Length; i++)
					SendDestroy(comps[i]);
			}
			for (int i = 0; i < comps.Length; i++)
				comps[i].m_destroyed = true;
			Transform[] children = go.m_transform.m_children.ToArray();
			for (int i = 0; i < children.Length; i++)
				DestroySubtree(children[i].m_gameObject);
		}

		static void SendDestroy(Component c)
		{
			if (c.m_destroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null && mb.m_awakeCalled && mb.m_messages.OnDestroy != null)
				Messages.Call(mb, mb.m_messages.OnDestroy);
			c.InternalOnDestroy();
		}

		internal static void MarkListsDirty()
		{
			s_listsDirty = true;
		}

		static void Compact()
		{
			s_coroutines.RemoveAll(c => c.m_done);
			if (!s_listsDirty)
				return;
			s_listsDirty = false;
			s_gameObjects.RemoveAll(g => g.m_destroyed);
			s_components.RemoveAll(c => c.m_destroyed);
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_invokes.RemoveAll(e => e.Owner.m_destroyed);
		}

		// ---------------------------------------------------------------- frame passes

		static int Snapshot()
		{
			int n = s_behaviours.Count;
			if (s_buffer.Length < n)
				s_buffer = new MonoBehaviour[n * 2];
			s_behaviours.CopyTo(s_buffer);
			return n;
		}

		static void RunStarts()
		{
			int n = Snapshot();
			MonoBehaviour[] buf = s_buffer;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = buf[i];
				buf[i] = null;
				if (mb.m_startCalled || !mb.m_live || mb.m_destroyed)
					continue;
				mb.m_startCalled = true;
				if (mb.m_messages.Start != null)
					Messages.Call(mb, mb.m_messages.Start);
			}
		}

		static void RunFixedUpdate()
		{
			int n = Snapshot();
			MonoBehaviour[] buf = s_buffer;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = buf[i];
				buf[i] = null;
				MethodInfo m = mb.m_messages.FixedUpdate;
				if (m != null && mb.m_live && mb.m_startCalled && !mb.m_destroyed)
					Messages.Call(mb, m);
			}
		}

		static void RunUpdate()
		{
			int n = Snapshot();
			MonoBehaviour[] buf = s_buffer;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = buf[i];
				buf[i] = null;
				MethodInfo m = mb.m_messages.Update;
				if (m != null && mb.m_live && mb.m_startCalled && !mb.m_destroyed)
					Messages.Call(mb, m);
			}
		}

		static void RunLateUpdate()
		{
			int n = Snapshot();
			MonoBehaviour[] buf = s_buffer;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = buf[i];
				buf[i] = null;
				MethodInfo m = mb.m_messages.LateUpdate;
				if (m != null && mb.m_live && mb.m_startCalled && !mb.m_destroyed)
					Messages.Call(mb, m);
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			if (s_coroutines.Count == 0)
				return;
			Coroutine[] list = s_coroutines.ToArray();
			for (int i = 0; i < list.Length; i++)
			{
				Coroutine c = list[i];
				if (c.m_done)
					continue;
				MonoBehaviour owner = c.m_owner;
				if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy)
				{
					c.m_done = true;
					continue;
				}
				if (c.Ready(endOfFrame))
					c.Advance();
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, MethodInfo method, float delay)
		{
			InvokeEntry e;
			e.Owner = owner;
			e.Method = method;
			e.Due = Time.s_time + Math.Max(0f, delay);
			s_invokes.Add(e);
		}

		static void RunInvokes()
		{
			if (s_invokes.Count == 0)
				return;
			InvokeEntry[] list = s_invokes.ToArray();
			List<InvokeEntry> due = new List<InvokeEntry>();
			s_invokes.Clear();
			foreach (InvokeEntry e in list)
			{
				if (e.Owner.m_destroyed)
					continue;
				if (e.Due <= Time.s_time)
					due.Add(e);
				else
					s_invokes.Add(e);
			}
			foreach (InvokeEntry e in due)
			{
				if (!e.Owner.m_destroyed)
					Messages.Call(e.Owner, e.Method);
			}
		}
	}
}
