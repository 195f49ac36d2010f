/*
 * Keeps one sample array per AudioClip. Load hands out the array and asks Unity to load the clip's
 * data, and Update copies the data into it once the clip reports Loaded. Until then the array
 * holds zeros, and callers sharing a clip get the same array.
 */
using UnityEngine;
using System.Collections.Generic;

/// Loads and holds samples from audio clips
class SampleManager
{
    class SampleData
    {
        public float[] samples;
        public bool ok;
        public SampleData() { ok = false; }
    }
    
    static Dictionary<AudioClip, SampleData> m_data = new Dictionary<AudioClip, SampleData>();

    public static float[] Load(AudioClip clip)
    {
        if(m_data == null)
            m_data = new Dictionary<AudioClip, SampleData>();

        SampleData s = null;
        // A clip that is already known returns its existing array, whether filled or not.
        if(m_data.TryGetValue(clip, out s))
        {
            Debug.Log("Sample " + clip.name + " is shared");
            return s.samples;
        }

        s = new SampleData();
        s.samples = new float[clip.samples];
        clip.LoadAudioData();

        m_data.Add(clip, s);
        return s.samples;
    }

    public static void Update()
    {
        foreach(KeyValuePair<AudioClip, SampleData> pair in m_data)
        {
            if(!pair.Value.ok && pair.Key.loadState == AudioDataLoadState.Loaded)
            {
                // Fills the existing array in place, so arrays already handed out see the data.
                pair.Key.GetData(pair.Value.samples, 0);
                pair.Value.ok = true;
            }
        }
    }

    public static void Unload(AudioClip clip)
    {
        if(m_data.ContainsKey(clip))
        {
            m_data.Remove(clip);
            if(m_data.Count == 0)
                m_data.Clear();
        }
    }
}
