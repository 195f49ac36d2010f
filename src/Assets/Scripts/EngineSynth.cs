/*
 * Synthesises engine sound on the audio thread by summing a set of oscillators, each one a
 * wavetable read through a fixed-point position. Start builds each oscillator's table once at the
 * configured sample rate. OnAudioFilterRead sets every oscillator's amplitude and pitch from
 * throttle or speed once per audio buffer, then sums them sample by sample. SetThrottleAndSpeed
 * supplies those inputs, and output stays off for roughly the first half second while m_ready
 * counts down.
 */
using System;
using UnityEngine;

//! Engine synthesizer based on a sample library
[RequireComponent(typeof(AudioSource))]
public class EngineSynth : MonoBehaviour {
    [Serializable]
    public class Oscillator
    {
        public enum WaveType
        {
            SINE,
            TRIANGLE,
            SAWTOOTH,
            SQUARE,
            WHITENOISE,
            HARMONICNOISE,
            SAMPLE
        }
        public enum KeyParameter
        {
            THRUST,
            SPEED
        }

        public string m_name;
        public KeyParameter m_drivenBy = KeyParameter.THRUST;
        public AnimationCurve m_amplitudeEnvelope;
        public AnimationCurve m_frequencyEnvelope;
        public WaveType m_waveType = WaveType.SINE;
        public AudioClip m_sample;
        public AnimationCurve m_harmonicNoiseSpectrum;

        public float m_frequency = 1;
        public float m_mix = 1;

        /// <summary>
        /// Wavetable: one cycle of the waveform for the generated types, or the whole clip for
        /// SAMPLE.
        /// </summary>
        float[] m_pb;
        /// <summary>
        /// Table length and read position both carry 8 fractional bits, so position &gt;&gt; 8 is
        /// the table index.
        /// </summary>
        int m_pbLengthFP;
        int m_position;
        /// <summary>
        /// Fixed-point advance per unit of frequency: 256 for generated tables, scaled by clip rate
        /// over output rate for samples.
        /// </summary>
        float m_sampleRatio;

        float m_currentAmpEnv;
        float m_currentFreqEnv;
        int m_bufferAdvance;
        
        public void UpdateEnvelopes(float driveValue)
        {
            m_currentAmpEnv = m_amplitudeEnvelope.Evaluate(driveValue) * m_mix;
            m_currentFreqEnv = m_frequencyEnvelope.Evaluate(driveValue) + m_frequency;

            // For a generated table of sampleRate entries, a frequency of 440 gives 440 × 256 =
            // 112640, which is 440 entries per output sample and so 440 cycles per second.
            m_bufferAdvance = (int)(m_currentFreqEnv * m_sampleRatio);
        }

        public float GetSample(float timeStep)
        {
            float val = m_pb[m_position >> 8] * m_currentAmpEnv;
            
            m_position += m_bufferAdvance;
            // A single subtraction keeps the position in range only while one step's advance is
            // shorter than the whole table.
            if(m_position >= m_pbLengthFP)
                m_position -= m_pbLengthFP;

            return val;
        }

        /// <summary>
        /// Fills [ss, es) with a straight line that is sv at ss and ev at es - 1; for ss 0, es 5,
        /// sv 0 and ev 1 it writes 0, 0.25, 0.5, 0.75, 1.
        /// </summary>
        void MakeRamp(int ss, float sv, int es, float ev)
        {
            float ls = es - 1 - ss;
            int j = 0;
            for(int i = ss; i < es; ++i, ++j)
                m_pb[i] = Mathf.Lerp(sv, ev, j / ls);
        }

        void NormaliseBuffer()
        {
            // Finds the largest squared value and scales the table so its peak magnitude becomes
            // 1; an all-zero table is left untouched.
            float max = 0;
            for(int i=0; i<m_pb.Length; ++i)
                max = Mathf.Max(max, m_pb[i]*m_pb[i]);

            if(max != 0)
            {
                max = 1.0f / Mathf.Sqrt(max);
                for(int i=0; i<m_pb.Length; ++i)
                    m_pb[i] *= max;
            }
        }

        void AddHarmonic()
        {
            // Index 0 keeps the zero it got at allocation.
            for(int i=1; i < m_pb.Length; ++i)
                m_pb[i] = UnityEngine.Random.Range(-1.0f, 1.0f);

            // In-place real FFT of random noise, after which the DC term is cleared.
            Exocortex.DSP.Transforms.RFFT(m_pb, m_pb.Length, Exocortex.DSP.FourierDirection.Forward);
            m_pb[0] = 0;
            for(int i = 1; i < m_pb.Length; ++i)
            {
                // Bin i is weighted by the spectrum curve, read at i's share of the table mapped
                // onto the curve's time range up to its last key.
                float amp = m_harmonicNoiseSpectrum.Evaluate((float)i / (float)(m_pb.Length - 1) * m_harmonicNoiseSpectrum.keys[m_harmonicNoiseSpectrum.keys.Length - 1].time);
                amp /= 44100f;
                // Curve order alternates between the ends of the table: i 1 scales entry 1, i 2
                // entry length-1, i 3 entry 2, i 4 entry length-2.
                if((i & 1) == 1)
                    m_pb[(i >> 1) + 1] *= amp;
                else
                    m_pb[m_pb.Length - (i>>1)] *= amp;
            }
            // The inverse transform turns the shaped spectrum back into a waveform.
            // NormaliseBuffer in Reset then rescales it to a peak of 1, so only the curve's
            // relative shape sets the result.
            Exocortex.DSP.Transforms.RFFT(m_pb, m_pb.Length, Exocortex.DSP.FourierDirection.Inverse);
        }

