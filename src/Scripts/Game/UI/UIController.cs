using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// In-game UI for a race. SetMode shows one page at a time, clips queued here play one after
/// another in Update, and the HUD shows the weapon, ammo, wrong-way and tutorial elements.
/// </summary>
public class UIController : MonoBehaviour
{
    private const bool m_displayTournamentResults = false;

    // List of menus
    private enum InGameUIPage
    {
        IGUIP_Idle,                                 // In game, display stuff, not paused
        IGUIP_MainMenu,                             // Main menu
        IGUIP_DebugMenu,                            // Debug Options
        IGUIP_LevelMenu,                            // Level options
        IGUIP_YouCameNth,                           // End of race
        IGUIP_RaceResults,                          // Results of race
        IGUIP_TournamentResults                     // Results of tournament
    };

    // Editable
    [Header("In Game Panels")]
    public GameObject m_menuPanel;                  // UI panel holding in-game menu
    public GameObject m_debugMenuPanel;             // UI panel for the debug options
    public GameObject m_levelsMenuPanel;            // UI panel listing levels to choose from
    public GameObject m_buttonPrefab;               // UI template for new buttons
    public GameObject m_physicsButtonPanel;         // UI Panel for list of physics presets

    public GameObject m_hudPanel;                   // UI panel holding heads up display
    public GameObject m_endOfRacePanel;             // 'You came xth' panel
    public GameObject m_raceResultsPanel;           // Race Results panel
    public GameObject m_tournamentPanel;            // Tournament panel - POST FIRST RELEASE ONLY - hook is still in the code
    public TimeTrialResultsPanel m_timeTrialResultsPanel;       // Time Trial UI
    public TargetPracticeResultsPanel m_targetPracticeResultsPanel; // TargetPractice Results UI

    public Button m_inGameMenuButton;

    public Slider m_musicSlider;                    // Music volume handle
    public Slider m_sfxSlider;                      // Sfx volume handle
    [Header("Per-frame Items")]
    public GameObject m_raceTimer;                  // Race time.
    public GameObject m_racePosition;               // Race position.
    public GameObject m_321Go;                      // 3.. 2.. 1.. GO UI element
    public GameObject m_playerMessage;              // Non-weapon messages - went through TP, finished race etc

    public GameObject m_lapTimes;                   // Running lap times - CUT FEATURE, POSSIBLE POST-RELEASE PATCH
    public GameObject m_wrongWayIndicator;          // Flashing message "Wrong Way!"
    public GameObject m_resetToTrackButton;         // Button held to reset to track
    public GameObject m_advanceButton;              // go from coutdown to results, or results to tournament
    public GameObject m_exitButton;                 // leave game, return to front-end
    public GameObject m_firstPositionMarker;        // Displayed if player is 1st
    public GameObject m_lastPositionMarker;         // Displayed if player is last
    [Header("Weapon Icons and slots")]
    public Image m_weaponIcon;                      // Image component of weapon icon UI element
    public Sprite m_weaponIconMine;                 // Sprite of Mine
    public Sprite m_weaponIconMissile;              // Sprite of Missile
    public Sprite m_weaponIconMachineGun;           // Sprite of MachineGun
    public Sprite m_weaponIconAutoCannon;           // Sprite of Auto Cannon
    public Sprite m_weaponIconDisabled;             // Sprite of Disabled weapon
    public GameObject m_weaponCounter1Shot;         // Represents 1 shot (Missile or Auto Cannon)
    public GameObject[] m_weaponCounter2Shot;       // Represents 2 shots (Machine Gun)
    public GameObject[] m_weaponCounter3Shot;       // Represents 3 shots (Mine)

    [Header("Audio")]
    public AudioSource m_audioSource;               // Source device for audio
    public AudioClip m_audioMissileWarning;         // 'Missile! Missile!' - POST FIRST ATTEMPT ONLY
    public AudioClip m_audioMineWarning;            // 'Mine deployed' - POST FIRST ATTEMPT - see above
    public AudioClip m_audioOffensiveEnable;        // 'Offensive Weapon'
    public AudioClip m_audioDefensiveEnable;        // 'Defensive Weapon'
    public AudioClip m_audioFinalLap;               // 'Final Lap'
    public AudioClip m_321Claxon;                   // Clk Clk Clk
    public AudioClip m_GOClaxon;                    // High beep

