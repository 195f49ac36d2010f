/*
 * Practice target that brakes to rest each physics step and lives 2000 seconds. On contact with
 * anything but the track it is returned to its cache and deactivated. It then spawns an optional
 * explosion prefab and credits the racer whose weapon hit it.
 */
using UnityEngine;

public class TargetPractice : BaseWeapon {
    public GameObject m_explosionPrefab;
    public override void OnEnable() {
        base.OnEnable();
        SetTimeout(2000.0f);
    }

    public override void Update() {
        base.Update();
    }

    public void FixedUpdate() {
        m_rigidBody.AddForce(m_rigidBody.velocity * -5.0f, ForceMode.Acceleration);
    }

    public override void Explode(Collision collision) {
        base.Explode(collision);
        // Deactivation stops further Update and FixedUpdate calls on this object.
        gameObject.SetActive(false);
        if(m_explosionPrefab != null) {
            GameObject gob = GameObject.Instantiate(m_explosionPrefab);
            gob.transform.position = transform.position;
        }

        // Timeout explosions pass null, so nobody is credited.
        if(collision == null) {
            return;
        }

        // The credit goes to the aggressor recorded on the weapon that struck the target; a
        // collider with no BaseWeapon credits nobody.
        BaseWeapon baseWeapon = collision.gameObject.GetComponent<BaseWeapon>();
        if(baseWeapon != null) {
            RacerData aggressor = baseWeapon.GetAggressor();
            if(aggressor != null) {
                aggressor.m_targetsDamaged++;
            }
        }
    }

    public void OnCollisionEnter(Collision collision) {
        if(collision.collider != WeaponManager.m_globalWeaponManager.m_trackCollider) {
            Explode(collision);
        }
    }
}
