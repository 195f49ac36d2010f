/*
 * Spawns and sets up every racer's ship at race start. InitialiseRace takes the competitor list
 * from PersistentData when a tournament or front-end selection supplied one. For each competitor
 * it picks a ship and roster entry, applies a physics preset, and scales AI thrust by grid order
 * and front-end aggression. It then textures the livery meshes and records the ship's colliders in
 * the caller's collections. It needs FrontEndController.m_competitorDefaults to be filled, and
 * reads it itself when the scene runs without the front end.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaceConfigurer : MonoBehaviour 
{
	/// <summary>
	/// Apart from RANDOM, each value is used directly as an index into
	/// FrontEndController.m_competitorDefaults, so the order must match that list.
	/// </summary>
	public enum CompetitorName
	{
		RANDOM = 0,
		Devastator,
		Anhialator,
		Aligator,
		Buffy,
		Mike,
		UncleBob,
		BamBam,
		Spike,
		Flossy,
		Hammer,
		Klaw,
		Lightning,
		Thunder,
		FireRain
	};
	
	/// <summary>
	/// ForceLivery values map to texture index value minus one, so ForceLivery0 loads livery 00;
	/// Default uses the roster entry's own livery.
	/// </summary>
	public enum CompetitorLivery
	{
		Default = 0,
		ForceLivery0,
		ForceLivery1,
		ForceLivery2,
		ForceLivery3,
		ForceLivery4,
		ForceLivery5
	};
	
	[System.Serializable]
	public class ConfigCompetitor
	{
		public CompetitorName	m_name;
		public GameObject		m_ship;			
		public CompetitorLivery	m_livery;		
		/// <summary>
		/// Physics preset name; an empty string falls through to the "SampleDrifty" default unless
		/// the front end forces a preset.
		/// </summary>
		public string			m_physics;		
		public bool				m_isPlayer;
	};

	public ConfigCompetitor[] m_competitors;

    #region Init data

    private void InitDataIfNotRunFromFrontend()
    {		
        // Must run before InitialiseRace reads m_competitorDefaults, which would otherwise be null
        // when the scene is started directly.
        if (FrontEndController.m_competitorDefaults == null)
        {
            FrontEndController.ReadCompetitors();
        }
    }

    #endregion

    /// <summary>
    /// Both collections are appended to, not cleared, so the caller owns them and may pass lists
    /// already holding other entries.
    /// </summary>
    public void InitialiseRace( ref Dictionary<Collider, WipeoutPhysics> colliderToShip, ref List<Collider> triggers )
    {
        if ( TournamentController.m_isInTournament || ((PersistentData.m_competitors != null) && (PersistentData.m_competitors.Length > 0)) )
        {   
            m_competitors = PersistentData.m_competitors;
        }
		
		// When running this config outside the frontend
        InitDataIfNotRunFromFrontend();

		// Integer Random.Range excludes the upper bound, so the start is in 1..Count-1 and index
		// 0, the RANDOM slot, is never drawn.
		int startCompetitor = UnityEngine.Random.Range(1, FrontEndController.m_competitorDefaults.Count);
		int aiOrderCount = 1;

		for (int i = 0; i < m_competitors.Length; i++)
		{		
			FrontEndController.CompetitorData competitorToSpawn = null;
			GameObject shipObject = null;
			string shipType = string.Empty;
			
			// Load the correct ship
			if (m_competitors[i].m_isPlayer && (PersistentData.m_vehicleShell != UnlockDB.UnlockableID.None) )
			{
				shipObject = FrontEndController.LoadGameObjectResource("VEHICLES/Physics/" + PersistentData.m_vehicleShell);
				shipType = PersistentData.m_vehicleShell.ToString();
			}
			else
			{
				// Generating random racer
				if (m_competitors[i].m_name == CompetitorName.RANDOM)
				{
					competitorToSpawn = FrontEndController.m_competitorDefaults[startCompetitor];
					// Random racers walk the roster in order, wrapping past the end and skipping
					// index 0; with Count 4 and start 3 they get 3, 1, 2, 3 and so on, so repeats
					// only begin after every entry has been used.
					startCompetitor = (startCompetitor + 1) % FrontEndController.m_competitorDefaults.Count;
					if (startCompetitor == 0)
                    {
						startCompetitor++;
                    }
				}
				else
					competitorToSpawn = FrontEndController.m_competitorDefaults[(int)m_competitors[i].m_name];
				
				// A prefab set in the inspector overrides the roster's vehicle shell, and its name
				// also picks the livery texture set.
				if (m_competitors[i].m_ship != null)
				{
					shipObject = (GameObject)Instantiate(m_competitors[i].m_ship);
					shipType = m_competitors[i].m_ship.name;
				}
				else
				{
					shipObject = FrontEndController.LoadGameObjectResource("VEHICLES/Physics/" + competitorToSpawn.m_vehicleShell);
					shipType = competitorToSpawn.m_vehicleShell;
				}			
			}

			WipeoutPhysics shipPhysics = shipObject.GetComponent<WipeoutPhysics>();
			RacerData racerData = shipObject.GetComponent<RacerData>();
			
			racerData.m_isAIControlled = !m_competitors[i].m_isPlayer;
			racerData.m_isPlayer = m_competitors[i].m_isPlayer;			
			// Start positions follow array order, beginning at 1.
			racerData.m_startPosition = i + 1;
			if (racerData.m_isPlayer)
			{
				racerData.m_racerName = PersistentData.GetPlayerPrefs_PlayerName();
			}
			else
			{
				// competitorToSpawn is only null on the player path, and this branch is only
				// reached for non-players.
				racerData.m_racerName = competitorToSpawn.m_name;
			}
		
			// Assign preset physics
            if ( PersistentData.m_vehiclePhysics != null )
            {
                // If the front-end asked for a preset this is always used
                shipPhysics.ApplyPreset( PersistentData.m_vehiclePhysics );
            }
			else if (m_competitors[i].m_physics != string.Empty)
			{
				shipPhysics.ApplyPreset(m_competitors[i].m_physics);
			}
			else
			{
				shipPhysics.ApplyPreset("SampleDrifty");
			}

			// Stores the preset's turn speed before the AI branch below overwrites m_maxTurnSpeed,
			// so this line must stay ahead of it.
			shipPhysics.m_baseMaxTurnSpeed = shipPhysics.m_maxTurnSpeed;
			shipPhysics.m_aiMaxTurnSpeed = 10f;

			// For AI vehicles, Configure the AI properties
			if (racerData.m_isAIControlled)
			{
				// Keeps the preset's thrust before it is replaced by the order-scaled value.
				shipPhysics.m_maxForwardThrustForAI = shipPhysics.m_maxForwardThrust;
				shipPhysics.m_maxForwardThrustBaseValue = shipPhysics.m_maxForwardThrust = GetInitialSpeedForCompetitor(aiOrderCount, m_competitors.Length, shipPhysics.m_maxForwardThrust, PersistentData.m_frontEndAIAggression);
				shipPhysics.m_maxTurnSpeed = shipPhysics.m_aiMaxTurnSpeed;
				aiOrderCount++;
			}
			
			// Only renderers whose lowercase object name contains "hovercar_" plus "_lod",
			// "airbrake_" or "livery_" get retextured, in both branches below. Reading .material
			// gives each renderer its own material instance, so ships do not share textures.
			MeshRenderer[] models = shipObject.GetComponentsInChildren<MeshRenderer>();
			
			// Assign livery
            if (racerData.m_isPlayer)
            {
                if (PersistentData.m_vehicleLivery != null)
                {
                    foreach (MeshRenderer model in models)
                    {
                        string n = model.gameObject.name.ToLower();
                        if ( n.Contains("hovercar_") )
                        {                    
                            if ( n.Contains("_lod") || n.Contains("airbrake_") || n.Contains("livery_") )
                            {
                                model.material.SetTexture("_MainTex", PersistentData.m_vehicleLivery);
                            }
                        }
                    }
                }
            }
            else
            {
				int index = 0;
				if (m_competitors[i].m_livery == CompetitorLivery.Default)
				{
					index = competitorToSpawn.m_vehicleLivery;
				}
				else
				{
					index = (int)m_competitors[i].m_livery - 1;
				}

			    // The index is written as two digits, so index 3 on ship type T loads
			    // "VEHICLES/TDiffuse_Liv03".
			    Texture livTex = FrontEndController.LoadTextureResource("VEHICLES/" + shipType + "Diffuse_Liv" + index.ToString("00"));
                foreach (MeshRenderer model in models)
                {
                    string n = model.gameObject.name.ToLower();
                    if ( n.Contains("hovercar_") )
                    {                    
                        if ( n.Contains("_lod") || n.Contains("airbrake_") || n.Contains("livery_") )
                        {
                            model.material.SetTexture("_MainTex", livTex);
                        }
                    }
                }
            }
			
			Collider[] shipColliders = shipObject.GetComponentsInChildren<Collider>();
			foreach (Collider col in shipColliders)
			{
                if (col.isTrigger == false)
                {
				    // Only solid colliders map back to the ship's physics; trigger colliders are
				    // kept separately.
				    colliderToShip.Add(col, shipPhysics);
                }
                else
                {
                    triggers.Add(col);
                }

                // Every pair of colliders on the same ship, including each with itself, is set to
                // ignore collisions, so a ship never collides with its own parts.
                foreach (Collider neighbourCol in shipColliders)
                {
                    Physics.IgnoreCollision(col, neighbourCol);
                }
			}
			// Called last, after preset, AI values and colliders are all in place.
			shipPhysics.Initialise();
		}
    }

	// Generates a speed for the competitor from their order in the race and the difficulty.
	private float GetInitialSpeedForCompetitor(int ai, int numCompetitors, float maxForwardThrust, float difficulty)
	{
		// The "min" factors are larger than the "max" ones, so lower ai values get more thrust and
		// the speed falls as ai rises.
		float easyMin = maxForwardThrust * 1.2f;
		float easyMax = maxForwardThrust * 0.8f;

		float hardMin = maxForwardThrust * 1.7f;
		float hardMax = maxForwardThrust * 1.1f;

		// Go between "easy" and "hard" using the difficulty control, then between min and max speed.
		float minSpeed = Mathf.Lerp(easyMin, hardMin, difficulty);
		float maxSpeed = Mathf.Lerp(easyMax, hardMax, difficulty);

		// With thrust 100 and difficulty 0.5, min is 145 and max is 95; for ai 1 of 5 competitors
		// t is 0.25, giving 132.5. Mathf.Lerp clamps t to 0..1.
		return Mathf.Lerp(minSpeed, maxSpeed, (float)ai / (numCompetitors - 1.0f));
	}
}
