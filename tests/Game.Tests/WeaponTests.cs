using System;
using System.Collections.Generic;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// Weapon and speed-up pads, firing, projectiles and hits, targets and the reticle, turrets, target-practice
	// targets, wall sparks and fly-bys, on the example's level scene after the front end's quick race reaches GO.
	// The player (grid 4) starts 30 m before the line on the left; rivals n = 1..3 sit 12 + 6 (n - 1) m before it,
	// on the right for odd n. Ships are placed on the track where a test needs them; held rivals stay idle.
	public class WeaponTests
	{
		/// <summary>
		/// Short names for the weapon types the tests use.
		/// </summary>
		const WeaponManager.WeaponType MachineGun = WeaponManager.WeaponType.MachineGun;
		const WeaponManager.WeaponType HeavyMachineGun = WeaponManager.WeaponType.HeavyMachineGun;
		const WeaponManager.WeaponType Missile = WeaponManager.WeaponType.Missile;
		const WeaponManager.WeaponType Mine = WeaponManager.WeaponType.Mine;

		static RaceController Go(bool forward = true)
		{
			RaceController rc;
			if (forward)
				rc = TestGame.StartQuickRace();
			else
			{
				// The same quick race on a reversed event.
				TestGame.NewDataDir();
				FrontEndController fe = Program.StartToSinglePlayer();
				fe.SetUIMode("quickrace");
				Program.Step(2);
				fe.SetVehicleShell(UnlockDB.UnlockableID.HoverCar_A_);
				fe.SetVehicleWeapons(UnlockDB.UnlockableID.Weapon_MachineGun);
				fe.SetTrack(UnlockDB.UnlockableID.Level_DownTown_A_);
				// Set before PlayGame so the level loads reversed. It is a static kept across
				// tests, so the speed-up pad test restores it in finally.
				PersistentData.FrontEndTrackForwardDirection = false;
				fe.PlayGame();
				// The controller and the player exist only once the level is loaded, so the wait
				// for GO has to come after this.
				Program.WaitUntil(() => RaceController.m_globalController != null && RaceController.m_globalController.GetPlayer1() != null, 5f, "the level");
				rc = RaceController.m_globalController;
			}
			// Gives the countdown up to 30 s to reach GO.
			Program.WaitUntil(() => rc.IsRacing(), 30f, "GO");
			return rc;
		}

		/// <summary>
		/// Null when no racer has that grid number.
		/// </summary>
		static RacerData Grid(RaceController rc, int n)
		{
			return Array.Find(rc.GetRacers(), r => r.m_startPosition == n);
		}

		// A ship put at an arc length along the track (forward direction) and metres to the right of the centre
		// line, facing and moving along its driving direction.
		static void Place(RacerData r, float arc, float side, float speed, bool forward = true)
		{
			// Arc length divided by radius gives the angle along the track.
			float a = arc / LevelScene.Radius;
			Vector3 fwd = LevelScene.DrivingForward(a, forward);
			// In Unity's left-handed axes, Cross(up, forward) points right, so a negative side is
			// left of the driving direction.
			Vector3 right = Vector3.Cross(Vector3.up, fwd);
			r.transform.position = LevelScene.PointAt(a, 1f) + right * side;
			r.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
			Rigidbody rb = r.GetComponent<Rigidbody>();
			rb.velocity = fwd * speed;
			// Clears any earlier spin so the placed ship keeps its heading.
			rb.angularVelocity = Vector3.zero;
		}

		// A rival put there at rest and idle (no thrust, no firing).
		static void Hold(RacerData r, float arc, float side)
		{
			Place(r, arc, side, 0f);
			r.SetIdleMode();
		}

		/// <summary>
		/// Idle rivals neither thrust nor fire, so only the placed ships and the player act.
		/// </summary>
		static void HoldRivals(RaceController rc)
		{
			foreach (RacerData r in rc.GetRacers())
			{
				if (!r.m_isPlayer)
					r.SetIdleMode();
			}
		}

		// A finger on the HUD's fire button for one frame, as a player taps it.
		static void TapFire()
		{
			Vector3 p = GameObject.Find("FireButton").transform.position;
			Touch t = new Touch();
			t.fingerId = 2;
			t.position = new Vector2(p.x, p.y);
			// The touch is placed at the button's screen position.
			EngineHost.SetTouches(t);
			Program.Step();
			// Removing the touch after one step makes this a tap, not a held press.
			EngineHost.SetTouches();
		}

		/// <summary>
		/// Pooled instances carry the "(Clone)" suffix. FindObjectsOfType returns only active
		/// objects, so instances returned to their pool are not counted.
		/// </summary>
		static List<T> Active<T>(string name) where T : Component
		{
			return new List<T>(Array.FindAll(UnityEngine.Object.FindObjectsOfType<T>(), c => c.name == name + "(Clone)"));
		}

		static GameObject Flash(RacerData r, string mount)
		{
			return r.transform.Find(mount).Find("MuzzleFlash").gameObject;
		}

		static object Field(object o, string name)
		{
			// Reads a private instance field by name; a wrong name fails when it is read.
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		// ------------------------------------------------------------------ 1. weapon pads

		[Theory]
		[InlineData(WeaponPad.Mode.Offensive)]
		[InlineData(WeaponPad.Mode.Defensive)]
		public void AShipCrossingAWeaponPadGetsThePadsSlot(WeaponPad.Mode mode)
		{
			RaceController rc = Go();
			UIController ui = rc.m_uiCtrl;
			RacerData player = rc.GetPlayer1();
			HoldRivals(rc);
			// The level's pads side by side: offensive on the left half of the track, defensive on the right.
			WeaponPad pad = Array.Find(UnityEngine.Object.FindObjectsOfType<WeaponPad>(), p => p.m_mode == mode);
			bool off = mode == WeaponPad.Mode.Offensive;

			// The offensive pad is on the left half of the track, the defensive pad on the right;
			// the ship crosses it at 30 m/s.
			Place(player, 140f, off ? -LevelScene.PadSide : LevelScene.PadSide, 30f);
			Program.WaitUntil(() => player.m_weaponPadsHit == 1, 2f, "the weapon pad");
			// A machine gun gives 3 shots and mines give 2; the HUD counter shows the same number.
			Assert.Equal(off ? 3 : 2, player.GetAmmoCount());
			Assert.Equal(off ? MachineGun : Mine, player.GetComponent<WipeoutPhysics>().CurrentActiveWeapon());
			Assert.True(ui.m_weaponIcon.gameObject.activeSelf);
			Assert.Same(off ? ui.m_weaponIconMachineGun : ui.m_weaponIconMine, ui.m_weaponIcon.sprite);
			Assert.All(ui.m_weaponCounter3Shot, o => Assert.Equal(off, o.activeSelf));
			Assert.All(ui.m_weaponCounter2Shot, o => Assert.Equal(!off, o.activeSelf));
			// The enable sound plays on the frame after the pickup.
			Program.Step();
			Assert.Same(off ? ui.m_audioOffensiveEnable : ui.m_audioDefensiveEnable, ui.m_audioSource.clip);
			Assert.True(ui.m_audioSource.isPlaying);
			// The pad dims when it is hit, is still dim after 1.5 s, and lights again within 3 s
			// after that.
			Assert.Same(pad.m_inactiveMaterial, pad.m_meshRenderer.sharedMaterial);
			TestGame.Seconds(1.5f);
			Assert.Same(pad.m_inactiveMaterial, pad.m_meshRenderer.sharedMaterial);
			Program.WaitUntil(() => pad.m_meshRenderer.sharedMaterial == pad.m_activeMaterial, 3f, "the pad to light again");

			if (off)
			{
				// A rival gets the autocannon.
				RacerData rival = Grid(rc, 1);
				Place(rival, 140f, -LevelScene.PadSide, 30f);
				Program.WaitUntil(() => rival.m_weaponPadsHit == 1, 2f, "the rival on the pad");
				Assert.Equal(HeavyMachineGun, rival.GetComponent<WipeoutPhysics>().CurrentActiveWeapon());
				Assert.Equal(3, rival.GetAmmoCount());
				// The HUD follows the player only, so a rival's pickup does not change the icon.
				Assert.Same(ui.m_weaponIconMachineGun, ui.m_weaponIcon.sprite);
			}
			else
			{
				// The mines are kept over the offensive pad.
				Place(player, 140f, -LevelScene.PadSide, 30f);
				// The offensive pad still counts as a hit, but the mines held in the slot are not
				// replaced.
				Program.WaitUntil(() => player.m_weaponPadsHit == 2, 2f, "the weapon pad again");
				Assert.True(player.IsDefensiveWeapon());
				Assert.Same(ui.m_weaponIconMine, ui.m_weaponIcon.sprite);
			}
		}

		// ------------------------------------------------------------------ 2. firing

		[Fact]
		public void TheFireButtonFiresFromTheNextMountAndTheWeaponIgnoresItsShipForHalfASecond()
		{
			RaceController rc = Go();
			RacerData player = rc.GetPlayer1();
			WipeoutPhysics wp = player.GetComponent<WipeoutPhysics>();
			RacerData rival = Grid(rc, 3);

			// A racing rival with a weapon fires its autocannon at its target, the rival ahead in its lane.
			rival.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			// Within 0.5 s the rival fires 2 or 3 rounds but uses only one ammunition: one
			// ammunition is one burst.
			TestGame.Seconds(0.5f);
			Assert.Same(Grid(rc, 1).gameObject, rival.m_targetedObjectForWeapon);
			Assert.InRange(rival.m_weaponsFired, 2, 3);
			Assert.Equal(2, rival.GetAmmoCount());
			Assert.InRange(rival.m_targetsDamaged, 1, rival.m_weaponsFired);
			Assert.NotEmpty(Active<HitEffect>("HeavyBulletHit"));
			Assert.Empty(Active<HitEffect>("BulletHit"));
			HoldRivals(rc);
			Hold(rival, -24f, 3f);
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);

			// One press: a round from the left gun, then a second of fire from both guns.
			TapFire();
			// The tap uses one ammunition (3 to 2), though the burst goes on for about a second.
			Assert.Equal(2, player.GetAmmoCount());
			Assert.Equal(1, player.m_weaponsFired);
			Assert.True(Flash(player, "WeaponPoint_Gun_L").activeSelf);
			Assert.False(Flash(player, "WeaponPoint_Gun_R").activeSelf);
			TestGame.Seconds(0.8f);
			int firedBy08 = player.m_weaponsFired;
			TestGame.Seconds(0.7f);
			// Firing is still going on at 0.8 s and has stopped by 1.5 s, after 6 to 9 rounds in
			// all.
			Assert.InRange(firedBy08, 4, player.m_weaponsFired - 1);
			Assert.InRange(player.m_weaponsFired, 6, 9);
			Assert.True(Flash(player, "WeaponPoint_Gun_R").activeSelf);
			Assert.False(Flash(player, "WeaponPoint_Missile").activeSelf);
			int fired = player.m_weaponsFired;
			// No rounds are fired after the burst ends.
			TestGame.Seconds(0.5f);
			Assert.Equal(fired, player.m_weaponsFired);
			// The two remaining taps use up the slot; an empty slot ends the weapon and hides the
			// HUD icon.
			TapFire();
			TestGame.Seconds(1.2f);
			TapFire();
			Assert.Equal(0, player.GetAmmoCount());
			Assert.False(player.IsWeaponActive());
			Assert.False(rc.m_uiCtrl.m_weaponIcon.gameObject.activeSelf);
			// Lets the last burst finish before the weapon is changed.
			TestGame.Seconds(1.2f);

			// A mine drops behind; the ship backs over it: nothing for half a second, then it blows.
			player.SetPlayersPreferedWeapon(Mine);
			// With Mine preferred, the offensive slot gives mines with 2 ammunition.
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			Assert.Equal(2, player.GetAmmoCount());
			TapFire();
			Mine mine = Assert.Single(Active<Mine>("Mine"));
			// The mine drops more than 2 m behind the ship.
			Assert.True(Vector3.Dot(mine.transform.position - player.transform.position, player.transform.forward) < -2f);
			Assert.True(Flash(player, "WeaponPoint_Mine").activeSelf);
			// The ship is put back on top of the mine, at rest.
			Place(player, -32.5f, -3f, 0f);
			// At 0.25 s the mine is still ignoring its own ship; by 0.75 s it has blown.
			TestGame.Seconds(0.25f);
			Assert.True(mine.gameObject.activeSelf);
			Assert.Equal(0f, wp.m_hitWeapon);
			TestGame.Seconds(0.5f);
			Assert.False(mine.gameObject.activeSelf);
			Assert.True(wp.m_hitWeapon > 0f);
			Assert.Single(Active<HitEffect>("MineHit"));
			SmoothFollow follow = player.GetCamera().GetComponent<SmoothFollow>();
			// The blast sets the follow camera's shake frequency to its explosion frequency.
			Assert.Equal(follow.m_explosionFrequency, (float)Field(follow, "m_shakeFrequency"));

			// The second mine, dropped on the move, slows and stays on the track for 20 s.
			Place(player, -20f, -3f, 20f);
			// Dropped while the ship moves at 20 m/s.
			TapFire();
			mine = Assert.Single(Active<Mine>("Mine"));
			// The mine stops and sits 0.3–0.7 m up; it is still there at 19.5 s and gone by 20.5
			// s.
			TestGame.Seconds(3f);
			Assert.True(mine.GetComponent<Rigidbody>().velocity.magnitude < 0.5f);
			Assert.InRange(mine.transform.position.y, 0.3f, 0.7f);
			Assert.False(player.IsWeaponActive());
			TestGame.Seconds(16.5f);
			Assert.True(mine.gameObject.activeSelf);
			TestGame.Seconds(1f);
			Assert.False(mine.gameObject.activeSelf);
		}

		// ------------------------------------------------------------------ 3. projectiles and hits, 7. fly-by

		[Fact]
		public void BulletsHitTheRivalAheadAndPlayTheirFlyByNearTheOneBeside()
		{
			RaceController rc = Go();
			RacerData player = rc.GetPlayer1();
			RacerData target = Grid(rc, 2), beside = Grid(rc, 3);
			HoldRivals(rc);
			// The target is 18 m ahead in the player's lane, and the rival beside is 10 m ahead, 4
			// m to the side.
			Hold(target, -12f, -3f);
			Hold(beside, -20f, 1f);
			WipeoutPhysics hit = target.GetComponent<WipeoutPhysics>();
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			// Moving at 10 m/s, aimed straight at the rival 18 m ahead.
			Place(player, -30f, -3f, 0f);
			Vector3 aim = target.transform.position - player.transform.position;
			// The aim is flattened so the ship is not pitched up or down.
			aim.y = 0f;
			player.transform.rotation = Quaternion.LookRotation(aim, Vector3.up);
			player.GetComponent<Rigidbody>().velocity = aim.normalized * 10f;
			// One step so physics settles, then the ship's velocity is read for the bullet check.
			Program.Step();
			Vector3 shipVelocity = player.GetComponent<Rigidbody>().velocity;

			TapFire();
			Bullet bullet = Assert.Single(Active<Bullet>("Bullet"));
			BaseWeapon trail = Assert.Single(Active<BaseWeapon>("BulletTrail"));
			Assert.Same(bullet.transform, trail.transform.parent);
			Vector3 v = bullet.GetComponent<Rigidbody>().velocity;
			// Bullet velocity is the ship's velocity plus its start speed along the nose, within 1
			// m/s.
			Assert.True((v - shipVelocity - player.transform.forward * bullet.m_weaponStartSpeed).magnitude < 1f, "bullet velocity " + v);

			// The first hit takes the weapon's slow-down off the top thrust; near half the base, the next stops there.
			float baseThrust = hit.m_maxForwardThrustBaseValue;
			Program.WaitUntil(() => player.m_targetsDamaged == 1, 1f, "the first hit");
			// One hit takes off between m_slowDown - 0.5 and m_slowDown.
			Assert.InRange(baseThrust - hit.m_maxForwardThrust, bullet.m_slowDown - 0.5f, bullet.m_slowDown);
			// The hit timer starts near 2 s.
			Assert.InRange(hit.m_hitWeapon, 1.9f, 2f);
			// The hit glow shows on the next frame.
			Program.Step();
			Color glow = target.GetComponentInChildren<MeshRenderer>().material.GetColor("_EmitTint");
			Assert.True(Mathf.Abs(glow.r - hit.m_emitHitWeapon.r) + Mathf.Abs(glow.g - hit.m_emitHitWeapon.g) + Mathf.Abs(glow.b - hit.m_emitHitWeapon.b) < 0.01f, "glow " + glow);
			// With a base of 60, the thrust is set to 32, and the second hit may take it no lower
			// than 30.
			hit.m_maxForwardThrust = baseThrust / 2f + 2f;
			Program.WaitUntil(() => player.m_targetsDamaged == 2, 1f, "the second hit");
			Assert.InRange(hit.m_maxForwardThrust, baseThrust / 2f, baseThrust / 2f + 0.45f);
			TestGame.Seconds(1f);
			Assert.NotEmpty(Active<HitEffect>("BulletHit"));

			// The rival beside heard them pass (the shooter did not); what is not a weapon is no longer checked.
			WeaponFlyBy flyby = beside.GetComponentInChildren<WeaponFlyBy>();
			Assert.True(flyby.m_audioSource.oneShotCount > 0);
			Assert.Same(bullet.m_flybyClip, flyby.m_audioSource.lastOneShotClip);
			Assert.Equal(0, player.GetComponentInChildren<WeaponFlyBy>().m_audioSource.oneShotCount);
			// The fly-by collider ignores the track collider.
			Assert.True(Physics.GetIgnoreCollision(GameObject.Find("TrackCollider").GetComponent<Collider>(), flyby.m_thisCollider));

			// Spent bullets, their trails and the hit effects go back to their pools.
			TestGame.Seconds(2.5f);
			// Bullets and their trails are back in the pool by 2.5 s, and hit effects by 6.5 s.
			Assert.Empty(Active<Bullet>("Bullet"));
			Assert.Empty(Active<BaseWeapon>("BulletTrail"));
			TestGame.Seconds(4f);
			Assert.Empty(Active<HitEffect>("BulletHit"));
		}

		// A rival's autocannon shell striking a slow ship from the side: the hit rule, not a push.
		[Fact]
		public void ARivalsShellHittingASlowShipFromTheSideLeavesItsSpeed()
		{
			RaceController rc = Go();
			RacerData player = rc.GetPlayer1();
			RacerData rival = Grid(rc, 1);
			HoldRivals(rc);
			// The rival 12.8 m to the right of the ship, its guns turned on the ship's side: a shell's step lands just inside it.
			Place(player, 100f, -4f, 8f);
			// The rival is 12.8 m to the right of the ship and at rest.
			Hold(rival, 100f, 8.8f);
			Vector3 aim = player.transform.position - rival.transform.position;
			aim.y = 0f;
			rival.transform.rotation = Quaternion.LookRotation(aim, Vector3.up);
			WipeoutPhysics physics = player.GetComponent<WipeoutPhysics>();
			Rigidbody body = player.GetComponent<Rigidbody>();
			float thrust = physics.m_maxForwardThrust;

			AudioClip clip;
			// Firing through WeaponManager with the rival's own colliders, so the shell ignores
			// its own ship.
			WeaponManager.m_globalWeaponManager.Fire(HeavyMachineGun, rival.GetComponentsInChildren<Collider>(), rival.transform.Find("WeaponPoint_Gun_R"), Vector3.zero, null, out clip, rival);
			Vector3 before = body.velocity;
			// At most 15 frames. The velocity from the frame before the hit is kept so the change
			// across the hit can be compared.
			for (int i = 0; i < 15 && rival.m_targetsDamaged == 0; i++)
			{
				before = body.velocity;
				Program.Step();
			}
			Assert.Equal(1, rival.m_targetsDamaged);
			// Less than 1 m/s of change means the shell did not push the ship.
			Assert.True((body.velocity - before).magnitude < 1f, before + " -> " + body.velocity);
			Assert.True(physics.m_maxForwardThrust < thrust);
		}

		// ------------------------------------------------------------------ 4. targets and reticle, 3. missiles

		[Fact]
		public void TheReticleFollowsTheMissileTargetAndTheMissileSteersToIt()
		{
			RaceController rc = Go();
			RacerData player = rc.GetPlayer1();
			RacerData a = Grid(rc, 1), b = Grid(rc, 2), c = Grid(rc, 3);
			Hold(a, -45f, -3f);
			Hold(b, -50f, 3f);
			Hold(c, -55f, -3f);
			player.SetPlayersPreferedWeapon(Missile);
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			Reticle reticle = UnityEngine.Object.FindObjectOfType<Reticle>();
			Image image = reticle.GetComponent<Image>();
			Camera cam = player.GetCamera();
			// With every rival behind, there is no target and the reticle is fully transparent.
			TestGame.Seconds(0.2f);
			Assert.Null(player.m_targetedObjectForWeapon);
			Assert.Equal(0f, image.color.a);

			// Within 1 pixel of the target's screen point.
			Action<RacerData> over = r => {
				Vector3 sp = cam.WorldToScreenPoint(r.transform.position);
				Assert.True(Mathf.Abs(reticle.transform.position.x - sp.x) < 1f && Mathf.Abs(reticle.transform.position.y - sp.y) < 1f,
					"reticle at " + reticle.transform.position + ", target on screen at " + sp);
			};

			// Intro as a target appears, then active.
			Hold(a, 0f, -3f);
			// Half a second into the intro, alpha is between 0.3 and 0.7 and the side images are
			// still closing in; by 1.3 s they sit at ±40 with full alpha.
			TestGame.Seconds(0.5f);
			Assert.Same(a.gameObject, player.m_targetedObjectForWeapon);
			Assert.InRange(image.color.a, 0.3f, 0.7f);
			Assert.Equal(image.color.a, reticle.m_leftImage.color.a);
			Assert.InRange(reticle.m_rightImage.rectTransform.localPosition.x, 50f, 70f);
			over(a);
			TestGame.Seconds(0.8f);
			Assert.Equal(1f, image.color.a);
			Assert.Equal(40f, reticle.m_rightImage.rectTransform.localPosition.x, 3);
			Assert.Equal(-40f, reticle.m_leftImage.rectTransform.localPosition.x, 3);

			// A nearer, lined-up rival: the reticle changes over to it.
			Hold(b, -15f, -3f);
			// Two frames are enough to switch to a nearer rival that is lined up.
			Program.Step(2);
			Assert.Same(b.gameObject, player.m_targetedObjectForWeapon);
			Assert.Equal(1f, image.color.a);
			over(b);

			// Both gone behind: outro.
			Hold(a, -50f, 3f);
			Hold(b, -45f, -3f);
			// The outro is partly faded at 0.5 s and fully faded by 1.2 s.
			TestGame.Seconds(0.5f);
			Assert.Null(player.m_targetedObjectForWeapon);
			Assert.InRange(image.color.a, 0.3f, 0.7f);
			TestGame.Seconds(0.7f);
			Assert.Equal(0f, image.color.a);

			// A missile at a rival ahead in the other lane turns to it; its blast shakes the follow camera.
			Hold(c, 5f, 3f);
			TestGame.Seconds(0.5f);
			Assert.Same(c.gameObject, player.m_targetedObjectForWeapon);
			TapFire();
			// A missile slot holds one shot.
			Assert.Equal(0, player.GetAmmoCount());
			Missile missile = Assert.Single(Active<Missile>("Missile"));
			Program.WaitUntil(() => !missile.gameObject.activeSelf, 3f, "the missile to hit");
			Assert.True(c.GetComponent<WipeoutPhysics>().m_hitWeapon > 0f);
			Assert.Equal(1, player.m_targetsDamaged);
			Assert.Single(Active<HitEffect>("MissileHit"));
			SmoothFollow follow = cam.GetComponent<SmoothFollow>();
			Assert.Equal(follow.m_explosionFrequency, (float)Field(follow, "m_shakeFrequency"));
			// The blast also starts the shake timer.
			Assert.True((float)Field(follow, "m_shakeTimer") >= 0f);

			// A missile at a rival racing 20 m ahead at a front-runner's pace catches it, steers into it and hits: hit glow, top
			// thrust lowered.
			TestGame.Seconds(1f);
			// Both ships move at 55 m/s, with c 20 m ahead; c's thrust is raised so it keeps
			// racing.
			Place(player, 0f, 0f, 55f);
			Place(c, 20f, 0f, 55f);
			c.Physics.m_maxForwardThrustBaseValue = c.Physics.m_maxForwardThrust = 61.2f;
			c.SetRaceMode();
			// The slot is empty after the first missile, so it is filled again.
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			Program.Step(2);
			Assert.Same(c.gameObject, player.m_targetedObjectForWeapon);
			WipeoutPhysics cp = c.GetComponent<WipeoutPhysics>();
			float thrust = cp.m_maxForwardThrust;
			TapFire();
			Program.WaitUntil(() => player.m_targetsDamaged == 2, 3f, "the missile to hit the racing rival");
			Assert.True(cp.m_hitWeapon > 0f && cp.m_maxForwardThrust < thrust);
		}

		// ------------------------------------------------------------------ rules: weapon modes, ammunition, targets

		[Fact]
		public void WeaponModesAmmunitionAndTargetChoiceFollowTheirRules()
		{
			// Only mines are defensive; None and MissileExplosion have no mode.
			Assert.Equal(WeaponPad.Mode.Offensive, WeaponManager.GetWeaponMode(MachineGun));
			Assert.Equal(WeaponPad.Mode.Offensive, WeaponManager.GetWeaponMode(HeavyMachineGun));
			Assert.Equal(WeaponPad.Mode.Offensive, WeaponManager.GetWeaponMode(Missile));
			Assert.Equal(WeaponPad.Mode.Defensive, WeaponManager.GetWeaponMode(Mine));
			Assert.Equal(WeaponPad.Mode.Disabled, WeaponManager.GetWeaponMode(WeaponManager.WeaponType.None));
			Assert.Equal(WeaponPad.Mode.Disabled, WeaponManager.GetWeaponMode(WeaponManager.WeaponType.MissileExplosion));

			RaceController rc = Go();
			RacerData player = rc.GetPlayer1();
			RacerData a = Grid(rc, 1), b = Grid(rc, 2), c = Grid(rc, 3);
			HoldRivals(rc);
			Program.Step();

			// On the grid: the lined-up rival 12 m ahead beats the one 8 m away in the other lane; the leader has none.
			Assert.Same(b.gameObject, player.m_targetedObjectForWeapon);
			Assert.Same(a.gameObject, c.m_targetedObjectForWeapon);
			Assert.Null(a.m_targetedObjectForWeapon);
			// A defensive weapon aims at the nearest rival behind.
			Place(player, 10f, -3f, 0f);
			// The player is now ahead of everyone at 10 m; the nearest behind is a, 22 m back.
			player.EnableWeaponSlot(WeaponPad.Mode.Defensive);
			Program.Step();
			Assert.Same(a.gameObject, player.m_targetedObjectForWeapon);
			// Offensive: the nearer of two lined-up rivals; none beyond 100 m.
			player.EnableWeaponSlot(WeaponPad.Mode.Disabled);
			// Offensive targeting is also used when the slot is disabled.
			Place(player, -30f, -3f, 0f);
			// b is 25 m ahead and c 50 m ahead, both in the player's lane.
			Hold(b, -5f, -3f);
			Hold(c, 20f, -3f);
			Program.Step();
			Assert.Same(b.gameObject, player.m_targetedObjectForWeapon);
			// b is now 140 m ahead, beyond the 100 m range.
			Place(player, -145f, -3f, 0f);
			Program.Step();
			Assert.Null(player.m_targetedObjectForWeapon);
			player.EnableWeaponSlot(WeaponPad.Mode.Defensive);

			// Ammunition: a refresh fills the slot again; a held slot is not changed for the other kind.
			WipeoutPhysics wp = player.GetComponent<WipeoutPhysics>();
			Assert.Equal(Mine, wp.CurrentActiveWeapon());
			// Refilling a slot of 1 mine brings it back to 2.
			player.ReduceAmmoCount();
			player.EnableWeaponSlot(WeaponPad.Mode.Defensive);
			Assert.Equal(2, player.GetAmmoCount());
			// A slot that is held is not changed for the other kind.
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			Assert.True(player.IsDefensiveWeapon());
			// Disabled empties the slot.
			player.EnableWeaponSlot(WeaponPad.Mode.Disabled);
			Assert.False(player.IsWeaponActive());
			Assert.Equal(0, player.GetAmmoCount());
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			player.ReduceAmmoCount();
			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			Assert.Equal(3, player.GetAmmoCount());
			player.EnableWeaponSlot(WeaponPad.Mode.Defensive);
			Assert.True(player.IsOffsensiveActive());
			// Three shots use up the offensive slot.
			for (int i = 0; i < 3; i++)
				player.ReduceAmmoCount();
			Assert.False(player.IsWeaponActive());
			// The offensive slot's ammunition by the preferred weapon; rivals prefer the autocannon.
			WeaponManager.WeaponType[] kinds = { Missile, Mine, HeavyMachineGun };
			// Missile 1, mine 2, autocannon 3.
			int[] ammo = { 1, 2, 3 };
			for (int i = 0; i < kinds.Length; i++)
			{
				// Cleared first, since a held slot would not be replaced.
				player.EnableWeaponSlot(WeaponPad.Mode.Disabled);
				player.SetPlayersPreferedWeapon(kinds[i]);
				player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
				Assert.Equal(ammo[i], player.GetAmmoCount());
			}
			Assert.Equal(HeavyMachineGun, a.GetComponent<WipeoutPhysics>().GetPlayersPreferedWeapon());
		}

		// ------------------------------------------------------------------ 5. turrets, target practice, wall sparks

		[Fact]
		public void TurretsFireAtTheirIntervalTargetsExplodeAndWallsSpark()
		{
			RaceController rc = Go();
			RacerData player = rc.GetPlayer1();
			// The rivals are held well behind, away from the target and the turret.
			HoldRivals(rc);
			Hold(Grid(rc, 1), -45f, -3f);
			Hold(Grid(rc, 2), -50f, 3f);
			Hold(Grid(rc, 3), -55f, -3f);

			// The level's turret beside the track fires the autocannon every half second, up over the track (its shells
			// hit nothing); the shells already in the air are not counted.
			HashSet<int> earlier = new HashSet<int>(Active<Bullet>("HeavyBullet").ConvertAll(b => b.GetInstanceID()));

			// A target-practice target 10 m ahead of the player.
			GameObject explosion = EngineHost.BuildPrefab(() => Prefabs.Hit("TargetExplosion"));
			// The target is 10 m ahead in the player's lane.
			GameObject target = new GameObject("Target");
			target.transform.position = LevelScene.PointAt(-20f / LevelScene.Radius, 1f) + Vector3.Cross(Vector3.up, LevelScene.DrivingForward(-20f / LevelScene.Radius, true)) * -3f;
			target.AddComponent<Rigidbody>();
			// The target needs a collider and a rigidbody for the shots to hit it.
			target.AddComponent<BoxCollider>().size = new Vector3(2.5f, 1.5f, 1.5f);
			target.AddComponent<TargetPractice>().m_explosionPrefab = explosion;
			Vector3 targetAt = target.transform.position;

			player.EnableWeaponSlot(WeaponPad.Mode.Offensive);
			TapFire();
			Dictionary<int, float> firstSeen = new Dictionary<int, float>(), lastSeen = new Dictionary<int, float>();
			List<float> shotTimes = new List<float>();
			// 90 steps are 3 s at the 1/30 s step used below.
			for (int i = 0; i < 90; i++)
			{
				Program.Step();
				foreach (Bullet s in Active<Bullet>("HeavyBullet"))
				{
					// Shells fired before the loop are skipped, so their times are not taken as
					// shots.
					if (earlier.Contains(s.GetInstanceID()))
						continue;
					if (!firstSeen.ContainsKey(s.GetInstanceID()))
					{
						// The first frame a shell is seen is taken as its firing time.
						firstSeen[s.GetInstanceID()] = Time.time;
						shotTimes.Add(Time.time);
					}
					lastSeen[s.GetInstanceID()] = Time.time;
				}
			}
			// The target is gone, with its explosion within 2 m of where it stood.
			Assert.False(target.activeSelf);
			GameObject blast = Array.Find(UnityEngine.Object.FindObjectsOfType<HitEffect>(), h => h.name == "TargetExplosion(Clone)").gameObject;
			Assert.True((blast.transform.position - targetAt).magnitude < 2f);
			Assert.Equal(1, player.m_targetsDamaged);
			// 5 or 6 turret shells in 3 s.
			Assert.InRange(shotTimes.Count, 5, 6);
			// Spacing is compared to one decimal place.
			for (int i = 1; i < shotTimes.Count; i++)
				Assert.Equal(0.53f, shotTimes[i] - shotTimes[i - 1], 1);
			// A shell that hits nothing is returned after 2 s.
			int first = new List<int>(firstSeen.Keys).Find(k => firstSeen[k] == shotTimes[0]);
			// Lifetime is measured from first to last frame seen plus one step. For example, seen
			// from 1.000 s to 2.967 s gives 1.967 + 0.033 = 2.0 s.
			Assert.Equal(2f, lastSeen[first] - firstSeen[first] + 1f / 30f, 1);

			// The player scraping along the outer wall.
			Place(player, 100f, 10.5f, 30f);
			// 5 m/s of sideways speed to the right drives the ship into the outer wall.
			player.GetComponent<Rigidbody>().velocity += Vector3.Cross(Vector3.up, player.transform.forward) * 5f;
			TestGame.Seconds(0.5f);
			List<HitEffect> sparks = Active<HitEffect>("WallSparks");
			Assert.NotEmpty(sparks);
			// The sparks lie 130–134 m from the world origin horizontally.
			Assert.All(sparks, s => Assert.InRange(new Vector2(s.transform.position.x, s.transform.position.z).magnitude, 130f, 134f));
		}

		// ------------------------------------------------------------------ 6. speed-up pads

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ASpeedUpPadPushesTheShipAlongTheDrivingDirection(bool forward)
		{
			try
			{
				SpeedUpPadPush(forward);
			}
			finally
			{
				// The direction is a static kept across tests, so it is restored even when the
				// test fails.
				PersistentData.FrontEndTrackForwardDirection = true;
			}
		}

		static void SpeedUpPadPush(bool forward)
		{
			RaceController rc = Go(forward);
			RacerData player = rc.GetPlayer1();
			WipeoutPhysics wp = player.GetComponent<WipeoutPhysics>();
			HoldRivals(rc);
			SpeedUpPad pad = UnityEngine.Object.FindObjectOfType<SpeedUpPad>();
			// The renderer's own material instance is read, the one whose emission is checked
			// below.
			Material padMaterial = pad.m_meshRenderer.material;
			Color lit = padMaterial.GetColor("_ColorEmit");
			GameObject boost = wp.m_speedBoostEffects[0].gameObject;
			Assert.False(boost.activeSelf);

			// Starts at 45 m going forward or 75 m going reversed, so the pad is reached in either
			// driving direction.
			Place(player, forward ? 45f : 75f, 0f, 20f, forward);
			Program.WaitUntil(() => player.m_speedUpPadsHit == 1, 2f, "the speed-up pad");
			// The pad's transform is the same either way, so the push flips with the driving
			// direction.
			Vector3 push = (forward ? 1f : -1f) * pad.m_force * pad.transform.forward;
			Assert.True((wp.m_speedUpAccelerationVector - push).magnitude < 1e-3f);
			// The push duration has just been set, so it is within 0.1 s of the pad's duration.
			Assert.InRange(wp.m_speedUpAccelerationDuration, pad.m_duration - 0.1f, pad.m_duration);
			// Speed along the push before it takes effect.
			float speed = Vector3.Dot(player.GetComponent<Rigidbody>().velocity, push.normalized);
			Program.Step();
			Assert.True(boost.activeSelf);
			Assert.Same(pad.m_padHitClip, rc.m_uiCtrl.m_audioSource.clip);
			// The pad goes dark right after the hit.
			Assert.Equal(Color.black, padMaterial.GetColor("_ColorEmit"));
			TestGame.Seconds(0.8f);
			// At least 5 m/s faster along the push after 0.8 s.
			Assert.True(Vector3.Dot(player.GetComponent<Rigidbody>().velocity, push.normalized) > speed + 5f);
			// Crossing the pad counts once.
			Assert.Equal(1, player.m_speedUpPadsHit);
			// The pad lights again within 4 s.
			Program.WaitUntil(() => padMaterial.GetColor("_ColorEmit") == lit, 4f, "the pad to light again");
		}
	}
}
