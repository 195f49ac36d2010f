/*
 * Grants a racer a weapon slot of the pad's mode when one of the racer's colliders touches an
 * activated pad and the racer can take it. After a grant the pad shows the inactive material for
 * m_deactivateTimeOut seconds. Update switches back to the active material when that time runs
 * out.
 */
using UnityEngine;

public class WeaponPad : MonoBehaviour
{
	public enum Mode { Offensive, Defensive, Disabled};

	public Mode m_mode;

	public bool m_activated = false;

	public Material m_activeMaterial;
	public Material m_inactiveMaterial; 
	public MeshRenderer m_meshRenderer = null;

	public AudioClip m_padHitClip = null;

    [Tooltip("When hit, how long the effect of the pad will be disabled for (in seconds)")]
    public float m_deactivateTimeOut = 2.0f;

    private float m_timeout = 0.0f;

    // Use this for initialization
    void Start()
	{
		m_meshRenderer = transform.parent.gameObject.GetComponentInChildren<MeshRenderer>();
		// This must run after the renderer lookup, because ActivatePad writes to m_meshRenderer.
		ActivatePad(m_activated);
	}

	private RacerData GetRD(Collider c)
	{
		// The collider's own object is checked first and then its parents, so a child collider of
		// a ship still finds the ship's RacerData.
		RacerData rd = c.gameObject.GetComponent<RacerData>();
		if (rd != null)
		{
			return rd;
		}

		rd = c.gameObject.GetComponentInParent<RacerData>();
		return rd;
	}

	void OnTriggerEnter(Collider other)
	{
		OnTriggerStay(other);
	}

	void OnTriggerStay(Collider other)
	{
        if (!m_activated || m_timeout > 0.0f)
        {
            return;
        }

		RacerData rd = GetRD(other);
       
		if (rd != null)
		{					
			// If the racer can't take the pad, the timeout and material stay as they are, so the
			// next racer can still collect it.
			if (rd.CanConsumeWeaponPad())
			{				
				rd.EnableWeaponSlot(m_mode);
                rd.m_weaponPadsHit++;
                if (m_padHitClip != null && rd.m_isPlayer)
                {
					RaceController.m_globalController.m_uiCtrl.PlayAudioClip(m_padHitClip);                   
                }

                m_timeout = m_deactivateTimeOut;
                m_meshRenderer.sharedMaterial = m_inactiveMaterial;
            }
		}
	}

	private void ActivatePad(bool a)
	{
	    m_activated = a;
        m_timeout = 0.0f;
	    m_meshRenderer.sharedMaterial = a ? m_activeMaterial : m_inactiveMaterial;
	}

    void Update() 
    {      
        // A pad that isn't activated never counts down and never gets its active material back
        // here.
        if (m_activated && m_timeout > 0.0f)
        {
            m_timeout -= Time.deltaTime;            
            if (m_timeout <= 0.0f)
            {
                m_meshRenderer.sharedMaterial = m_activeMaterial;
            }
        }       
    }   
}
