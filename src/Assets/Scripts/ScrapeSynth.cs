/*
 * Drives a looping scrape sound whose volume follows a smoothed intensity, decaying toward silence
 * each frame unless SetIntensity keeps feeding it.
 */
using UnityEngine;

//! Scrape synthesizer that can be used to simulate scraping sounds with the car
[RequireComponent(typeof(AudioSource))]
public class ScrapeSynth : MonoBehaviour {
    public AudioSource m_audioSource;
    public float m_responsiveness;
    [Range(0,1)]
    public float m_maxVolume = 1f;
    private float m_volume;

    private void Start()
    {
        if (m_audioSource == null) m_audioSource = GetComponent<AudioSource>();

        m_audioSource.loop = true;
    }

    public void SetIntensity(float i)
    {
        // With responsiveness 0.9 and volume 0, SetIntensity(1) gives 0.1; higher values smooth
        // more.
        m_volume = m_responsiveness * m_volume + (1 - m_responsiveness) * i;
        m_audioSource.volume = m_volume * m_maxVolume;
    }
    public void Update()
    {
        SetIntensity(0);
    }
}
