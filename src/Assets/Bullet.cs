/*
 * Short-lived projectile that explodes on contact with anything except the track and goes back to
 * its cache early once it is too slow.
 */
using UnityEngine;

public class Bullet : BaseWeapon {
    public float minSpeed;
    private float minSpeedSqr;

    public override void OnEnable() {
        // Squared once so Update can compare against sqrMagnitude; e.g. minSpeed 5 gives 25.
        minSpeedSqr = minSpeed * minSpeed;
        base.OnEnable();
        SetTimeout(2.0f);
    }

    public override void Update() {
        base.Update();

        if(m_rigidBody.velocity.sqrMagnitude < minSpeedSqr) {
            // Below minSpeed the bullet is returned without exploding, so it slows no racer.
            m_returnCache.Return(m_node);
        }
    }

    public override void Explode(Collision collision) {
        base.Explode(collision);
    }

    public void OnCollisionEnter(Collision collision) {
        if(collision.collider != WeaponManager.m_globalWeaponManager.m_trackCollider) {
            Explode(collision);
        }
    }
}
