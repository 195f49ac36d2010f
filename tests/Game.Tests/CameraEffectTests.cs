/*
 * Tests of cameras, visual effects and HUD displays, in two kinds. Some run a real quick race with
 * TestGame.StartQuickRace, Program.Step and Program.WaitUntil, and check what the level's own
 * components do frame by frame. Others start from TestGame.NewDataDir, build bare GameObjects with
 * the Build helpers, and advance time with Frames, which steps the engine at a fixed 1/30 s, so 30
 * frames is one second. Private or protected members are reached by reflection: an inspector field
 * of EffectTimer and a graphic's OnPopulateMesh. Static game state such as PersistentData,
 * EngineHost's touches and keys, and the process's current directory is shared between tests, so
 * each test sets what it reads before reading it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	// Cameras, visual effects and HUD displays: the level's cameras and lit objects through a race, the rest on
	// objects the tests build as the editor would.
	public class CameraEffectTests
	{
		/// <summary>
		/// Passes when the Euclidean distance between the two vectors is at most tol; the message
		/// names what is checked and shows both values.
		/// </summary>
		static void Near(Vector3 expected, Vector3 actual, float tol, string what = "")
		{
			Assert.True((expected - actual).magnitude <= tol, what + ": expected " + expected + ", got " + actual);
		}

		/// <summary>
		/// Compares only r, g and b as a vector, so alpha never takes part.
		/// </summary>
		static void Near(Color expected, Color actual, float tol, string what = "")
		{
			Near(new Vector3(expected.r, expected.g, expected.b), new Vector3(actual.r, actual.g, actual.b), tol, what);
		}

		/// <summary>
		/// Passes when the angle between the transform's forward and the direction to the target is
		/// within the given degrees.
		/// </summary>
		static void Aims(Transform t, Vector3 target, float degrees)
		{
			Assert.InRange(Vector3.Angle(t.forward, target - t.position), 0f, degrees);
		}

		/// <summary>
		/// Each step advances the engine by a fixed dt rather than real time, so frame counts turn
		/// directly into seconds: with the default, 15 frames are 0.5 s.
		/// </summary>
		static void Frames(int n, float dt = 1f / 30f)
		{
			for (int i = 0; i < n; i++)
				EngineHost.Step(dt);
		}

		/// <summary>
		/// Each renderer gets its own material named after the object, so no two renderers built
		/// here share a sharedMaterial.
		/// </summary>
		static MeshRenderer Renderer(string name, Transform parent = null)
		{
			GameObject go = Build.Go(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
			MeshRenderer r = go.GetComponent<MeshRenderer>();
			r.sharedMaterial = Build.Mat(name);
			return r;
		}

		// The inspector's "disable game object on completion" tick.
		static void SwitchOffAtEnd(EffectTimer t)
		{
			// The field is private, so it is set by reflection with instance and non-public flags;
			// if the field were renamed, GetField would return null and SetValue would throw a
			// NullReferenceException.
			typeof(EffectTimer).GetField("m_disableGameObjectOnCompletion", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, true);
		}

		[Fact]
		public void RaceCamerasHandTheViewFromStartToFollowToReplayAndBack()
		{
			RaceController rc = TestGame.StartQuickRace();
			// The lap count is written after the race has already started, so only code that reads
			// it later in the race sees one lap.
			PersistentData.m_frontEndNumLaps = 1;	// a one-lap event
			RacerData player = rc.GetPlayer1();
			SmoothFollow follow = player.Physics.GetSmoothFollowCamera();
			Transform cam = follow.transform;
			Transform node = player.transform.Find("CameraTrackingNode");
			StartCamera start = Object.FindObjectOfType<StartCamera>();

			// The start camera flies along its position spline (on the circle, 6 to 10 m up) looking at the player.
			Assert.True(start.IsPlaying());
			Program.Step(30);
			// The camera's horizontal distance from the world origin, from its x and z, must be
			// 119 to 121 m.
			Assert.InRange(new Vector2(cam.position.x, cam.position.z).magnitude, 119f, 121f);
			Assert.InRange(cam.position.y, 6f, 10f);
			Aims(cam, player.transform.position, 0.5f);

			// At its end it hands over: the follow camera sits behind and above the ship looking at its camera node, world up.
			Program.WaitUntil(() => !start.IsPlaying(), 4f, "the start camera's end");
			Program.Step(2);
			Assert.False(start.gameObject.activeSelf);
			// InverseTransformPoint gives the camera's place in the ship's own frame: 3 m up and 6
			// m behind, within 10 cm.
			Near(new Vector3(0f, 3f, -6f), player.transform.InverseTransformPoint(cam.position), 0.1f);
			Aims(cam, node.position, 0.5f);
			// A right vector with no vertical part means the camera has no roll against world up.
			Assert.InRange(Mathf.Abs(cam.right.y), 0f, 0.01f);

			// Under thrust it leans back.
			Program.WaitUntil(() => rc.IsRacing(), 30f, "GO");
			EngineHost.SetTouches(Program.ThrustTouch());
			Program.Step(15);
			// A local z below -6.1 means the camera sits farther behind the ship than its 6 m
			// rest.
			Assert.True(player.transform.InverseTransformPoint(cam.position).z < -6.1f, "leans back: " + player.transform.InverseTransformPoint(cam.position));

			// After the finish the replay camera a quarter lap on takes the view while the player is in its zone,
			// dollying along the track with the player's progress through the zone and looking ahead of the player.
			Program.WaitUntil(() => rc.IsInProcession(), 40f, "the finish");
			// Resources.FindObjectsOfTypeAll also finds inactive objects, and the replay camera's
			// view stays inactive until the player enters its zone; GetComponentInChildren(true)
			// likewise includes inactive children.
			ReplayCamera replay = Resources.FindObjectsOfTypeAll<ReplayCamera>()[0];
			Camera view = replay.GetComponentInChildren<Camera>(true);
			Camera game = player.Physics.GetCamera();
			Assert.True(game.enabled);
			// The game camera is checked to be enabled before the replay takes over, so the later
			// checks show a real hand-over and back.
			Program.WaitUntil(() => view.gameObject.activeInHierarchy, 8f, "the replay zone");
			Assert.True(player.Physics.GetLinearVelocitySmoothed().magnitude > 10f);
			int frames = 0;
			while (view.gameObject.activeInHierarchy)
			{
				Assert.False(game.enabled);
				Vector3 p = player.transform.position;
				// The replay view follows the player's x clamped to -20..20 m within 5 cm. A
				// player at x = 25 puts the view at x = 20.
				Assert.InRange(view.transform.position.x - Mathf.Clamp(p.x, -20f, 20f), -0.05f, 0.05f);
				// The aim point is where the smoothed velocity would carry the player in 1/6 s; at
				// 60 m/s that is 10 m ahead.
				Vector3 lead = p + player.Physics.GetLinearVelocitySmoothed() / 6f;
				Aims(view.transform, lead, 2f);
				Program.Step();
				// The cap of 60 frames keeps the loop from running forever if the view never
				// switches off.
				Assert.True(++frames < 60, "the replay zone is left");
			}
			// The player must spend between 0.5 s and 2 s, that is 15 to 60 frames, in the zone.
			Assert.InRange(frames, 15, 60);
			Assert.True(game.enabled);
		}

		/// <summary>
		/// Builds a spline with one child object per point, named CP0, CP1 and so on in the given
		/// order and placed at the given positions.
		/// </summary>
		static CurvySpline Spline(string name, Transform parent, params Vector3[] points)
		{
			CurvySpline s = Build.Go<CurvySpline>(name, parent);
			for (int i = 0; i < points.Length; i++)
				Build.At(Build.Go("CP" + i, s.transform), points[i]);
			return s;
		}

		[Fact]
		public void StartCameraLooksAlongItsLookSplineThenHandsOver()
		{
			TestGame.NewDataDir();
			SmoothFollow follow = Build.Go<SmoothFollow>("GameCamera");
			GameObject player = new GameObject("Player");
			StartCamera start = Build.Go<StartCamera>("StartCamera");
			start.m_positionMode = StartCamera.PositionMode.StartCam_Spline_Time;
			start.m_targetMode = StartCamera.TargetMode.StartCam_Spline_Time;
			// The position spline takes 2 s to run and the look spline 3 s, so the two finish at
			// different times.
			start.m_positionSplineTotalTimeSec = 2f;
			start.m_targetSplineTotalTimeSec = 3f;
			Build.At(Build.Go("View", start.transform, typeof(Camera)), new Vector3(0f, 20f, 0f));
			CurvySpline pos = Spline("Spline_Pos", start.transform, new Vector3(0f, 5f, -20f), new Vector3(10f, 6f, 0f), new Vector3(0f, 7f, 20f));
			CurvySpline look = Spline("Spline_Look", start.transform, new Vector3(-10f, 0f, 0f), new Vector3(-10f, 0f, 30f));
			// As the race controller plays it.
			start.Init();
			start.SetPlayer(player);
			start.SetGameCamera(follow);
			start.Play();
			// Once playing, the start camera drives the follow camera's transform: the follow
			// script is disabled and the start camera's own View child is hidden.
			Assert.False(follow.enabled);
			Assert.False(start.transform.Find("View").gameObject.activeSelf);

			// After 30 frames, 1 s, the position spline is at 1/2 of its 2 s and the look spline
			// at 1/3 of its 3 s, which are the parameters checked below.
			Frames(30);
			Transform cam = follow.transform;
			Near(pos.Interpolate(0.5f, pos.Interpolation), cam.position, 1e-3f);
			Vector3 target = look.Interpolate(1f / 3f, look.Interpolation);
			Aims(cam, target, 0.1f);

			// The position spline ends at 2 s but the look spline runs on to 3 s before the follow camera takes over.
			Frames(31);
			Assert.True(start.IsPlaying());
			Frames(30);
			Assert.False(start.IsPlaying());
			Assert.False(start.gameObject.activeSelf);
			Assert.True(follow.enabled);
		}

		// The follow camera on a ship body at rest: its offset from the resting pose each frame.
		static List<float> ShakeOffsets(SmoothFollow sf, Vector3 rest, Action start, int frames)
		{
			start();
			List<float> offsets = new List<float>();
			for (int i = 0; i < frames; i++)
			{
				Frames(1);
				offsets.Add((sf.transform.localPosition - rest).magnitude);
			}
			return offsets;
		}

		static int LastShaken(List<float> offsets)
		{
			// Returns the count of frames up to and including the last one with any offset, or 0
			// when none shook. For offsets 0.1, 0.05, 0, 0 it returns 2.
			return offsets.FindLastIndex(o => o > 1e-5f) + 1;
		}

		[Fact]
		public void FollowCameraShakeLastsForItsCurveWeakensWithDistanceAndLagsClimbAndYaw()
		{
			TestGame.NewDataDir();
			GameObject ship = new GameObject("Ship");
			Rigidbody body = ship.AddComponent<Rigidbody>();
			body.useGravity = false;
			// The tracking node is half a metre above the ship; the rest pose checked below is (0,
			// 3, -5) in the camera's local space.
			Transform node = Build.Local(Build.Go("CameraTrackingNode", ship.transform), new Vector3(0f, 0.5f, 0f)).transform;
			GameObject camGo = new GameObject("GameCamera");
			camGo.AddComponent<Camera>();
			SmoothFollow sf = camGo.AddComponent<SmoothFollow>();
			sf.SetTarget(ship.transform, node);
			Frames(3);
			Vector3 rest = new Vector3(0f, 3f, -5f);
			Near(rest, sf.transform.localPosition, 1e-4f);

			// Explosions: a second of shake, half as strong 25 m away, none from 50 m.
			List<float> near = ShakeOffsets(sf, rest, () => SmoothFollow.RegisterExplosion(sf.transform.position), 40);
			List<float> mid = ShakeOffsets(sf, rest, () => SmoothFollow.RegisterExplosion(sf.transform.position + new Vector3(25f, 0f, 0f)), 40);
			List<float> far = ShakeOffsets(sf, rest, () => SmoothFollow.RegisterExplosion(sf.transform.position + new Vector3(0f, 0f, 60f)), 40);
			// 29 to 31 frames is about one second at 30 frames per second.
			Assert.InRange(LastShaken(near), 29, 31);
			Assert.InRange(near.GetRange(0, 10).FindAll(o => o > 0.01f).Count, 5, 10);
			for (int i = 0; i < near.Count; i++)
				Assert.InRange(mid[i] - 0.5f * near[i], -1e-4f, 1e-4f);
			Assert.Equal(0, LastShaken(far));
			// The shake fades out along its curve: its last frames are the weakest.
			Assert.True(near[LastShaken(near) - 1] < 0.02f, "last explosion frame " + near[LastShaken(near) - 1]);

			// Weapon fire: half a second for a large weapon, a quarter for a small one.
			List<float> large = ShakeOffsets(sf, rest, sf.LargeWeaponFired, 20);
			List<float> small = ShakeOffsets(sf, rest, sf.SmallWeaponFired, 20);
			// At 30 frames per second, 14 to 16 frames is about 0.5 s and 7 or 8 frames about 0.25
			// s.
			Assert.InRange(LastShaken(large), 14, 16);
			Assert.InRange(LastShaken(small), 7, 8);
			Assert.True(large[LastShaken(large) - 1] < 0.02f && small[LastShaken(small) - 1] < 0.02f, "weapon shakes fade out");

			// Climbing drops the camera, yawing right swings it right; acceleration pulls it back.
			body.velocity = new Vector3(0f, 10f, 0f);
			body.angularVelocity = new Vector3(0f, 2f, 0f);
			Frames(5);
			Vector3 moving = sf.transform.localPosition;
			Assert.True(moving.y < rest.y - 0.05f && moving.x > 0.1f, "damped by climb and yaw: " + moving);
			body.velocity = Vector3.zero;
			body.angularVelocity = Vector3.zero;
			// SetAcceleration is called 60 times with no frame between the calls; three frames
			// later the camera is expected 1 m further back than rest, at (0, 3, -6).
			for (int i = 0; i < 60; i++)
				sf.SetAcceleration(10f);
			Frames(3);
			Near(new Vector3(0f, 3f, -6f), sf.transform.localPosition, 0.05f);

			// Surface up: the camera's up blends toward the surface's normal.
			sf.m_useUp = SmoothFollow.UpMode.SurfaceUp;
			Vector3 wall = new Vector3(1f, 0f, 0f);
			// As with acceleration, the surface normal is fed 60 times before a single frame is
			// stepped.
			for (int i = 0; i < 60; i++)
				sf.SetUp(wall);
			Frames(1);
			Assert.True(Vector3.Dot(sf.transform.up, wall) > 0.9f, "surface up: " + sf.transform.up);
		}

		[Fact]
		public void OldFollowCameraSwingsBehindItsTargetAndShakes()
		{
			TestGame.NewDataDir();
			GameObject target = new GameObject("Target");
			// A 90° yaw points the target's forward along +x, so behind it is -x: the camera
			// should settle 5 m back and 2.5 m up, at (-5, 2.5, 0).
			target.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			GameObject camGo = new GameObject("OldCamera");
			camGo.AddComponent<Camera>();
			SmoothFollow_Old sf = camGo.AddComponent<SmoothFollow_Old>();
			sf.m_smoothFollowTarget = target.transform;
			Frames(120);
			Near(new Vector3(-5f, 2.5f, 0f), sf.transform.position, 0.05f);
			Aims(sf.transform, target.transform.position, 0.5f);

			Vector3 rest = sf.transform.position;
			// The explosion is at the camera's own rest place. It must move the camera by more
			// than 1 cm within 5 frames and let it settle back within 1 cm after 60 more.
			SmoothFollow_Old.RegisterExplosion(rest);
			Frames(5);
			Assert.True((sf.transform.position - rest).magnitude > 0.01f, "shaken");
			Frames(60);
			Near(rest, sf.transform.position, 0.01f);
		}

		/// <summary>
		/// Checks both axes, since a matching forward alone would still allow any roll.
		/// </summary>
		static void Faces(Component c, Vector3 forward, Vector3 up)
		{
			Near(forward, c.transform.forward, 1e-3f);
			Near(up, c.transform.up, 1e-3f);
		}

		/// <summary>
		/// The group is parented to the given transform and named after its two modes, so each
		/// group in a test has a distinct name.
		/// </summary>
		static StabilisedCameraGroup Group(Transform parent, StabilisedCameraGroup.YMode y, StabilisedCameraGroup.XZMode xz)
		{
			StabilisedCameraGroup g = Build.Go<StabilisedCameraGroup>("Group_" + y + "_" + xz, parent);
			g.m_yMode = y;
			g.m_xzMode = xz;
			return g;
		}

		[Fact]
		public void StabilisedGroupsObliqueFrustumAndFrameRateTestCameras()
		{
			TestGame.NewDataDir();
			Transform ship = new GameObject("Ship").transform;
			// The ship is tilted on all three axes, so aligning to the parent gives a different
			// result from aligning to the world.
			ship.rotation = Quaternion.Euler(20f, 30f, 10f);
			StabilisedCameraGroup toParent = Group(ship, StabilisedCameraGroup.YMode.ALIGN_TO_PARENT, StabilisedCameraGroup.XZMode.ALIGN_TO_PARENT);
			StabilisedCameraGroup toWorld = Group(ship, StabilisedCameraGroup.YMode.ALIGN_TO_WORLD, StabilisedCameraGroup.XZMode.ALIGN_TO_WORLD);
			StabilisedCameraGroup toVelocity = Group(ship, StabilisedCameraGroup.YMode.ALIGN_TO_WORLD, StabilisedCameraGroup.XZMode.ALIGN_TO_VELOCITY);
			Camera cam = Build.Go<Camera>("Camera");
			ObliqueFrustum oblique = cam.gameObject.AddComponent<ObliqueFrustum>();
			oblique.horizObl = 0.1f;
			oblique.vertObl = -0.2f;
			// Moving the ship 1 m along +x each frame gives it a velocity along world right, which
			// the velocity-aligned group should face.
			for (int i = 0; i < 5; i++)
			{
				ship.position += new Vector3(1f, 0f, 0f);
				Frames(1);
			}
			Faces(toParent, ship.forward, ship.up);
			Faces(toWorld, Vector3.forward, Vector3.up);
			Faces(toVelocity, Vector3.right, Vector3.up);

			// The oblique values must land exactly in the projection's m[0,2] and m[1,2], and the
			// rest of a plain perspective matrix with the same camera settings must stay
			// unchanged.
			Matrix4x4 m = cam.projectionMatrix;
			Matrix4x4 p = Matrix4x4.Perspective(cam.fieldOfView, cam.aspect, cam.nearClipPlane, cam.farClipPlane);
			Assert.Equal(0.1f, m[0, 2]);
			Assert.Equal(-0.2f, m[1, 2]);
			Assert.Equal(p[0, 0], m[0, 0]);
			Assert.Equal(p[2, 2], m[2, 2]);

			// The frame-rate test shows one camera at a time, the next every 5 s, and quits on Escape.
			TestGame.NewDataDir();
			FrameRateTestController frt = Build.Go<FrameRateTestController>("FrameRateTest");
			frt.m_cameras = new Camera[3];
			for (int i = 0; i < 3; i++)
				frt.m_cameras[i] = new GameObject("Camera" + i).AddComponent<Camera>();
			Func<int> shown = () => Array.FindIndex(frt.m_cameras, c => c.gameObject.activeSelf);
			// The checks fall at 1/30 s, then every 2.5 s after: about 0.03, 2.53, 5.03, 7.53,
			// 10.03, 12.53 and 15.03 s. With a new camera every 5 s over three cameras, that gives
			// 0, 0, 1, 1, 2, 2 and back to 0.
			int[] expected = { 0, 0, 1, 1, 2, 2, 0 };
			for (int i = 0; i < expected.Length; i++)
			{
				Frames(i == 0 ? 1 : 75);	// then every 2.5 s
				Assert.Equal(expected[i], shown());
				Assert.Single(frt.m_cameras, c => c.gameObject.activeSelf);
			}
			Assert.False(EngineHost.QuitRequested);
			// Holding Escape for one frame must set the quit request.
			EngineHost.SetKey(KeyCode.Escape, true);
			Frames(1);
			Assert.True(EngineHost.QuitRequested);
		}

		[Fact]
		public void LevelLightsShipsAndTracksideGlowsAndSwapsPicturesPerLap()
		{
			RaceController rc = TestGame.StartQuickRace();
			RacerData player = rc.GetPlayer1();
			WipeoutPhysics wp = player.Physics;
			AISplineData spline = Object.FindObjectOfType<AISplineData>();

			// The trackside billboard takes the colour of the track lights where it stands.
			MeshRenderer screen = GameObject.Find("BillboardScreen").GetComponent<MeshRenderer>();
			// The expected tint is the lighting that the nearest race spline gives at the
			// billboard's own position.
			Color lit = spline.GetClosestRaceSpline(screen.transform.position).GetLighting(screen.transform.position);
			// A light other than white makes sure the check tells a tinted billboard from an
			// untinted one.
			Assert.NotEqual(Color.white, lit);
			Near(lit, screen.material.color, 1e-4f);

			// The ships take the light where they are; their glow pulses between the idle colours.
			MeshRenderer body = player.transform.Find("HoverCar_A_LOD0").GetComponent<MeshRenderer>();
			float minB = 1f, maxB = 0f;
			// Over 40 frames, about 1.33 s, the blue of the emissive tint must reach down to about
			// 0.5 and up to about 1, showing a pulse between the idle colours.
			for (int i = 0; i < 40; i++)
			{
				Program.Step();
				Color e = body.material.GetColor("_EmitTint");
				minB = Mathf.Min(minB, e.b);
				maxB = Mathf.Max(maxB, e.b);
			}
			Assert.InRange(minB, 0.5f, 0.52f);
			Assert.InRange(maxB, 0.98f, 1f);
			Color light = player.m_currentLightingSpline.GetLighting(player.transform.position);
			Near(new Color(light.r, light.g, light.b, 1f), body.material.color, 0.02f);
			// Specular scale goes from 0.25 to 1 as the light's alpha goes from 0 to 1, with alpha
			// clamped first. An alpha of 0.5 gives 0.625.
			Assert.Equal(Mathf.Lerp(0.25f, 1f, Mathf.Clamp01(light.a)), body.material.GetFloat("_SpecularScale"), 2);

			// A wall hit shows in the glow (as a weapon hit does).
			wp.m_hitWall = 2f;
			Program.Step();
			Near(wp.m_emitHitWall, body.material.GetColor("_EmitTint"), 1e-4f);

			// Its shadow projector shows near and in front of the player's camera only: not for the far rivals,
			// nor behind the cockpit camera.
			Program.WaitUntil(() => !Object.FindObjectOfType<StartCamera>(), 5f, "the follow camera");
			Program.Step(2);
			Projector own = player.GetComponentInChildren<Projector>();
			Assert.True(own.enabled);
			foreach (RacerData r in rc.GetRacers())
				if (r != player)
					Assert.False(r.GetComponentInChildren<Projector>().enabled);
			UIController ui = Object.FindObjectOfType<UIController>();
			// The camera button must switch the player's projector off at once, with no frame
			// stepped in between.
			Program.Tap(ui.m_menuPanel, "CameraButton");
			Assert.False(own.enabled);

			// With the raycast glow switched on (debug menu) the engine glow lies on the track under the engine,
			// the larger and fainter the higher the engine.
			ui.Debug_ToggleRaycasterShadows(true);
			Program.Step(2);
			Assert.False(own.gameObject.activeSelf);
			Transform engine = player.transform.Find("EngineGlow");
			GameObject quad = engine.GetComponent<EngineGlowRaycaster>().m_quad;
			// The glow quad has no parent, so its position and scale below are in world space.
			Assert.Null(quad.transform.parent);
			Near(new Vector3(engine.position.x, 0.05f, engine.position.z), quad.transform.position, 0.05f);
			// The engine's height is divided by 2 m to give a fraction. At 0.5 m that is 0.25, so
			// the scale is 1.5 and the fade 0.75. Mathf.Lerp clamps the fraction, so from 2 m up
			// the scale is 3 and the fade 0.
			float distVal = engine.position.y / 2f;
			Assert.Equal(Mathf.Lerp(1f, 3f, distVal), quad.transform.localScale.x, 3);
			Assert.Equal(Mathf.Lerp(1f, 0f, distVal), quad.GetComponent<MeshRenderer>().material.GetFloat("_Fade"), 3);

			// At GO under thrust: every crossing of the line moves the billboard to its next picture; the thrust and
			// speed bars fill; the speed pad's turbo shows in the glow and its flare runs for the boost's time.
			MaterialSwapper swapper = Object.FindObjectOfType<MaterialSwapper>();
			Program.WaitUntil(() => rc.IsRacing(), 30f, "GO");
			EngineHost.SetTouches(Program.ThrustTouch());
			Material thrustBar = GameObject.Find("ThrustBar").GetComponent<Image>().material;
			Material speedBar = GameObject.Find("SpeedBar").GetComponent<Image>().material;
			RacerData boosted = null;
			// Runs up to 120 frames, 4 s, and stops at the first racer with at least half a second
			// of speed-pad boost.
			for (int i = 0; i < 120 && boosted == null; i++)
			{
				Program.Step();
				int crossings = 0;
				foreach (RacerData r in rc.GetRacers())
					crossings += r.LapCount;
				// Laps completed by all racers together, modulo the three textures, pick the
				// billboard's picture. Four crossings in total show texture 1.
				Assert.Same(swapper.m_textures[crossings % 3], screen.material.GetTexture("_MainTex"));
				boosted = Array.Find(rc.GetRacers(), r => r.Physics.m_speedUpAccelerationDuration >= 0.5f);
			}
			Assert.NotNull(boosted);
			Near(boosted.Physics.m_emitTurbo, boosted.GetComponentInChildren<MeshRenderer>().material.GetColor("_EmitTint"), 1e-4f);
			EffectTimer flare = boosted.transform.Find("SpeedBoostFlare").GetComponent<EffectTimer>();
			Assert.True(flare.IsActive());
			Assert.InRange(thrustBar.GetFloat("_ColorMask"), 0.9f, 1f);
			Assert.InRange(speedBar.GetFloat("_ColorMask"), 0.5f, 1.5f);
			Program.WaitUntil(() => !flare.IsActive(), 5f, "the flare's end");
			Assert.True(boosted.Physics.m_speedUpAccelerationDuration <= 1e-5f);	// but for the float residue of its count-down
		}

		[Fact]
		public void EffectTimersAndSpriteSheetsRunForTheirTimeThenSwitchOff()
		{
			TestGame.NewDataDir();
			EffectTimer timer = Build.Go<EffectTimer>("Effect");
			SwitchOffAtEnd(timer);
			MeshRenderer sheet = Renderer("Sheet");
			SpriteSheetAnimation anim = sheet.gameObject.AddComponent<SpriteSheetAnimation>();
			anim.numSpritesX = 4;
			anim.numSpritesY = 2;
			anim.m_meshRenderer = sheet;
			SwitchOffAtEnd(anim);
			timer.SetActive(true, 0.5f);
			anim.SetActive(true, 0.5f);
			Frames(1);

			// The sheet steps one cell per frame, row by row, and wraps after its 8 cells.
			Vector2 first = sheet.material.GetTextureOffset("_MainTex");
			// Recovers the starting cell from the offset: x times 4 gives the column and y times 2
			// the row. An offset of (0.5, 0.5) is column 2, row 1, cell 6.
			int cell = (int)(first.x * 4f + 0.5f) + 4 * (int)(first.y * 2f + 0.5f);
			for (int i = 1; i <= 9; i++)
			{
				Frames(1);
				// Nine frames step through all eight cells and one more, so the wrap from cell 7
				// to cell 0 is always among the checks.
				int c = (cell + i) % 8;
				// A cell's offset is its column times 0.25 across and its row times 0.5 up; cell 5
				// is (0.25, 0.5).
				Assert.Equal(new Vector2((c % 4) * 0.25f, (c / 4) * 0.5f), sheet.material.GetTextureOffset("_MainTex"));
			}
			Assert.True(timer.IsActive() && timer.gameObject.activeSelf);
			// 1 + 9 + 6 frames is 16 frames, about 0.53 s, just past both components' 0.5 s.
			Frames(6);	// 0.53 s
			Assert.False(timer.IsActive());
			Assert.False(timer.gameObject.activeSelf);
			Assert.False(anim.gameObject.activeSelf);
		}

		[Fact]
		public void ScrollsSpinsSwappersAndDioramaLayersMoveAndStep()
		{
			TestGame.NewDataDir();
			MeshRenderer scrolled = Renderer("Scrolled");
			UVScroll scroll = scrolled.gameObject.AddComponent<UVScroll>();
			scroll.m_dirPerSec = new Vector2(0.5f, 0.25f);
			Spin spin = Build.Go<Spin>("Spinner");
			spin.rot = new Vector3(0f, 90f, 0f);
			spin.space = Space.World;
			MeshRenderer[] tinted = { Renderer("TintA"), Renderer("TintB") };
			RendererHolder tintHolder = Build.Go<RendererHolder>("Tinted");
			tintHolder.m_renderers = tinted;
			ColourSwapper colours = tintHolder.gameObject.AddComponent<ColourSwapper>();
			colours.m_colours = new[] { Color.red, Color.green, Color.blue };
			colours.m_renderers = tintHolder;
			Frames(30);	// 1 s

			Near(new Vector2(0.5f, 0.25f), scrolled.material.GetTextureOffset("_MainTex"), 0.01f);
			// After 75 frames, 2.5 s, x has moved 1.25 and wraps to 0.25, while y has reached
			// 0.625. The spin has turned 225° about world up, which points forward at (-0.707, 0,
			// -0.707).
			Frames(45);	// 2.5 s: x wrapped past 1
			Near(new Vector2(0.25f, 0.625f), scrolled.material.GetTextureOffset("_MainTex"), 0.01f);
			Near(new Vector3(-0.7071f, 0f, -0.7071f), spin.transform.forward, 0.01f);

			// Before any Apply the renderers show the first colour; each Apply moves to the next
			// colour and wraps from blue back to red.
			foreach (Color expected in new[] { Color.red, Color.green, Color.blue, Color.red })
			{
				foreach (MeshRenderer r in tinted)
					Assert.Equal(expected, r.material.GetColor("_EmitTint"));
				colours.Apply();
			}

			// A diorama layer switches its opaque parts, or its additive parts with their particles.
			MeshRenderer opaque = Renderer("Opaque");
			MeshRenderer additive = Renderer("Additive");
			ParticleSystem sparks = Build.Go<ParticleSystem>("Sparks");
			DioramaLayer layer = Diorama("Layer", opaque, additive, sparks);
			layer.SetOpaque(false);
			layer.SetAdditive(true);
			Assert.False(opaque.gameObject.activeSelf);
			Assert.True(additive.gameObject.activeSelf && sparks.gameObject.activeSelf);
			layer.SetAdditive(false);
			layer.SetOpaque(true);
			Assert.True(opaque.gameObject.activeSelf);
			Assert.False(additive.gameObject.activeSelf || sparks.gameObject.activeSelf);
		}

		/// <summary>
		/// Builds a layer from two RendererHolder children, one tagged Opaque and one Additive,
		/// each with a single renderer, plus the particle systems that go with the additive part.
		/// </summary>
		static DioramaLayer Diorama(string name, MeshRenderer opaque, MeshRenderer additive, ParticleSystem particles)
		{
			GameObject go = new GameObject(name);
			RendererHolder o = Build.Go<RendererHolder>("OpaqueItems", go.transform);
			o.m_tag = RendererHolder.Tag.Opaque;
			o.m_renderers = new[] { opaque };
			RendererHolder a = Build.Go<RendererHolder>("AdditiveItems", go.transform);
			a.m_tag = RendererHolder.Tag.Additive;
			a.m_renderers = new[] { additive };
			DioramaLayer layer = go.AddComponent<DioramaLayer>();
			layer.m_opaqueItems = o;
			layer.m_additiveItems = a;
			layer.m_additiveParticles = new[] { particles };
			return layer;
		}

		[Fact]
		public void GrabLayersWritesAPngForEachLayerState()
		{
			TestGame.NewDataDir();
			// A unique temporary directory keeps this test's files apart from any others and lets
			// the final count be exact.
			string dir = Path.Combine(Path.GetTempPath(), "grab-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The grabber writes its files into the current directory, so the test moves into the
			// temporary one and restores the old directory in the finally block before deleting
			// the files.
			string cwd = Directory.GetCurrentDirectory();
			try
			{
				Directory.SetCurrentDirectory(dir);
				GameObject plain = new GameObject("Hills");
				DioramaLayer town = Diorama("Town", Renderer("Houses"), Renderer("Windows"), Build.Go<ParticleSystem>("Smoke"));
				GrabLayers grab = Build.Go<GrabLayers>("Grabber");
				grab.m_layers = new[] { plain, town.gameObject };
				grab.m_camera = Build.Go<Camera>("Camera");
				grab.resWidth = 64;
				grab.resHeight = 32;
				grab.scale = 0.5f;
				// Twenty frames of 0.1 s give the grabber 2 s to go through every layer state.
				Frames(20, 0.1f);	// 2 s

				// Four images are expected: the sky, the plain layer, and the diorama layer twice,
				// once with its opaque part and once with its additive part.
				string[] files = { "Grab_Layer0_Sky.png", "Grab_Layer1_Hills.png", "Grab_Layer2_Town_Opaque.png", "Grab_Layer2_Town_Additive.png" };
				Assert.Equal(files.Length, Directory.GetFiles(dir).Length);
				foreach (string f in files)
				{
					byte[] png = File.ReadAllBytes(Path.Combine(dir, f));	// IHDR: width 32, height 16
					// By the PNG format, the IHDR chunk's width and height are big-endian at bytes
					// 16 to 23. A resolution of 64 by 32 scaled by 0.5 gives 32 by 16.
					Assert.Equal(new byte[] { 0, 0, 0, 32, 0, 0, 0, 16 }, png[16..24]);
				}
				// After grabbing, the camera clears to transparent black, and the scene is left in
				// the last state grabbed: the plain layer off and only the town's additive part
				// on.
				Assert.Equal(CameraClearFlags.SolidColor, grab.m_camera.clearFlags);
				Assert.Equal(new Color(0f, 0f, 0f, 0f), grab.m_camera.backgroundColor);
				Assert.False(plain.activeSelf);
				Assert.True(town.gameObject.activeSelf);
				Assert.False(town.m_opaqueItems.m_renderers[0].gameObject.activeSelf);
				Assert.True(town.m_additiveItems.m_renderers[0].gameObject.activeSelf);
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void EngineFlareBuildsItsConeMeshAndHeatsWithItsLength()
		{
			TestGame.NewDataDir();
			MeshRenderer cone = Renderer("EngineCone");
			MeshRenderer flareRenderer = Renderer("EngineFlare");
			MakeEngineFlare flare = flareRenderer.gameObject.AddComponent<MakeEngineFlare>();
			flare.m_engineConeGO = cone.gameObject;
			// A z scale of 0 gives the flare zero length.
			flareRenderer.transform.localScale = new Vector3(1f, 1f, 0f);
			Frames(1);

			// Three nested cones of four rings of four corners; every quad's indices inside the mesh.
			Mesh mesh = flareRenderer.GetComponent<MeshFilter>().sharedMesh;
			// Three cones of four rings of four corners make 48 vertices. Each cone has three
			// bands between its rings, of four quads each, at six indices per quad: 3 × 3 × 4 × 6
			// = 216.
			Assert.Equal(48, mesh.vertices.Length);
			Assert.Equal(48, mesh.colors.Length);
			Assert.Equal(3 * 3 * 4 * 6, mesh.triangles.Length);
			Assert.All(mesh.triangles, i => Assert.InRange(i, 0, 47));
			Assert.Equal(-1f, mesh.vertices[47].z, 4);	// the outer cone's tip, 1 deep

			float y0 = flareRenderer.material.GetTextureOffset("_MainTex").y;
			Frames(3);
			float y1 = flareRenderer.material.GetTextureOffset("_MainTex").y;
			// Three frames move the texture offset down by 0.1, wrapped into 0..1; a start of 0.05
			// becomes 0.95.
			Assert.Equal(Mathf.Repeat(y0 - 0.1f, 1f), y1, 3);
			Assert.Equal(y1, flareRenderer.material.GetTextureOffset("_EmissionMap").y);
			// At zero length the cone gives off no emission.
			Assert.Equal(0f, cone.material.GetFloat("_EmissionScaleUI"));

			// Lengthened (hot) it heats up toward full emission.
			flareRenderer.transform.localScale = Vector3.one;
			Frames(30);
			float warm = cone.material.GetFloat("_EmissionScaleUI");
			Frames(60);
			float hot = cone.material.GetFloat("_EmissionScaleUI");
			// The emission colour's red must be four times the emission scale.
			Assert.InRange(warm, 0.8f, 1.8f);
			Assert.InRange(hot, warm, 2f);
			Assert.Equal(hot * 4f, cone.material.GetColor("_EmissionColor").r, 3);
		}

		[Theory]
		[InlineData(UIActivateItemForPlatform.Mode.ENABLE_ON_THESE_PLATFORMS_ALWAYS, RuntimePlatform.LinuxPlayer, true)]
		[InlineData(UIActivateItemForPlatform.Mode.DISABLE_ON_THESE_PLATFORMS_ALWAYS, RuntimePlatform.LinuxPlayer, false)]
		[InlineData(UIActivateItemForPlatform.Mode.DISABLE_ON_THESE_PLATFORMS_ALWAYS, RuntimePlatform.Android, true)]
		[InlineData(UIActivateItemForPlatform.Mode.ENABLE_ON_THESE_PLATFORMS_IN_DEVELOPMENT, RuntimePlatform.LinuxPlayer, false)]
		[InlineData(UIActivateItemForPlatform.Mode.ENABLE_IN_RELEASE, RuntimePlatform.Android, true)]
		public void PlatformItemsSwitchForThePlatformAndReleaseBuild(UIActivateItemForPlatform.Mode mode, RuntimePlatform platform, bool active)
		{
			TestGame.NewDataDir();
			GameObject parent = new GameObject("Panel");
			// The parent stays inactive while the component is added and set up, so the item first
			// becomes active only after its mode and platform list are set.
			parent.SetActive(false);
			GameObject item = Build.Go("Item", parent.transform);
			UIActivateItemForPlatform u = item.AddComponent<UIActivateItemForPlatform>();
			u.m_mode = mode;
			u.m_platforms = new[] { platform };
			parent.SetActive(true);
			Frames(1);
			Assert.Equal(active, item.activeSelf);
		}

		[Fact]
		public void PhysicsBarGraphEasesTowardAPresetsValues()
		{
			TestGame.NewDataDir();
			Material shared = Build.Mat("Bar");
			// All four bars start on one shared material; the last checks show that each ends with
			// its own material and the shared one is never given the mask property.
			Image[] bars = Array.ConvertAll(new[] { "Thrust", "Brake", "Drift", "Turn" }, n => Build.UiRect(n, null, 0f, 0f, 20f, 100f).gameObject.AddComponent<Image>());
			foreach (Image b in bars)
				b.material = shared;
			PhysicsBarGraph graph = Build.Go<PhysicsBarGraph>("PhysicsBars");
			graph.m_thrustBar = bars[0];
			graph.m_brakeBar = bars[1];
			graph.m_driftBar = bars[2];
			graph.m_turnBar = bars[3];
			graph.SetBars(new WipeoutPhysics.Data { m_maxForwardThrust = 40f, m_maxBrakeForce = 4f, m_lateralDrag = 0.4f, m_maxTurnSpeed = 2f });
			// These are the fractions each bar eases toward for this preset.
			float[] targets = { 0.8f, 0.8f, 0.6f, 0.4f };
			for (int frame = 1; frame <= 3; frame++)
			{
				Frames(1);
				for (int i = 0; i < 4; i++)
				{
					Color c = bars[i].material.GetColor("_RGBAMask");
					// Each frame closes half the remaining gap, so after frame n a bar holds
					// target × (1 − 0.5^n). For thrust that is 0.4, 0.6 and then 0.7.
					Assert.Equal(targets[i] * (1f - Mathf.Pow(0.5f, frame)), c.r, 4);
					Assert.Equal(new Color(c.r, c.r, c.r, 1f), c);
				}
			}
			Assert.Equal(4, new HashSet<Material>(Array.ConvertAll(bars, b => b.material)).Count);
			Assert.False(shared.HasProperty("_RGBAMask"));
		}

		// The graph's quads, as the canvas builds them (through the graphic's own OnPopulateMesh).
		static UIVertex[] LineMesh(UILineRenderer line)
		{
			VertexHelper vh = new VertexHelper();
			typeof(UILineRenderer).GetMethod("OnPopulateMesh", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(VertexHelper) }, null).Invoke(line, new object[] { vh });
			UIVertex[] v = new UIVertex[vh.currentVertCount];
			for (int i = 0; i < v.Length; i++)
				vh.PopulateUIVertex(ref v[i], i);
			return v;
		}

		[Fact]
		public void DebugGraphBuildsItsLineMeshFromItsPointsOldestFirst()
		{
			TestGame.NewDataDir();
			RectTransform canvas = Build.UiRect("Canvas", null, 640f, 360f, 1280f, 720f);
			canvas.gameObject.AddComponent<Canvas>();
			UILineRenderer line = Build.UiRect("Graph", canvas, 640f, 360f, 200f, 100f).gameObject.AddComponent<UILineRenderer>();
			line.relativeSize = true;
			line.LineThickness = 2f;
			// The graph holds four points, so of the five added the first, 9, drops out, leaving
			// 0, 1, 2 and 4.
			line.SetNumPoints(4);
			foreach (float f in new[] { 9f, 0f, 1f, 2f, 4f })
				line.AddPoint(f);
			Frames(1);
			// Three segments of four vertices plus two joints of four vertices give 20 vertices.
			Assert.Equal(20, (int)typeof(Graphic).GetField("m_BuiltVertexCount", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(line));

			// The last four points, oldest first, across the graph from the left; heights scaled over -1 .. 9.
			// A joint quad between each two segments closes the gap from one's end to the next's start.
			UIVertex[] v = LineMesh(line);
			Assert.Equal(20, v.Length);
			// Points sit at every quarter of the 200-unit width, starting from the left edge.
			// Heights map -1..9 onto -50..50, so y = -50 + (v + 1) × 10: the value 4 gives 0.
			Vector2[] points = { new Vector2(-100f, -40f), new Vector2(-50f, -30f), new Vector2(0f, -20f), new Vector2(50f, 0f) };
			for (int q = 0; q < 3; q++)
			{
				// Segment q uses vertices 8q to 8q+3. The midpoint of its first pair is the
				// segment's start and the midpoint of its second pair is its end; each pair is as
				// far apart as the line is thick.
				Near(points[q], (v[8 * q].position + v[8 * q + 1].position) * 0.5f, 1e-3f, "segment " + q + " start");
				Near(points[q + 1], (v[8 * q + 2].position + v[8 * q + 3].position) * 0.5f, 1e-3f, "segment " + q + " end");
				Assert.Equal(2f, (v[8 * q].position - v[8 * q + 1].position).magnitude, 3);
				if (q < 2)	// the joint: this segment's end corners, then the next one's start corners
					for (int j = 0; j < 4; j++)
						Assert.Equal(v[8 * q + (j < 2 ? 2 : 6) + j].position, v[8 * q + 4 + j].position);
			}
		}

		[Fact]
		public void GameModeTextShowsTheModesLabel()
		{
			TestGame.NewDataDir();
			PersistentData.m_frontEndGameMode = CompletionEvent.GameMode.TIME_TRIAL;
			GameObject panel = new GameObject("Panel");
			panel.SetActive(false);
			Text text = Build.UiRect("ModeText", panel.transform, 0f, 0f, 200f, 40f).gameObject.AddComponent<Text>();
			UISetTextInGameMode mode = panel.AddComponent<UISetTextInGameMode>();
			mode.m_textItem = text;
			mode.m_defaultLabel = "Race";
			mode.m_labels = new[] {
				new UISetTextInGameMode.Label { m_mode = CompletionEvent.GameMode.TIME_TRIAL, m_string = "Time Trial" },
				new UISetTextInGameMode.Label { m_mode = CompletionEvent.GameMode.TARGET_PRACTICE, m_string = "Target Practice" } };
			// The text is only checked after the panel is activated, and the panel is switched off
			// and on again after the mode changes. COMBAT_RACE has no label in the list, so it
			// falls back to the default.
			panel.SetActive(true);
			Assert.Equal("Time Trial", text.text);
			panel.SetActive(false);
			PersistentData.m_frontEndGameMode = CompletionEvent.GameMode.COMBAT_RACE;
			panel.SetActive(true);
			Assert.Equal("Race", text.text);
		}

		[Fact]
		public void OptionsBackButtonSaysContinueOnlyWhileTheWelcomeScreenIsInUse()
		{
			TestGame.NewDataDir();
			Program.RegisterAll();
			UnityEngine.SceneManagement.SceneManager.LoadScene("FrontEnd");
			Program.WaitUntil(() => Program.ActivePage() != null, 5f, "the front end");
			FrontEndController fe = Object.FindObjectOfType<FrontEndController>();
			// Finds the options page's BackButton, including while it is inactive, and reads the
			// text of its Text child.
			Func<string> back = () => Program.TextOf(Array.Find(fe.m_pageOptions.GetComponentsInChildren<Button>(true), b => b.name == "BackButton").transform.Find("Text").gameObject);
			// Opened from the first-run page, the options page must offer Continue; opened later
			// from the single-player page, it must offer Back.
			Program.Tap(fe.m_pageFirstRun, "OptionsButton");
			Assert.Equal("Continue", back());
			Program.Tap(fe.m_pageOptions, "BackButton");
			Program.WaitUntil(() => Program.ActivePage() == fe.m_pageSinglePlayer, 2f, "the single player page");
			Program.Tap(fe.m_pageSinglePlayer, "OptionsButton");
			Assert.Equal("Back", back());
		}
	}
}