    public AudioClip m_sfxVolumeLoop;               // Sfx volume

    [Header("Tutorial")]
    public GameObject m_tutorialTextPanel;
    public Text m_tutorialText;

    public AudioClip m_tutorialTextAppear;

    public AudioClip m_tutorialTextDisappear;

    [Header("Debug Items")]
    public UILineRenderer m_debugGraph1;
    public UILineRenderer m_debugGraph2;
    public UILineRenderer m_debugGraph3;
    public UILineRenderer m_debugGraph4;
    
    public GameObject m_debugAITextPanel;

    public Text m_debugLinearSpeedText;
    public Text m_debugAngularSpeedText;
    public Text m_debugFPSText;

    // Not Serializeable | Class internals
    bool m_doGyro;
    Vector3 m_hudBasePosition;                      // Original position of panel (bottom-middle/bottom-right)
    InGameUIPage m_mode;
    Queue<AudioClip> m_queue = new Queue<AudioClip>();
    bool m_enableRTTButton = false;
    int m_tutorialTextsShown;                       // Texts shown so far; a text's coroutine leaves the box to a newer one
    
    // Setting up stuff
    void Awake()
    {
        m_hudPanel.SetActive(true);                 // HUD Panel needs removing from heirarchy when we're done tweaking.
        EventSystemFrigForMobile.ApplyFrig();
        // The HUD offset needs a gyroscope. Its base position is kept so Update can place the HUD
        // relative to it each frame instead of adding offsets up.
        if (SystemInfo.supportsGyroscope)
        {
            m_doGyro = true;
            RectTransform r = m_hudPanel.transform as RectTransform;
            m_hudBasePosition = r.anchoredPosition3D;
        }
    }

    // Get going
    void Start()
    {
        m_tutorialTextPanel.SetActive(false);       // set at beginning so we can style it
        // Both Init methods activate their panels while building buttons. Reset runs after them,
        // and its SetMode hides those panels again.
        InitSceneNames();
        InitPhysicsButtons();
        Reset();
    }

    private void Reset()
    {
        // SetMode(Idle) turns on the countdown element, so the next line hides it again.
        SetMode(InGameUIPage.IGUIP_Idle);

        m_321Go.SetActive(false);
        m_wrongWayIndicator.SetActive(false);
        m_resetToTrackButton.SetActive(false);
        m_weaponCounter1Shot.SetActive(false);

        foreach (GameObject o in m_weaponCounter2Shot)
        {
            o.SetActive(false);
        }

        foreach (GameObject o in m_weaponCounter3Shot)
        {
            o.SetActive(false);
        }

        // Begin from Persistent Player Prefs
        m_musicSlider.value = PersistentData.GetPlayerPrefs_GMMusicVolume();
        m_sfxSlider.value = PersistentData.GetPlayerPrefs_GMSfxVolume();

      
    }

    // Set up the menu panel for loading scenes.
    private void InitSceneNames()
    {
        // query scene names
        ReadSceneNames readSceneNames = GetComponent<ReadSceneNames>();

        // GameObject.Find only returns active objects, so the levels panel must be active before
        // the lookup. The lookup fails if any name in this path changes. This component also needs
        // a ReadSceneNames on the same GameObject.
        m_levelsMenuPanel.SetActive(true);          // Ensure setting up

        GameObject panel = GameObject.Find("InGameUI/Panel_Levels/Panel_VerticalScroll/Panel");
        foreach (string sceneName in readSceneNames.scenes)
        {
            GameObject go = (GameObject)Instantiate(m_buttonPrefab);
            go.transform.SetParent(panel.transform);

            go.GetComponentInChildren<Text>().text = sceneName;

            // Each listener captures its own copy of the scene name.
            string tempItem = sceneName;

            go.GetComponent<Button>().onClick.AddListener(() => OnButtonClick_LoadLevel(tempItem));
        }
        
    }

