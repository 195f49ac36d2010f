/*
 * Colours every descendant renderer tagged CompletionGroupTag with the hidden, locked or unlocked
 * group material from ProgressionGlobalData. The renderer list is gathered once, and each lock or
 * hide change repaints it. CompletionEvent reads IsLocked to lock its own marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class CompletionGroup : MonoBehaviour {
	[SerializeField]
	private bool m_isLocked = false;
	[SerializeField]
	private bool m_isHidden = false;

	public string[] m_unlocks;
	public int m_numStarsToUnlock = 0;

	public bool IsLocked
	{
		get { return m_isLocked; }
		set
		{
			m_isLocked = value;
			UpdateAppearance();
		}
	}
	
	public bool IsHidden
	{
		get {return m_isHidden; }
		set
		{
			m_isHidden = value;
			UpdateAppearance();
		}
	}

	public void SetLockedAndHidden(bool locked, bool hidden)
	{
		m_isLocked = locked;
		m_isHidden = hidden;
		UpdateAppearance();
	}
	
	public enum UnlockType
	{
		Track,
		Livery,
		Vehicle,
		Modification,
		Engine,
		Weapon
	};
	
	public enum UnlockBy
	{
		Credits,
		Awards
	};
	
	public class Unlockable
	{
		UnlockType m_unlockType;
		UnlockBy m_unlockBy;
		bool m_unlocked;
		
		float m_credits;
		int m_awards;
	};
	
	
	List<MeshRenderer> m_meshRenderers;
	
	/// <summary>
	/// Walks all descendants depth-first, leaving out parent itself, and adds the T component of
	/// each transform whose tag matches.
	/// </summary>
	public List<T> FindComponentsInChildWithTagRecursive<T>(GameObject parent, string tag) where T : Component
	{
	 	List<T> l = new List<T>();
		foreach (Transform t in parent.transform)
		{
	 		if(t.tag == tag)
	         {
	             l.Add(t.GetComponent<T>());
	         }
	         List<T> childPTs = this.FindComponentsInChildWithTagRecursive<T>(t.gameObject, tag);
			l.AddRange(childPTs);	     
		}
		return l;	
	}
	
	void Awake()
	{
		GetMeshRenderers();
	}

	/// <summary>
	/// The list is cached after the first search, so renderers added or retagged later are not
	/// picked up.
	/// </summary>
	void GetMeshRenderers()
	{
		if (m_meshRenderers == null)
			m_meshRenderers = FindComponentsInChildWithTagRecursive<MeshRenderer>(gameObject, "CompletionGroupTag");
	}

	/// <summary>
	/// Assigns sharedMaterial, which swaps the material reference rather than editing a copy.
	/// Hidden takes precedence over locked.
	/// </summary>
	public void UpdateAppearance()
	{
		ProgressionGlobalData instance = ProgressionGlobalData.GetInstance();

		GetMeshRenderers();
		foreach (MeshRenderer m in m_meshRenderers)
		{
			if(m_isHidden)
			{
				m.sharedMaterial = instance.m_completionGroupHidden;
			}
			else if (m_isLocked)
			{
				m.sharedMaterial = instance.m_completionGroupLocked;
			}
			else
			{
				m.sharedMaterial = instance.m_completionGroupUnlocked;
			}	
		}
	}
}
