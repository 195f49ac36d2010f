/*
 * Holds the setup and the player's records for one event, and draws its marker. UpdateAppearance
 * picks the marker's material, icon sprite and star visibility from the hidden flag, this event's
 * lock, the parent CompletionGroup's lock and the purchase state in UnlockDB. It takes those
 * materials from the ProgressionGlobalData instance. The IsLocked and IsHidden setters and
 * SetLockedAndHidden each end in UpdateAppearance. RebuildLinks draws a flat strip from this
 * marker towards each event in m_nextEvent, and SetStars colours the three stars from a bit mask.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CompletionEvent : MonoBehaviour {

	/// <summary>
	/// Target times for one shell. Each getter blends the easy and hard time by difficulty, which
	/// Mathf.Lerp clamps to 0..1; with the defaults, difficulty 0.5 gives a 1st place time of
	/// Lerp(90, 85, 0.5) = 87.5.
	/// </summary>
	[System.Serializable]
	public class Difficulty
	{
		public UnlockDB.UnlockableID m_shellId;
		public float m_raceTimeEasy1stPlace = 90;
		public float m_raceTimeEasy2ndPlace = 93;
		public float m_raceTimeEasy3rdPlace = 96;

		public float m_raceTimeHard1stPlace = 85;
		public float m_raceTimeHard2ndPlace = 87;
		public float m_raceTimeHard3rdPlace = 89;

		public float Get1stPlaceTime(float difficulty)
		{
			return Mathf.Lerp(m_raceTimeEasy1stPlace, m_raceTimeHard1stPlace, difficulty);
		}
		public float Get2ndPlaceTime(float difficulty)
		{
			return Mathf.Lerp(m_raceTimeEasy2ndPlace, m_raceTimeHard2ndPlace, difficulty);
		}
		public float Get3rdPlaceTime(float difficulty)
		{
			return Mathf.Lerp(m_raceTimeEasy3rdPlace, m_raceTimeHard3rdPlace, difficulty);
		}
	};
	[System.Serializable]
	public class UnlockData
	{
		public UnlockDB.UnlockableID m_unlocks;
		public int m_numStarsNeeded;
	};
	
	[System.Serializable]
	public class AwardCondition
	{
		[SerializeField]
		public string m_editor;
		[SerializeField]
		public string m_description;
		[SerializeField]
		public byte[] m_compiled;
	};
	
	[SerializeField]
	private bool m_isLocked = false;
	[SerializeField]
	private bool m_isHidden = false;

	/// <summary>
	/// Setting either property redraws the marker at once; writing the backing fields directly does
	/// not.
	/// </summary>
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

	public bool IsPurchased
	{
		get { return UnlockDB.IsPurchased(m_inAppPurchaseID); }
	}

	/// <summary>
	/// Sets both flags before a single redraw, instead of redrawing twice through the setters.
	/// </summary>
	public void SetLockedAndHidden(bool locked, bool hidden)
	{
		m_isLocked = locked;
		m_isHidden = hidden;
		UpdateAppearance();
	}

	/// <summary>
	/// Unity stores enum fields by number, so inserting or reordering entries changes what saved
	/// m_gameMode values mean.
	/// </summary>
	public enum GameMode
	{
		DEPRECATED_00,
		RACE,
		TIME_TRIAL,
		COMBAT_RACE,
		TARGET_PRACTICE,
		MAX,
	}

	[SerializeField]
	private UnlockDB.InAppPurchaseID m_inAppPurchaseID;

	public UnlockDB.UnlockableID m_trackName;
	public bool m_isTutorial;
	public GameMode m_gameMode;
	public string m_gameSubName;
	public UnlockDB.UnlockableID m_vehicleClass;
	public float m_aiDifficulty;
	[SerializeField]
	public Difficulty[] m_timeDifficulty;
	public RaceConfigurer.ConfigCompetitor[] m_competitors;
	public int m_numLaps = 3;
	public string m_descriptionParagraph1;
	public Sprite m_trackOutline;
	public Sprite m_trackThumbnail;
	public WeaponManager.WeaponType m_forcedWeapon;
	public bool m_trackForwardDirection = true;
	public bool m_weaponSelectAvailable = true;
	public int m_userNumPlayed = 0;
	public int m_userBestPosition = 255;
	public int m_userBestWeaponPadsHit = 0;
	public int m_userBestSpeedUpPadsHit = 0;
	public int m_userBestTargetsDamaged = 0;
	public float m_userBestRaceTime = float.PositiveInfinity;
	public float m_userBestLapTime = float.PositiveInfinity;
	public UnlockData[] m_unlocks;
	[SerializeField]
	public AwardCondition[] m_starAwardConditions;

	[SerializeField]
	public List<CompletionEvent> m_nextEvent;
	private MeshRenderer m_meshRenderer = null;

	public int m_level;
	public string m_guid;
	public MeshRenderer m_star1 = null;
	public MeshRenderer m_star2 = null;
	public MeshRenderer m_star3 = null;
	public MeshRenderer m_icon = null;
	public MeshRenderer m_locked = null;
	public Sprite m_icon_padlock = null;
	public Sprite m_icon_race = null;
	public Sprite m_icon_timetrial = null;
	public Sprite m_icon_money = null;
	public Sprite m_icon_raceweapons = null;
	public Sprite m_icon_manouver = null;
	public Sprite m_icon_target = null;
	public Sprite m_icon_lockedNeedsPurchase = null;
	public Texture2D m_icon_textureAtlas = null;


	public enum ByteCodes
	{
		Pop2_OR_Push1,
		Pop2_XOR_Push1,
		Pop2_AND_Push1,
		Pop2_Cmp_GT_Push1,
		Pop2_Cmp_GTE_Push1,
		Pop2_Cmp_LT_Push1,
		Pop2_Cmp_LTE_Push1,
		Pop2_Cmp_EQ_Push1,
		PushInteger,
		PushBestLapTime,
		PushBestRaceTime,
		PushBestRacePosition,
		PushMaxWeaponPadsHit,
		PushMaxSpeedupPadsHit,
		PushMaxTargetsDamaged
	};

	private void Awake()
	{
		// If we do not have the parent group reference, find it!
		// Do it it Awake, in case the middle of construction this GameObject is moved outside
		// the parent's hierarchy.
		GetCompletionGroup();
		// Runs after the lookup above because UpdateAppearance reads m_parentGroup directly;
		// without it a locked group would not lock this marker.
		UpdateAppearance();
	}

	CompletionGroup m_parentGroup = null;
	
	/// <summary>
	/// Searches only the direct parent. A found group is cached for good, while a miss is searched
	/// again on every call.
	/// </summary>
	public CompletionGroup GetCompletionGroup()
	{
		if (m_parentGroup == null && transform.parent != null)
			m_parentGroup = transform.parent.gameObject.GetComponent<CompletionGroup>();
		return m_parentGroup;

	}
	/// <summary>
	/// Returns without change when no ProgressionGlobalData instance is registered. The hidden
	/// state wins over every lock state.
	/// </summary>
	public void UpdateAppearance()
	{
		ProgressionGlobalData instance = ProgressionGlobalData.GetInstance();
		if (instance == null)
			return;
		if (m_isHidden)
		{
			m_icon.material = instance.m_completionEventHidden;
			SetIcon(m_icon_money);

			m_star1.gameObject.SetActive(false);
			m_star2.gameObject.SetActive(false);
			m_star3.gameObject.SetActive(false);
		}
		else
		{
			bool isPurchased = UnlockDB.IsPurchased(m_inAppPurchaseID);

			// The marker counts as locked when this event is locked, its group is locked, or its
			// purchase is missing.
			if (m_isLocked || (m_parentGroup != null && m_parentGroup.IsLocked) || !isPurchased)
			{
				m_icon.material = instance.m_completionEventLocked;

				// Bit 1 is this event's lock and bit 2 a missing purchase, so locked and not
				// purchased gives 1 | 2 = 3. Case 0 means only the group is locked, and the icon
				// sprite is left as it was.
				int flags = 0;
				flags |= m_isLocked ? 1 : 0;
				flags |= isPurchased ? 0 : 2;
				switch(flags)
				{
				case 0:
					break;
					
				case 1:// Locked, purchased
					SetIcon(m_icon_padlock);
					break;
					
				case 2:// Not locked, not purchased
					{
						SetIcon(m_icon_money);
					}break;
					
				case 3:// locked, not purchased
					{
						SetIcon(m_icon_lockedNeedsPurchase);
					}break;
				}
				// Stars are hidden after SetIcon because SetIcon turns them back on for any
				// non-null sprite.
				m_star1.gameObject.SetActive(false);
				m_star2.gameObject.SetActive(false);
				m_star3.gameObject.SetActive(false);
			}
			else
			{
				m_icon.material = instance.m_completionEventUnlocked;
				if (m_isTutorial)
				{
					SetIcon(m_icon_manouver);
				} 
				else
				{
					// DEPRECATED_00 and MAX have no case, so the icon keeps whatever sprite it
					// already had.
					switch(m_gameMode)
					{
						case GameMode.RACE: 		SetIcon(m_icon_race); break;
						case GameMode.TIME_TRIAL: 	SetIcon(m_icon_timetrial); break;
						case GameMode.COMBAT_RACE:	SetIcon(m_icon_raceweapons); break;
						case GameMode.TARGET_PRACTICE:		SetIcon(m_icon_target); break;
					}
				}

				m_star1.gameObject.SetActive(true);
				m_star2.gameObject.SetActive(true);
				m_star3.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// A null sprite hides the icon and stars. Otherwise the sprite's pixel rectangle becomes a UV
	/// offset and scale within m_icon_textureAtlas: a 128x128 sprite at (256, 0) in a 1024x1024
	/// atlas gives offset (0.25, 0) and scale (0.125, 0.125). Reading Renderer.material gives this
	/// renderer its own material copy, so the shared material is not changed.
	/// </summary>
	void SetIcon(Sprite s)
	{
		if (s == null)
		{
			m_icon.gameObject.SetActive(false);
			m_star1.gameObject.SetActive(false);
			m_star2.gameObject.SetActive(false);
			m_star3.gameObject.SetActive(false);
		}
		else
		{
			m_icon.gameObject.SetActive(true);
			m_star1.gameObject.SetActive(true);
			m_star2.gameObject.SetActive(true);
			m_star3.gameObject.SetActive(true);
			
			
			m_icon.material.mainTexture = s.texture;
			m_icon.material.mainTextureOffset = new Vector2(s.textureRect.position.x / m_icon_textureAtlas.width,  s.textureRect.position.y / m_icon_textureAtlas.height);
			m_icon.material.mainTextureScale = new Vector2(s.textureRect.size.x / m_icon_textureAtlas.width, s.textureRect.size.y / m_icon_textureAtlas.height);
		}
	}
	
	/// <summary>
	/// Replaces every child EventLink quad with one new quad for each non-null entry of
	/// m_nextEvent.
	/// </summary>
	public void RebuildLinks()
	{
		// Destroy all child event links as we are going to create new ones
		EventLink[] el = gameObject.GetComponentsInChildren<EventLink>();
		foreach (EventLink e in el)
		{
			DestroyImmediate(e.gameObject);
		}
		//Remove null links
		for(var n = 0; n < m_nextEvent.Count; n ++)
		{
			if (m_nextEvent[n] == null)
			{
				m_nextEvent.RemoveAt(n);
				// Steps back so that the entry which shifted into index n is checked too.
				n --;
			}
		}
		foreach (CompletionEvent n in m_nextEvent)
		{
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
			go.name = "LinkedEvents";
			go.transform.position = (transform.position + n.transform.position) * 0.5f;
			// LookAt points the quad's Z axis at the target. The 90 degree turn about its right
			// axis then lays the quad flat, with its Y axis along the link.
			go.transform.LookAt(n.transform.position);
			go.transform.RotateAround(go.transform.position, go.transform.right, 90.0f);
			go.transform.position -= new Vector3(0f, 0.025f, 0f);
			// The link length is the gap less 0.3, so markers 2 units apart get a strip 1.7 long
			// and 0.05 wide.
			float s = (transform.position - n.transform.position).magnitude - 0.3f;
			go.transform.localScale = new Vector3(0.05f, s, 0.05f);
			go.AddComponent<EventLink>(); // Tag it
			// Parenting comes last because assigning Transform.parent keeps the world position and
			// rotation set above.
			go.transform.parent = transform; // Put it in the tree
		}
	}

	/// <summary>
	/// Bits 1, 2 and 4 select stars one to three; flags 5 lights the first and third stars.
	/// </summary>
	public void SetStars(int flags, Material on, Material off)
	{
		m_star1.material = (flags & 1) != 0 ? on : off;
		m_star2.material = (flags & 2) != 0 ? on : off;
		m_star3.material = (flags & 4) != 0 ? on : off;
	}
}
