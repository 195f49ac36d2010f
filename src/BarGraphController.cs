/*
 * A component that holds a public array of UI images and has no behaviour.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class BarGraphController : MonoBehaviour {
	public UI.Image[]	m_image;
}
