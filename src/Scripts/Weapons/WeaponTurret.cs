/*
 * Fires m_bulletType from this transform each time a countdown of m_timeBetweenShots drops below
 * zero, with no attacker, target or start velocity.
 */
using UnityEngine;

public class WeaponTurret : MonoBehaviour 
{
	public WeaponManager.WeaponType m_bulletType;
	public float m_timeBetweenShots = 2.0f;
	private float m_time = 0.0f;

	// Use this for initialization
	void Start () 
	{
		m_time = m_timeBetweenShots;
    }

	// Update is called once per frame
	void Update () 
	{
		m_time -= Time.deltaTime;
		if (m_time < 0.0f)
		{
			m_time = m_timeBetweenShots;
			AudioClip ac = null;
			WeaponManager.m_globalWeaponManager.Fire(m_bulletType, null, transform, Vector3.zero, null, out ac, null);
		}
	}	
}
