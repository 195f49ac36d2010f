/*
 * Homing missile steered each frame by forces and torques toward m_target, or straight ahead if it
 * has none, and exploding on any collision, the track included.
 */
using UnityEngine;

public class Missile : BaseWeapon {
    private float m_mass;

    public override void OnEnable() {
        base.OnEnable();
        SetTimeout(100.0f);   
        m_mass = GetComponent<Rigidbody>().mass;
    }

    public override void Update() {
        float deltaTime = Time.deltaTime;
        base.Update();
        Vector3 localTargetDir = Vector3.zero;
        Vector3 worldTargetDir = Vector3.zero;
        if(m_target != null) {
            // Left unnormalized, so the turning torque grows with the distance to the target.
            localTargetDir = m_target.transform.position - transform.position;
        } else {
            localTargetDir = transform.forward;
        }

        worldTargetDir = localTargetDir.normalized;

        // Scaling by mass makes the forces act like accelerations, and scaling by deltaTime ties
        // them to frame length.
        float deltaMass = deltaTime * m_mass;

        float dotDownZ = Vector3.Dot(localTargetDir, transform.up);
        float dotRightZ = Vector3.Dot(localTargetDir, transform.right);

        // Thrust drops when the target lies diagonally off the nose: straight ahead gives 1, and
        // 45° both up and right gives 1 - 0.707 * 0.707 = 0.5.
        float thrustFacingAccuracy = 1.0f - (Mathf.Abs(Vector3.Dot(worldTargetDir, transform.up)) * Mathf.Abs(Vector3.Dot(worldTargetDir, transform.right)));
        
        m_rigidBody.AddForce(transform.forward * thrustFacingAccuracy * 10000.0f * deltaMass);
         Vector3 origAVelocity = m_rigidBody.angularVelocity;
         Vector3 turnTorque = transform.up * dotRightZ + transform.right * -dotDownZ;
         // Turns toward the target while damping the existing spin.
         m_rigidBody.AddTorque((turnTorque * 60.0f - origAVelocity * 5.0f) * deltaMass);

        Vector3 origVelocity = m_rigidBody.velocity;
        // These now hold the velocity's sideways components, which the next forces push back
        // toward zero so the missile flies along its nose.
        dotDownZ = Vector3.Dot(origVelocity, transform.up);
        dotRightZ = Vector3.Dot(origVelocity, transform.right);
        
       m_rigidBody.AddForce(transform.up * (-dotDownZ * 50) * deltaMass);
       m_rigidBody.AddForce(transform.right * (-dotRightZ * 50) * deltaMass);
    }

    public override void Explode(Collision collision) {
        base.Explode(collision);
        SmoothFollow.RegisterExplosion(this.transform.position);
    }

    public void OnCollisionEnter(Collision collision) {
            Explode(collision);
    }
}
