/*
 * Gives a ship that enters or stays in the trigger a timed acceleration along the pad's forward
 * axis, then ignores ships until a cooldown runs out. During the cooldown the pad's emissive color
 * is black. Update counts the cooldown down and restores the color that Start read from the
 * material.
 */
using UnityEngine;

public class SpeedUpPad : MonoBehaviour
{
    [Tooltip("The acceleration of the ship when it hits the pad")]
    public float m_force = 20.0f;

    [Tooltip("How long the acceleration force should be applied to the ship once it hits the pad")]
    public float m_duration = 1.0f;
    
    [Tooltip("When hit, how long the effect of the pad will be disabled for (in seconds)")]
    public float m_deactivateTimeOut = 2.0f;

    public AudioClip m_padHitClip = null;
    
    private float m_timeout = 0.0f;

    private int m_shaderColorEmitID = -1;

    private Color m_emitColor;

    [HideInInspector]
    public MeshRenderer m_meshRenderer = null;

    // Use this for initialization
    void Start()
    {
        // The search starts at the parent and goes down, so the visible mesh can be a sibling of
        // the object that holds the trigger.
        m_meshRenderer = transform.parent.gameObject.GetComponentInChildren<MeshRenderer>();
        m_shaderColorEmitID = Shader.PropertyToID("_ColorEmit");
        m_emitColor = m_meshRenderer.material.GetColor(m_shaderColorEmitID);
    }

    private Rigidbody GetRB(Collider c)
    {
        Rigidbody rb = c.gameObject.GetComponent<Rigidbody>();
        if (rb != null)
        {
            return rb;
        }

        rb = c.gameObject.GetComponentInParent<Rigidbody>();
        return rb;
    }

    void OnTriggerEnter(Collider other)
    {
        DoAction(other);
    }

    void OnTriggerStay(Collider other)
    {
        DoAction(other);
    }

    private void DoAction(Collider other)
    {       
        // A ship staying on the pad keeps calling this, so the cooldown is what limits boosts:
        // with m_deactivateTimeOut at 2, boosts come at most once every 2 seconds.
        if (m_timeout > 0.0f)
        {
            return;
        }

        WipeoutPhysics wp = RaceController.m_globalController.GetShipByCollider(other);
        if (wp != null)
        {
            // When PersistentData.m_frontEndTrackForwardDirection is false the push is reversed,
            // so m_force 20 gives transform.forward * -20.
            wp.m_speedUpAccelerationVector = PersistentData.m_frontEndTrackForwardDirection ? (transform.forward * m_force) : (transform.forward * -m_force);
            wp.m_speedUpAccelerationDuration = m_duration;
            RacerData data = wp.GetRacerData();
            data.m_speedUpPadsHit++;
            // The cooldown starts only after a ship is found, so a collider that maps to no ship
            // leaves the pad ready.
            m_timeout = m_deactivateTimeOut;

            if (m_padHitClip != null && data.m_isPlayer)
                RaceController.m_globalController.m_uiCtrl.PlayAudioClip(m_padHitClip);


            m_meshRenderer.material.SetColor(m_shaderColorEmitID, Color.black);           
        }
    }

    void Update()
    {
        if (m_timeout > 0.0f)
        {
            m_timeout -= Time.deltaTime;
            
            if (m_timeout <= 0.0f)
            {              
                m_meshRenderer.material.SetColor(m_shaderColorEmitID, m_emitColor);              
            }
        }
    }
}
