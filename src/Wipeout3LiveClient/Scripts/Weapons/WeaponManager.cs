/*
 * Holds fixed-size pools of projectiles, trails, hit effects and wall sparks, and fires from them
 * through one static instance. Start fills every pool. Fire picks a method for the weapon type.
 * That method takes a projectile, turns off its collisions with the attacker's colliders, places
 * it in front of the start transform and attaches a pooled trail. Each projectile pool is chained
 * to a hit-effect pool, so Cache.Return on a projectile spawns a hit effect where it was. When a
 * pool is empty, the shot produces nothing.
 */
using System.Collections.Generic;
using UnityEngine;


public class WeaponManager : MonoBehaviour
{

	[Header("Weapons")]
	public GameObject m_missilePrefab = null;
	public GameObject m_minePrefab = null;
	public GameObject m_bulletPrefab = null;
    public GameObject m_heavyBulletPrefab = null;

    [Header("Trails")]
    public GameObject m_missileTrailPrefab = null;
	public GameObject m_mineTrailPrefab = null;
	public GameObject m_bulletTrailPrefab = null;
	public GameObject m_heavyBulletTrailPrefab = null;

    [Header("Explosions")]
    public GameObject m_bulletHitPrefab = null;
    public GameObject m_heavyBulletHitPrefab = null;
    public GameObject m_missileHitPrefab = null;
    public GameObject m_mineHitPrefab = null;
    public GameObject m_wallSparksPrefab = null;

    public MeshCollider m_trackCollider = null;

	/// <summary>
	/// The hit and trail caches have no next chain. The four projectile caches point to their
	/// matching hit caches.
	/// </summary>
	private Cache m_bullet = null;
    private Cache m_heavyBullet = null;
    private Cache m_missile = null;
	private Cache m_mine = null;	
	private Cache m_bulletTrail = null;
	private Cache m_heavyBulletTrail = null;
	private Cache m_missileTrail = null;
	private Cache m_mineTrail = null;
	private Cache m_bulletHit = null;
    private Cache m_heavyBulletHit = null;
    private Cache m_missileHit = null;
	private Cache m_mineHit = null;    
	private Cache m_wallSparksCache = null;

    /// <summary>
    /// Other scripts, such as the turret, fire through this reference. It is null while the manager
    /// is disabled or destroyed.
    /// </summary>
    static public WeaponManager m_globalWeaponManager = null;

    /// <summary>
    /// Mine, and any value not listed, falls through to Defensive. None and the explosion types
    /// count as Disabled.
    /// </summary>
    static public WeaponPad.Mode GetWeaponMode(WeaponType t)
    {
        switch (t)
        {
            case WeaponType.MachineGun:
            case WeaponType.HeavyMachineGun:
            case WeaponType.Missile:
                return WeaponPad.Mode.Offensive;               
            case WeaponType.None:
            case WeaponType.MissileExplosion:
            case WeaponType.MineExplosion:
            case WeaponType.MachineGunExplosion:
            case WeaponType.HeavyMachineGunExplosion:
                return WeaponPad.Mode.Disabled;
            default:
                return WeaponPad.Mode.Defensive;
        }
    }

	private void Awake()
	{
        m_globalWeaponManager = this;
    }
		
	void OnEnable()
	{
        m_globalWeaponManager = this;
    }

	void OnDisable()
	{
        m_globalWeaponManager = null;
    }

	void OnDestroy()
	{
        m_globalWeaponManager = null;
    }