        public void Reset(int sampleRate)
        {
            m_position = 0;
            if(m_waveType == WaveType.SAMPLE)
            {
                // Without a mono clip the oscillator logs an error and keeps a one-entry silent
                // table.
                if(m_sample == null || m_sample.channels > 1)
                {
                    Debug.LogError("Oscillator " + m_name + " needs a mono audio clip");
                    m_pb = new float[1];
                    return;
                }
                m_pbLengthFP = m_sample.samples << 8;
            }
            else if(m_waveType == WaveType.HARMONICNOISE)
            {
                // Harmonic noise uses a fixed table of 32768 entries, independent of the sample
                // rate.
                m_pb = new float[1 << 15];
                m_pbLengthFP = m_pb.Length << 8;
            }
            else
            {
                m_pb = new float[sampleRate];
                m_pbLengthFP = m_pb.Length << 8;
            }

            switch(m_waveType)
            {
                case WaveType.SINE:
                    for(int i=0; i < sampleRate; ++i)
                        m_pb[i] = Mathf.Sin(2 * Mathf.PI * i / sampleRate);
                    m_sampleRatio = 1 << 8;
                    break;
                case WaveType.TRIANGLE:
                    // Triangle: rises from 0 to 1 over the first quarter, falls to -1 by three
                    // quarters, then returns to 0 at the end.
                    MakeRamp(0, 0, sampleRate / 4, 1);
                    MakeRamp(sampleRate / 4, 1, sampleRate * 3 / 4, -1);
                    MakeRamp(sampleRate * 3 / 4, -1, sampleRate, 0);
                    m_sampleRatio = 1 << 8;
                    break;
                case WaveType.SAWTOOTH:
                    // Sawtooth: rises from 0 to 1, jumps to -1 at the midpoint, then rises back to
                    // 0.
                    MakeRamp(0, 0, sampleRate / 2, 1);
                    MakeRamp(sampleRate / 2, -1, sampleRate, 0);
                    m_sampleRatio = 1 << 8;
                    break;
                case WaveType.SQUARE:
                    for(int i=0; i < sampleRate; ++i)
                        m_pb[i] = i < sampleRate / 2 ? 1 : -1;
                    m_sampleRatio = 1 << 8;
                    break;
                case WaveType.WHITENOISE:
                    for(int i=0; i < sampleRate; ++i)
                        m_pb[i] = UnityEngine.Random.Range(-1.0f, 1.0f);
                    m_sampleRatio = 1 << 8;
                    break;
                case WaveType.HARMONICNOISE:
                    AddHarmonic();
                    NormaliseBuffer();
                    m_sampleRatio = 1 << 8;
                    break;
                case WaveType.SAMPLE:
                    // The table is shared through SampleManager and is filled once the clip's
                    // audio data has loaded.
                    m_pb = SampleManager.Load(m_sample);
                    // With a ratio of 256 × clip rate / output rate, frequency 1 plays the clip at
                    // its own pitch: a 22050 Hz clip at 44100 Hz output advances 128, half an
                    // entry, per sample.
                    m_sampleRatio = (float)(1 << 8) * m_sample.frequency / sampleRate;
                    break;
            }
        }

        public void Release()
        {
            // Only SAMPLE tables come from SampleManager, so only they are handed back.
            if(m_waveType == WaveType.SAMPLE)
                SampleManager.Unload(m_sample);
        }
    }

    public float m_sampleRate = 44100;
    public float m_timeStep;
    public Oscillator[] m_oscillator;
    private float m_throttle = 0;
    private float m_speedMPH = 0;
    /// <summary>
    /// Seconds left before synthesis begins; Update counts it down, and OnAudioFilterRead only
    /// writes once it is negative.
    /// </summary>
    private float m_ready = 0.5f;


    void Start()
    {
        m_throttle = 0;
        m_speedMPH = 0;
        m_timeStep = 1.0f / m_sampleRate;
        m_ready = 0.5f;

        for(int i = 0; i < m_oscillator.Length; ++i)
            m_oscillator[i].Reset((int)m_sampleRate);
    }

    void OnDestroy()
    {
        for(int i = 0; i < m_oscillator.Length; ++i)
            m_oscillator[i].Release();
    }
    
    void OnAudioFilterRead(float[] data, int channels)
    {
        // Until then the buffer passes through as the AudioSource delivered it.
        if(m_ready < 0)
        {
            for(int i = 0; i < m_oscillator.Length; ++i)
                m_oscillator[i].UpdateEnvelopes(m_oscillator[i].m_drivenBy == Oscillator.KeyParameter.THRUST ? m_throttle : m_speedMPH);

            float s = 0;
            // data is interleaved; the mono sum of all oscillators is written to every channel of
            // each frame.
            for(int i = 0; i < data.Length; i += channels)
            {
                s = 0;
                for(int j=0; j < m_oscillator.Length; ++j)
                    s += m_oscillator[j].GetSample(m_timeStep);

                for(int j=0; j<channels; ++j)
                    data[i + j] = s;
            }
        }
    }
    
    public void SetThrottleAndSpeed(float t, float s)
    {
        m_throttle = t;
        m_speedMPH = s;
    }

    public void Update()
    {
        if(m_ready >= 0)
            m_ready -= Time.deltaTime;
    }
}
