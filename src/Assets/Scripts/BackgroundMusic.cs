/*
 * Plays persistent background music: one looping source for the front end, and an in-game
 * MusicChannel that plays an intro clip once and then hands over to a looping main clip. The first
 * instance survives scene loads, and later copies destroy themselves. SetMode switches between the
 * two by starting a crossfade coroutine, and FadeVolume ramps whichever side the current mode
 * selects. The three FadeState fields are shared by all fades. Each fade marks its own flag as in
 * progress and the others as aborted, so starting a new fade stops any older one at its next
 * frame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;

public class BackgroundMusic : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, and used as the single shared reference.
    /// </summary>
    public static BackgroundMusic m_instance;

    public enum Mode
    {
        FrontEnd = 0,
        InGame
    };

    public enum MusicChannelID
    {
        Intro = 0,
        Main,
        Max
    }


    // refs to audio sources
    public AudioSource m_audSrc;
    // refs to audio clips
    public AudioClip m_clip;

    // current mode
    private Mode m_mode;

    // our audio mixer
    public AudioMixer m_mixer;

    /// <summary>
    /// Read as consecutive intro/main pairs: entries 0 and 1 form the first track, 2 and 3 the
    /// second, and so on.
    /// </summary>
    public AudioClip[] m_gameTracks;
    private MusicChannel m_channel;

    void Awake()
    {
        if (!m_instance)
        {
            m_instance = this;
            // Keeps this object, and the music on it, alive across scene loads.
            DontDestroyOnLoad(transform.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        m_mode = Mode.FrontEnd;

        // init game music tracks
        m_channel = new MusicChannel(gameObject, m_gameTracks[0], m_gameTracks[1]);
    }
	// Use this for initialization
	void Start ()
    {
        if (m_audSrc == null)
            m_audSrc = gameObject.AddComponent<AudioSource>();

        m_audSrc.clip = m_clip;
        m_audSrc.bypassEffects = true;
        m_audSrc.bypassReverbZones = true;
        m_audSrc.loop = true;
        // Starts silent and is raised to the saved front-end volume over three seconds by the fade
        // below.
        m_audSrc.volume = 0f;

        m_audSrc.Play();

        FadeVolume(PersistentData.GetPlayerPrefs_FEMusicVolume(), 3f);
    }

    public void FadeVolume(float volume, float sec)
    {
        // Runs as a coroutine so the ramp advances one frame at a time, and it aborts any
        // crossfade or earlier fade still running.
        StartCoroutine(FadeVolumeCr(volume, sec));
    }

    void FixedUpdate()
    {
        // The intro-to-main handover is only checked in game, since the front-end source simply
        // loops.
        if (m_mode == Mode.InGame)
        {
            m_channel.FixedUpdate();
        }
    }

    public void SetMode(Mode m)
    {
        // Re-selecting the current mode does nothing, so a crossfade is never restarted for the
        // same mode.
        if (m == m_mode)
            return;

        switch (m)
        {
            case Mode.FrontEnd:
                if (m_mode == Mode.InGame)
                {
                    StartCoroutine(CrossFadeGameToFE(1));
                }
                else
                {
                    m_audSrc.Play();
                }
                break;
            case Mode.InGame:
                // Random.Range with ints excludes the upper bound, so with 6 clips this picks pair
                // 0, 1 or 2, meaning clips 0/1, 2/3 or 4/5.
                int currentTrack = Random.Range(0, m_gameTracks.Length / 2);
                currentTrack %= m_gameTracks.Length;

                // SetTrack refuses while the channel is still playing, and in that case the
                // previous pair stays.
                m_channel.SetTrack(m_gameTracks[currentTrack * 2], m_gameTracks[currentTrack * 2 + 1]);
                StartCoroutine(CrossFadeFEToGame(5));
                break;
        }

        // Assigned after the coroutine has started; the coroutine's end-of-fade mode check reads
        // this new value.
        m_mode = m;
    }

    enum FadeState
    {
        NoFade = 0,
        FadeInProgress,
        AbortFade
    }
    /// <summary>
    /// One flag per kind of fade; a running fade loop exits as soon as its own flag reads
    /// AbortFade.
    /// </summary>
    private FadeState m_fadeGMToFEState = FadeState.NoFade;
    private FadeState m_fadeFEToGMState = FadeState.NoFade;
    private FadeState m_fadeState = FadeState.NoFade;

    IEnumerator CrossFadeGameToFE(float crosFadeSec)
    {
        // The front-end source starts from silence, while the game channel fades from whatever
        // volume it has now.
        float m_startFEPos = 0;
        float m_startGMPos = m_channel.GetVolume();

        float m_endFEPos = PersistentData.GetPlayerPrefs_FEMusicVolume();
        float m_endGMPos = 0;

        // Elapsed time is summed from unscaled frame deltas, so the crossfade keeps going while
        // Time.timeScale is 0.
        float startTime = Time.time;
        float currTime = startTime;

        m_fadeGMToFEState = FadeState.FadeInProgress;
        m_fadeFEToGMState = FadeState.AbortFade;
        m_fadeState = FadeState.AbortFade;

        m_audSrc.Play();

        while (((currTime - startTime) < (crosFadeSec)) && m_fadeGMToFEState != FadeState.AbortFade)
        {
            // SmoothStep eases in and out: at a quarter of the time the weight is 0.15625, and at
            // half it is 0.5.
            float lerp = Mathf.SmoothStep(0, 1, Mathf.Clamp01((currTime - startTime) / (crosFadeSec)));
            m_audSrc.volume = Mathf.Lerp(m_startFEPos, m_endFEPos, lerp);
            m_channel.SetVolume(Mathf.Lerp(m_startGMPos, m_endGMPos, lerp));
            yield return new WaitForEndOfFrame();

            currTime += Time.unscaledDeltaTime;
        }

        // Stops the game channel only if the mode is still FrontEnd, so a switch back to game
        // during the fade leaves it playing.
        if (m_mode == Mode.FrontEnd)
            m_channel.Stop();

        m_fadeGMToFEState = FadeState.NoFade;
    }

    IEnumerator CrossFadeFEToGame(float crosFadeSec)
    {
        // Unlike the reverse crossfade, the front-end source fades from its current volume.
        float m_startFEPos = m_audSrc.volume;
        float m_startGMPos = m_channel.GetVolume();

        float m_endFEPos = 0;
        float m_endGMPos = PersistentData.GetPlayerPrefs_GMMusicVolume();

        float startTime = Time.time;
        float currTime = startTime;


        m_fadeGMToFEState = FadeState.AbortFade;
        m_fadeFEToGMState = FadeState.FadeInProgress;
        m_fadeState = FadeState.AbortFade;


        // Restarts the intro from its beginning and cues the main clip, paused.
        m_channel.Start();

        while (((currTime - startTime) < (crosFadeSec)) && m_fadeFEToGMState != FadeState.AbortFade)
        {
            float lerp = Mathf.SmoothStep(0, 1, Mathf.Clamp01((currTime - startTime) / (crosFadeSec)));
            m_audSrc.volume = Mathf.Lerp(m_startFEPos, m_endFEPos, lerp);
            m_channel.SetVolume(Mathf.Lerp(m_startGMPos, m_endGMPos, lerp));
            yield return new WaitForEndOfFrame();

            currTime += Time.unscaledDeltaTime;
        }

        // Stops the front-end source only if game mode still holds when the fade ends.
        if (m_mode == Mode.InGame)
            m_audSrc.Stop();
        m_fadeFEToGMState = FadeState.NoFade;
    }

    // Perform a linear fade on volume (usefull for starting music/ stopping music)
    IEnumerator FadeVolumeCr(float targetVol, float targetTime)
    {
        // Only the starting volume is chosen by mode here; the loop checks the mode again each
        // frame, so a mode change mid-fade moves the ramp to the other source.
        float startPos = (m_mode == Mode.FrontEnd) ? m_audSrc.volume : m_channel.GetVolume();
        float endPos = targetVol;

        float currTime = 0;

        m_fadeGMToFEState = FadeState.AbortFade;
        m_fadeFEToGMState = FadeState.AbortFade;
        m_fadeState = FadeState.FadeInProgress;


        // Ends once the elapsed unscaled time passes targetTime, or when another fade takes over.
        while (currTime <= targetTime && m_fadeState != FadeState.AbortFade)
        {
            float lerp = Mathf.Clamp01(currTime / targetTime);
            float vol = Mathf.Lerp(startPos, endPos, Mathf.SmoothStep(0, 1, lerp));
            if (m_mode == Mode.FrontEnd)
                m_audSrc.volume = vol;
            else
                m_channel.SetVolume(vol);

            yield return new WaitForEndOfFrame();

            currTime += Time.unscaledDeltaTime;
                
        }
        // goto target position
        if (m_fadeState != FadeState.AbortFade)
        {
            if (m_mode == Mode.FrontEnd)
                m_audSrc.volume = endPos;
            else
                m_channel.SetVolume(endPos);
        }

        m_fadeState = FadeState.NoFade;
    }

    /// <summary>
    /// Converts a linear gain to decibels: 1 gives 0 dB, 0.5 about -6.02 dB and 0.1 gives -20 dB.
    /// Zero, whose logarithm is minus infinity, maps to -144 dB.
    /// </summary>
    float LinearToDecibel(float lin)
    {
        if (lin != 0)
            return 20 * Mathf.Log10(lin);
        return -144f;
    }
    /// <summary>
    /// Inverse of LinearToDecibel: -20 dB gives 0.1 and 0 dB gives 1.
    /// </summary>
    float DecibelToLinear(float dB)
    {
        return Mathf.Pow(10, dB / 20);
    }

    /// <summary>
    /// Holds two sources on the owner's game object, one per MusicChannelID below Max. The intro
    /// plays once and the main clip loops after it, and SetVolume keeps both at the same volume.
    /// </summary>
    public class MusicChannel
    {
        AudioClip m_intro;
        AudioClip m_main;

        AudioSource[] m_audioSource;

        bool m_inIntro;

        public MusicChannel(GameObject go, AudioClip intro, AudioClip main)
        {
            m_audioSource = new AudioSource[ (int) MusicChannelID.Max];
            for (int i = 0; i < (int) MusicChannelID.Max; i++)
            {
                AudioSource src = go.AddComponent<AudioSource>();
                m_audioSource[i] = src;
                src.bypassEffects = true;
                src.bypassListenerEffects = true;
                src.bypassReverbZones = true;
                src.loop = false;
                src.volume = 0f;
                src.rolloffMode = AudioRolloffMode.Linear;
            }

            m_intro = intro;
            m_main = main;
        }

        public void SetTrack(AudioClip intro, AudioClip main)
        {
            // Clips can only be swapped while both sources are stopped; otherwise an error is
            // logged and the old clips stay.
            if (m_audioSource[(int)MusicChannelID.Intro].isPlaying || m_audioSource[(int)MusicChannelID.Main].isPlaying)
            {
                Debug.LogError("You must stop the music channel before switching tracks");
                return;
            }
            m_intro = intro;
            m_main = main;
        }

        public void SetVolume(float v)
        {
            for (int i = 0; i < (int)MusicChannelID.Max; i++)
            {
                m_audioSource[i].volume = v;
            }
        }
        public float GetVolume()
        {
            // The intro source stands for both, since SetVolume gives them the same value.
            return m_audioSource[(int)MusicChannelID.Intro].volume;
        }

        public void Start()
        {
            m_audioSource[(int)MusicChannelID.Intro].clip = m_intro;
            m_audioSource[(int)MusicChannelID.Intro].loop = false;
            m_audioSource[(int)MusicChannelID.Intro].Play();

            m_audioSource[(int)MusicChannelID.Main].clip = m_main;
            m_audioSource[(int)MusicChannelID.Main].loop = true;
            m_audioSource[(int)MusicChannelID.Main].Play();
            // Play followed by Pause leaves the main clip cued at its start, so FixedUpdate only
            // has to UnPause it when the intro ends.
            m_audioSource[(int)MusicChannelID.Main].Pause();

            m_inIntro = true;
        }
        public void Stop()
        {
            m_audioSource[(int)MusicChannelID.Intro].Stop();
            m_audioSource[(int)MusicChannelID.Main].Stop();
        }

        public void FixedUpdate()
        {
            if (m_inIntro)
            {
                // Number of samples the intro will advance in one fixed step, for example 44100 Hz
                // × 0.02 s = 882.
                int numNewSamples = (int)(m_audioSource[(int)MusicChannelID.Intro].clip.frequency * Time.fixedDeltaTime);
                int iTotalSamples = 0 + m_audioSource[(int)MusicChannelID.Intro].timeSamples + numNewSamples;
                // If the intro will reach its end within the next fixed step, the main clip is
                // unpaused now, before the intro runs out rather than after.
                if (iTotalSamples >= m_audioSource[(int)MusicChannelID.Intro].clip.samples)
                {
                    m_audioSource[(int)MusicChannelID.Main].UnPause();
                    m_inIntro = false;
                }
            }
        }
    }

    /// <summary>
    /// Lowers the music to the game volume times the pause multiplier over one second; UnPause
    /// ramps it back to the game volume.
    /// </summary>
    public void Pause()
    {
        // quieter
        FadeVolume(PersistentData.GetPlayerPrefs_GMMusicVolume() * PersistentData.GetPlayerPrefs_GMMusicVolumePauseMultiplier(), 1f);
    }
    public void UnPause()
    {
        // louder
        FadeVolume(PersistentData.GetPlayerPrefs_GMMusicVolume(), 1f);
    }

    public void SetMusicVolume()
    {
        float x = PersistentData.GetPlayerPrefs_GMMusicVolume();
        // The mixer's exposed MusicVolume parameter is set in decibels, converted from the saved
        // linear value.
        m_mixer.SetFloat("MusicVolume", LinearToDecibel(x));
    }

    public void SetSfxVolume()
    {
        float x = PersistentData.GetPlayerPrefs_GMSfxVolume();
        // Same conversion, applied to the SfxVolume parameter.
        m_mixer.SetFloat("SfxVolume", LinearToDecibel(x));
    }
}
