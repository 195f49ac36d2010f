/*
 * Component holding two combinable Hint flag sets, a current and a starting one; obsolete-member
 * warning CS0618 is silenced for the file.
 */
#pragma warning disable 0618
using System;

using UnityEngine;


public class RaceSplineData : MonoBehaviour
{
	[System.FlagsAttribute]
	public enum Hint
	{
		/// <summary>
		/// Each flag is a separate bit, so values combine; Race | Weapon is 5.
		/// </summary>
		None = 0,
		Race = 1,
		SpeedUp = 2,
		Weapon = 4,
		Shortcut = 8
	}

	[BitMaskAttribute(typeof(Hint))]
	public Hint m_currentHint = Hint.None;

	[BitMaskAttribute(typeof(Hint))]
	public Hint m_startHint = Hint.None;
}
