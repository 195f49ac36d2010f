/*
 * Drives the tournament map screen: it collects every CompletionEvent in the scene by GUID,
 * applies saved progress from a binary file under the persistent data path, and lets the player
 * pan the camera by dragging and pick an event hex by tapping. Selecting an event fills the detail
 * panel. For an unlocked event it also records that event as the race target, and OnRace copies
 * the event's settings into PersistentData before moving on. After a race, ReturnResults fills the
 * static result fields. When the scene starts again with a race GUID still set, UpdateUserProgress
 * folds those results into the event's bests, re-evaluates its star conditions, unlocks follow-on
 * events and items, and saves. Star conditions are byte-code programs run by the stack machine in
 * RunProgram, and each event's stars are held as a three-bit mask with values 1, 2 and 4.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Derives from EventTrigger so it can override the pointer and drag callbacks delivered by the
/// EventSystem.
/// </summary>
public class TournamentController : EventTrigger
{
    [Header("Audio")]

    public AudioSource m_audioSource;           
    /// <summary>
    /// Played through m_audioSource by PlayAudio, which ignores null clips, and also handed to the
    /// purchase dialog in NeedsToBeBought.
    /// </summary>
    public AudioClip m_buttonSelect;            
    public AudioClip m_buttonNext;              
    public AudioClip m_buttonBack;              
    public AudioClip m_buttonError;             

    [Header("IAP")]
    public IAPDialogController m_iapDialogController;     
    /// <summary>
    /// Found in Start; when null, Update skips the appearance refresh and NeedsToBeBought only logs
    /// an error.
    /// </summary>
    IAP m_iap;                                  
    /// <summary>
    /// GameObject of the selected event; MoveToSelection and SnapToSelection move the camera focus
    /// to its position.
    /// </summary>
    GameObject m_selection;
    public static TournamentController m_instance;
    /// <summary>
    /// Fallback selection when neither the saved GUID nor the just-raced GUID resolves to a scene
    /// event.
    /// </summary>
    public CompletionEvent m_rootEvent;         
    CompletionEvent m_selectedEvent;            
    public Camera m_camera;                     
    Vector3 m_dragCameraStartPosition;          
    Vector2 m_dragFingerStartPosition;          
    Vector2 m_dragFingerPreviousPosition;       
    Vector2 m_dragFingerCurrentPosition;        
    /// <summary>
    /// Smoothed finger velocity in screen pixels per second; LateUpdate turns it into camera motion
    /// and lets it decay once the finger is lifted.
    /// </summary>
    Vector2 m_dragFingerCurrentVelocity;        
    /// <summary>
    /// Time.time of the last finger sample, used by UpdatePositionAndVelocity to measure the
    /// interval between samples.
    /// </summary>
    float m_dragTime;                           
    /// <summary>
    /// True between OnBeginDrag and OnEndDrag; while true the velocity does not decay and taps are
    /// ignored.
    /// </summary>
    bool m_dragging;                            
    /// <summary>
    /// Ground point the camera looks at; the camera itself is placed at this point plus
    /// m_cameraOffset every LateUpdate.
    /// </summary>
    Vector3 m_cameraPosition;                   
    Vector3 m_cameraOffset;                     
    Vector2 m_pressFingerStartPosition;         
    /// <summary>
    /// Set in OnPointerUp and used as the screen point for the tap raycast in OnPointerClick.
    /// </summary>
    Vector2 m_pressFingerEndPosition;           
    [Range(0f, 1f)]
    public float m_dragVelocityFilter = 0.75f;  
    /// <summary>
    /// Multiplies the drag velocity when LateUpdate converts it into world movement.
    /// </summary>
    public float m_dragVelocityScale = 1.5f;    
    public bool m_log = false;                  
    public Text m_descriptionFirstParagraph;
    public Text m_trackTitle;                   
    public Text m_trackDirection;               
    public Text m_gameModeDescription;          
    public Text m_bestTimeText;                 
    public Text m_bestPositionText;             
    public Text m_bestLapTimeText;              
    public Image m_trackIcon;                   
    public Image m_trackOutline;                
    public Image m_awardStar1;                
    public Image m_awardStar2;                
    public Image m_awardStar3;                
    public Button m_raceButton;                 
    /// <summary>
    /// Filled from the event's leading star conditions, but only when the event has at least as
    /// many conditions as there are text fields.
    /// </summary>
    public Text[] m_uiStarDescriptions;         
    /// <summary>
    /// GetStarIconByStatus chooses among these three sprites for the star dialog rows, and
    /// SetSelection uses the on and off sprites for the panel stars.
    /// </summary>
    public Sprite m_starOn;                     
    public Sprite m_starOff;                    
    public Sprite m_starNew;                    
    /// <summary>
    /// Box that m_cameraPosition is clamped into every LateUpdate.
    /// </summary>
    public BoxCollider m_cameraConstraint;      
    public Text m_numLapsText;                  
    /// <summary>
    /// Materials for the 3D stars on the hexes, passed to CompletionEvent.SetStars and used by the
    /// star-won effect.
    /// </summary>
    public Material m_starOnMaterial;           
    public Material m_starOffMaterial;          

    public ModalDialogController m_modelDialog;            
    /// <summary>
    /// Set by UpdateUserProgress and cleared by the dialog that shows them; Start reads both flags
    /// to decide which dialog opens first.
    /// </summary>
    bool m_newUnlocks = false;                              
    bool m_newStars = false;                                
    /// <summary>
    /// Star masks for the event just raced: bit 1 is the first condition, 2 the second and 4 the
    /// third. The previous mask is taken before this race's results are applied and the current
    /// mask after.
    /// </summary>
    int m_starsPreviouslyAwarded;
    int m_starsCurrentlyAwarded;
    /// <summary>
    /// Stars in the current mask but not in the previous one; DisplayNewStarFanFair plays effects
    /// only for these bits.
    /// </summary>
    int m_starsNewlyAwarded;

    public GameObject m_starWonEffect;                      
    public AudioClip m_starWonAudioClip;                    
    /// <summary>
    /// Cleared in Start while the opening selection is made, so that selection plays no sound.
    /// </summary>
    bool m_selectionAudioEnabled = true;                    

    /// <summary>
    /// Seconds before the first star effect; each further new star waits
    /// m_timeBetweenStarWonEffects more, so three new stars at the defaults fire at 0.5, 1.5 and
    /// 2.5 seconds.
    /// </summary>
    public float m_timeDelayBeforeStarWonEffects = 0.5f;    
    public float m_timeBetweenStarWonEffects = 1.0f;        

    int m_currStarsAwardedCount;                            
    int m_prevStarsAwardedCount;                            

    /// <summary>
    /// Every CompletionEvent in the scene keyed by its m_guid, rebuilt on each load; progress from
    /// the file is written into these same event objects.
    /// </summary>
    static Dictionary<string, CompletionEvent> m_progressData;      
    /// <summary>
    /// Static so it survives the scene change to the race; set in Start and cleared in OnBack.
    /// </summary>
    public static bool m_isInTournament = false;                    
    /// <summary>
    /// GUID of the last unlocked event selected. It stays set across the race, which lets Start
    /// tell it is returning from that race and apply the results; Start then clears it.
    /// </summary>
    public static string m_tournamentRaceGUID;                      
    /// <summary>
    /// Results of the last race, written by ReturnResults. OnRace resets these three to position
    /// 255 and infinite times, so Mathf.Min leaves stored bests unchanged unless real results
    /// arrive.
    /// </summary>
    public static int m_racePosition;                               
    public static float m_totalRaceTime;                            
    public static float m_bestLapTime;                              
    /// <summary>
    /// Set by ReturnResults and folded into the event with Mathf.Max, so only a count above the
    /// stored best raises it.
    /// </summary>
    public static int m_bestWeaponPadsHit = 0;                      
    public static int m_bestSpeedUpPadsHit = 0;                     
    public static int m_bestTargetsDamaged = 0;                     
    /// <summary>
    /// Read from the progress file header after the version number, and written back in the same
    /// place on every save.
    /// </summary>
    static string m_selectedGUID = string.Empty;                    

    /// <summary>
    /// Chooses what Load_TournamentData does with each stored record: SCENE copies it into the
    /// scene event with the same GUID, and LIST collects it into the returned list.
    /// </summary>
    enum TournamentSerialiseMode       
    {
        SCENE,          
        LIST,           
    };

    /// <summary>
    /// One progress entry in file layout, used on the LIST path so records can be edited and
    /// re-saved without touching scene events.
    /// </summary>
    public class TournamentRecord       
    {
        public string guid;                 
        public int numPlayed;               
        /// <summary>
        /// Stored as a single byte; 255 is the reset value and means no finishing position yet.
        /// </summary>
        public byte userBestPosition;       
        public float userBestRaceTime;      
        public float userBestLapTime;       
        public bool isLocked;               
        public bool isHidden;               
        public int userBestWeaponPadsHit;   
        public int userBestSpeedUpPadsHit;  
        public int userBestTargetsDamaged;  

        /// <summary>
        /// Returns the record to its never-played state: infinite times and position 255, so any
        /// real result wins a Min, and zero counts, so any real result wins a Max. The guid and the
        /// lock and hidden flags are left as they are.
        /// </summary>
        public void Reset()                 
        {
            numPlayed = 0;
            userBestPosition = 255;
            userBestRaceTime = float.PositiveInfinity;
            userBestLapTime = float.PositiveInfinity;
            userBestWeaponPadsHit = 0;
            userBestSpeedUpPadsHit = 0;
            userBestTargetsDamaged = 0;
        }
    }

    /// <summary>
    /// Returns the current race GUID, or an empty string when it has never been set, so callers
    /// never receive null.
    /// </summary>
    public static string GetTournamentGUIDForAnalytics()     
    {
        if (m_tournamentRaceGUID == null)
        {
            return string.Empty;
        }
        return m_tournamentRaceGUID;
    }

    /// <summary>
    /// Awake runs before any Start in the scene, so m_instance is already set when other objects
    /// reach their Start.
    /// </summary>
    void Awake()                                            
    {
        m_instance = this;      // Setup global ref

        EventSystemFrigForMobile.ApplyFrig();   // Apply EventSystem workaround for mobile
    }

    /// <summary>
    /// Sets up scene references and loads saved progress into the scene's events, then chooses what
    /// to select. With no race GUID it restores the last selected event from player prefs;
    /// otherwise it applies the finished race through UpdateUserProgress. After that it refreshes
    /// the stars on every hex and shows any pending dialog, with stars before unlocks.
    /// </summary>
    void Start()                                            
    {
        m_isInTournament = true;

        m_instance = this;      // Setup global ref

        m_iapDialogController.gameObject.SetActive(false);              // Disable

        m_iap = FindObjectOfType<IAP>();                // Find IAP system

        m_camera = FindObjectOfType<Camera>();          // Find camera

        RaycastHit hit;                                 // Raycast down to find center of the world
        // If the ray hits nothing within 10000 units, the focus and offset stay at their zero
        // defaults, so the camera sits exactly on the focus point.
        if (Physics.Raycast(m_camera.transform.position, m_camera.transform.forward, out hit, 10000.0f))
        {
            m_cameraPosition = hit.point;                               // World centre
            m_cameraOffset = m_camera.transform.position - m_cameraPosition;    // Camera offset
        }

        //
        // We disable audio playback when moving the hex to the 
        // last picked, so we don't hear a bunch of clicking
        m_selectionAudioEnabled = false;                
        // A file that ends partway through a record makes the BinaryReader throw
        // EndOfStreamException. Records applied before that point stay applied, and the rest of
        // Start still runs.
        try
        {
            Load_TournamentData(TournamentSerialiseMode.SCENE);
        }
        catch (EndOfStreamException)
        {
            Debug.Log("TournamentController : Progress file at " + GetFilePath() + " ends early");
        }

        // The hex to be selected is the last selected event
        // stored in the player prefs, unless...
        // 1) we are just starting, then use the root element
        // 2) the stored event GUID can't be found
        if (m_tournamentRaceGUID == null || m_tournamentRaceGUID == string.Empty)
        {
            string selectedGuid = PersistentData.GetPlayerPrefs_LastSelectedEventGUID();
            CompletionEvent select;
            if (selectedGuid != null && selectedGuid != string.Empty)
            {
                // A GUID from player prefs that no scene event has falls back to the root event.
                if (m_progressData.TryGetValue(selectedGuid, out select))
                {
                    SetSelection(select);
                }
                else
                {
                    SetSelection(m_rootEvent);          
                }
            }
            else
            {
                SetSelection(m_rootEvent);              
            }

            // Jumps straight to the selection without the MoveToSelection animation.
            SnapToSelection();                          
        }
        else
        {
            // Applies the stored race results; the result is null when the race GUID matches no
            // scene event.
            CompletionEvent result = UpdateUserProgress();      
            // Cleared before SetSelection so a later Start does not apply the same race again;
            // SetSelection sets it again if the chosen event is unlocked.
            m_tournamentRaceGUID = string.Empty;                
            SetSelection(result != null ? result : m_rootEvent);
            SnapToSelection();                                  
        }

        m_selectionAudioEnabled = true;     

        // Runs after the selection, so every hex, including the one just raced, shows its current
        // mask. DisplayNewStars later puts the raced hex back to its previous mask so the fanfare
        // can light the new stars.
        UpdateAllStarsOnHexes();            

        // When both kinds are pending, the star dialog's Next button opens DisplayNewUnlocks, and
        // that dialog's Next button starts the fanfare.
        if (m_newStars)                     
        {
            DisplayNewStars();              
        }
        else if (m_newUnlocks)              
        {
            DisplayNewUnlocks();            
        }
    }

    /// <summary>
    /// Polls the IAP system each frame. When it flags a change, every event and group in the scene
    /// refreshes its appearance once, and then the flag is cleared.
    /// </summary>
    void Update()                                           
    {
        if (m_iap != null)
        {
            if (m_iap.MustUpdateUI())                   
            {
                CompletionEvent[] c = FindObjectsOfType<CompletionEvent>(); 
                for (int i = 0; i < c.Length; i++)
                {
                    c[i].UpdateAppearance();            
                }

                CompletionGroup[] g = FindObjectsOfType<CompletionGroup>(); 
                for (int i = 0; i < g.Length; i++)
                {
                    g[i].UpdateAppearance();            
                }

                m_iap.ClearUpdateUI();                  
            }
        }
    }

    /// <summary>
    /// Packs the pair into two bits and picks a sprite. 0 (neither) gives off, 1 (earned before
    /// only) and 3 (both) give on, and 2 (earned only now) gives the new sprite.
    /// </summary>
    Sprite GetStarIconByStatus(bool prev, bool curr)        
    {
        int val = 0;                    
        val |= prev == true ? 1 : 0;    
        val |= curr == true ? 2 : 0;    

        switch (val)
        {
            case 0: return m_starOff;   
            case 1: return m_starOn;    
            case 2: return m_starNew;   
            case 3: return m_starOn;    
        }
        return m_starOff;
    }

    /// <summary>
    /// Shows the star dialog, listing all three conditions with icons that compare the previous and
    /// current masks. Its Next button leads to the unlocks dialog when unlocks are pending,
    /// otherwise straight to the fanfare. It reads m_selectedEvent, so the raced event must already
    /// be selected.
    /// </summary>
    void DisplayNewStars()                                  
    {
        if (m_newUnlocks)                                   
        {
            m_modelDialog.Enable("You got some star awards!", "Next", DisplayNewUnlocks, m_buttonNext, m_audioSource);
        }
        else                                                
        {
            m_modelDialog.Enable("You got some star awards!", "Next", DisplayNewStarFanFair, m_buttonBack, m_audioSource);
        }

        // Rows are stacked one item height apart, at offsets 0, -d.y and -2·d.y.
        Vector2 d = m_modelDialog.GetDimensionsOfBulletPointItemInPixels();  
        // Bit 1 of each mask is the first condition. For example, a previous mask of 1 and a
        // current mask of 3 show row one as on and row two as new.
        m_modelDialog.AddBulletPointItem(m_selectedEvent.m_starAwardConditions[0].m_description, GetStarIconByStatus((m_starsPreviouslyAwarded & 1) != 0 ? true : false, (m_starsCurrentlyAwarded & 1) != 0 ? true : false), 0.0f, 0.0f);      
        m_modelDialog.AddBulletPointItem(m_selectedEvent.m_starAwardConditions[1].m_description, GetStarIconByStatus((m_starsPreviouslyAwarded & 2) != 0 ? true : false, (m_starsCurrentlyAwarded & 2) != 0 ? true : false), 0.0f, -d.y);  
        m_modelDialog.AddBulletPointItem(m_selectedEvent.m_starAwardConditions[2].m_description, GetStarIconByStatus((m_starsPreviouslyAwarded & 4) != 0 ? true : false, (m_starsCurrentlyAwarded & 4) != 0 ? true : false), 0.0f, -2.0f * d.y);  

        m_modelDialog.UpdateContentRect();              
        m_modelDialog.CentreOn(0.5f, 1.0f);             

        // Puts the hex back to its previous stars, which UpdateAllStarsOnHexes had set to the
        // current ones, so the fanfare can switch each new star on with its effect.
        m_selectedEvent.SetStars(m_starsPreviouslyAwarded, m_starOnMaterial, m_starOffMaterial);    
    }

    /// <summary>
    /// Shows every item queued in UnlockDB.m_displayToUser as a grid three wide, then empties the
    /// queue so the same items are not shown again. Its Next button starts the star fanfare when
    /// new stars are pending and does nothing further otherwise.
    /// </summary>
    void DisplayNewUnlocks()                                
    {
        if (m_newStars)                                     
        {
            m_modelDialog.Enable("You unlocked new items!", "Next", DisplayNewStarFanFair, m_buttonNext, m_audioSource);
        }
        else                                                
        {
            m_modelDialog.Enable("You unlocked new items!", "Next", null, m_buttonNext, m_audioSource);
        }
        Vector2 d = m_modelDialog.GetDimensionsOfUnlockItemInPixels();  
        for (int i = 0; i < UnlockDB.m_displayToUser.Count; i++)        
        {
            UnlockDB.UnlockableItem u = UnlockDB.GetItem(UnlockDB.m_displayToUser[i]);
            if (u != null)
            {
                // The column offset (i % 3) - 1 gives -1, 0 or 1 item widths, and the row i / 3
                // moves down one height per row. Index 4 therefore sits in the middle column of
                // the second row.
                m_modelDialog.AddUnlockItem(u.displayName, u.GetDisplayType(), FrontEndController.LoadSpriteResource(u.GetThumbnailPath()), ((i % 3) - 1) * d.x, (i / 3) * -d.y);     
            }
        }
        m_modelDialog.UpdateContentRect();              
        m_modelDialog.CentreOn(0.5f, 1.0f);             

        // Cleared here so the unlocks no longer count as pending.
        m_newUnlocks = false;                           

        UnlockDB.ClearUndisplayedUnlocks();             
    }

    /// <summary>
    /// Waits the given delay, then spawns the effect at the star's position, switches that star's
    /// MeshRenderer to the on material and plays the win sound. The star's GameObject must carry a
    /// MeshRenderer.
    /// </summary>
    IEnumerator SpawnStarsWonEffect(Transform t, Material on, CompletionEvent evt, float time)      
    {
        yield return new WaitForSeconds(time);                      
        GameObject go = GameObject.Instantiate(m_starWonEffect);    
        go.transform.position = t.position;                         
        t.gameObject.GetComponent<MeshRenderer>().material = on;    

        PlayAudio(m_starWonAudioClip);                              
    }

    /// <summary>
    /// Starts one delayed coroutine for each newly awarded star, spaced so they play in order from
    /// first to third. Stars that are not new are skipped and add no delay.
    /// </summary>
    void DisplayNewStarFanFair()                            
    {
        float time = m_timeDelayBeforeStarWonEffects;               
        if ((m_starsNewlyAwarded & 1) != 0)                         
        {
            StartCoroutine(SpawnStarsWonEffect(m_selectedEvent.m_star1.transform, m_starOnMaterial, m_selectedEvent, time));    
            time += m_timeBetweenStarWonEffects;                    
        }
        if ((m_starsNewlyAwarded & 2) != 0)                         
        {
            StartCoroutine(SpawnStarsWonEffect(m_selectedEvent.m_star2.transform, m_starOnMaterial, m_selectedEvent, time));    
            time += m_timeBetweenStarWonEffects;                    
        }
        if ((m_starsNewlyAwarded & 4) != 0)                         
        {
            StartCoroutine(SpawnStarsWonEffect(m_selectedEvent.m_star3.transform, m_starOnMaterial, m_selectedEvent, time));    
            time += m_timeBetweenStarWonEffects;                    
        }

        // Cleared so the stars no longer count as pending once the fanfare has started.
        m_newStars = false;                                         
    }

    /// <summary>
    /// Evaluates the star conditions of every scene event and shows the resulting three-bit mask on
    /// its hex.
    /// </summary>
    void UpdateAllStarsOnHexes()                            
    {
        foreach (var evt in m_progressData)                         
        {
            int starCount = GetStarsAwarded(evt.Value);             
            evt.Value.SetStars(starCount, m_starOnMaterial, m_starOffMaterial);     
        }
    }

    void OnDestroy()                                        
    {
        m_instance = null;              // Clear global ref
    }

    /// <summary>
    /// Moves the camera focus by the drag velocity each frame, using unscaled time so it keeps
    /// moving when the time scale is zero. The velocity decays only after the finger is lifted:
    /// Pow(0.3, dt) keeps 30% per second, so about 55% remains after half a second.
    /// </summary>
    void LateUpdate()                                       
    {
        float dt = Time.unscaledDeltaTime;                          

        if (m_dragging == false)                                    
        {
            m_dragFingerCurrentVelocity *= Mathf.Pow(0.3f, dt);     
        }

        // Screen x maps to world x and screen y to world z, negated so the camera moves opposite
        // to the finger. At a scale of 1.5, a velocity of 1000 pixels per second moves the focus
        // 1.5 units per second.
        m_cameraPosition += new Vector3(m_dragFingerCurrentVelocity.x, 0, m_dragFingerCurrentVelocity.y) * (dt * -0.001f * m_dragVelocityScale);     
        // A focus point outside the box is replaced by the nearest point on its surface.
        if (m_cameraConstraint.bounds.Contains(m_cameraPosition) == false)      
        {
            m_cameraPosition = m_cameraConstraint.ClosestPointOnBounds(m_cameraPosition);  
        }

        m_camera.transform.position = m_cameraPosition + m_cameraOffset;                    
    }

    /// <summary>
    /// Called on press before a drag is confirmed. It resets every finger sample to the press point
    /// and zeroes the velocity, which stops any coasting left from the previous drag.
    /// </summary>
    public override void OnInitializePotentialDrag(PointerEventData eventData)  
    {
        if (m_log)
        {
            Debug.Log("OnInitializePotentialDrag");
        }

        m_dragCameraStartPosition = m_camera.transform.position;                
        m_dragFingerStartPosition = m_dragFingerCurrentPosition = m_dragFingerPreviousPosition = eventData.position;
        m_dragFingerCurrentVelocity = Vector2.zero;                             
        m_dragTime = Time.time;                                                 
        m_dragging = false;                                                     
        eventData.Use();
    }

    /// <summary>
    /// Starts a confirmed drag; m_dragging now blocks the velocity decay in LateUpdate and tap
    /// handling in OnPointerClick.
    /// </summary>
    public override void OnBeginDrag(PointerEventData eventData)    
    {
        if (m_log)
        {
            Debug.Log("OnBeginDrag");
        }

        m_dragging = true;                                      
        // Restarts the sample clock, so the first sample has a zero interval and takes no velocity
        // from the delay between press and drag start.
        m_dragTime = Time.time;                                 
        UpdatePositionAndVelocity(eventData); 
        eventData.Use();
    }

    public override void OnDrag(PointerEventData eventData)         
    {
        if (m_log)
        {
            Debug.Log("OnDrag");
        }

        // Set again on every move, so the flag stays set for as long as movement events arrive.
        m_dragging = true;                                      
        UpdatePositionAndVelocity(eventData);                   
    }

    /// <summary>
    /// Takes a last sample, then clears m_dragging so the remaining velocity keeps the camera
    /// coasting and decays in LateUpdate.
    /// </summary>
    public override void OnEndDrag(PointerEventData eventData)      
    {
        if (m_log)
        {
            Debug.Log("OnEndDrag");
        }

        m_dragging = false;                                     
        UpdatePositionAndVelocity(eventData);                   
        eventData.Use();
    }

    /// <summary>
    /// Samples the finger position and blends the instantaneous velocity into the running one with
    /// an exponential filter. With a filter of 0.75, an old velocity of 400 and a new instantaneous
    /// 800 pixels per second give 0.25·800 + 0.75·400 = 500.
    /// </summary>
    void UpdatePositionAndVelocity(PointerEventData eventData)      
    {
        float dt = Time.time - m_dragTime;                      
        m_dragFingerPreviousPosition = m_dragFingerCurrentPosition;                              
        m_dragFingerCurrentPosition = eventData.position;       

        Vector2 instantVelocity = Vector2.zero;                 
        // Two samples in the same frame give a dt of zero; the instantaneous velocity then stays
        // zero instead of dividing by zero.
        if (dt > 0.0f)                                          
        {
            instantVelocity = (m_dragFingerCurrentPosition - m_dragFingerPreviousPosition) / dt;    
        }

        m_dragFingerCurrentVelocity = (instantVelocity * (1.0f - m_dragVelocityFilter)) + (m_dragFingerCurrentVelocity * m_dragVelocityFilter);     
        m_dragTime = Time.time;                                 
    }

    public override void OnPointerDown(PointerEventData eventData)  
    {
        if (m_log)
        {
            Debug.Log("OnPointerDown");
        }

        m_pressFingerStartPosition = eventData.pressPosition;   
    }

    public override void OnPointerUp(PointerEventData eventData)    
    {
        if (m_log)
        {
            Debug.Log("OnPointerUp");
        }

        // pressPosition holds where the pointer went down, so the tap ray is cast from the press
        // point rather than the release point.
        m_pressFingerEndPosition = eventData.pressPosition;     
    }

    /// <summary>
    /// A tap on an event hex selects it and animates the camera to it. A tap while a drag is marked
    /// in progress, or one whose ray hits no CompletionEvent, is ignored.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (m_log)
        {
            Debug.Log("OnPointerClick");
        }

        if (m_dragging == true)                                 
        {
            return;
        }

        Ray r = m_camera.ScreenPointToRay(new Vector3(m_pressFingerEndPosition.x, m_pressFingerEndPosition.y, 0.0f));   
        RaycastHit hit;                                         
        if (Physics.Raycast(r, out hit) == true)                
        {
            CompletionEvent evt = hit.collider.gameObject.GetComponent<CompletionEvent>();  
            if (evt != null)                                    
            {
                SetSelection(evt);                              
                StartCoroutine(MoveToSelection());              
            }
        }
    }

    /// <summary>
    /// Plays the clip once, unless it is null or selection audio is switched off.
    /// </summary>
    void PlayAudio(AudioClip c)                                  
    {
        if (c != null && m_selectionAudioEnabled == true)       
        {
            m_audioSource.PlayOneShot(c);                       
        }
    }

    /// <summary>
    /// Makes evt the selection and fills the detail panel from it; null is ignored. Only an
    /// unlocked event becomes the race target, putting its competitors and GUID into the static
    /// state and player prefs that OnRace and the next Start rely on. A locked event is still shown
    /// but keeps the previous race target, and an unpurchased event opens the purchase dialog.
    /// </summary>
    void SetSelection(CompletionEvent evt)                      
    {
        if (evt == null)                                        
        {
            return;
        }

        m_selectedEvent = evt;                                  
        m_selection = evt.gameObject;                           
        m_trackTitle.text = FrontEndController.LevelNameToTitle(evt.m_trackName);  
        m_descriptionFirstParagraph.text = evt.m_descriptionParagraph1;     
        m_trackIcon.sprite = evt.m_trackThumbnail;              
        m_trackOutline.sprite = evt.m_trackOutline;             
        m_gameModeDescription.text = evt.m_gameMode.ToString(); 
        m_numLapsText.text = evt.m_numLaps.ToString();          

        // An event that has never been played shows placeholders instead of its stored bests.
        if (evt.m_userNumPlayed > 0)                            
        {
            m_bestTimeText.text = RaceController.TimeToString(evt.m_userBestRaceTime);      
            m_bestLapTimeText.text = RaceController.TimeToString(evt.m_userBestLapTime);    
            m_bestPositionText.text = evt.m_userBestPosition.ToString();                    
        }
        else                                                    
        {
            m_bestTimeText.text = "...";                        
            m_bestLapTimeText.text = "...";                     
            m_bestPositionText.text = "...";                    
        }

        if (evt.IsLocked == false)                              
        {
            PersistentData.m_competitors = evt.m_competitors;   
            m_tournamentRaceGUID = evt.m_guid;                  
            PersistentData.SetPlayerPrefs_LastSelectedEventGUID(evt.m_guid);    
        }

        if (evt.m_starAwardConditions.Length >= m_uiStarDescriptions.Length)    
        {
            for (int i = 0; i < m_uiStarDescriptions.Length; i++)       
            {                                                           
                m_uiStarDescriptions[i].text = evt.m_starAwardConditions[i].m_description;  
            }
        }

        m_trackDirection.text = evt.m_trackForwardDirection ? "Forward" : "Reverse";        

        // Indexes the first three conditions directly, so every event needs at least three. Each
        // star shows on when its program returns true for the event's stored bests.
        m_awardStar1.sprite = RunProgram(evt.m_starAwardConditions[0].m_compiled, evt) == true ? m_starOn : m_starOff;  
        m_awardStar2.sprite = RunProgram(evt.m_starAwardConditions[1].m_compiled, evt) == true ? m_starOn : m_starOff;  
        m_awardStar3.sprite = RunProgram(evt.m_starAwardConditions[2].m_compiled, evt) == true ? m_starOn : m_starOff;  

        ProgressionGlobalData.GetInstance().m_highlight.transform.position = m_selection.transform.position;    

        // Purchase is checked before lock. An unpurchased event opens the dialog in a mode that
        // also says whether it is locked; a purchased but locked event only plays the error sound.
        if (evt.IsPurchased == false)                           
        {
            PlayAudio(m_buttonError);                           
            NeedsToBeBought(evt.IsLocked ? IAPDialogController.DisplayText.LockedAndUnPurchased : IAPDialogController.DisplayText.UnPurchased); 
        }
        else if (evt.IsLocked)                                  
        {
            PlayAudio(m_buttonError);                           
        }
        else                                                    
        {
            PlayAudio(m_buttonSelect);                          
        }
    }

    /// <summary>
    /// Fills the dialog parameters with the IAP system, the audio source and the button clips, then
    /// opens the purchase dialog in mode d. Without an IAP system it only logs an error.
    /// </summary>
    void NeedsToBeBought(IAPDialogController.DisplayText d)                 
    {
        if (m_iap != null)
        {
            IAPDialogController.Params p = new IAPDialogController.Params();                
            p.m_mode = d;                                                                   
            p.m_iap = m_iap;                                                                
            p.m_audioSource = m_audioSource;                                                
            p.m_buttonSelect = m_buttonSelect;                                              
            p.m_buttonNext = m_buttonNext;                                                  
            p.m_buttonBack = m_buttonBack;                                                  
            p.m_buttonError = m_buttonError;                                                
            m_iapDialogController.Enable(p);                            
        }
        else
        {
            Debug.LogError("IAP component not found");
        }
    }

    /// <summary>
    /// Eases the camera focus from its current point toward the selection over 0.25 seconds with
    /// SmoothStep, updating once per frame. The velocity is zeroed first so drag coasting does not
    /// pull against the move.
    /// </summary>
    IEnumerator MoveToSelection()                           
    {
        Vector3 startPos = m_cameraPosition;              
        Vector3 endPos = m_selection.transform.position;      
        float startTime = Time.time;                            
        float currTime = startTime;                             
        m_dragFingerCurrentVelocity = Vector2.zero;             

        while ((currTime - startTime) < 0.25f)                  
        {
            float lerp = Mathf.Clamp01((currTime - startTime) / 0.25f); 
            m_cameraPosition = Vector3.Lerp(startPos, endPos, Mathf.SmoothStep(0.0f, 1.0f, lerp)); 
            yield return null;                                  
            currTime = Time.time;                               
        }
    }

    /// <summary>
    /// Places the focus on the selection at once; LateUpdate moves the camera there on the same
    /// frame.
    /// </summary>
    void SnapToSelection()                                  
    {
        m_cameraPosition = m_selection.transform.position;      
    }

    public void OnBack()                                    
    {
        // Cleared before going back, so the flag is false once the previous page opens.
        m_isInTournament = false;                               
        FrontEndHistory.m_instance.FEHPrev();                   
    }

    /// <summary>
    /// Refuses locked or unpurchased events with the error sound. Otherwise it resets the static
    /// results to position 255 and infinite times, copies the selected event's race settings into
    /// PersistentData and moves to the next front-end page.
    /// </summary>
    public void OnRace()                                    
    {
        if (m_selectedEvent.IsLocked || m_selectedEvent.IsPurchased == false)   
        {
            PlayAudio(m_buttonError);                           
            return;                                             
        }

        TournamentController.m_racePosition = 255;
        TournamentController.m_totalRaceTime = float.PositiveInfinity;
        TournamentController.m_bestLapTime = float.PositiveInfinity;

        PersistentData.m_pageToEnter = FrontEndController.PageHop.VehicleSelect; 
        PersistentData.m_frontEndTrackName = m_selectedEvent.m_trackName;   
        PersistentData.FrontEndTrackForwardDirection = m_selectedEvent.m_trackForwardDirection; 
        PersistentData.m_frontEndGameMode = m_selectedEvent.m_gameMode;     
        PersistentData.m_frontEndSubGameMode = m_selectedEvent.m_gameSubName;   
        PersistentData.m_frontEndNumLaps = m_selectedEvent.m_numLaps;   
        // The AI aggression is the event's difficulty scaled by the player's global difficulty;
        // for example, 0.8 times 1.25 gives 1.0.
        PersistentData.m_frontEndAIAggression = m_selectedEvent.m_aiDifficulty * PersistentData.GetPlayerPrefs_GlobalDifficulty(); 
        PersistentData.m_frontEndAssistLevel = FrontEndController.m_assistLevelOfficial;        
        PersistentData.m_tournamentForcedWeapon = m_selectedEvent.m_forcedWeapon;       
        PersistentData.m_vehicleWeapons = m_selectedEvent.m_forcedWeapon;           
        PersistentData.m_frontEndAllowWeaponSelect = m_selectedEvent.m_weaponSelectAvailable;    

        PersistentData.m_selectedEventTimeDifficulty = m_selectedEvent.m_timeDifficulty;    

        PlayAudio(m_buttonNext);                                

        if (FrontEndHistory.m_instance != null)                 
        {                                                       
            FrontEndHistory.m_instance.FEHNext("N");            
        }
    }

    public static string GetFilePath()                      
    {
        return Application.persistentDataPath + "/progress.dat";        
    }

    /// <summary>
    /// Rewrites the progress file with every stored record unlocked and visible, working on records
    /// only so no scene event changes. With no progress file the list is empty, and the new file
    /// holds only the header.
    /// </summary>
    public static void UnlockAll()                          
    {
        List<TournamentRecord> list = Load_TournamentData(TournamentSerialiseMode.LIST);    
        foreach (TournamentRecord rec in list)              
        {
            rec.isLocked = false;           
            rec.isHidden = false;           
        }
        Save_TournamentData(list);                          
    }

    /// <summary>
    /// With the file gone, the next load finds no data and scene events keep the values set on them
    /// in the scene.
    /// </summary>
    public static void ClearProgress()                      
    {
        if (File.Exists(GetFilePath()) == true)             
        {
            File.Delete(GetFilePath());                     
        }
    }

    /// <summary>
    /// Rebuilds the GUID map from the scene's events, then reads the progress file if it exists.
    /// The file holds an int version and the selected GUID, then records until the end, each with
    /// guid, play count, position byte, two time floats, two flags and three int counts. SCENE mode
    /// copies records into matching events and returns null; LIST mode returns all records, matched
    /// or not.
    /// </summary>
    static List<TournamentRecord> Load_TournamentData(TournamentSerialiseMode mode)     
    {
        Debug.Log("TournamentController : Load_TournamentData()");

        bool sceneError = false;                            
        List<TournamentRecord> saveData = null;             
        if (mode == TournamentSerialiseMode.LIST)           
        {
            saveData = new List<TournamentRecord>();        
        }

        if (m_progressData == null)                         
        {
            m_progressData = new Dictionary<string, CompletionEvent>();     
        }
        else
        {
            m_progressData.Clear();                         
        }

        CompletionEvent[] evtList = FindObjectsOfType<CompletionEvent>();   
        foreach (CompletionEvent evt in evtList)            
        {
            // On a duplicate GUID the first event keeps the slot, each duplicate is logged against
            // its object, and loading stops after the scan.
            if (m_progressData.ContainsKey(evt.m_guid))     
            {
                Debug.LogError("Event GUID " + evt.m_guid + " already exists in the scene.", evt.gameObject);      
                sceneError = true;                          
            }
            else                                            
            {

                m_progressData.Add(evt.m_guid, evt);        
            }
        }

        if (sceneError == true)                             
        {
            // Stops playback with a message and returns null without reading the file.
            StopPlayback.Now("There events that share the same GUID. This is not allowed and must be fixed. See the console about above for details", null);       
            return null;                                    
        }

        //
        // Recover progress settings
        if (File.Exists(GetFilePath()) == true)             
        {
            using FileStream f = File.OpenRead(GetFilePath());
            if (f == null)                                  
            {
                Debug.Log("TournamentController : Unable to open progress file at " + GetFilePath());  
                return saveData;                            
            }
            Debug.Log("TournamentController : Opened progress file at " + GetFilePath());   

            long len = f.Length;                            
            using BinaryReader r = new BinaryReader(f);     
            int version = r.ReadInt32();                                                    
            // A version of 1 or lower yields no records; Save_TournamentData always writes version
            // 2.
            if (version > 1)                                
            {
                m_selectedGUID = r.ReadString();            
                // Reads whole records until the position reaches the length taken at open; a
                // record cut short throws EndOfStreamException to the caller.
                while (r.BaseStream.Position < len)         
                {
                    TournamentRecord rec = new TournamentRecord();          
                    rec.guid = r.ReadString();              
                    rec.numPlayed = r.ReadInt32();          
                    rec.userBestPosition = r.ReadByte();    
                    rec.userBestRaceTime = r.ReadSingle();  
                    rec.userBestLapTime = r.ReadSingle();   
                    rec.isLocked = r.ReadBoolean();         
                    rec.isHidden = r.ReadBoolean();         
                    rec.userBestWeaponPadsHit = r.ReadInt32();          
                    rec.userBestSpeedUpPadsHit = r.ReadInt32();         
                    rec.userBestTargetsDamaged = r.ReadInt32();         

                    // saveData is null exactly in SCENE mode.
                    if (saveData == null)               
                    {
                        CompletionEvent evt;            
                        // In SCENE mode, records with no matching scene event are dropped.
                        if (m_progressData.TryGetValue(rec.guid, out evt))                  
                        {
                            evt.m_userNumPlayed = rec.numPlayed;                            
                            evt.m_userBestPosition = rec.userBestPosition;                  
                            evt.m_userBestRaceTime = rec.userBestRaceTime;                  
                            evt.m_userBestLapTime = rec.userBestLapTime;                    
                            evt.SetLockedAndHidden(rec.isLocked, rec.isHidden);             
                            evt.m_userBestWeaponPadsHit = rec.userBestWeaponPadsHit;        
                            evt.m_userBestSpeedUpPadsHit = rec.userBestSpeedUpPadsHit;      
                            evt.m_userBestTargetsDamaged = rec.userBestTargetsDamaged;      
                            // Reassigns the same object; its values were already written in the
                            // lines above.
                            m_progressData[rec.guid] = evt;                                 
                            Debug.Log("TournamentController : Loaded Scene Progress for " + rec.guid);  
                        }
                    }
                    else
                    {
                        saveData.Add(rec);                  
                        Debug.Log("TournamentController : Loaded List Progress for " + rec.guid);       
                    }
                }
            }

            r.Close();                                      
            f.Close();                                      
        }
        else                                                
        {
            Debug.Log("TournamentController : No Data Loaded ");    
        }

        return saveData;                                    
    }

    /// <summary>
    /// Overwrites the progress file with version 2 and m_selectedGUID, then one record per entry.
    /// Entries come from the scene map when input is null, otherwise from the given records, in the
    /// field order Load_TournamentData reads.
    /// </summary>
    static void Save_TournamentData(List<TournamentRecord> input)                       
    {
        using FileStream f = File.Create(GetFilePath());    
        if (f == null)                                      
        {
            return;                                         
        }

        using BinaryWriter w = new BinaryWriter(f);         
        w.Write(2);                                         
        w.Write(m_selectedGUID);                            
        if (input == null)                                  
        {
            foreach (KeyValuePair<string, CompletionEvent> evt in m_progressData)   
            {
                w.Write(evt.Key);                           
                w.Write(evt.Value.m_userNumPlayed);         
                // Cast to a single byte so the layout matches the ReadByte in Load_TournamentData.
                w.Write((byte)evt.Value.m_userBestPosition);            
                w.Write(evt.Value.m_userBestRaceTime);      
                w.Write(evt.Value.m_userBestLapTime);       
                w.Write(evt.Value.IsLocked);                
                w.Write(evt.Value.IsHidden);                
                w.Write(evt.Value.m_userBestWeaponPadsHit);         
                w.Write(evt.Value.m_userBestSpeedUpPadsHit);        
                w.Write(evt.Value.m_userBestTargetsDamaged);        
            }
        }
        else
        {
            foreach (TournamentRecord rec in input)        
            {
                w.Write(rec.guid);                          
                w.Write(rec.numPlayed);                     
                w.Write(rec.userBestPosition);              
                w.Write(rec.userBestRaceTime);              
                w.Write(rec.userBestLapTime);               
                w.Write(rec.isLocked);                      
                w.Write(rec.isHidden);                      
                w.Write(rec.userBestWeaponPadsHit);         
                w.Write(rec.userBestSpeedUpPadsHit);        
                w.Write(rec.userBestTargetsDamaged);        
            }
        }
        w.Close();                                          
        f.Close();                                          
    }

    /// <summary>
    /// Runs all three condition programs and packs the results into a mask, with 1 for the first, 2
    /// for the second and 4 for the third; meeting the first and third gives 5.
    /// </summary>
    static int GetStarsAwarded(CompletionEvent evt)                     
    {
        bool s0 = RunProgram(evt.m_starAwardConditions[0].m_compiled, evt);     
        bool s1 = RunProgram(evt.m_starAwardConditions[1].m_compiled, evt);     
        bool s2 = RunProgram(evt.m_starAwardConditions[2].m_compiled, evt);     
        return (s0 ? 1 : 0) + (s1 ? 2 : 0) + (s2 ? 4 : 0);      
    }

    /// <summary>
    /// Counts set bits by testing the lowest bit and shifting right 32 times, so 5 gives 2. Right
    /// shift of a negative int keeps the sign bit, so -1 gives 32.
    /// </summary>
    static int CountBits(int v)                             
    {
        int n = 0;                                          
        for (int i = 0; i < 32; i++)                        
        {
            if ((v & 1) != 0)                               
            {
                n++;                                        
            }
            v = v >> 1;                                     
        }
        return n;                                           
    }

    /// <summary>
    /// Applies the finished race to the event named by m_tournamentRaceGUID. Stars are evaluated
    /// before and after the results are folded in, follow-on events and item unlocks are granted,
    /// and the progress file is saved. It also sets the flags and masks that Start uses to choose
    /// dialogs. Returns the event, or null when the GUID matches no scene event.
    /// </summary>
    CompletionEvent UpdateUserProgress()                                
    {
        CompletionEvent evt = null;                         
        m_newStars = false;                                 
        m_newUnlocks = false;                               

        if (m_progressData.TryGetValue(m_tournamentRaceGUID, out evt) == true)  
        {
            m_starsPreviouslyAwarded = GetStarsAwarded(evt);        

            // An incomplete race still re-evaluates stars and saves, but leaves the bests and play
            // count unchanged.
            if (PersistentData.m_raceComplete)         
            {
                evt.m_userNumPlayed++;                    
                // Lower is better for position and times; with a stored best of 3 and a result of
                // 5, the best stays 3.
                evt.m_userBestPosition = Mathf.Min(evt.m_userBestPosition, m_racePosition);     
                evt.m_userBestRaceTime = Mathf.Min(evt.m_userBestRaceTime, m_totalRaceTime);    
                evt.m_userBestLapTime = Mathf.Min(evt.m_userBestLapTime, m_bestLapTime);        
                // Higher is better for these counts.
                evt.m_userBestSpeedUpPadsHit = Mathf.Max(evt.m_userBestSpeedUpPadsHit, m_bestSpeedUpPadsHit);   
                evt.m_userBestWeaponPadsHit = Mathf.Max(evt.m_userBestWeaponPadsHit, m_bestWeaponPadsHit);      
                evt.m_userBestTargetsDamaged = Mathf.Max(evt.m_userBestTargetsDamaged, m_bestTargetsDamaged);   
                m_progressData[m_tournamentRaceGUID] = evt;                                     
            }

            m_starsCurrentlyAwarded = GetStarsAwarded(evt);             

            // Any star at all unlocks each follow-on event that is not hidden; hidden ones stay
            // locked.
            if (m_starsCurrentlyAwarded > 0)                
            {
                foreach (CompletionEvent unlocked in evt.m_nextEvent)           
                {
                    if (unlocked.IsHidden == false)         
                    {
                        unlocked.IsLocked = false;          
                    }
                }
            }

            // Item unlocks depend on how many stars there are, not which ones. Mask 6 has two
            // stars, so it meets every unlock that needs two or fewer.
            int bitCount = CountBits(m_starsCurrentlyAwarded);                  

            foreach (CompletionEvent.UnlockData ud in evt.m_unlocks)            
            {
                if (bitCount >= ud.m_numStarsNeeded)        
                {
                    UnlockDB.Unlock(ud.m_unlocks, true);    
                }
            }

            // Saves from the scene map, so every event's progress is written, not only the one
            // raced.
            Save_TournamentData(null);                      

            if (m_starsPreviouslyAwarded != m_starsCurrentlyAwarded)    
            {
                m_newStars = true;                          
            }
            // Any item waiting in the display queue makes the unlock dialog show.
            if (UnlockDB.m_displayToUser.Count > 0)         
            {
                m_newUnlocks = true;                        
            }

            // XOR keeps the changed bits and AND keeps those set now, leaving only the stars
            // gained. A previous mask of 1 and a current mask of 7 give 6; a star that was lost
            // gives no bit.
            m_starsNewlyAwarded = (m_starsCurrentlyAwarded ^ m_starsPreviouslyAwarded) & m_starsCurrentlyAwarded;  
        }
        else                                                
        {
            Debug.LogError("Event " + m_tournamentRaceGUID + " does not exist in the scene");   
            m_starsCurrentlyAwarded = m_starsPreviouslyAwarded = m_starsNewlyAwarded = 0;   
            m_newStars = false;                             
            m_newUnlocks = false;                           
        }
        return evt;                                         
    }

    public static void ClearTournament()                    
    {
        m_tournamentRaceGUID = string.Empty;                
    }

    /// <summary>
    /// Stores the race results in static fields so they outlast the scene change;
    /// UpdateUserProgress reads them when the tournament scene starts again.
    /// </summary>
    public static void ReturnResults(int racePos, float totalTime, float bestLapTime, int speedUpPads, int weaponPads, int targetsDamaged)  
    {
        m_racePosition = racePos;                           
        m_totalRaceTime = totalTime;                        
        m_bestLapTime = bestLapTime;                        
        m_bestWeaponPadsHit = weaponPads;                   
        m_bestSpeedUpPadsHit = speedUpPads;                 
        m_bestTargetsDamaged = targetsDamaged;              
    }

    /// <summary>
    /// Converts a float stat to int, clamping it to ±(int.MaxValue - 7). An unplayed event's
    /// infinite time therefore compares as larger than any smaller threshold, and 12.7 becomes 12
    /// because the cast truncates.
    /// </summary>
    static int RangeCheck(float val)                        
    {
        if (val > int.MaxValue - 7)                         
        {
            return int.MaxValue - 7;                        
        }
        else if (val < -(int.MaxValue - 7))                 
        {
            return -(int.MaxValue - 7);                     
        }

        return (int)val;                                    
    }

    /// <summary>
    /// Evaluates a star condition as byte code on an int stack. Each opcode either pushes a value
    /// (a 4-byte constant or one of the event's stored bests) or pops two values and pushes a
    /// bitwise or comparison result, with comparisons pushing 1 or 0. The condition is met when the
    /// top of the stack is non-zero after the last byte. A missing or empty program, or an empty
    /// final stack, logs an error and counts as not met.
    /// </summary>
    static bool RunProgram(byte[] program, CompletionEvent evt)     
    {
        Stack<int> stack = new Stack<int>();                
        int pc = 0;                                         

        if (program == null || program.Length == 0)         
        {
            Debug.LogError("Programs have not been commpiled for event " + evt.m_guid, evt.gameObject);    
            return false;                                   
        }

        while (pc < program.Length)                         
        {
            // pc moves past the opcode here; PushInteger moves it further over its four operand
            // bytes.
            CompletionEvent.ByteCodes op = (CompletionEvent.ByteCodes)program[pc++];                
            switch (op)                                     
            {
                case CompletionEvent.ByteCodes.Pop2_OR_Push1:           
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs | rhs);              
                    }
                    break;
                case CompletionEvent.ByteCodes.Pop2_XOR_Push1:          
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs ^ rhs);              
                    }
                    break;
                case CompletionEvent.ByteCodes.Pop2_AND_Push1:          
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs & rhs);              
                    }
                    break;

                // The second value popped is the left operand, so a program pushes the left side
                // first. Pushing the best lap time, then 60, then this opcode means a lap time
                // greater than 60.
                case CompletionEvent.ByteCodes.Pop2_Cmp_GT_Push1:       
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs > rhs ? 1 : 0);      
                    }
                    break;
                case CompletionEvent.ByteCodes.Pop2_Cmp_GTE_Push1:      
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs >= rhs ? 1 : 0);     
                    }
                    break;
                case CompletionEvent.ByteCodes.Pop2_Cmp_LT_Push1:       
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs < rhs ? 1 : 0);      
                    }
                    break;
                case CompletionEvent.ByteCodes.Pop2_Cmp_LTE_Push1:      
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs <= rhs ? 1 : 0);     
                    }
                    break;
                case CompletionEvent.ByteCodes.Pop2_Cmp_EQ_Push1:       
                    {
                        int rhs = stack.Pop();              
                        int lhs = stack.Pop();              
                        stack.Push(lhs == rhs ? 1 : 0);     
                    }
                    break;

                case CompletionEvent.ByteCodes.PushInteger:             
                    {
                        // The four operand bytes are most significant first; the bytes 0, 0, 1, 44
                        // give 300.
                        int val = (int)program[pc++] << 24; 
                        val |= (int)program[pc++] << 16;    
                        val |= (int)program[pc++] << 8;     
                        val |= (int)program[pc++];          
                        stack.Push(val);                    
                    }
                    break;

                case CompletionEvent.ByteCodes.PushBestLapTime:         
                    {
                        stack.Push(RangeCheck(evt.m_userBestLapTime));  
                    }
                    break;
                case CompletionEvent.ByteCodes.PushBestRaceTime:        
                    {
                        stack.Push(RangeCheck(evt.m_userBestRaceTime));     
                    }
                    break;
                case CompletionEvent.ByteCodes.PushBestRacePosition:    
                    {
                        stack.Push(RangeCheck(evt.m_userBestPosition));     
                    }
                    break;
                case CompletionEvent.ByteCodes.PushMaxWeaponPadsHit:
                    {
                        stack.Push(RangeCheck(evt.m_userBestWeaponPadsHit));    
                    }
                    break;
                case CompletionEvent.ByteCodes.PushMaxSpeedupPadsHit:
                    {
                        stack.Push(RangeCheck(evt.m_userBestSpeedUpPadsHit));   
                    }
                    break;
                case CompletionEvent.ByteCodes.PushMaxTargetsDamaged:
                    {
                        stack.Push(RangeCheck(evt.m_userBestTargetsDamaged));   
                    }
                    break;

                // Unknown opcodes are skipped as single bytes.
                default:
                    break;
            }
        }

        // Only the top value decides; anything left below it is ignored.
        if (stack.Count > 0)                                
        {
            return stack.Pop() != 0 ? true : false;         
        }

        Debug.LogError("Stack is empty running program for event " + evt.m_guid, evt.gameObject);   
        return false;                                       
    }
}
