// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): plain listener lists,
// written for this game's calls (Button.onClick, EventTrigger callbacks, Slider/InputField events).
// Listeners added at run time are not copied by Instantiate, as in Unity (only editor-made listeners are serialized).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized]
		List<Delegate> m_Calls;

		protected UnityEventBase()
		{
		}

		internal void AddCall(Delegate call)
		{
			if (call == null)
				return;
			if (m_Calls == null)
				m_Calls = new List<Delegate>();
			m_Calls.Add(call);
		}

		// The listeners as they stand when an Invoke starts: a listener added or removed during the call takes effect next time.
		internal Delegate[] Snapshot()
		{
			return m_Calls == null ? Array.Empty<Delegate>() : m_Calls.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public UnityEvent()
		{
		}

		public void AddListener(UnityAction call)
		{
			AddCall(call);
		}

		public void Invoke()
		{
			foreach (Delegate d in Snapshot())
				((UnityAction)d)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		protected UnityEvent()
		{
		}

		public void AddListener(UnityAction<T0> call)
		{
			AddCall(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Snapshot())
				((UnityAction<T0>)d)(arg0);
		}
	}
}
