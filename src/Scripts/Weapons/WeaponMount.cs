/*
 * Plays every listed effect timer at once when the mount fires.
 */
using UnityEngine;

public class WeaponMount : MonoBehaviour 
{
	public enum Type { Gun, Missile, Mine};

	// Type
	public Type m_type;

	// List of renderers
	public EffectTimer[] m_triggerable;

	public void Trigger()
	{
		foreach (EffectTimer r in m_triggerable)
		{
			r.SetActive(true, 0.0f);
		}
	}
}
