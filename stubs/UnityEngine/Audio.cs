// Stand-in for Unity's audio (UnityEngine.AudioSource, AudioClip, AudioBehaviour and their enums, UnityEngine.Audio.AudioMixer
// and AudioMixerGroup): plain play state that advances with the frames, and OnAudioFilterRead calls with each frame's samples.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loading = 1,
		Loaded = 2,
		Failed = 3
	}

	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	// Samples kept interleaved; lengths in sample frames (one value per channel each).
	public sealed class AudioClip : Object
	{
		float[] m_data = new float[0];
		int m_samples;
		int m_channels = 1;
		int m_frequency = 44100;
		AudioDataLoadState m_loadState = AudioDataLoadState.Loaded;

		AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (lengthSamples < 0) throw new ArgumentException("lengthSamples");
			if (channels < 1) throw new ArgumentException("channels");
			if (frequency < 1) throw new ArgumentException("frequency");
			AudioClip c = new AudioClip();
			c.name = name;
			c.m_samples = lengthSamples;
			c.m_channels = channels;
			c.m_frequency = frequency;
			c.m_data = new float[(long)lengthSamples * channels];
			return c;
		}

		public float length { get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0f; } }
		public int samples { get { return m_samples; } }
		public int channels { get { return m_channels; } }
		public int frequency { get { return m_frequency; } }
		public AudioDataLoadState loadState { get { return m_loadState; } }

		public bool LoadAudioData()
		{
			m_loadState = AudioDataLoadState.Loaded;
			return true;
		}

		// Copies data.Length values starting at sample frame offsetSamples, wrapping round the clip's end.
		public bool GetData(float[] data, int offsetSamples)
		{
			if (data == null || m_data.Length == 0 || offsetSamples < 0)
				return false;
			long start = (long)offsetSamples * m_channels;
			for (int i = 0; i < data.Length; i++)
				data[i] = m_data[(start + i) % m_data.Length];
			return true;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			if (data == null || m_data.Length == 0 || offsetSamples < 0)
				return false;
			long start = (long)offsetSamples * m_channels;
			for (int i = 0; i < data.Length; i++)
				m_data[(start + i) % m_data.Length] = data[i];
			return true;
		}

		// value of a channel at a sample frame (0 outside the clip)
		internal float Sample(long frame, int channel)
		{
			if (frame < 0 || frame >= m_samples) return 0f;
			return m_data[frame * m_channels + Math.Min(channel, m_channels - 1)];
		}
	}

	public class AudioBehaviour : Behaviour
	{
	}

	public sealed class AudioSource : AudioBehaviour
	{
		public const int OutputSampleRate = 44100;
		const int OutputChannels = 2;

		AudioClip m_clip;
		float m_volume = 1f;
		/// <summary>
		/// Pitch stays at 1 because the stub has no pitch property. Unity's AudioSource lets
		/// scripts set it, which would change both the advance and the sample step.
		/// </summary>
		float m_pitch = 1f;
		bool m_loop;
		bool m_playOnAwake = true;
		/// <summary>
		/// These are stored only. With no AudioListener in the stub, spatialBlend, maxDistance and
		/// rolloffMode change no samples. Unity uses them to attenuate and pan the source by its
		/// distance from the listener.
		/// </summary>
		float m_spatialBlend;
		float m_maxDistance = 500f;
		AudioRolloffMode m_rolloffMode = AudioRolloffMode.Logarithmic;
		bool m_bypassEffects;
		bool m_bypassListenerEffects;
		bool m_bypassReverbZones;
		Audio.AudioMixerGroup m_outputAudioMixerGroup;

		bool m_playing;
		bool m_paused;
		double m_position;          // in sample frames of the clip
		double m_frameStart;        // position at the start of this frame's advance (for the filter data)
		bool m_frameWasPlaying;
		readonly List<float> m_oneShots = new List<float>();
		int m_oneShotCount;
		AudioClip m_lastOneShot;

		public AudioClip clip
		{
			get { return m_clip; }
			set
			{
				if (!ReferenceEquals(value, m_clip))
				{
					m_playing = false;
					m_paused = false;
					m_position = 0;
				}
				m_clip = value;
			}
		}
		public float volume { get { return m_volume; } set { m_volume = Math.Clamp(value, 0f, 1f); } }
		public bool loop { get { return m_loop; } set { m_loop = value; } }
		public bool playOnAwake { get { return m_playOnAwake; } set { m_playOnAwake = value; } }
		public float spatialBlend { get { return m_spatialBlend; } set { m_spatialBlend = Math.Clamp(value, 0f, 1f); } }
		public float maxDistance { get { return m_maxDistance; } set { m_maxDistance = value; } }
		public AudioRolloffMode rolloffMode { get { return m_rolloffMode; } set { m_rolloffMode = value; } }
		public bool bypassEffects { get { return m_bypassEffects; } set { m_bypassEffects = value; } }
		public bool bypassListenerEffects { get { return m_bypassListenerEffects; } set { m_bypassListenerEffects = value; } }
		public bool bypassReverbZones { get { return m_bypassReverbZones; } set { m_bypassReverbZones = value; } }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get { return m_outputAudioMixerGroup; } set { m_outputAudioMixerGroup = value; } }

		// playing the clip (not paused) or a one-shot still sounding
		public bool isPlaying { get { return (m_playing && !m_paused) || m_oneShots.Count > 0; } }

		public float time
		{
			get { return m_clip != null ? (float)(m_position / m_clip.frequency) : 0f; }
			set { if (m_clip != null) m_position = Math.Clamp((double)value * m_clip.frequency, 0, m_clip.samples); }
		}

		public int timeSamples
		{
			get { return (int)m_position; }
			set { m_position = m_clip != null ? Math.Clamp(value, 0, m_clip.samples) : 0; }
		}

		// for the host and tests: how many PlayOneShot calls this source had, and the last clip
		public int oneShotCount { get { return m_oneShotCount; } }
		public AudioClip lastOneShotClip { get { return m_lastOneShot; } }

		public void Play()
		{
			if (m_clip == null)
				return;
			if (m_playing || m_position >= m_clip.samples)
				m_position = 0;
			m_playing = true;
			m_paused = false;
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_position = 0;
			m_oneShots.Clear();
		}

		public void Pause()
		{
			if (m_playing)
				m_paused = true;
		}

		public void UnPause()
		{
			m_paused = false;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
				return;
			// volumeScale is ignored, and one-shots are only timed by their clip length; they are
			// never written into the samples FillFrame produces. Unity plays them audibly at
			// volume times volumeScale.
			m_oneShotCount++;
			m_lastOneShot = clip;
			if (clip.length > 0f)
				m_oneShots.Add(clip.length);
		}

		// Unity starts a source with playOnAwake and a clip when it becomes enabled, and stops it when disabled.
		internal override void InternalOnEnable()
		{
			if (m_playOnAwake && m_clip != null)
				Play();
		}

		internal override void InternalOnDisable()
		{
			Stop();
		}

		void Advance(int outputSamples, float dt)
		{
			m_frameStart = m_position;
			m_frameWasPlaying = m_playing && !m_paused && m_clip != null;
			if (m_frameWasPlaying && m_clip.samples > 0)
			{
				m_position += outputSamples * (double)m_pitch * m_clip.frequency / OutputSampleRate;
				if (m_position >= m_clip.samples)
				{
					if (m_loop)
						m_position %= m_clip.samples;
					else
					{
						// a clip that is not looped stops at its end (time stays at the end until the next Play)
						m_position = m_clip.samples;
						m_playing = false;
					}
				}
				else if (m_position < 0)
					m_position = 0;
			}
			for (int i = m_oneShots.Count - 1; i >= 0; i--)
			{
				m_oneShots[i] -= dt;
				if (m_oneShots[i] <= 0f)
					m_oneShots.RemoveAt(i);
			}
		}

		void FillFrame(float[] data, int outputSamples)
		{
			if (!m_frameWasPlaying || m_clip == null)
				return;
			double step = (double)m_pitch * m_clip.frequency / OutputSampleRate;
			int samples = m_clip.samples;
			for (int i = 0; i < outputSamples; i++)
			{
				long frame = (long)(m_frameStart + i * step);
				if (frame >= samples)
				{
					if (!m_loop || samples == 0) break;
					frame %= samples;
				}
				data[i * OutputChannels] = m_clip.Sample(frame, 0);
				data[i * OutputChannels + 1] = m_clip.Sample(frame, 1);
			}
		}

		static double s_sampleCarry;
		static readonly ActiveList<AudioSource> s_sources = new ActiveList<AudioSource>();
		static readonly ActiveList<MonoBehaviour> s_behaviours = new ActiveList<MonoBehaviour>();
		static readonly Dictionary<Type, MethodInfo> s_filterMethods = new Dictionary<Type, MethodInfo>();
		static readonly Dictionary<GameObject, AudioSource> s_firstSource = new Dictionary<GameObject, AudioSource>();
		static readonly List<MonoBehaviour> s_filters = new List<MonoBehaviour>();

		internal static void ResetState()
		{
			s_sampleCarry = 0;
			s_firstSource.Clear();
			s_filters.Clear();
		}

		static MethodInfo FilterMethod(Type t)
		{
			MethodInfo m;
			if (s_filterMethods.TryGetValue(t, out m))
				return m;
			m = null;
			for (Type k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
			{
				foreach (MethodInfo mi in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != "OnAudioFilterRead") continue;
					ParameterInfo[] p = mi.GetParameters();
					if (p.Length == 2 && p[0].ParameterType == typeof(float[]) && p[1].ParameterType == typeof(int))
					{
						m = mi;
						break;
					}
				}
			}
			s_filterMethods[t] = m;
			return m;
		}

		// Called by the frame loop after LateUpdate: advance every playing source, then give OnAudioFilterRead
		// the frame's samples (44100 Hz, 2 channels) on the active enabled MonoBehaviours of objects that carry an AudioSource.
		internal static void InternalUpdate(float dt)
		{
			if (dt < 0f) dt = 0f;
			// Unity calls OnAudioFilterRead on its audio thread in fixed-size DSP buffers. Here it
			// runs once per frame, with as many sample frames as dt covers, and the fraction is
			// carried over. For example, a dt of 0.025 gives 1102 frames and carries about 0.5 to
			// the next call.
			s_sampleCarry += dt * (double)OutputSampleRate;
			int n = (int)Math.Floor(s_sampleCarry);
			s_sampleCarry -= n;

			s_firstSource.Clear();
			foreach (AudioSource src in s_sources.Get())
			{
				if (src == null)
					continue;
				if (!src.enabled)
				{
					src.m_frameWasPlaying = false;
					continue;
				}
				src.Advance(n, dt);
				GameObject go = src.gameObject;
				AudioSource first;
				if (!s_firstSource.TryGetValue(go, out first) || (!first.m_frameWasPlaying && src.m_frameWasPlaying))
					s_firstSource[go] = src;
			}
			if (n <= 0 || s_firstSource.Count == 0)
				return;

			s_filters.Clear();
			foreach (MonoBehaviour mb in s_behaviours.Get())
			{
				if (mb != null && mb.enabled && s_firstSource.ContainsKey(mb.gameObject) && FilterMethod(mb.GetType()) != null)
					s_filters.Add(mb);
			}
			// the filters of one object form a chain, in component order: each gets the buffer the previous one wrote
			Dictionary<GameObject, float[]> chain = new Dictionary<GameObject, float[]>();
			foreach (MonoBehaviour mb in s_filters)
			{
				if (mb == null || !mb.enabled)
					continue;
				AudioSource src;
				if (!s_firstSource.TryGetValue(mb.gameObject, out src))
					continue;
				float[] data;
				if (!chain.TryGetValue(mb.gameObject, out data))
				{
					data = new float[n * OutputChannels];
					if (src != null)
						src.FillFrame(data, n);
					chain[mb.gameObject] = data;
				}
				Messages.Call(mb, FilterMethod(mb.GetType()), new object[] { data, OutputChannels });
			}
		}
	}
}

namespace UnityEngine.Audio
{
	// Keeps exposed parameter values by name.
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

		public AudioMixer(string name) { this.name = name; }

		public bool SetFloat(string name, float value)
		{
			if (name == null) return false;
			// Any non-null name is accepted and stored here. Unity's mixer returns false for a
			// name that is not an exposed parameter.
			m_values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			value = 0f;
			return name != null && m_values.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
	}
}