	// Use this for initialization
	void Start() 
	{
        // If no object is named TrackCollider, the collider assigned in the Inspector stays in
        // place.
        GameObject trackColl = GameObject.Find("TrackCollider");

        if (trackColl != null)
        {
            m_trackCollider = trackColl.GetComponent<MeshCollider>();
        }

        m_globalWeaponManager = this;

        // Hit caches are made first because the projectile caches below take them as their next
        // chain.
        m_bulletHit = new Cache(WeaponType.MachineGun, null);
        m_heavyBulletHit = new Cache(WeaponType.HeavyMachineGun, null);
        m_missileHit    = new Cache(WeaponType.Missile, null);
        m_mineHit = new Cache(WeaponType.Mine, null);

        m_bulletTrail = new Cache(WeaponType.MachineGun, null);
        m_heavyBulletTrail = new Cache(WeaponType.HeavyMachineGun, null);
        m_missileTrail = new Cache(WeaponType.Missile, null);
        m_mineTrail = new Cache(WeaponType.Mine, null);

        m_bullet = new Cache(WeaponType.MachineGun, m_bulletHit);
        m_heavyBullet = new Cache(WeaponType.HeavyMachineGun, m_heavyBulletHit);
        m_missile = new Cache(WeaponType.Missile, m_missileHit);
        m_mine = new Cache(WeaponType.Mine, m_mineHit);

        m_wallSparksCache = new Cache(WeaponType.None, null);

        // The delegate overload calls its maker for each item with no null check. The prefab
        // overload skips a missing prefab and leaves that cache empty.
        m_bullet.CreateItems(50, MakeShell);
        m_heavyBullet.CreateItems(50, MakeHeavyShell);
        m_missile.CreateItems(16, MakeMissile);
        m_mine.CreateItems(32, MakeMine);

        m_bulletTrail.CreateItems(50, m_bulletTrailPrefab);
        m_heavyBulletTrail.CreateItems(50, m_heavyBulletTrailPrefab);
        m_missileTrail.CreateItems(16, m_missileTrailPrefab);
        m_mineTrail.CreateItems(32, m_mineTrailPrefab);

        m_bulletHit.CreateItems(50, m_bulletHitPrefab);
        m_heavyBulletHit.CreateItems(50, m_heavyBulletHitPrefab);
        m_missileHit.CreateItems(16, m_missileHitPrefab);
        m_mineHit.CreateItems(32, m_mineHitPrefab);             

        m_wallSparksCache.CreateItems(16, m_wallSparksPrefab);
    }     

    /// <summary>
    /// Pooled shells start at the origin with zero velocity and no gravity. Continuous speculative
    /// collision helps fast shells register hits they would skip past in a single step.
    /// </summary>
    private GameObject MakeShell()
	{
		GameObject go = Instantiate(m_bulletPrefab);
		go.transform.position = Vector3.zero;
		go.transform.rotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;       

        Rigidbody rb = go.GetComponent<Rigidbody>();
		rb.velocity = Vector3.zero;
		rb.useGravity = false;
		rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		return go;
	}

    private GameObject MakeHeavyShell()
    {
        GameObject go = Instantiate(m_heavyBulletPrefab);
        go.transform.position = Vector3.zero;
        go.transform.rotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        Rigidbody rb = go.GetComponent<Rigidbody>();
        rb.velocity = Vector3.zero;
        rb.useGravity = false;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        return go;
    }

    private GameObject MakeMissile()
	{
		GameObject go = Instantiate(m_missilePrefab);
		go.transform.position = Vector3.zero;
		go.transform.rotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;          

        Rigidbody rb = go.GetComponent<Rigidbody>();
		rb.velocity = Vector3.zero;
		rb.useGravity = false;
		rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		return go;
	}

	/// <summary>
	/// Unlike the other projectiles, mines use gravity, so they fall after release.
	/// </summary>
	private GameObject MakeMine()
	{
		GameObject go = Instantiate(m_minePrefab) as GameObject;
		go.transform.position = Vector3.zero;
		go.transform.rotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		Rigidbody rb = go.GetComponent<Rigidbody>();
		rb.velocity = Vector3.zero;
		rb.useGravity = true;
		rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		return go;
	}
	  	
