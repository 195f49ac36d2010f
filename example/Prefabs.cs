// The prefabs the game loads by resource path or the level's WeaponManager instantiates, built in code as the
// Unity editor's prefab assets would hold them: the race ships, the front-end display ships and the weapons.
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static class Prefabs
	{
		/// <summary>
		/// Each entry is a name prefix, trailing underscore included. "HoverCar_A_" gives the
		/// resource paths "VEHICLES/Physics/HoverCar_A_" and "VEHICLES/HoverCar_A_PREFAB", and the
		/// body mesh "HoverCar_A_LOD0".
		/// </summary>
		public static readonly string[] Shells = { "HoverCar_A_", "HoverCar_B_", "HoverCar_Speed_" };

		// Registers "VEHICLES/Physics/<shell>" and "VEHICLES/<shell>PREFAB" for every shell.
		public static void RegisterAll()
		{
			foreach (string shell in Shells)
			{
				string s = shell;
				// BuildPrefab raises the prefab depth while the builder runs, so these objects
				// count as assets. They are kept out of the scene lists and get no Awake or
				// OnEnable until they are instantiated.
				EngineHost.RegisterPrefab("VEHICLES/Physics/" + s, EngineHost.BuildPrefab(() => RaceShip(s)));
				EngineHost.RegisterPrefab("VEHICLES/" + s + "PREFAB", EngineHost.BuildPrefab(() => DisplayShip(s)));
			}
		}

		// Ship body: about 2 m wide, 4 m long; the root hovers about 1 m over the track, engine points at the corners.
		const float HalfWidth = 1.0f;
		/// <summary>
		/// Derived positions: the stabilisers sit 1.5 m fore and aft (0.75 × 2), the nose at 2 m
		/// and the gun mounts at 2.2 m.
		/// </summary>
		const float HalfLength = 2.0f;

		// The body renderers whose names take the livery (hovercar_ + _lod / airbrake_).
		static void Body(string shell, Transform root, out GameObject leftPivot, out GameObject rightPivot)
		{
			MeshChild(shell + "LOD0", root, shell + "Body");
			// The pivots sit at the rear corners, 0.2 m up, so each airbrake mesh below hangs from
			// its own pivot.
			leftPivot = Local(Go("LeftAirBrakePivot", root), new Vector3(-HalfWidth, 0.2f, -HalfLength));
			rightPivot = Local(Go("RightAirBrakePivot", root), new Vector3(HalfWidth, 0.2f, -HalfLength));
			MeshChild(shell + "AirBrake_L", leftPivot.transform, shell + "Body");
			MeshChild(shell + "AirBrake_R", rightPivot.transform, shell + "Body");
		}

		/// <summary>
		/// The body only, with no engines, physics or audio; the airbrake pivots are not used here.
		/// </summary>
		public static GameObject DisplayShip(string shell)
		{
			GameObject root = Go(shell + "PREFAB");
			GameObject l, r;
			Body(shell, root.transform, out l, out r);
			return root;
		}

		public static GameObject RaceShip(string shell)
		{
			GameObject root = Go(shell);
			Transform t = root.transform;

			GameObject leftPivot, rightPivot;
			Body(shell, t, out leftPivot, out rightPivot);
			GameObject canopy = MeshChild("Canopy", t, shell + "Canopy").gameObject;
			Local(canopy, new Vector3(0f, 0.4f, 0.5f));

			// Engines. Stabilisers push along their up (the ship's up) and ray-cast along their down.
			Local(Go("Engine_Stable_FL", t), new Vector3(-HalfWidth, 0f, HalfLength * 0.75f));
			// The four stabilisers sit at ±1 m across and ±1.5 m along, one at each corner.
			Local(Go("Engine_Stable_FR", t), new Vector3(HalfWidth, 0f, HalfLength * 0.75f));
			Local(Go("Engine_Stable_RL", t), new Vector3(-HalfWidth, 0f, -HalfLength * 0.75f));
			Local(Go("Engine_Stable_RR", t), new Vector3(HalfWidth, 0f, -HalfLength * 0.75f));
			// Thrust pushes along its up: up turned to the ship's forward.
			Local(Go("Engine_Thrust", t), new Vector3(0f, 0f, -HalfLength), Quaternion.Euler(90f, 0f, 0f));
			// Steer pushes along its down times the steer force (positive = yaw right): down turned to the ship's right, at the nose.
			Local(Go("Engine_Steer", t), new Vector3(0f, 0f, HalfLength), Quaternion.Euler(0f, 0f, 90f));
			// Brakes push along their up: up turned backwards, one each side.
			Local(Go("Engine_Brake_L", t), new Vector3(-HalfWidth, 0f, 0f), Quaternion.Euler(-90f, 0f, 0f));
			Local(Go("Engine_Brake_R", t), new Vector3(HalfWidth, 0f, 0f), Quaternion.Euler(-90f, 0f, 0f));
			Local(Go("NoseNode", t), new Vector3(0f, 0f, HalfLength));
			Local(Go("CameraTrackingNode", t), new Vector3(0f, 0.5f, 0f));

			// Weapon points.
			Mount("WeaponPoint_Gun_L", t, WeaponMount.Type.Gun, new Vector3(-0.8f, 0f, HalfLength + 0.2f), Quaternion.identity);
			Mount("WeaponPoint_Gun_R", t, WeaponMount.Type.Gun, new Vector3(0.8f, 0f, HalfLength + 0.2f), Quaternion.identity);
			Mount("WeaponPoint_Missile", t, WeaponMount.Type.Missile, new Vector3(0f, 0.3f, HalfLength + 0.2f), Quaternion.identity);
			// Turned 180° so the mine mount's forward points behind the ship, 0.5 m past the tail.
			Mount("WeaponPoint_Mine", t, WeaponMount.Type.Mine, new Vector3(0f, 0f, -HalfLength - 0.5f), Quaternion.Euler(0f, 180f, 0f));

			// The fly-by zone: a trigger sphere round the ship that plays a passing weapon's fly-by clip.
			GameObject flyby = Go("WeaponFlyBy", t);
			SphereCollider flybyZone = flyby.AddComponent<SphereCollider>();
			// A trigger, so passing weapons overlap it rather than bounce off it; the 5 m radius
			// reaches well past the 2 × 4 m body.
			flybyZone.isTrigger = true;
			flybyZone.radius = 5f;
			WeaponFlyBy flybyCmp = flyby.AddComponent<WeaponFlyBy>();
			flybyCmp.m_audioSource = flyby.GetComponent<AudioSource>();
			flybyCmp.m_thisCollider = flybyZone;

			Go<ReflectionProbe>("ReflectionProbe", t);

			// Extra cameras RacerData cycles through (the follow camera is appended by the game).
			GameObject cockpit = Local(Go("Camera_Cockpit", t), new Vector3(0f, 0.6f, 0.8f));
			cockpit.AddComponent<VehicleCameraParams>();
			GameObject nose = Local(Go("Camera_Nose", t), new Vector3(0f, 0.3f, HalfLength + 0.1f));
			nose.AddComponent<VehicleCameraParams>();

			// Effects.
			GameObject boost = Local(Go("SpeedBoostFlare", t), new Vector3(0f, 0f, -HalfLength - 0.3f));
			EffectTimer boostTimer = boost.AddComponent<EffectTimer>();
			// Deactivated after the EffectTimer is added, so the flare starts hidden.
			boost.SetActive(false);
			ParticleSystem jet = Local(Go("EngineJet", t), new Vector3(0f, 0f, -HalfLength)).AddComponent<ParticleSystem>();
			// Euler(90, 0, 0) turns the projector's forward to point down, and it sits 2 m up so
			// it projects onto the track under the ship.
			Projector shadow = Local(Go("Shadow", t), new Vector3(0f, 2f, 0f), Quaternion.Euler(90f, 0f, 0f)).AddComponent<Projector>();
			LODProjector shadowLod = shadow.gameObject.AddComponent<LODProjector>();
			// The raycast glow under the engine (the debug menu switches it on instead of the projector): looks down.
			EngineGlowRaycaster glow = Local(Go("EngineGlow", t), new Vector3(0f, 0f, -HalfLength), Quaternion.Euler(90f, 0f, 0f)).AddComponent<EngineGlowRaycaster>();
			glow.m_quad = MeshChild("EngineGlowQuad", glow.transform, "EngineGlow").gameObject;
			GameObject replayGroup = Go("ReplayCameraGroup", t);

			// Audio: engine synth on the root (its AudioSource feeds OnAudioFilterRead), clip player and scrape synth on children.
			root.AddComponent<AudioSource>();
			EngineSynth synth = root.AddComponent<EngineSynth>();
			synth.m_oscillator = EngineOscillators();
			RapidClipPlayer clipPlayer = Go<RapidClipPlayer>("ClipPlayer", t);
			GameObject scrapeGo = Go("Scrape", t);
			AudioSource scrapeSource = scrapeGo.AddComponent<AudioSource>();
			// Looped at zero volume, so the scrape is silent until its volume is raised.
			scrapeSource.clip = Clip("Scrape", 0.5f, 1500f, 0.1f);
			scrapeSource.loop = true;
			scrapeSource.volume = 0f;
			ScrapeSynth scrape = scrapeGo.AddComponent<ScrapeSynth>();
			scrape.m_audioSource = scrapeSource;
			scrape.m_responsiveness = 0.9f;

			// Physics body and collider.
			root.AddComponent<Rigidbody>();
			// The box matches the body, 2 × 0.5 × 4 m, centred on the root.
			Box(root, Vector3.zero, new Vector3(2f * HalfWidth, 0.5f, 2f * HalfLength), PhysMat("Ship"));

			RacerData racer = root.AddComponent<RacerData>();
			// Cockpit first, then nose; the follow camera goes after these.
			racer.m_cameras.Add(cockpit);
			racer.m_cameras.Add(nose);

			WipeoutPhysics physics = root.AddComponent<WipeoutPhysics>();
			physics.m_speedBoostEffects = new EffectTimer[] { boostTimer };
			physics.m_engineJetParticleSystems = new ParticleSystem[] { jet };
			physics.m_projectorBasedShadows = new Projector[] { shadow };
			physics.m_raycastBasedShadows = new EngineGlowRaycaster[] { glow };
			// This has to come after WipeoutPhysics is added, since the projector's LOD refers
			// back to it.
			shadowLod.m_parentController = physics;
			physics.m_cameraEffectedRenderers = new GameObject[] { canopy };
			physics.m_replayCameraGroup = replayGroup;
			physics.m_clipPlayer = clipPlayer;
			physics.m_scrapeSynth = scrape;
			physics.m_shipVsShipCrash = Clip("ShipVsShipCrash", 0.4f, 90f, 0.5f);
			physics.m_shipVsTrackCrash = Clip("ShipVsTrackCrash", 0.3f, 70f, 0.5f);
			physics.m_shipVsWallCrash = Clip("ShipVsWallCrash", 0.4f, 120f, 0.5f);
			physics.m_emitNormalHigh = new Color(0.6f, 0.8f, 1f, 1f);
			physics.m_emitNormalLow = new Color(0.2f, 0.3f, 0.5f, 1f);
			physics.m_emitTurbo = new Color(1f, 0.6f, 0.1f, 1f);
			physics.m_emitHitWeapon = new Color(1f, 0.1f, 0.1f, 1f);
			physics.m_emitHitWall = new Color(1f, 1f, 1f, 1f);
			return root;
		}

		/// <summary>
		/// Every mount gets its own MuzzleFlash child with its own EffectTimer, inactive until the
		/// mount fires.
		/// </summary>
		static void Mount(string name, Transform parent, WeaponMount.Type type, Vector3 pos, Quaternion rot)
		{
			WeaponMount m = Local(Go(name, parent), pos, rot).AddComponent<WeaponMount>();
			m.m_type = type;
			// The muzzle flash shown when the mount fires.
			GameObject flash = Go("MuzzleFlash", m.transform);
			m.m_triggerable = new EffectTimer[] { flash.AddComponent<EffectTimer>() };
			flash.SetActive(false);
		}

		static AnimationCurve Curve(float t0, float v0, float t1, float v1)
		{
			return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
		}

		// One oscillator of each wave type EngineSynth plays; the SAMPLE one plays a mono clip made in code.
		static EngineSynth.Oscillator[] EngineOscillators()
		{
			// There is one oscillator per enum value. A wave type added to the enum gets an
			// oscillator here too, and falls to the default case unless it is listed below.
			EngineSynth.Oscillator.WaveType[] types = (EngineSynth.Oscillator.WaveType[])System.Enum.GetValues(typeof(EngineSynth.Oscillator.WaveType));
			EngineSynth.Oscillator[] oscs = new EngineSynth.Oscillator[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				EngineSynth.Oscillator o = new EngineSynth.Oscillator();
				o.m_name = types[i].ToString();
				o.m_waveType = types[i];
				// Each oscillator mixes at 0.1, whatever its wave type.
				o.m_mix = 0.1f;
				o.m_harmonicNoiseSpectrum = Curve(0f, 1f, 2000f, 0f);
				switch (types[i])
				{
					case EngineSynth.Oscillator.WaveType.SAMPLE:
						o.m_sample = Clip("EngineHum", 1f, 110f, 0.5f);
						o.m_drivenBy = EngineSynth.Oscillator.KeyParameter.THRUST;
						o.m_frequency = 1f;
						// Thrust 0 gives amplitude 0.3 and full thrust gives 1, so the hum never
						// goes silent.
						o.m_amplitudeEnvelope = Curve(0f, 0.3f, 1f, 1f);
						o.m_frequencyEnvelope = Curve(0f, 0f, 1f, 1f);
						break;
					case EngineSynth.Oscillator.WaveType.WHITENOISE:
					case EngineSynth.Oscillator.WaveType.HARMONICNOISE:
						o.m_drivenBy = EngineSynth.Oscillator.KeyParameter.SPEED;
						o.m_frequency = 1f;
						// From silence at speed 0 up to amplitude 0.5 at speed 150.
						o.m_amplitudeEnvelope = Curve(0f, 0f, 150f, 0.5f);
						o.m_frequencyEnvelope = Curve(0f, 0f, 150f, 0f);
						break;
					default:
						o.m_drivenBy = EngineSynth.Oscillator.KeyParameter.SPEED;
						// i counts every enum entry, including SAMPLE and the noise types. Index 0
						// gives 60 Hz and index 3 gives 150 Hz.
						o.m_frequency = 60f + 30f * i;
						o.m_amplitudeEnvelope = Curve(0f, 0.2f, 150f, 0.6f);
						// Over speeds 0 to 150 the envelope runs from 0 to 300.
						o.m_frequencyEnvelope = Curve(0f, 0f, 150f, 300f);
						break;
				}
				oscs[i] = o;
			}
			return oscs;
		}

		// ---------------- Weapons (WeaponManager's prefabs) ----------------

		static GameObject Projectile<T>(string name, float radius, float startSpeed, float zOffset, string fireClip) where T : BaseWeapon
		{
			GameObject go = Go(name);
			// Light beside a ship (mass 1): what a hit does to a ship is the weapon's own rule (BaseWeapon.Explode), not a push.
			go.AddComponent<Rigidbody>().mass = 0.001f;
			SphereCollider c = go.AddComponent<SphereCollider>();
			c.radius = radius;
			T w = go.AddComponent<T>();
			w.m_weaponStartSpeed = startSpeed;
			w.m_fireZOffset = zOffset;
			// A null fireClip leaves the weapon with no fire clip; the mine and the missile both
			// pass a name.
			w.m_weaponFireClip = fireClip != null ? Clip(fireClip, 0.1f, 800f, 0.3f) : null;
			// The fly-by clip is named after the weapon, e.g. "BulletFlyby", and a weapon always
			// has one.
			w.m_flybyClip = Clip(name + "Flyby", 0.2f, 400f, 0.2f);
			return go;
		}

		public static GameObject Bullet() { return Projectile<Bullet>("Bullet", 0.15f, 200f, 0.5f, "BulletFire"); }
		/// <summary>
		/// Same Bullet behaviour as the plain shell, but a larger sphere (0.25 m) and a slower
		/// start (150 against 200).
		/// </summary>
		public static GameObject HeavyBullet() { return Projectile<Bullet>("HeavyBullet", 0.25f, 150f, 0.5f, "HeavyBulletFire"); }
		// A slim missile (its light body turns quickly to the target) that leaves the mount a little faster than the
		// ship; its air drag lets its thrust carry it well past a racing ship's top speed and bends its flight to its
		// nose, and its angular drag keeps the nose from swinging past the target. Its thrust and turn scale with its
		// mass, which is heavier than a shell's and still light beside a ship.
		public static GameObject Missile()
		{
			GameObject go = Projectile<Missile>("Missile", 0.15f, 30f, 1f, "MissileFire");
			// 1/64 = 0.015625, about 16 times a shell's 0.001.
			go.GetComponent<Rigidbody>().mass = 1f / 64f;
			go.GetComponent<Rigidbody>().drag = 1.5f;
			go.GetComponent<Rigidbody>().angularDrag = 3f;
			return go;
		}
		/// <summary>
		/// A start speed of 0 and no offset, so the mine drops at its mount rather than being fired
		/// forward.
		/// </summary>
		public static GameObject Mine() { return Projectile<Mine>("Mine", 0.5f, 0f, 0f, "MineDrop"); }

		public static GameObject Trail(string name)
		{
			GameObject go = Go(name);
			go.AddComponent<ParticleSystem>();
			go.AddComponent<WeaponTrail>();
			return go;
		}

		// A short-lived effect: particles that run for their duration, then the effect returns to its cache.
		public static GameObject Hit(string name)
		{
			GameObject go = Go(name);
			go.AddComponent<ParticleSystem>();
			go.AddComponent<HitEffect>();
			return go;
		}
	}
}
