/*
 * Behaviour shared by pooled weapon objects, which are handed back to a WeaponManager.Cache
 * instead of being destroyed. SetReturnData records the owning cache, the node, the aggressor and
 * the aggressor's colliders. OnEnable restarts particles and audio, and Update counts down both
 * the lifetime and the physics timeout. Explode slows a struck racer, releases any trail and
 * returns the node. Subclasses override the virtual methods and call the base versions first.
 */
using UnityEngine;

public class BaseWeapon : MonoBehaviour {
    
    protected WeaponManager.Cache m_returnCache;
    private bool m_firstInitialise = true;
    protected GameObject m_node;
    protected Rigidbody m_rigidBody;
    protected GameObject m_target;
    public float m_weaponStartSpeed = 200;
    public float m_slowDown = 10;
    /// <summary>
    /// Seconds left before Update calls Explode(null); subclasses set it when enabled.
    /// </summary>
    protected float m_timeOut;
    protected ParticleSystem m_psys;
    protected AudioSource m_asrc;
    public AudioClip m_weaponFireClip;
    /// <summary>
    /// Countdown before this collider and the attacker colliders are passed to UnFrigPhysics;
    /// SetReturnData resets it to 0.5 for each reuse.
    /// </summary>
    protected float m_physicsUnFrigTimeout = 0.5f;
    protected RacerData m_aggressor;
    public float m_fireZOffset;
    protected BaseWeapon m_weaponTrail;
    protected Collider[] m_attackerColliders;
    protected Collider m_thisCollider;
    public AudioClip m_flybyClip;
    
    public void SetReturnData(WeaponManager.Cache cache, GameObject no, RacerData aggressor, Collider[] attackerColliders) {
        m_returnCache = cache;
        m_node = no;
        m_aggressor = aggressor;
        m_attackerColliders = attackerColliders;
        m_physicsUnFrigTimeout = 0.5f;
        if(m_aggressor != null) {
            // Each SetReturnData call counts as one shot fired by the aggressor.
            m_aggressor.m_weaponsFired++;
        }
    }
    
    public Collider GetCollider() {
        if(m_thisCollider == null) {
            m_thisCollider = GetComponent<Collider>();
        }
        return m_thisCollider;
    }
    
    public RacerData GetAggressor() {
        return m_aggressor;
    }
    
    public void SetTrail(BaseWeapon t) {
        m_weaponTrail = t;
    }

    public void SetTimeout(float sec) {
        m_timeOut = sec;
    }

    public void SetTarget(GameObject o) {
        m_target = o;
    }
   
    public virtual void OnEnable() {
        // Components are looked up only on the first enable; later enables of the same pooled
        // object reuse them.
        if(m_firstInitialise) {
            if(m_rigidBody == null) {
                m_rigidBody = gameObject.GetComponent<Rigidbody>();
            }

            if(m_psys == null) {
                m_psys = gameObject.GetComponent<ParticleSystem>();
            }

            if(m_asrc == null) {
                m_asrc = gameObject.GetComponent<AudioSource>();
            }
            
            m_firstInitialise = false;
        }
        
        if(m_psys != null) {
            m_psys.Play();
        }

        if(m_asrc != null && m_asrc.enabled == true) {
            m_asrc.Play();
        }
    }

    public virtual void Update() {
        float deltaTime = Time.deltaTime;

        m_timeOut -= deltaTime;
        // When the lifetime runs out, Explode gets no collision, so only the trail release and the
        // cache return take effect.
        if(m_timeOut <= 0.0f) {
            Explode(null);
        }

        // Once the countdown crosses zero this guard stops it, so UnFrigPhysics runs once per
        // SetReturnData.
        if(m_physicsUnFrigTimeout > 0.0f) {
            m_physicsUnFrigTimeout -= deltaTime;
            if(m_physicsUnFrigTimeout <= 0.0f) {
                WeaponManager.m_globalWeaponManager.UnFrigPhysics(GetComponent<Collider>(), m_attackerColliders);
            }
        }
    }

    public virtual void Explode(Collision collision) {
        if(collision != null) {
            WipeoutPhysics physics = collision.gameObject.GetComponent<WipeoutPhysics>();
            if(physics != null) {
                // Each hit lowers the racer's thrust cap by m_slowDown but never below half its
                // base value; e.g. base 100, cap 55 and slowDown 10 give max(45, 50) = 50.
                physics.m_maxForwardThrust = Mathf.Max(physics.m_maxForwardThrust - m_slowDown, physics.m_maxForwardThrustBaseValue / 2);
                physics.m_hitWeapon = 2.0f;
                if(m_aggressor != null) {
                    m_aggressor.m_targetsDamaged++;
                }
            }
        }

        if(m_weaponTrail != null) {
            // The trail is unparented so it is not taken along when this node goes back to the
            // cache, and it lives one more second on its own timeout.
            m_weaponTrail.transform.parent = null;
            m_weaponTrail.m_timeOut = 1.0f;
        }
        // Objects spawned without return data are not returned here.
        if(m_node != null && m_returnCache != null) {
            m_returnCache.Return(m_node);
        }
    }

    public virtual void OnAfterPositionedInWorld() {
    }
}
