/*
 * Targeting reticle that follows player 1's weapon target on a UI canvas and animates in and out
 * through a small state machine. On each frame FSM_Update compares the current target with last
 * frame's. After that m_prevTarget is refreshed and the reticle is moved over the target. m_timer,
 * kept in 0..1, then drives the alpha curve and the mirrored spread of the left and right images.
 */
using UnityEngine;
using UnityEngine.UI;

public class Reticle : MonoBehaviour {
    public AnimationCurve m_alpha;
    public AnimationCurve m_xPos;

    public AnimationCurve m_retargetAlpha;
    public AnimationCurve m_retargetXPos;

    enum State {
        ST_Idle,
        ST_Intro,
        ST_Active,
        ST_Change,
        ST_Outro,
    };

    private GameObject m_prevTarget;
    private bool m_previouslyRequiredReticle;

    private RacerData m_racerData;
    /// <summary>
    /// Animation time clamped to 0..1; Intro and Change raise it and Outro lowers it.
    /// </summary>
    private float m_timer;
    private Image m_image;
    public Image m_leftImage;
    public Image m_rightImage;
    private Canvas m_canvas;
    
    /// <summary>
    /// Idle goes to Intro when a target appears for a reticle weapon. Intro goes to Active when the
    /// timer is full. Active goes to Change on retarget. Intro, Active and Change go to Outro when
    /// the target is lost or no longer needs a reticle. Outro goes to Idle once the timer reaches
    /// zero.
    /// </summary>
    private State m_currState;

    void Start() {
        m_currState = State.ST_Idle;
        m_timer = 0.0f;
        m_image = GetComponent<Image>();
        m_canvas = GetComponentInParent<Canvas>();
        m_previouslyRequiredReticle = false;
    }

    void Update() {
        /// not in game, so ignore this
        if(RaceController.m_globalController == null) {
            return;
        }

        float deltaTime = Time.deltaTime;

        m_racerData = RaceController.m_globalController.GetPlayer1();
        if(m_racerData == null) {
            return;
        }

        FSM_Update(deltaTime);

        // This must follow FSM_Update, because the target checks compare against last frame's
        // target.
        m_prevTarget = m_racerData.m_targetedObjectForWeapon;

        SetPositionToTarget();

        Color col = m_image.color;
        col.a = m_alpha.Evaluate(m_timer);
        m_image.color = col;
        m_leftImage.color = col;
        m_rightImage.color = col;

        Vector3 pos = m_leftImage.rectTransform.localPosition;
        float xValue = m_xPos.Evaluate(m_timer);
        // The left and right images sit symmetrically at -x and +x from the curve value.
        pos.x = -xValue;
        m_leftImage.rectTransform.localPosition = pos;

        pos = m_rightImage.rectTransform.localPosition;
        pos.x = xValue;
        m_rightImage.rectTransform.localPosition = pos;
    }

    private void ClearTimer() {
        m_timer = 0.0f;
    }

    private void IncrementTimer(float dt) {
        m_timer = Mathf.Clamp(m_timer + dt, 0.0f, 1.0f);
    }

    private void DecrementTimer(float dt) {
        m_timer = Mathf.Clamp(m_timer - dt, 0.0f, 1.0f);
    }

    private void SetPositionToTarget() {
        if(m_racerData.m_targetedObjectForWeapon == null) {
            return;
        }

        // Projects the target into screen space with the racer's camera, then onto the parent
        // rect's plane through the canvas camera. If that fails, or if there is no target, the
        // reticle keeps its old position, so an outro fades out where the target was last seen.
        Vector3 worldPos = m_racerData.GetCamera().WorldToScreenPoint(m_racerData.m_targetedObjectForWeapon.transform.position);
        Vector3 posInWorld;
        if(RectTransformUtility.ScreenPointToWorldPointInRectangle(this.transform.parent as RectTransform, new Vector2(worldPos.x, worldPos.y), m_canvas.worldCamera, out posInWorld)) {
            (this.transform as RectTransform).position = posInWorld;
        }
    }

    private void SetDestinationToTarget() {

    }

    private bool TargetAcquired() {
        return m_racerData.m_targetedObjectForWeapon != null && m_prevTarget == null;
    }

    private bool TargetLost() {
        return m_racerData.m_targetedObjectForWeapon == null && m_prevTarget != null;
    }

    private bool TargetChanged() {
        // Compared by instance ID, so swapping one target for another counts as a change even
        // though both are non-null.
        return m_racerData.m_targetedObjectForWeapon != null && m_prevTarget != null && m_racerData.m_targetedObjectForWeapon.GetInstanceID() != m_prevTarget.GetInstanceID();
    }

    private bool TimerComplete() {
        return m_timer >= 1.0f;
    }

    private bool TimerIsZero() {
        return m_timer <= 0.0f;
    }

    private bool WeaponRequiresReticle() {
        bool retVal = m_racerData.WeaponRequiresReticle();
        // When the weapon's need for a reticle flips, last frame's target is forgotten, so a
        // target still held reads as newly acquired on this update.
        if(retVal != m_previouslyRequiredReticle) {
            m_previouslyRequiredReticle = retVal;
            m_prevTarget = null;
        }
        return retVal;
    }

    public void FSM_Update(float dt) {
        switch(m_currState) {
            case State.ST_Idle:
                // The reticle requirement is checked first, so its reset of m_prevTarget takes
                // effect before TargetAcquired is evaluated.
                if(WeaponRequiresReticle() && TargetAcquired()) {
                    m_currState = State.ST_Intro;
                    ClearTimer();
                    SetPositionToTarget();
                    SetDestinationToTarget();
                }
                break;
            case State.ST_Intro:
                if(TargetLost() || !WeaponRequiresReticle()) {
                    m_currState = State.ST_Outro;
                } else if(TargetChanged()) {
                    // Intro keeps its timer on retarget and only jumps to the new target's
                    // position.
                    m_currState = State.ST_Intro;
                    SetPositionToTarget();
                } else if(TimerComplete()) {
                    m_currState = State.ST_Active;
                }
                // The timer moves after the checks, so completion is seen one update after it
                // reaches 1.
                IncrementTimer(dt);
                break;
            case State.ST_Active:
                if(TargetLost() || !WeaponRequiresReticle()) {
                    m_currState = State.ST_Outro;
                } else if(TargetChanged()) {
                    // Active is only reached with the timer at 1, and nothing lowers it there, so
                    // Change sees TimerComplete and returns to Active on the next update.
                    m_currState = State.ST_Change;
                    SetDestinationToTarget();
                }
                break;
            case State.ST_Change:
                if(TimerComplete()) {
                    m_currState = State.ST_Active;
                } else if(TargetLost() || !WeaponRequiresReticle()) {
                    m_currState = State.ST_Outro;
                }
                IncrementTimer(dt);
                break;
            case State.ST_Outro:
                if(TimerIsZero()) {
                    m_currState = State.ST_Idle;
                } else if(TargetAcquired()) {
                    // Returning to Intro resumes from the current timer value rather than zero, so
                    // the fade reverses where it is.
                    m_currState = State.ST_Intro;
                }
                DecrementTimer(dt);
                break;
        }
    }
}
