using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A dialog with a title, one button and a content area the caller fills with items.
// Items are copies of the templates:
//	text item			- a Text
//	bullet point item	- a Text and an Image (the icon)
//	unlock item			- two Texts (name, then type) and an Image (the icon)
// The content is a child of the dialog.
public class ModalDialogController : MonoBehaviour
{
	public Text m_title;
	public Button m_button;
	public Text m_buttonText;
	public RectTransform m_content;
	public GameObject m_textItemTemplate;
	public GameObject m_bulletPointItemTemplate;
	public GameObject m_unlockItemTemplate;

	private System.Action m_callback;
	private AudioClip m_clip;
	private AudioSource m_audioSource;
	private List<GameObject> m_items = new List<GameObject>();
	private Vector2 m_itemsMin;
	private Vector2 m_itemsMax;

	void Start ()
	{
		m_button.onClick.AddListener (OnButton);
	}

	public void Enable(string title, string button, System.Action callback, AudioClip clip, AudioSource source)
	{
		gameObject.SetActive (true);

		foreach (GameObject item in m_items) {
			Destroy (item);
		}
		m_items.Clear ();
		m_itemsMin = Vector2.zero;
		m_itemsMax = Vector2.zero;

		m_title.text = title;
		m_buttonText.text = button;
		m_callback = callback;
		m_clip = clip;
		m_audioSource = source;
	}

	public Vector2 GetDimensionsOfTextItemInPixels()
	{
		return m_textItemTemplate.GetComponent<RectTransform> ().rect.size;
	}

	public Vector2 GetDimensionsOfBulletPointItemInPixels()
	{
		return m_bulletPointItemTemplate.GetComponent<RectTransform> ().rect.size;
	}

	public Vector2 GetDimensionsOfUnlockItemInPixels()
	{
		return m_unlockItemTemplate.GetComponent<RectTransform> ().rect.size;
	}

	public void AddTextItem(string text, float x, float y)
	{
		GameObject item = AddItem (m_textItemTemplate, x, y);
		item.GetComponentInChildren<Text> ().text = text;
	}

	public void AddBulletPointItem(string text, Sprite icon, float x, float y)
	{
		GameObject item = AddItem (m_bulletPointItemTemplate, x, y);
		item.GetComponentInChildren<Text> ().text = text;
		item.GetComponentInChildren<Image> ().sprite = icon;
	}

	public void AddUnlockItem(string name, string typeName, Sprite icon, float x, float y)
	{
		GameObject item = AddItem (m_unlockItemTemplate, x, y);
		Text[] texts = item.GetComponentsInChildren<Text> ();
		texts [0].text = name;
		texts [1].text = typeName;
		item.GetComponentInChildren<Image> ().sprite = icon;
	}

	private GameObject AddItem(GameObject template, float x, float y)
	{
		GameObject item = Instantiate (template);
		item.transform.SetParent (m_content, false);
		item.transform.localPosition = new Vector3 (x, y, 0.0f);
		item.SetActive (true);
		m_items.Add (item);
		return item;
	}

	// Size the content to the items in it
	public void UpdateContentRect()
	{
		for (int i = 0; i < m_items.Count; i++) {
			Rect r = m_items [i].GetComponent<RectTransform> ().rect;
			Vector3 p = m_items [i].transform.localPosition;
			Vector2 min = new Vector2 (p.x, p.y) + r.position;
			Vector2 max = min + r.size;

			if (i == 0) {
				m_itemsMin = min;
				m_itemsMax = max;
			} else {
				m_itemsMin = new Vector2 (Mathf.Min (m_itemsMin.x, min.x), Mathf.Min (m_itemsMin.y, min.y));
				m_itemsMax = new Vector2 (Mathf.Max (m_itemsMax.x, max.x), Mathf.Max (m_itemsMax.y, max.y));
			}
		}
		m_content.sizeDelta = m_itemsMax - m_itemsMin;
	}

	// Place the content so that the point at (fx,fy) across its items sits at (fx,fy) across the dialog
	public void CentreOn(float fx, float fy)
	{
		Rect d = GetComponent<RectTransform> ().rect;
		Vector2 size = m_itemsMax - m_itemsMin;
		float x = d.position.x + d.width * fx - (m_itemsMin.x + size.x * fx);
		float y = d.position.y + d.height * fy - (m_itemsMin.y + size.y * fy);
		m_content.localPosition = new Vector3 (x, y, 0.0f);
	}

	public void OnButton()
	{
		m_audioSource.PlayOneShot (m_clip);
		gameObject.SetActive (false);
		if (m_callback != null) {
			m_callback ();
		}
	}
}
