/*
 * Shows at most one lock or purchase icon for an UnlockDB entry, and reports whether it is locked
 * from which icons are visible.
 */
using UnityEngine;

public class Unlockable : MonoBehaviour
{
	public UnlockDB.UnlockableID m_unlockId;
	public GameObject m_padlock;
	public GameObject m_purchaseIcon;
	public GameObject m_purchaseButLockedIcon;

	public void UpdateAppearance()
	{
		DoActivate (m_padlock, false);
		DoActivate (m_purchaseIcon, false);
		DoActivate (m_purchaseButLockedIcon, false);

		// Purchased and locked shows the padlock, and purchased and unlocked shows none; an
		// unpurchased entry shows either the locked purchase icon or the plain purchase icon.
		if (UnlockDB.IsPurchased (m_unlockId)) {
			if (UnlockDB.IsLocked (m_unlockId)) {
				DoActivate (m_padlock, true);
			}
		} else {
			if (UnlockDB.IsLocked (m_unlockId)) {
				DoActivate (m_purchaseButLockedIcon, true);
			} else {
				DoActivate (m_purchaseIcon, true);
			}
		}
	}

	public bool UnlockableIsLocked()
	{
		// This reads icon visibility, so it reflects the last UpdateAppearance call and counts an
		// unpurchased entry as locked.
		if (m_padlock.activeSelf || m_purchaseIcon.activeSelf || m_purchaseButLockedIcon.activeSelf) {
			return true;
		}
		return false;
	}

	public bool UnlockableIsUnLocked()
	{
		if (m_padlock.activeSelf || m_purchaseIcon.activeSelf || m_purchaseButLockedIcon.activeSelf) {
			return false;
		}
		return true;
	}

	private void DoActivate(GameObject o, bool a)
	{
		if (o != null) {
			o.SetActive (a);
		}
	}
}