    // Set up the debug options panel for loading physics presets
    private void InitPhysicsButtons()
    {
        m_debugMenuPanel.SetActive(true);

        // Presets load only once. Later scene loads reuse the ones already loaded.
        if (!WipeoutPhysics.IsInitialised())
        {
            WipeoutPhysics.LoadPresets();
        }
        foreach (string preset in WipeoutPhysics.m_presets)
        {
            GameObject go = (GameObject)Instantiate(m_buttonPrefab);
            go.transform.SetParent(m_physicsButtonPanel.transform);

            Text t = go.GetComponentInChildren<Text>();
            // The button text is optional here, but the level list above requires a Text child.
            if (t != null)
            {
                t.text = preset;
            }

            string tempItem = preset;
            go.GetComponent<Button>().onClick.AddListener(() => OnButtonClick_LoadPhysicsPreset(tempItem));
        }
    }

    // CheckRaceResult tells us the player has finished.  Display the end screen.
    public void EndOfRace()
    {
        // Time trial goes straight to results. Every other mode shows the "You came Nth" page
        // first and waits for Advance.
        switch (PersistentData.m_frontEndGameMode)
        {
            case CompletionEvent.GameMode.TIME_TRIAL:
                SetMode(InGameUIPage.IGUIP_RaceResults);
                break;

            default:
                SetMode(InGameUIPage.IGUIP_YouCameNth);
                break;
        }

        PersistentData.m_raceComplete = true; 
    }

    /// <summary>
    /// Every page element is hidden first, then only the elements of page m are shown. A new panel
    /// must be hidden here too, or it stays visible on other pages. m_mode is updated last.
    /// </summary>
    void SetMode(InGameUIPage m)
    {
        m_menuPanel.SetActive(false);
        m_debugMenuPanel.SetActive(false);
        m_levelsMenuPanel.SetActive(false);

        m_hudPanel.SetActive(false);
        m_advanceButton.SetActive(false);
        m_exitButton.SetActive(false);
        m_raceResultsPanel.SetActive(false);
        m_tournamentPanel.SetActive(false);
        m_timeTrialResultsPanel.gameObject.SetActive(false);
        m_inGameMenuButton.gameObject.SetActive(false);
        m_321Go.SetActive(false);
        m_playerMessage.SetActive(false);
        m_targetPracticeResultsPanel.gameObject.SetActive(false);
        m_endOfRacePanel.SetActive(false);

        switch (m)
        {
            case InGameUIPage.IGUIP_Idle:
                m_inGameMenuButton.gameObject.SetActive(true);
                m_hudPanel.SetActive(true);
                m_321Go.SetActive(true);
                break;

            case InGameUIPage.IGUIP_MainMenu:
                m_menuPanel.SetActive(true);
                m_inGameMenuButton.gameObject.SetActive(true);
                break;

            case InGameUIPage.IGUIP_DebugMenu:
                m_debugMenuPanel.SetActive(true);
                m_inGameMenuButton.gameObject.SetActive(true);
                break;

            case InGameUIPage.IGUIP_LevelMenu:
                m_levelsMenuPanel.SetActive(true);
                m_inGameMenuButton.gameObject.SetActive(true);
                break;

            case InGameUIPage.IGUIP_YouCameNth:
                m_advanceButton.SetActive(true);
                m_endOfRacePanel.SetActive(true);
                m_playerMessage.SetActive(true);
                break;

            case InGameUIPage.IGUIP_RaceResults:
                m_321Go.SetActive(false);

                // Any mode not listed shows no results panel but still gets the Exit button.
                switch (PersistentData.m_frontEndGameMode)
                {
                    case CompletionEvent.GameMode.RACE:
                    case CompletionEvent.GameMode.COMBAT_RACE:
                        m_raceResultsPanel.SetActive(true);
                        break;

                    case CompletionEvent.GameMode.TIME_TRIAL:
                        m_timeTrialResultsPanel.gameObject.SetActive(true);
                        break;

                    case CompletionEvent.GameMode.TARGET_PRACTICE:
                        m_targetPracticeResultsPanel.gameObject.SetActive(true);
                        break;
                }

                m_exitButton.SetActive(true);
                break;

            case InGameUIPage.IGUIP_TournamentResults:
                m_321Go.SetActive(false);
                m_tournamentPanel.SetActive(true);
                m_exitButton.SetActive(true);
                break;
        }

        m_mode = m;
    }