    /// <summary>
    /// Stops the projectile from colliding with the attacker's enabled colliders, so it doesn't hit
    /// the ship that fired it when it spawns. A null array leaves collisions as they are.
    /// </summary>
    private void FrigPhysics( Collider weapon, Collider[] attackerColliders )
    {  
        if (attackerColliders == null)
        {
            return;
        }

        foreach ( Collider c in attackerColliders)
        {
            if ( c.enabled )
            {
                Physics.IgnoreCollision(weapon, c);
            }
        }
    }

	/// <summary>
	/// Turns back on the collisions that FrigPhysics turned off, but only for colliders that are
	/// enabled now.
	/// </summary>
	public void UnFrigPhysics(Collider weapon, Collider[] attackerColliders)
	{
        if (weapon == null)
        {
            return;
        }

        if (attackerColliders == null)
		{
			return;
		}

        foreach (Collider c in attackerColliders)
		{
			if (c.enabled)
			{
				Physics.IgnoreCollision(weapon, c, false);
			}
		}
	}
	
	/// <summary>
	/// Example: with zOffset 2, speed 100, start.forward (0,0,1) and vel (0,0,50), the projectile
	/// sits 2 units ahead of start and moves at (0,0,150).
	/// </summary>
	public static void SetStartPosition(Transform weap, Transform start, float zOffset, Vector3 vel, float speed)
	{
		weap.position = start.position + start.forward * zOffset;
		weap.rotation = start.rotation;

		Rigidbody rb = weap.gameObject.GetComponent<Rigidbody>();
		if (rb != null)
		{
			rb.velocity = vel + (start.forward * speed);
			rb.angularVelocity = Vector3.zero;
		}
	}

