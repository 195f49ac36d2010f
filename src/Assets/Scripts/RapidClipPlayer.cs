/*
 * Plays short 3D clips through a small ring of AudioSources on this object, so a new clip takes
 * the next source instead of cutting off the one just started.
 */
using UnityEngine;
using UnityEngine.Audio;

public class RapidClipPlayer : MonoBehaviour
{
    public AudioMixerGroup m_audioMixerGroup;

    int m_audioSrcNext = 0;
    AudioSource[] m_audioSrc = new AudioSource[2];
    public float m_maxDistance = 8;

	void Start ()
    {
        // add our audio sources
        for (int i = 0; i < m_audioSrc.Length; i++)
        {
            // Slots that are already filled are kept, so Start adds sources only where the array
            // is empty.
            if (m_audioSrc[i] != null)
                continue;

            m_audioSrc[i] = gameObject.AddComponent<AudioSource>();
            m_audioSrc[i].bypassEffects = false;
            m_audioSrc[i].bypassReverbZones = false;
            m_audioSrc[i].loop = false;
            m_audioSrc[i].volume = 1f;
            m_audioSrc[i].spatialBlend = 1;
            m_audioSrc[i].clip = null;
            m_audioSrc[i].playOnAwake = false;
            m_audioSrc[i].maxDistance = m_maxDistance;

            m_audioSrc[i].outputAudioMixerGroup = m_audioMixerGroup;
        }
    }

    public void PlaySound(AudioClip clip)
    {
        if (clip == null)
            return;

        // play a sound
        m_audioSrc[m_audioSrcNext].clip = clip;
        m_audioSrc[m_audioSrcNext].Play();
        // Round robin: with two sources, the third call reuses the first and restarts it with the
        // new clip.
        m_audioSrcNext = (m_audioSrcNext + 1) % m_audioSrc.Length;
    }
}
