/*
 * Caches the child mesh renderers in Awake. If GetRenderers is called first, it runs Awake to fill
 * the cache.
 */
using UnityEngine;

public class TrackLightable : MonoBehaviour {
	MeshRenderer[] m_meshRenderers;

	// Use this for initialization
	void Awake () {
		m_meshRenderers = GetComponentsInChildren<MeshRenderer>();
	}
	
	public MeshRenderer[] GetRenderers() {
		if( m_meshRenderers == null)
			Awake();
		return m_meshRenderers;
	}
}
