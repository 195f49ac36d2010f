using UnityEngine;

// The highlight that marks the chosen item, it sits beside the items (same parent).
public class MenuHighlightDefinition : MonoBehaviour {
	public float	m_moveSpeed = 10.0f;	// How fast it glides to a new item when not snapped
	GameObject		m_target;

	public void InitialiseMenuHighlightDefinition() {
		m_target = null;
		gameObject.SetActive(true);
	}

	public void AssignTo(GameObject target, bool snap) {
		m_target = target;
		if (snap) {
			transform.position = target.transform.position;
		}
	}

	// A tap on an item (the button's one-argument call): the highlight follows it only when it may be chosen,
	// as its Unlockable shows (no padlock or purchase icon).
	public void AssignTo(GameObject target) {
		if (target.GetComponent<Unlockable>().UnlockableIsUnLocked()) {
			AssignTo(target, false);
		}
	}

	void Update() {
		if (m_target != null) {
			transform.position = Vector3.Lerp(transform.position, m_target.transform.position, Mathf.Clamp01(m_moveSpeed * Time.deltaTime));
		}
	}
}
