// Stand-in for Unity's UI system (UnityEngine.UI: Graphic, Image, Text, Selectable, Button, Slider, Toggle, InputField,
// VertexHelper; and in UnityEngine: Canvas, UIVertex, RectTransformUtility), written for this game's calls.
// Nothing is drawn: Graphics keep their state and, when dirty, are rebuilt through OnPopulateMesh into a
// VertexHelper by Canvas.ForceUpdateCanvases (the frame loop calls it each frame). The host clicks buttons
// (onClick / OnPointerClick), sets slider values, toggles and input-field text as a player would.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;
		protected static Texture2D s_WhiteTexture;

		[SerializeField]
		protected Material m_Material;
		[SerializeField]
		Color m_Color = new Color(1f, 1f, 1f, 1f);

		bool m_VertsDirty = true;
		bool m_MaterialDirty = true;

		// What the last rebuild produced (for the host and tests inside the stand-in).
		internal int m_BuiltVertexCount;
		internal int m_BuiltIndexCount;
		internal int m_RebuildCount;

		protected Graphic()
		{
			EnsureWhiteTexture();
		}

		// A small white texture, made again after an engine reset destroyed it.
		static void EnsureWhiteTexture()
		{
			if (s_WhiteTexture == null)
				s_WhiteTexture = Texture2D.whiteTexture;
		}

		// The material used when none is set: one shared by all Graphics, as Unity's default UI material.
		public virtual Material defaultMaterial
		{
			get
			{
				if (s_DefaultUI == null)
					s_DefaultUI = Material.CreateDefaultUI();
				return s_DefaultUI;
			}
		}

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set
			{
				if (m_Material == value)
					return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public virtual Texture mainTexture
		{
			get
			{
				EnsureWhiteTexture();
				return s_WhiteTexture;
			}
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public virtual void SetAllDirty()
		{
			SetVerticesDirty();
			SetMaterialDirty();
		}

		public virtual void SetVerticesDirty()
		{
			m_VertsDirty = true;
		}

		public virtual void SetMaterialDirty()
		{
			m_MaterialDirty = true;
		}

		internal bool IsDirty
		{
			get { return m_VertsDirty || m_MaterialDirty; }
		}

		// A quad covering the rect, in the graphic's colour.
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			RectTransform rt = rectTransform;
			if (rt == null)
				return;
			Rect r = rt.rect;
			Color32 c = color;
			UIVertex[] quad = new UIVertex[4];
			float[] xs = { r.x, r.x, r.x + r.width, r.x + r.width };
			float[] ys = { r.y, r.y + r.height, r.y + r.height, r.y };
			float[] us = { 0f, 0f, 1f, 1f };
			float[] vs = { 0f, 1f, 1f, 0f };
			for (int i = 0; i < 4; ++i)
			{
				UIVertex v = UIVertex.simpleVert;
				v.position = new Vector3(xs[i], ys[i], 0f);
				v.color = c;
				v.uv0 = new Vector2(us[i], vs[i]);
				quad[i] = v;
			}
			vh.AddUIVertexQuad(quad);
		}

		// Called by Canvas.ForceUpdateCanvases for a dirty graphic.
		internal void Rebuild()
		{
			m_VertsDirty = false;
			m_MaterialDirty = false;
			using (VertexHelper vh = new VertexHelper())
			{
				OnPopulateMesh(vh);
				m_BuiltVertexCount = vh.currentVertCount;
				m_BuiltIndexCount = vh.currentIndexCount;
			}
			m_RebuildCount++;
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		protected MaskableGraphic()
		{
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField]
		Sprite m_Sprite;

		protected Image()
		{
		}

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public override Texture mainTexture
		{
			get
			{
				if (m_Sprite != null && m_Sprite.texture != null)
					return m_Sprite.texture;
				return base.mainTexture;
			}
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_Text = string.Empty;

		protected Text()
		{
		}

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (m_Text == v)
					return;
				m_Text = v;
				SetVerticesDirty();
			}
		}
	}

	[Serializable]
	public struct SpriteState
	{
		[SerializeField]
		Sprite m_PressedSprite;

		public Sprite pressedSprite
		{
			get { return m_PressedSprite; }
			set { m_PressedSprite = value; }
		}
	}

	// The tint colours of a Selectable's states; the game only keeps one aside.
	[Serializable]
	public struct ColorBlock
	{
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField]
		Graphic m_TargetGraphic;
		[SerializeField]
		SpriteState m_SpriteState;

		protected Selectable()
		{
		}

		// The graphic that shows the state; when none was set, the Graphic on the same object.
		public Graphic targetGraphic
		{
			get
			{
				if (m_TargetGraphic == null)
					m_TargetGraphic = GetComponent<Graphic>();
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}

		public Image image
		{
			get { return targetGraphic as Image; }
			set { m_TargetGraphic = value; }
		}

		public SpriteState spriteState
		{
			get { return m_SpriteState; }
			set { m_SpriteState = value; }
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField]
		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		protected Button()
		{
		}

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		float m_MinValue = 0f;
		[SerializeField]
		float m_MaxValue = 1f;
		[SerializeField]
		bool m_WholeNumbers = false;
		[SerializeField]
		protected float m_Value;
		[SerializeField]
		SliderEvent m_OnValueChanged = new SliderEvent();

		protected Slider()
		{
		}

		// Clamped to minValue..maxValue (rounded when wholeNumbers); a change calls onValueChanged.
		public virtual float value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		float ClampValue(float input)
		{
			float lo = Mathf.Min(m_MinValue, m_MaxValue);
			float hi = Mathf.Max(m_MinValue, m_MaxValue);
			float v = Mathf.Clamp(input, lo, hi);
			if (m_WholeNumbers)
				v = (float)Math.Round(v, MidpointRounding.ToEven);
			return v;
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			float v = ClampValue(input);
			if (m_Value == v)
				return;
			m_Value = v;
			if (sendCallback && m_OnValueChanged != null)
				m_OnValueChanged.Invoke(v);
		}
	}

	// The host sets isOn as a player's tap would; a change calls onValueChanged with the new value.
	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		[SerializeField]
		bool m_IsOn;
		[SerializeField]
		ToggleEvent m_OnValueChanged = new ToggleEvent();

		protected Toggle()
		{
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				m_OnValueChanged.Invoke(value);
			}
		}

		public ToggleEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		[SerializeField]
		protected string m_Text = string.Empty;
		[SerializeField]
		SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField]
		OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		protected InputField()
		{
		}

		// Setting the text calls onValueChanged when it changes; the host ends a player's edit by
		// invoking onEndEdit with the text.
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? string.Empty;
				if (m_Text == v)
					return;
				m_Text = v;
				if (m_OnValueChanged != null)
					m_OnValueChanged.Invoke(v);
			}
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}
	}

	// The vertices and triangles a Graphic builds in OnPopulateMesh.
	public class VertexHelper : IDisposable
	{
		List<UIVertex> m_Vertices = new List<UIVertex>();
		List<int> m_Indices = new List<int>();

		public VertexHelper()
		{
		}

		public int currentVertCount
		{
			get { return m_Vertices.Count; }
		}

		public int currentIndexCount
		{
			get { return m_Indices.Count; }
		}

		public void Clear()
		{
			m_Vertices.Clear();
			m_Indices.Clear();
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = m_Vertices[i];
		}

		// Four corners in order; two triangles (0,1,2) and (2,3,0).
		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = m_Vertices.Count;
			for (int i = 0; i < 4; ++i)
				m_Vertices.Add(verts[i]);
			m_Indices.Add(start);
			m_Indices.Add(start + 1);
			m_Indices.Add(start + 2);
			m_Indices.Add(start + 2);
			m_Indices.Add(start + 3);
			m_Indices.Add(start);
		}

		public void Dispose()
		{
			Clear();
		}
	}
}

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;

		// A vertex at the origin, white, with zero uv.
		public static UIVertex simpleVert = new UIVertex
		{
			position = new Vector3(0f, 0f, 0f),
			color = new Color(1f, 1f, 1f, 1f),
			uv0 = new Vector2(0f, 0f)
		};
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		[SerializeField]
		Camera m_Camera;

		// The camera of a screen-space-camera or world-space canvas; null for a screen-space overlay canvas.
		public Camera worldCamera
		{
			get { return m_Camera; }
			set { m_Camera = value; }
		}

		// Rebuilds every dirty Graphic that is enabled on an active object, through its OnPopulateMesh.
		public static void ForceUpdateCanvases()
		{
			List<Graphic> dirty = new List<Graphic>();
			foreach (Graphic g in Object.ActiveComponents<Graphic>())
			{
				if (g != null && g.enabled && g.IsDirty)
					dirty.Add(g);
			}
			foreach (Graphic g in dirty)
			{
				if (g == null)
					continue;
				try
				{
					g.Rebuild();
				}
				catch (Exception e)
				{
					Debug.LogError("Canvas rebuild of " + g.name + " failed: " + e);
				}
			}
		}
	}

	public sealed class RectTransformUtility
	{
		RectTransformUtility()
		{
		}

		// The ray through a screen point: from the camera, or, with no camera (a screen-space overlay canvas,
		// whose world units are screen pixels), straight into the screen along +z.
		static Ray ScreenRay(Camera cam, Vector2 screenPoint)
		{
			if (cam != null)
				return cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
			return new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
		}

		// Where the screen point lands on the plane of the rect, in world space; false when the ray misses the plane.
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Ray ray = ScreenRay(cam, screenPoint);
			Vector3 normal = rect.rotation * (-Vector3.forward);
			Vector3 dir = ray.direction;
			float denom = Vector3.Dot(dir, normal);
			if (Math.Abs(denom) < 1e-6f)
				return false;
			float enter = Vector3.Dot(rect.position - ray.origin, normal) / denom;
			if (cam != null && enter < 0f)
				return false;
			worldPoint = ray.origin + dir * enter;
			return true;
		}

		// The screen point in the rect's local space (relative to its pivot); false when the ray misses the plane.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
				return false;
			Vector3 local = WorldToLocal(rect, world);
			localPoint = new Vector2(local.x, local.y);
			return true;
		}

		// Undoes each parent's scale, rotation and position, from the root down.
		static Vector3 WorldToLocal(Transform t, Vector3 world)
		{
			Vector3 p = t.parent == null ? world : WorldToLocal(t.parent, world);
			p = p - t.localPosition;
			Quaternion q = t.localRotation;
			p = new Quaternion(-q.x, -q.y, -q.z, q.w) * p;
			Vector3 s = t.localScale;
			return new Vector3(s.x != 0f ? p.x / s.x : 0f, s.y != 0f ? p.y / s.y : 0f, s.z != 0f ? p.z / s.z : 0f);
		}
	}
}
