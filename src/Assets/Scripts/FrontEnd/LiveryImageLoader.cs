using UnityEngine;
using UnityEngine.UI;

// A livery button, its thumbnail shows the livery for the current vehicle shell.
public class LiveryImageLoader : Unlockable
{
	public UnlockDB.UnlockableID m_liveryId;

	public void LoadImage()
	{
		GetComponent<Image>().sprite = FrontEndController.LoadSpriteResource(UnlockDB.GetItem(m_liveryId).GetThumbnailPath());
	}

	public new void UpdateAppearance()
	{
		m_unlockId = m_liveryId;
		base.UpdateAppearance();
	}
}
