/*
 * Effect spawned at a hit point that returns itself to its cache once its particles and sound have
 * finished.
 */
using UnityEngine;

public class HitEffect : BaseWeapon {
    public Vector3 m_rotateAngles = Vector3.zero;

    public override void OnEnable() {
        base.OnEnable();
        if(m_psys == null && m_asrc == null) {
            m_timeOut = 10.0f; /// safety catch! Hit effect should have a particle system and or audio source
        } else {
            m_timeOut = 0.0f;
            if(m_psys != null) {
                // The lifetime is the longer of the particle duration and the clip length; e.g.
                // 1.5 s of particles and a 2.3 s clip give 2.3 s.
                m_timeOut = m_psys.duration;
            }
            if(m_asrc != null && m_asrc.clip != null) {
                m_timeOut = Mathf.Max(m_timeOut, m_asrc.clip.length);
            }
        }
    }

    public override void OnAfterPositionedInWorld() {
        // Applies the configured Euler rotation, in degrees, after the spawner has placed the
        // effect.
        base.transform.Rotate(m_rotateAngles.x, m_rotateAngles.y, m_rotateAngles.z);
    }

    public override void Update() {
        base.Update();

        if(m_psys == null || (!m_psys.IsAlive())) {
            if(m_asrc == null || !m_asrc.isPlaying) {
                // This can finish the effect before the timeout, as soon as neither particles nor
                // audio are still running.
                Explode(null);
            }
        }
    }
}