    /// <summary>
    /// From Idle this opens the main menu and pauses. From any other page, including the debug and
    /// level menus, it returns to Idle and unpauses.
    /// </summary>
    void OnButtonClick_MainMenu()
    {
        if (m_mode == InGameUIPage.IGUIP_Idle)
        {
            SetMode(InGameUIPage.IGUIP_MainMenu);
            RaceController.m_globalController.Pause();
        }
        else
        {
            SetMode(InGameUIPage.IGUIP_Idle);
            RaceController.m_globalController.UnPause();
        }
    }

    void OnButtonClick_DebugOptions()
    {
        SetMode(InGameUIPage.IGUIP_DebugMenu);
        RaceController.m_globalController.Pause();
    }

    void OnButtonClick_Levels()
    {
        SetMode(InGameUIPage.IGUIP_LevelMenu);
    }

    void OnButtonClick_BackToGame()
    {
        SetMode(InGameUIPage.IGUIP_Idle);
        RaceController.m_globalController.UnPause();
    }

    void OnButtonClick_RestartRace()
    {
        PersistentData.m_numRestarts++;
        // A non-additive LoadScene completes in a later frame, so the code below still runs in
        // this one.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);

        // Need this for level scene as we are reloading the scene and removing the BackgroundMusic
        // object whilst it is paused
        if (BackgroundMusic.m_instance != null)
        {
            BackgroundMusic.m_instance.UnPause(); 
        }
    }

    void OnButtonClick_QuitApp()
    {
        Application.Quit();
    }

    void OnButtonClick_LoadLevel(string levelName)
    {
        FrontEndHistory.LoadLevel_InGame(levelName);
    }

    void OnButtonClick_LoadPhysicsPreset(string preset)
    {
        // Have to do a for now - because there may be several Wipeout Physics scripts for each player.
        WipeoutPhysics[] scripts = GameObject.FindObjectsOfType<WipeoutPhysics>();
        // Every physics script in the scene gets the preset. Afterwards the UI returns to Idle and
        // unpauses.
        for (int i = 0; i < scripts.Length; ++i)
        {
            scripts[i].ApplyPreset(preset);
        }

        OnButtonClick_BackToGame();
    }

    public void OnButtonClick_Advance()
    {
        // Only the "You came Nth" page reacts to Advance; every other page ignores it.
        switch (m_mode)
        {
            case InGameUIPage.IGUIP_YouCameNth:
                SetMode(InGameUIPage.IGUIP_RaceResults);
                break;
        }
    }

    public void OnButtonClick_Exit()
    {
        // Analytics are sent before leaving. Tournament races jump back to "T", everything else to
        // "Root".
        PersistentData.SendLevelExitAnalytics();

        if (TournamentController.m_isInTournament)
        {
            // Have to address cut feature here - time trial 
            // is replayable as a tournament race.
            if (PersistentData.m_frontEndGameMode == CompletionEvent.GameMode.TIME_TRIAL )
            {

                // Game scene was kept in the background whilst the results were shown.  bring them to the front.
                RaceController.m_globalController.ReturnResults_Player1();
               
            }

            FrontEndHistory.m_instance.JumpTo("T");  // This goes back to the results screen
        }
        else
        {
            FrontEndHistory.m_instance.JumpTo("Root"); // Tutorials, Free play, etc.
        }

        RaceController.m_globalController.UnPause();

        // Back to FrontEnd mode
        BackgroundMusic.m_instance.SetMode(BackgroundMusic.Mode.FrontEnd);
    }

    public void OnButtonClick_ChangeCamera()
    {
        if (RaceController.m_globalController != null)
        {
            RaceController.m_globalController.GetPlayer1().ChangeCamera();
        }
    }

    public void OnButtonClick_ResetToTrack()
    {
        RaceController.m_globalController.ResetPlayer1ToTrack();
    }

    public void OnMusicVolumeChanged(float v)
    {
        PersistentData.SetPlayerPrefs_GMMusicVolume(v);

        // Update the sources of music to comply with the new level.
        if (BackgroundMusic.m_instance != null)
        {
            BackgroundMusic.m_instance.SetMusicVolume();
        }
    }

