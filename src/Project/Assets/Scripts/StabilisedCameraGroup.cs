/*
 * Re-orients this object every LateUpdate so its up and forward follow the parent, the world axes
 * or its own smoothed movement direction, as the two modes choose.
 */
using UnityEngine;

public class StabilisedCameraGroup : MonoBehaviour {

    public enum YMode
    {
        ALIGN_TO_PARENT = 0,
        ALIGN_TO_WORLD
    };

    public enum XZMode
    {
        ALIGN_TO_PARENT = 0,
        ALIGN_TO_WORLD,
        ALIGN_TO_VELOCITY
    };

    public YMode m_yMode;
    public XZMode m_xzMode;

    Vector3 m_prevPos;
    Vector3 m_vel;
    Vector3 m_smoothVel;

    void OnEnable()
    {
        // Resets the last position so movement while disabled does not appear as one large
        // velocity.
        m_prevPos = transform.position;
    }

    void LateUpdate()
    {
        Vector3 vecY = transform.up;
        Vector3 vecXZ = transform.forward;

        switch (m_yMode)
        {
            case YMode.ALIGN_TO_PARENT:
                vecY = transform.parent.up;
                break;
            case YMode.ALIGN_TO_WORLD:
                vecY = Vector3.up;
                break;
        }

        switch (m_xzMode)
        {
            case XZMode.ALIGN_TO_PARENT:
                vecXZ = transform.parent.forward;
                break;
            case XZMode.ALIGN_TO_WORLD:
                vecXZ = Vector3.forward;
                break;
            case XZMode.ALIGN_TO_VELOCITY:
                // Displacement per frame, not divided by time, averaged half-and-half with the
                // previous smoothed value.
                m_vel = (transform.position - m_prevPos);
                m_smoothVel = (m_smoothVel * 0.5f + m_vel * 0.5f);
                // Below 0.01 units per frame the current forward is kept, rather than normalising
                // a near-zero vector.
                if (m_smoothVel.magnitude < 0.01f)
                    vecXZ = transform.forward;
                else
                    vecXZ = m_smoothVel.normalized;
                break;
        }

        // look at a position, with a specific up
        transform.LookAt(transform.position + (vecXZ), vecY);
        // LookAt only rotates, so this is the position the next frame's displacement is measured
        // from.
        m_prevPos = transform.position;
    }
}
