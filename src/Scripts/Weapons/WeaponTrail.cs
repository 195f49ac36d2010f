/*
 * Behaves like any pooled weapon, but with a timeout of 100.
 */
using UnityEngine;

public class WeaponTrail : BaseWeapon 
{
	public override void OnEnable()
	{
		base.OnEnable();
        SetTimeout(100.0f);
    }

	public override void Update()
	{
		base.Update();
	}
}