    public void OnSfxVolumeChanged(float v)
    {
        PersistentData.SetPlayerPrefs_GMSfxVolume(v);

        // Update the sources of sfx to comply with the new level.
        if (BackgroundMusic.m_instance != null)
        {
            BackgroundMusic.m_instance.SetSfxVolume();
        }
    }

    public void PlayFinalLap()
    {
        // just enqueue - it makes no sense to interrupt
        // or display a message on the HUD, since some people 
        // may not notice the hud when racing
        m_queue.Enqueue(m_audioFinalLap);
    }
    

    // Toggle the weapon pickup
    public void SetWeaponIcon_Mine()
    {
        // The voice clip is queued only when the sprite changes, so picking up the same weapon
        // again is silent. The mine uses the defensive clip; the other weapons use the offensive
        // one.
        m_weaponIcon.gameObject.SetActive(true);

        if (m_weaponIcon.sprite != m_weaponIconMine)
        {
            m_weaponIcon.sprite = m_weaponIconMine;
            m_queue.Enqueue(m_audioDefensiveEnable);
        }
    }

    public void SetWeaponIcon_MachineGun()
    {
        m_weaponIcon.gameObject.SetActive(true);

        if (m_weaponIcon.sprite != m_weaponIconMachineGun)
        {
            m_weaponIcon.sprite = m_weaponIconMachineGun;
            m_queue.Enqueue(m_audioOffensiveEnable);
        }
    }

    public void SetWeaponIcon_AutoCannon()
    {
        m_weaponIcon.gameObject.SetActive(true);

        if (m_weaponIcon.sprite != m_weaponIconAutoCannon)
        {
            m_weaponIcon.sprite = m_weaponIconAutoCannon;
            m_queue.Enqueue(m_audioOffensiveEnable);
        }
    }

    public void SetWeaponIcon_Missile()
    {
        m_weaponIcon.gameObject.SetActive(true);

        if (m_weaponIcon.sprite != m_weaponIconMissile)
        {
            m_weaponIcon.sprite = m_weaponIconMissile;
            m_queue.Enqueue(m_audioOffensiveEnable);
        }
    }

    public void SetWeaponIcon_Disabled()
    {
        // With a disabled sprite assigned, the icon stays visible and shows it. Without one, the
        // icon is hidden. No audio plays either way.
        if (m_weaponIconDisabled != null)
        {
            if (m_weaponIcon.sprite != m_weaponIconDisabled)
            {
                m_weaponIcon.sprite = m_weaponIconDisabled;
            }
        }
        else
        {
            m_weaponIcon.gameObject.SetActive(false);
        }
    }

    public void SetUIAmmoCount(int m, int c)
    {
        // m picks the counter set (1, 2 or 3 shots) and c is how many of its elements to show. For
        // example, m=3, c=2 shows the first two mine counters and hides all the others. Any other
        // m hides everything, and c past the array length shows the whole set.
        m_weaponCounter1Shot.SetActive(m == 1 && c == 1);

        int z = 0;

        foreach (GameObject o in m_weaponCounter2Shot)
        {
            o.SetActive(m == 2 && z < c);
            ++z;
        }

        z = 0;

        foreach (GameObject o in m_weaponCounter3Shot)
        {
            o.SetActive(m == 3 && z < c);
            ++z;
        }
    }

    public void SetWrongWayIndicator(bool enable)
    {
        m_wrongWayIndicator.SetActive(enable);

        // The indicator shows at once, but the reset button only appears after one second of wrong
        // way. Clearing the flag makes any pending coroutine quit without showing the button.
        if (enable)
        {
            m_enableRTTButton = true;
            // Repeated enables start extra coroutines. Each one can only show the button, so
            // duplicates end in the same state.
            StartCoroutine(EnableResetToTrackButton(1.0f));
        }
        else
        {
            m_enableRTTButton = false;
            SetResetToTrackButton(false);
        }        
    }

