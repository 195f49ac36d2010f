using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AmbientAudio : MonoBehaviour {
	
	public AudioClip	m_clip;
	public AudioSource	m_audioSource;

	// Use this for initialization
	void Start () 
	{
		// Replaces any inspector-assigned source with the one on this object; RequireComponent
		// makes sure one exists.
		m_audioSource=GetComponent<AudioSource>();
		
		if(m_clip!=null && m_audioSource!=null)
		{
			m_audioSource.loop=true;
			m_audioSource.clip=m_clip;
			m_audioSource.Play();
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
