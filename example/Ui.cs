// UI builder helpers for the host's front-end and tournament scenes: what the Unity editor makes when a canvas,
// panels, texts, images, buttons, sliders and input fields are placed by hand. Positions are screen pixels
// (screen-space overlay canvas, pivot at the centre).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
	public static class Ui
	{
		// A screen-space canvas root.
		public static Canvas Canvas(string name, Transform parent = null)
		{
			GameObject go = Build.Go(name, parent, typeof(RectTransform));
			return go.AddComponent<Canvas>();
		}

		// An empty panel (a RectTransform) at a screen position and size.
		public static GameObject Panel(string name, Transform parent, float x, float y, float w, float h)
		{
			return Build.UiRect(name, parent, x, y, w, h).gameObject;
		}

		public static Text Text(string name, Transform parent, float x, float y, float w, float h, string text = "")
		{
			Text t = Build.UiRect(name, parent, x, y, w, h).gameObject.AddComponent<Text>();
			t.text = text;
			return t;
		}

		public static Image Image(string name, Transform parent, float x, float y, float w, float h, Sprite sprite = null)
		{
			Image i = Build.UiRect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
			if (sprite != null)
				i.sprite = sprite;
			return i;
		}

		// A button: an Image as its target graphic and a child Text with its label; onClick gets the listener if given.
		public static Button Button(string name, Transform parent, float x, float y, float w, float h, string label, UnityAction onClick = null)
		{
			GameObject go = Build.UiRect(name, parent, x, y, w, h).gameObject;
			Image img = go.AddComponent<Image>();
			Button b = go.AddComponent<Button>();
			b.image = img;
			Text("Text", go.transform, x, y, w, h, label);
			if (onClick != null)
				b.onClick.AddListener(onClick);
			return b;
		}

		public static Slider Slider(string name, Transform parent, float x, float y, float w, float h, UnityAction<float> onValueChanged = null)
		{
			GameObject go = Build.UiRect(name, parent, x, y, w, h).gameObject;
			Image img = go.AddComponent<Image>();
			Slider s = go.AddComponent<Slider>();
			s.image = img;
			if (onValueChanged != null)
				s.onValueChanged.AddListener(onValueChanged);
			return s;
		}

		// An input field; onEndEdit gets the listener if given.
		public static InputField InputField(string name, Transform parent, float x, float y, float w, float h, UnityAction<string> onEndEdit = null)
		{
			GameObject go = Build.UiRect(name, parent, x, y, w, h).gameObject;
			Image img = go.AddComponent<Image>();
			InputField f = go.AddComponent<InputField>();
			f.image = img;
			if (onEndEdit != null)
				f.onEndEdit.AddListener(onEndEdit);
			return f;
		}

		// The text of a button's label.
		public static string Label(Button b)
		{
			Text t = b.GetComponentInChildren<Text>();
			return t != null ? t.text : b.name;
		}
	}
}