    // Note this code could have been called directly from the WrongWayDetection state,
    // but it was left as a coroutine.
    private System.Collections.IEnumerator EnableResetToTrackButton(float timeout)
    {
        float startTime = Time.time;
        float currTime = startTime;

        // The flag is checked every frame during the wait, so a short wrong-way spell never shows
        // the button.
        while((currTime - startTime) < timeout)
        {
            yield return new WaitForEndOfFrame();
            currTime = Time.time;

            // check for a short wrong way detection cycle - turn if that's the case
            if (!m_enableRTTButton)
            {
                yield break;
            }
        }

        // display the button 
        if (m_enableRTTButton)
        {
            SetResetToTrackButton(true);
        }
    }

    public void SetResetToTrackButton(bool enable)
    {
        m_resetToTrackButton.SetActive(enable);
    }

    

    void Update()
    {
        // Play any queued audio clips
        if (!m_audioSource.isPlaying && m_queue.Count > 0)
        {
            m_audioSource.clip = m_queue.Dequeue();
            m_audioSource.Play();
        }

        // Do gyroscopic UI displacemnt
        if (m_doGyro)
        {
            Vector3 acceleration = Input.gyro.rotationRateUnbiased;

            // The rotation rate is clamped to magnitude 1 and scaled by 5, so the HUD moves at
            // most 5 units from its base. For example, a rate of (3,0,0) gives an offset of
            // (5,0,0), and a still device puts it back at the base.
            Vector3 offset = Vector3.ClampMagnitude(acceleration, 1.0f);

            RectTransform r = m_hudPanel.transform as RectTransform;
            r.anchoredPosition3D = m_hudBasePosition + (offset * 5);
        }
    }

    public void PlayAudioClip(AudioClip c)
    {
        m_queue.Enqueue(c);
    }

    // Coroutine for tutorial texts to fade in and out
    public void SetTutorialTextBox(string text, float timeout)
    {
        // Every call shows its text at once and queues the appear sound, even while an older text
        // is still up.
        StartCoroutine(TutorialText(text, timeout)); 
    }

    private System.Collections.IEnumerator TutorialText(string text, float timeout)
    {
        int shown = ++m_tutorialTextsShown;
        m_tutorialText.text = text;
        m_tutorialTextPanel.SetActive(true);

        float startTime = Time.time;

        // Appear
        PlayAudioClip(m_tutorialTextAppear);

        // Stay until timer is up
        while ((Time.time - startTime) < timeout)
        {
            // Time is checked every 0.25 s, so the box can stay up to 0.25 s past the timeout.
            yield return new WaitForSeconds(0.25f);
        }
        // A newer text has taken the box. This one leaves it visible and plays no disappear sound.
        if (shown != m_tutorialTextsShown)
            yield break;

        // Disappear
        PlayAudioClip(m_tutorialTextDisappear);

        // Clear text and hide box
        m_tutorialText.text = string.Empty;
        m_tutorialTextPanel.SetActive(false);

    }

    public void Debug_ToggleFPS(bool val)
    {
        Debug.Log("Setting FPS Text to " + val);

        m_hudPanel.SetActive(true);
        m_debugFPSText.gameObject.SetActive(val);
        m_hudPanel.SetActive(false);
    }

    public void Debug_ToggleSpeed(bool val)
    {
        Debug.Log("Setting Speed Text to " + val);

        m_hudPanel.SetActive(true);
        m_debugLinearSpeedText.gameObject.SetActive(val);
        m_debugAngularSpeedText.gameObject.SetActive(val);
        m_hudPanel.SetActive(false);
    }
    
    public void Debug_ToggleGraphs(bool val)
    {
        Debug.Log("Setting Graphs to " + val);

        m_debugGraph1.gameObject.SetActive(val);
        m_debugGraph2.gameObject.SetActive(val);
        m_debugGraph3.gameObject.SetActive(val);
        m_debugGraph4.gameObject.SetActive(val);
    }

    public void Debug_ToggleRaycasterShadows(bool val)
    {
        Debug.Log("Setting Raycaster Shadows to " + val);

        // SetupShadows is re-run so the new flag takes effect on every physics script.
        WipeoutPhysics[] w = GameObject.FindObjectsOfType<WipeoutPhysics>();
        foreach (WipeoutPhysics p in w)
        {
            p.m_useRaycastShadows = val;
            p.SetupShadows();
        }
    }
}
