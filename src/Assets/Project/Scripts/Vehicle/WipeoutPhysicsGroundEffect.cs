using UnityEngine;

public partial class WipeoutPhysics : MonoBehaviour
{
	// Lift from one of the four lower underside engines.
	// Casts from the engine along its down vector, the lift fades off with the height above the surface (m_groundEffectFadeOff)
	// and grows while falling (hoverVelocityScale). No surface below the engine, no lift.
	float ComputeGroundEffect(float hoverVelocityScale, Vector3 direction, Vector3 origin, out Color debugColour)
	{
		RaycastHit hitInfo;

		if (Physics.Raycast(new Ray(origin, direction), out hitInfo, 20.0f, m_stabilityLayerMask))
		{
			debugColour = new Color(0.0f, 1.0f, 0.0f);
			return (m_groundEffectFadeOff.Evaluate(hitInfo.distance) + hoverVelocityScale) * m_groundEffectForce;
		}

		debugColour = new Color(1.0f, 0.0f, 0.0f);
		return 0.0f;
	}
}
