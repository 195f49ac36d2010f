using UnityEngine;
using UnityEngine.UI;

// Shows the selected level on the track select page.
public class LevelDesriptionPanel : MonoBehaviour {
	public Text		m_title;
	public Text		m_description;
	public Image	m_thumbnail;
	public Image	m_map;

	public void SetPanelForLevel(FrontEndController.TrackData data) {
		m_title.text = data.m_title;
		m_description.text = data.m_description;
		m_thumbnail.sprite = data.m_trackImageThumbnail;
		m_map.sprite = data.m_trackMapThumbnail;
	}
}