	public static void SetStartPosition(Transform weap, Vector3 startPosition, float zOffset, Quaternion startRotation, Vector3 vel)
	{
		// The rotation is multiplied onto the pooled object's current rotation, so identity keeps
		// it, and the offset follows the resulting forward axis.
		weap.rotation *= startRotation;
		weap.position = startPosition + (weap.forward * zOffset);
	 
		Rigidbody rb = weap.gameObject.GetComponent<Rigidbody>();
		if (rb != null)
		{
			rb.velocity = vel;
			rb.angularVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// Always returns 0.125, even when the pool was empty and nothing fired.
	/// </summary>
	public float	FireBullet(Collider[] attackerColliders, Transform start, Vector3 startVel, out AudioClip fireAudioClip, RacerData aggressor)
	{
        fireAudioClip = null;      

        // Shell
		Collider c = null;
		BaseWeapon b = null;
		m_bullet.Fire(out c, out b, aggressor, attackerColliders);
		if (c != null)
		{
			FrigPhysics(c, attackerColliders);
			SetStartPosition(c.gameObject.transform, start, b.m_fireZOffset, startVel, b.m_weaponStartSpeed);

            fireAudioClip = b.m_weaponFireClip;

			// Trail
			BaseWeapon trailData = null;
			// This overwrites c with the trail's collider. The shell's collider was already used
			// above.
			GameObject go = m_bulletTrail.Fire(out c, out trailData, null, null);
			if (go != null)
			{
				// The trail is parented to the shell at zero local offset and rotation, so it
				// follows the shell's flight.
				go.transform.parent = b.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
                b.SetTrail(trailData);
			}
		}
		return 0.125f;
	}

    public float FireHeavyBullet(Collider[] attackerColliders, Transform start, Vector3 startVel, out AudioClip fireAudioClip, RacerData aggressor)
    {
        fireAudioClip = null;

        // Shell
        Collider c = null;
        BaseWeapon b = null;
        m_heavyBullet.Fire(out c, out b, aggressor, attackerColliders);
        if (c != null)
        {
            FrigPhysics(c, attackerColliders);
            SetStartPosition(c.gameObject.transform, start, b.m_fireZOffset, startVel, b.m_weaponStartSpeed);

            fireAudioClip = b.m_weaponFireClip;

            // Trail
            BaseWeapon trailData = null;
            GameObject go = m_heavyBulletTrail.Fire(out c, out trailData, null, null);
            if (go != null)
            {
                go.transform.parent = b.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                b.SetTrail(trailData);
            }
        }
        // Heavy shells return 0.25, twice the value of the normal bullet.
        return 0.25f;
    }

    public float FireMissile( Collider[] attackerColliders, Transform start, Vector3 startVel, GameObject target, out AudioClip fireAudioClip, RacerData aggressor)
	{		
        fireAudioClip = null;
         
        // Shell
		Collider c = null;
		BaseWeapon b = null;
		m_missile.Fire(out c, out b, aggressor, attackerColliders);
		if (c != null)
		{
			FrigPhysics(c, attackerColliders);
			SetStartPosition(c.gameObject.transform, start, b.m_fireZOffset, startVel, b.m_weaponStartSpeed);
			// The missile prefab must carry a Missile component, or this line throws. The target
			// passed in can be null, as it is from the turret.
			Missile mi = c.gameObject.GetComponent<Missile>();
			mi.SetTarget(target);
            fireAudioClip = b.m_weaponFireClip;

			// Trail
			BaseWeapon trailData = null;
			GameObject go = m_missileTrail.Fire(out c, out trailData, null, null);
			if (go != null)
			{
				go.transform.parent = b.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				b.SetTrail(trailData);
			}
		}

		// Missiles return 5, the largest value of the four fire methods.
		return 5.0f;
	}

	public float FireMine(Collider[] attackerColliders, Transform start, Vector3 startVel, out AudioClip fireAudioClip, RacerData aggressor)
	{
		fireAudioClip = null;
        
		// Shell
		Collider c = null;
		BaseWeapon b = null;
		m_mine.Fire(out c, out b, aggressor, attackerColliders);
		if (c != null)
		{
			FrigPhysics(c, attackerColliders);
			// A speed of -1 adds a small backward push: with startVel (0,0,50) and forward (0,0,1)
			// the mine moves at (0,0,49).
			SetStartPosition(c.gameObject.transform, start, b.m_fireZOffset, startVel, -1.0f);
			fireAudioClip = b.m_weaponFireClip;

			// Trail
			BaseWeapon trailData = null;
			GameObject go = m_mineTrail.Fire(out c, out trailData, null, null);
			if (go != null)
			{
				go.transform.parent = b.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				b.SetTrail(trailData);
			}
		}
		return 0.5f;
	}

	/// <summary>
	/// The value returned is whatever the chosen fire method returns.
	/// </summary>
	public float Fire(WeaponType type, Collider[] attackerColliders, Transform start, Vector3 startVel, GameObject target, out AudioClip fireAudioClip, RacerData aggressor)
	{
		float limit = 0.0f;
		switch (type)
		{
			case WeaponType.Missile:
				limit = FireMissile(attackerColliders, start, startVel, target, out fireAudioClip, aggressor);
				break;
			case WeaponType.Mine:
				limit = FireMine(attackerColliders, start, startVel,  out fireAudioClip, aggressor);
				break;
            case WeaponType.HeavyMachineGun:
                limit = FireHeavyBullet(attackerColliders, start, startVel, out fireAudioClip, aggressor);
                break;
            case WeaponType.MachineGun:
                limit = FireBullet(attackerColliders, start, startVel, out fireAudioClip, aggressor);
                break;
            // None and the explosion types land here and fire a missile.
            default:
                limit = FireMissile(attackerColliders, start, startVel, target, out fireAudioClip, aggressor);
                break;
        }

		return limit;
	}

	public void FireWallSparks(Vector3 pos, Vector3 normal, Vector3 startVel)
	{
        Collider c = null;
		BaseWeapon b = null;
		// With no wall-sparks prefab this cache is empty and the call does nothing.
		GameObject go = m_wallSparksCache.Fire(out c, out b, null, null);
		if (go != null)
		{
			// The identity rotation keeps the sparks object's previous rotation. They are placed
			// at pos with no velocity.
			SetStartPosition(go.transform, pos, 0.0f, Quaternion.identity, Vector3.zero);
		}

	}  

	/// <summary>
	/// Only Missile answers true. Every other type, explosions included, answers false.
	/// </summary>
	public bool WeaponRequiresReticle(WeaponType t)
	{
		switch (t)
		{
			case WeaponType.Missile:
				return true;
			default:
				return false;
		}
	}

    // Weapon types; This must match the RacerData::WeaponSlot integers
    public enum WeaponType
    {
        None = 0,
        Missile = 1,
        Mine = 2,
        MachineGun = 3,
        HeavyMachineGun = 4,
        MissileExplosion = 5,
        MineExplosion = 6,
        MachineGunExplosion = 7,
        HeavyMachineGunExplosion = 8,
    };

    /// <summary>
    /// A FIFO pool of inactive objects for one weapon type. Fire hands out the oldest object and
    /// passes this cache to its BaseWeapon through SetReturnData. Return takes it back and first
    /// spawns an item from the next chain.
    /// </summary>
    public class Cache
	{
        public delegate GameObject MakeObjectDelegate();

        public readonly WeaponType m_weaponType;
        public readonly Cache m_nextChain = null;
		private Queue<GameObject> m_inactive = new Queue<GameObject>();

		public Cache(WeaponType t, Cache next)
		{
			m_weaponType = t;
			m_nextChain = next;
		}

		/// <summary>
		/// The object is deactivated as it is queued, so pooled items stay hidden until Fire.
		/// </summary>
		public void AddInactive(GameObject o)
		{
			m_inactive.Enqueue(o);
			o.SetActive(false);
		}

		public GameObject Fire(out Collider collider, out BaseWeapon weap, RacerData aggressor, Collider[] attackerColliders)
		{
			// An empty pool returns nulls instead of making a new object, so callers must check
			// the result.
			if (m_inactive.Count == 0)
			{
				weap = null;
				collider = null;
				return null;
			}
			GameObject go = m_inactive.Dequeue();
			// Under Unity's == an object destroyed while queued compares equal to null. It is
			// dropped for good, and this call returns nothing.
			if (go == null)
			{
				weap = null;
				collider = null;
				return null;
			}
			weap = go.GetComponent<BaseWeapon>();
			weap.gameObject.SetActive(true);
			// The object is activated before SetReturnData so the weapon is live when it gets its
			// return data.
			weap.SetReturnData(this, go, aggressor, attackerColliders);
			collider = weap.GetCollider();
			return go;
		}

		/// <summary>
		/// Passing null still spawns a chained item but queues nothing.
		/// </summary>
		public void Return(GameObject no)
		{
			if (m_nextChain != null)
			{
				Collider c = null;
				BaseWeapon b = null;
				GameObject go = m_nextChain.Fire(out c, out b, null, null);
				if (go != null)
				{
					Transform st = go.transform;
					// With no returned object, the chained item appears wherever it was last left.
					if (no!=null)
					{
						st = no.transform;
					}
					SetStartPosition(go.transform, st.position, 0.0f, Quaternion.identity, Vector3.zero);
					// The hook runs after positioning but before activation. Since Fire has
					// already activated go, the next line changes nothing.
					b.OnAfterPositionedInWorld();
					go.SetActive(true);
				}
			}
			if (no!=null)
			{
				// The same object can be queued twice if Return is called on it twice.
				m_inactive.Enqueue(no);
				no.SetActive(false);
			}
		}

		public void CreateItems(int num, MakeObjectDelegate make)
		{
			for (int i = 0; i < num; i++)
			{
				AddInactive(make());
			}
		}

		public void CreateItems(int num, GameObject prefab)
		{
			// A null prefab leaves the cache empty, so every Fire on it returns null.
			if (prefab == null)
				return;
			for (int i = 0; i < num; i++)
			{
				AddInactive(Instantiate(prefab));
			}
		}
	}
}
