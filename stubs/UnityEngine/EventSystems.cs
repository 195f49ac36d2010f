// Stand-in for Unity's UnityEngine.EventSystems (UIBehaviour, EventSystem, pointer event data, EventTrigger).
// There is no input module here: the host delivers pointer events by calling the EventTrigger methods
// (OnPointerDown, OnBeginDrag, OnDrag, ...) with a PointerEventData it fills in itself.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected UIBehaviour()
		{
		}
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem s_Current;

		[SerializeField]
		int m_DragThreshold = 10;

		protected EventSystem()
		{
		}

		// The event system in use: the one last set, else the first active one in the scene.
		public static EventSystem current
		{
			get
			{
				if (s_Current == null)
					s_Current = Object.FindObjectOfType<EventSystem>();
				return s_Current;
			}
			set { s_Current = value; }
		}

		// Pixels a pointer must move before a press becomes a drag.
		public int pixelDragThreshold
		{
			get { return m_DragThreshold; }
			set { m_DragThreshold = value; }
		}
	}

	public abstract class AbstractEventData
	{
		protected bool m_Used;

		public virtual void Use()
		{
			m_Used = true;
		}
	}

	public class BaseEventData : AbstractEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		// Current screen position of the pointer, in pixels.
		public Vector2 position { get; set; }

		// Screen position where the press began.
		public Vector2 pressPosition { get; set; }
	}

	// Numbers as Unity's.
	public enum EventTriggerType
	{
		PointerEnter = 0,
		PointerExit = 1,
		PointerDown = 2,
		PointerUp = 3,
		PointerClick = 4,
		Drag = 5,
		Drop = 6,
		Scroll = 7,
		UpdateSelected = 8,
		Select = 9,
		Deselect = 10,
		Move = 11,
		InitializePotentialDrag = 12,
		BeginDrag = 13,
		EndDrag = 14,
		Submit = 15,
		Cancel = 16
	}

	public class EventTrigger : MonoBehaviour
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData>
		{
		}

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[SerializeField]
		List<Entry> m_Delegates;

		protected EventTrigger()
		{
		}

		public List<Entry> triggers
		{
			get
			{
				if (m_Delegates == null)
					m_Delegates = new List<Entry>();
				return m_Delegates;
			}
			set { m_Delegates = value; }
		}

		// Runs the callbacks of every entry for this kind of event, in list order.
		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			if (m_Delegates == null)
				return;
			Entry[] entries = m_Delegates.ToArray();
			for (int i = 0; i < entries.Length; ++i)
			{
				Entry e = entries[i];
				if (e != null && e.eventID == id && e.callback != null)
					e.callback.Invoke(eventData);
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			Execute(EventTriggerType.PointerDown, eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			Execute(EventTriggerType.PointerUp, eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			Execute(EventTriggerType.PointerClick, eventData);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			Execute(EventTriggerType.InitializePotentialDrag, eventData);
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			Execute(EventTriggerType.BeginDrag, eventData);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			Execute(EventTriggerType.Drag, eventData);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			Execute(EventTriggerType.EndDrag, eventData);
		}
	}
}
