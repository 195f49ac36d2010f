/*
 * Mine that lives 20 seconds, brakes toward rest each physics step, and explodes on touching
 * anything but the track, reporting its position to SmoothFollow.
 */
using UnityEngine;

public class Mine : BaseWeapon {
    public override void OnEnable() {
        base.OnEnable();
        SetTimeout(20.0f);
    }

    public override void Update() {
        base.Update();
    }

    public void FixedUpdate() {
        // Acceleration opposing velocity with factor 5, independent of mass; e.g. 4 m/s forward
        // gives 20 m/s² backward.
        m_rigidBody.AddForce(m_rigidBody.velocity * -5.0f, ForceMode.Acceleration);
    }

    public override void Explode(Collision collision) {
        base.Explode(collision);
        SmoothFollow.RegisterExplosion(this.transform.position);
    }

    public void OnCollisionEnter(Collision collision) {
        if(collision.collider != WeaponManager.m_globalWeaponManager.m_trackCollider) {
            Explode(collision);
        }
    }
}
