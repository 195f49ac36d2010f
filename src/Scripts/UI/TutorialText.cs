/*
 * Runs a tutorial step at level start, after the go signal, or when the player's racer enters or
 * leaves this collider. The step can toggle objects or grant a weapon, show a timed text box, play
 * a clip and pulse a UI element's scale. Start registers DoYourThing with the race controller for
 * the two event timings and OnDestroy removes it, while the trigger timings come through the
 * collider callbacks. Once-only flags let repeat calls skip the action or the text. Update plays
 * the scale pulse along an animation curve.
 */
using UnityEngine;

public class TutorialText : MonoBehaviour
{
    public enum WHEN_TO_DISPLAY
    {
        AT_START,
        ON_TRIGGER_ENTER,
        ON_TRIGGER_LEAVE,
        AFTER_GO
    }

    public enum WHAT_TO_DO
    {
        DO_NOTHING,
        ENABLE_OBJECT,
        DISABLE_OBJECT,
        GIVE_PLAYER_WEAPON,
    }

    public WHEN_TO_DISPLAY m_when;
    public WHAT_TO_DO m_what;
    /// <summary>
    /// Read only by GIVE_PLAYER_WEAPON.
    /// </summary>
    public WeaponManager.WeaponType m_weaponType; // if giving the player a weapon

    public string m_text;
    public float m_textTimeout;
    public GameObject[] m_gameObjects;

    // when what to do is set, play this sound
    public AudioClip m_audioPlay;
    
    public bool m_displayTextOnce = false;
    
    /// <summary>
    /// Set after every DoYourThing call, even one that showed no text.
    /// </summary>
    private bool m_textHasBeenDisplayed = false;
    public bool m_performActionOnce = false;
    private bool m_actionHasBeenPerformed = false;


    // this copies the little scale up / down 
    public RectTransform m_scaleUIComponent;
    /// <summary>
    /// Captured in Start so the pulse scales the original size and does not compound frame on
    /// frame.
    /// </summary>
    private Vector3 m_scaleUIComponentBaseScale;
    /// <summary>
    /// The default curve shrinks the element to half size at 1 s and restores it at 2 s.
    /// </summary>
    public AnimationCurve m_scaleUIComponentCurve = new AnimationCurve(new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 0.5f), new Keyframe(2.0f, 1.0f));
    /// <summary>
    /// A negative value means no pulse is running; DoYourThing sets it to 0 to start one.
    /// </summary>
    private float m_scaleUIComponentTimer = -1.0f;

    void Start()
    {
        switch (m_when)
        {
            case WHEN_TO_DISPLAY.AT_START:
                RaceController.AddOnLevelStart(DoYourThing);
                break;
            case WHEN_TO_DISPLAY.AFTER_GO:
                RaceController.AddOnAfterGO(DoYourThing);
                break;
        }

        if(m_scaleUIComponent != null)
        {
            m_scaleUIComponentBaseScale = m_scaleUIComponent.localScale;
        }
    }

    void Update()
    {
        float dt = Time.deltaTime;

        if(m_scaleUIComponentTimer >= 0.0f)
        {
            m_scaleUIComponentTimer += dt;
            float f = m_scaleUIComponentCurve.Evaluate(m_scaleUIComponentTimer);
            m_scaleUIComponent.localScale = m_scaleUIComponentBaseScale * f;

            // The pulse ends once the timer passes the last key's time (2 s on the default curve),
            // which resets the timer to -1.
            if (m_scaleUIComponentTimer >= m_scaleUIComponentCurve.keys[m_scaleUIComponentCurve.length - 1].time)
            {
                m_scaleUIComponentTimer = -1.0f;
            }
        }
    }

    void OnDestroy()
    {
        switch (m_when)
        {
            case WHEN_TO_DISPLAY.AT_START:
                RaceController.RemoveOnLevelStart(DoYourThing);
                break;
            case WHEN_TO_DISPLAY.AFTER_GO:
                RaceController.RemoveOnAfterGO(DoYourThing);
                break;
        }
    }

    private void DoYourThing()
    {
        bool defaultActionsToPerform = false;

        // The action runs unless it is once-only and already done. The flag records that something
        // happened, so the audio clip can play.
        if (!(m_performActionOnce && m_actionHasBeenPerformed))
        {
            defaultActionsToPerform = true;

            switch (m_what)
            {
                case WHAT_TO_DO.ENABLE_OBJECT:
                    foreach(GameObject go in m_gameObjects)
                    {
                        go.SetActive(true);
                    }
                    break;
                case WHAT_TO_DO.DISABLE_OBJECT:
                    foreach (GameObject go in m_gameObjects)
                    {
                        go.SetActive(false);
                    }
                    break;
                case WHAT_TO_DO.GIVE_PLAYER_WEAPON:
                    // Uses the global controller's player one. The weapon's mode picks the slot to
                    // enable, and only offensive weapons also become the preferred weapon.
                    RacerData player = RaceController.m_globalController.GetPlayer1();

                    WeaponPad.Mode slotToPutWeaponInto = WeaponManager.GetWeaponMode(m_weaponType);
                    if(slotToPutWeaponInto == WeaponPad.Mode.Offensive)
                    {
                        player.SetPlayersPreferedWeapon(m_weaponType);
                    }
                    player.EnableWeaponSlot(slotToPutWeaponInto);
                    
                    break;
            }

            // do it!
            if (m_scaleUIComponent != null)
            {
                m_scaleUIComponentTimer = 0.0f;
            }
        }

        if (!(m_displayTextOnce && m_textHasBeenDisplayed))
        {
            // Empty text shows no box and does not by itself trigger the audio.
            if (m_text != string.Empty)
            {
                RaceController.m_globalController.SetTutorialTextBox(m_text, m_textTimeout);
                defaultActionsToPerform = true;
            }
        }

        // The clip plays if the action branch ran or text was shown.
        if(defaultActionsToPerform && m_audioPlay != null)
        {
            RaceController.m_globalController.m_uiCtrl.PlayAudioClip(m_audioPlay);
        }

        // Both flags are set on every call. So a once-only text counts as shown even on a call
        // where the text was empty or skipped.
        m_textHasBeenDisplayed = true;
        m_actionHasBeenPerformed = true;
    }

    void OnTriggerEnter(Collider col)
    {
        if (m_when == WHEN_TO_DISPLAY.ON_TRIGGER_ENTER)
        {
            // Only colliders whose object carries a RacerData marked as the player fire the step.
            RacerData rd = col.gameObject.GetComponent<RacerData>();
            if (rd != null && rd.m_isPlayer == true)
            {
                DoYourThing();
            }
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (m_when == WHEN_TO_DISPLAY.ON_TRIGGER_LEAVE)
        {
            RacerData rd = col.gameObject.GetComponent<RacerData>();
            if (rd != null && rd.m_isPlayer == true)
            {
                DoYourThing();
            }
        }
    }
}
