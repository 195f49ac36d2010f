// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour, coroutines (YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, Coroutine), Invoke, and the lookup of script messages (Awake, Update, OnTriggerEnter...) by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awakeCalled;
		internal bool m_live;       // OnEnable sent, OnDisable not yet
		internal bool m_pending;    // created while lifecycle is deferred (scene build, Instantiate)

		public Transform transform
		{
			get { return (object)m_gameObject == null ? null : m_gameObject.m_transform; }
		}

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		internal override string GetNameInternal()
		{
			return (object)m_gameObject == null ? base.GetNameInternal() : m_gameObject.name;
		}

		internal override void SetNameInternal(string value)
		{
			if ((object)m_gameObject == null)
				base.SetNameInternal(value);
			else
				m_gameObject.name = value;
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>(false);
		}

		// Hooks for the stand-in's own components (audio, UI, physics): called alongside the script messages.
		internal virtual void InternalAwake() { }
		internal virtual void InternalOnEnable() { }
		internal virtual void InternalOnDisable() { }
		internal virtual void InternalOnDestroy() { }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				EngineHost.OnEnabledChanged(this);
			}
		}

	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_startCalled;
		internal Messages m_messages;

		public MonoBehaviour()
		{
			m_messages = Messages.Get(GetType());
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return null;
			if ((object)m_gameObject == null || m_gameObject.m_isAsset || !m_gameObject.activeInHierarchy || m_destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			EngineHost.s_coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void Invoke(string methodName, float time)
		{
			MethodInfo m = m_messages.Find(methodName, null);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			EngineHost.AddInvoke(this, m, time);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine }

		internal MonoBehaviour m_owner;
		List<IEnumerator> m_stack = new List<IEnumerator>(2);
		internal bool m_done;
		internal Wait m_wait;
		internal double m_resumeTime;
		internal Coroutine m_waitFor;
		internal int m_yieldFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Add(routine);
		}

		// True when the coroutine may resume now (frame pass); endOfFrame: the end-of-frame pass.
		internal bool Ready(bool endOfFrame)
		{
			if (m_wait == Wait.EndOfFrame)
				return endOfFrame;
			if (endOfFrame || m_yieldFrame >= EngineHost.s_frame)
				return false;
			switch (m_wait)
			{
				case Wait.Seconds:
					return Time.s_time >= m_resumeTime;
				case Wait.Routine:
					return (object)m_waitFor == null || m_waitFor.m_done;
				default:
					return true;
			}
		}

		// Runs the routine to its next yield.
		internal void Advance()
		{
			while (!m_done)
			{
				IEnumerator top = m_stack[m_stack.Count - 1];
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					m_done = true;
					return;
				}
				if (m_done)
					return;
				if (!moved)
				{
					m_stack.RemoveAt(m_stack.Count - 1);
					if (m_stack.Count == 0)
					{
						m_done = true;
						return;
					}
					continue;
				}
				object y = top.Current;
				m_yieldFrame = EngineHost.s_frame;
				m_waitFor = null;
				if (y is IEnumerator)
				{
					m_stack.Add((IEnumerator)y);
					continue;
				}
				if (y is Coroutine)
				{
					Coroutine other = (Coroutine)y;
					if (other.m_done)
						continue;
					m_wait = Wait.Routine;
					m_waitFor = other;
					return;
				}
				if (y is WaitForSeconds)
				{
					m_wait = Wait.Seconds;
					m_resumeTime = Time.s_time + ((WaitForSeconds)y).m_Seconds;
					return;
				}
				if (y is WaitForEndOfFrame)
				{
					m_wait = Wait.EndOfFrame;
					return;
				}
				m_wait = Wait.NextFrame;
				return;
			}
		}
	}

	// Script messages found by name (any visibility, up the class chain), cached per type.
	internal sealed class Messages
	{
		static Dictionary<Type, Messages> s_cache = new Dictionary<Type, Messages>();

		Type m_type;
		Dictionary<string, MethodInfo[]> m_byName = new Dictionary<string, MethodInfo[]>();
		internal MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;

		internal static Messages Get(Type type)
		{
			Messages m;
			lock (s_cache)
			{
				if (!s_cache.TryGetValue(type, out m))
				{
					m = new Messages(type);
					s_cache[type] = m;
				}
			}
			return m;
		}

		Messages(Type type)
		{
			m_type = type;
			Awake = Find("Awake", null);
			OnEnable = Find("OnEnable", null);
			Start = Find("Start", null);
			Update = Find("Update", null);
			FixedUpdate = Find("FixedUpdate", null);
			LateUpdate = Find("LateUpdate", null);
			OnDisable = Find("OnDisable", null);
			OnDestroy = Find("OnDestroy", null);
		}

		// [0]: no-parameter method, [1]: one-parameter method (either may be null).
		MethodInfo[] Lookup(string name)
		{
			MethodInfo[] found;
			lock (m_byName)
			{
				if (m_byName.TryGetValue(name, out found))
					return found;
			}
			found = new MethodInfo[2];
			for (Type t = m_type; (object)t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name || mi.IsGenericMethodDefinition || mi.IsAbstract)
						continue;
					int n = mi.GetParameters().Length;
					if (n <= 1 && found[n] == null)
						found[n] = mi;
				}
				if (found[0] != null || found[1] != null)
					break;
			}
			lock (m_byName)
				m_byName[name] = found;
			return found;
		}

		// The method to call with arg (null arg: a no-parameter method preferred); withArg: it takes the argument.
		internal MethodInfo Find(string name, object arg, out bool withArg)
		{
			MethodInfo[] found = Lookup(name);
			withArg = false;
			if (found[1] != null && arg != null && found[1].GetParameters()[0].ParameterType.IsInstanceOfType(arg))
			{
				withArg = true;
				return found[1];
			}
			if (found[0] != null)
				return found[0];
			if (found[1] != null && arg == null && !found[1].GetParameters()[0].ParameterType.IsValueType)
			{
				withArg = true;
				return found[1];
			}
			return null;
		}

		internal MethodInfo Find(string name, object arg)
		{
			bool withArg;
			return Find(name, arg, out withArg);
		}

		internal static void Send(MonoBehaviour mb, string name, object arg)
		{
			bool withArg;
			MethodInfo m = mb.m_messages.Find(name, arg, out withArg);
			if (m != null)
				Call(mb, m, withArg ? new object[] { arg } : s_noArgs);
		}

		static readonly object[] s_noArgs = new object[0];

		// Calls a no-parameter message.
		internal static void Call(MonoBehaviour mb, MethodInfo m)
		{
			Call(mb, m, s_noArgs);
		}

		// Calls a message; exceptions are logged as Unity logs them and the frame goes on. IEnumerator results run as coroutines.
		internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			object result;
			try
			{
				result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e, mb);
				return;
			}
			// Any message that returns an IEnumerator is started as a coroutine here, Update and
			// Awake included. Unity runs only some messages as coroutines, such as Start, and
			// reports an error for an Update that returns one.
			IEnumerator routine = result as IEnumerator;
			if (routine != null && (object)mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy && !mb.m_destroyed)
				mb.StartCoroutine(routine);
		}
	}
}
