/*
 * Tests UnlockDB's unlock and purchase records, the front-end unlock icons, the store dialog flow,
 * the level analytics log lines, and the RNG, FileHelpers and CSV helpers these rely on. UnlockDB
 * keeps its state in static caches, so most tests begin with Fresh (a new data directory, then
 * Restart) and end with Restart, which makes the next test reload from disk instead of seeing
 * stale state. The helpers rebuild what the game writes: HashOf repeats the device-bound purchase
 * code, and the scrambled-int helpers walk unlocks.dat with one RNG sequence from its start. UI
 * tests drive the game through Program taps and steps and move time on with TestGame.Seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using ID = UnlockDB.UnlockableID;
using IAPID = UnlockDB.InAppPurchaseID;

namespace Game.Tests
{
	/// <summary>
	/// Tests here share UnlockDB's statics, PlayerPrefs and the console, so each one clears what it
	/// changed before it returns.
	/// </summary>
	public class UnlockPurchaseTests
	{
		// A restart forgets the unlocks and purchases UnlockDB had loaded; the next call reads them from the files again.
		static void Restart()
		{
			// Clearing the three cached fields by reflection makes UnlockDB load again on its next
			// use; if one stayed set, a test would see the previous test's unlocks, queue or
			// purchases.
			TestGame.SetStatic(typeof(UnlockDB), "m_unlockDB", null);
			TestGame.SetStatic(typeof(UnlockDB), "m_displayToUser", null);
			TestGame.SetStatic(typeof(UnlockDB), "m_purchaseDB", null);
			// The public unlock-all switch is reset as well, so one test can't leave every item
			// unlocked for the next.
			UnlockDB.m_unlockAll = false;
		}

		/// <summary>
		/// The new data directory has to exist before Restart so that the reload reads empty files
		/// from it; the path is returned so tests can find unlocks.dat.
		/// </summary>
		static string Fresh()
		{
			string dir = TestGame.NewDataDir();
			Restart();
			return dir;
		}

		static string HashOf(IAPID id, string device)
		{
			// The order is graphics vendor, graphics name, pack id, then device, and it must match
			// what UnlockDB stores under the "Hash" pref; changing only the device part gives a
			// different code, which is how the theory tells devices apart.
			return UnlockDB.Code(SystemInfo.graphicsDeviceVendor + SystemInfo.graphicsDeviceName + id.ToString() + device);
		}

		static List<int> ReadScrambledInts(string path)
		{
			List<int> ints = new List<int>();
			// Each unscrambled value moves the sequence on, so reading must start from a fresh
			// default RNG at the file's first int.
			RNG rng = new RNG();
			using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
			{
				while (r.BaseStream.Position < r.BaseStream.Length)
					ints.Add(rng.UnScrambleInt(r));
			}
			return ints;
		}

		static void WriteScrambledInts(string path, params int[] ints)
		{
			// A fresh default RNG writes with the same sequence the game uses from the start of
			// the file, so the game reads this hand-made file as if it had written it.
			RNG rng = new RNG();
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				foreach (int i in ints)
					rng.Scramble(i, w);
			}
		}

		static bool Shown(GameObject go)
		{
			// activeSelf counts an icon as shown even while its parent is hidden, so only the
			// icon's own switch is tested.
			return go.activeSelf;
		}

		// ---------------------------------------------------------------- job 1: unlocks

		[Fact]
		public void UnlocksStartWithTheDefaultsAndAreKeptAcrossRestarts()
		{
			Fresh();
			ID[] defaults = { ID.Level_Tutorial_A_, ID.Level_DownTown_A_, ID.HoverCar_A_, ID.HoverCar_A_Diffuse_Liv00, ID.HoverCar_A_Diffuse_Liv01, ID.Weapon_MachineGun };
			Assert.All(defaults, id => Assert.True(UnlockDB.IsUnlocked(id), id + " unlocked"));
			Assert.True(UnlockDB.IsLocked(ID.HoverCar_B_));
			Assert.True(UnlockDB.IsLocked(ID.HoverCar_A_Diffuse_Liv02));
			Assert.True(UnlockDB.IsLocked(ID.Level_DownTown_B_));
			Assert.Empty(UnlockDB.m_displayToUser);

			// With the default second argument an unlock also joins the display queue; passing
			// false at the next call unlocks without queuing, so only HoverCar_B_ is queued.
			Assert.Equal(UnlockDB.UnlockStatus.Unlocked, UnlockDB.Unlock(ID.HoverCar_B_));
			Assert.Equal(UnlockDB.UnlockStatus.Unlocked, UnlockDB.Unlock(ID.Level_DownTown_B_, false));
			Assert.Equal(UnlockDB.UnlockStatus.AlreadyUnlocked, UnlockDB.Unlock(ID.HoverCar_B_));
			Assert.Equal(UnlockDB.UnlockStatus.AlreadyUnlocked, UnlockDB.Unlock(ID.Weapon_MachineGun));
			// Both None and an id outside the known list come back Invalid and are not queued.
			Assert.Equal(UnlockDB.UnlockStatus.Invalid, UnlockDB.Unlock(ID.None));
			Assert.Equal(UnlockDB.UnlockStatus.Invalid, UnlockDB.Unlock((ID)0x05000000));
			Assert.Equal(new[] { ID.HoverCar_B_ }, UnlockDB.m_displayToUser);

			// After the reload, the unlocks and the display queue are both read back from the
			// file.
			Restart();
			Assert.True(UnlockDB.IsUnlocked(ID.HoverCar_B_));
			Assert.True(UnlockDB.IsUnlocked(ID.Level_DownTown_B_));
			Assert.Equal(new[] { ID.HoverCar_B_ }, UnlockDB.m_displayToUser);

			// Clearing the queue is saved to disk, while the unlocks themselves stay.
			UnlockDB.ClearUndisplayedUnlocks();
			Restart();
			Assert.True(UnlockDB.IsUnlocked(ID.HoverCar_B_));
			Assert.Empty(UnlockDB.m_displayToUser);

			UnlockDB.Unlock(ID.Weapon_Mine);
			// ClearProgress goes back to the defaults both in memory and on disk, as the reload
			// below shows; the queue is emptied as well.
			UnlockDB.ClearProgress();
			Assert.True(UnlockDB.IsLocked(ID.HoverCar_B_));
			Assert.True(UnlockDB.IsLocked(ID.Weapon_Mine));
			Assert.Empty(UnlockDB.m_displayToUser);
			Assert.All(defaults, id => Assert.True(UnlockDB.IsUnlocked(id)));
			Restart();
			Assert.True(UnlockDB.IsLocked(ID.HoverCar_B_));
			Restart();
		}

		// unlocks.dat: scrambled ints from one RNG sequence: 0, the queue's length, the queue, then every unlocked id.
		// Ids that are not in the list are dropped when read.
		[Fact]
		public void UnlockFileHoldsTheQueueThenTheUnlockedSetScrambled()
		{
			string dir = Fresh();
			string path = Path.Combine(dir, "unlocks.dat");
			UnlockDB.Unlock(ID.Level_Docklands_A_);
			UnlockDB.Unlock(ID.Weapon_Missile);

			byte[] raw = File.ReadAllBytes(path);
			List<int> ints = ReadScrambledInts(path);
			// The first int is 0, yet its raw bytes are not all zero, so scrambling covers the
			// leading value too.
			Assert.NotEqual(new byte[4], raw.Take(4).ToArray());
			Assert.Equal(0, ints[0]);
			Assert.Equal(2, ints[1]);
			Assert.Equal(new[] { (int)ID.Level_Docklands_A_, (int)ID.Weapon_Missile }, ints.Skip(2).Take(2));
			// After the four leading ints (0, queue length 2, two queued ids) come 8 ids: the 6
			// defaults plus the 2 new unlocks.
			Assert.Equal(8, ints.Count - 4);
			// Contains, not a position check, because the order of the unlocked set is not tested.
			Assert.Contains((int)ID.HoverCar_A_Diffuse_Liv01, ints.Skip(4));
			Assert.Contains((int)ID.Weapon_Missile, ints.Skip(4));

			// A hand-made file: a queue of two (Level_DownTown_C_ and 0x7777), then an unlocked
			// set of HoverCar_Speed_ and 0x05000001; the test expects both hex values to be
			// dropped.
			WriteScrambledInts(path, 0, 2, (int)ID.Level_DownTown_C_, 0x7777, (int)ID.HoverCar_Speed_, 0x05000001);
			Restart();
			Assert.True(UnlockDB.IsUnlocked(ID.HoverCar_Speed_));
			// Of the queue only Level_DownTown_C_ survives; 0x7777 is dropped.
			Assert.Equal(new[] { ID.Level_DownTown_C_ }, UnlockDB.m_displayToUser);
			// The defaults come back unlocked even though the file leaves them out.
			Assert.True(UnlockDB.IsUnlocked(ID.Level_Tutorial_A_));
			// The dropped value is missing when the file is read again, so loading rewrote it.
			Assert.DoesNotContain(0x05000001, ReadScrambledInts(path));
			Restart();
		}

		// The ship and track buttons of the front end: nothing on an owned unlocked item, the padlock on a locked free one,
		// the locked-and-unpaid icon on a locked Game Pack one, the purchase icon once a Game Pack item is unlocked.
		[Fact]
		public void UnlockableShowsPadlockOrPurchaseIcons()
		{
			Fresh();
			// Starting into single player builds the front end together with its Unlockable
			// buttons.
			FrontEndController fe = Program.StartToSinglePlayer();
			Unlockable shipA = fe.m_unlockables.First(u => u.m_unlockId == ID.HoverCar_A_);
			Unlockable shipB = fe.m_unlockables.First(u => u.m_unlockId == ID.HoverCar_B_);
			Unlockable parkRow = fe.m_unlockables.First(u => u.m_unlockId == ID.Level_DownTown_B_);

			Assert.False(Shown(shipA.m_padlock) || Shown(shipA.m_purchaseIcon) || Shown(shipA.m_purchaseButLockedIcon));
			// Level_DownTown_B_ is locked but needs no purchase, so it shows only the padlock.
			Assert.True(Shown(parkRow.m_padlock));
			Assert.False(Shown(parkRow.m_purchaseIcon) || Shown(parkRow.m_purchaseButLockedIcon));
			// HoverCar_B_ is locked and belongs to a pack not yet bought, so it shows the
			// locked-and-unpaid icon instead of the padlock.
			Assert.True(Shown(shipB.m_purchaseButLockedIcon));
			Assert.False(Shown(shipB.m_padlock) || Shown(shipB.m_purchaseIcon));

			UnlockDB.Unlock(ID.HoverCar_B_);
			// The test refreshes the button itself after Unlock before checking the icons.
			shipB.UpdateAppearance();
			Assert.True(Shown(shipB.m_purchaseIcon));
			Assert.False(Shown(shipB.m_padlock) || Shown(shipB.m_purchaseButLockedIcon));
			Restart();
		}

		// ---------------------------------------------------------------- job 2: purchases

		[Fact]
		public void PurchasesAreKeptAsADeviceHashAndNoneIsAlwaysOwned()
		{
			Fresh();
			// None counts as bought with nothing stored.
			Assert.True(UnlockDB.IsPurchased(IAPID.None));
			Assert.True(UnlockDB.IsNotPurchased(IAPID.GamePack1));
			// Items follow their pack: HoverCar_A_ and Level_DownTown_B_ need none, while
			// HoverCar_B_ and Weapon_Missile need one not yet bought.
			Assert.True(UnlockDB.IsPurchased(ID.HoverCar_A_));
			Assert.True(UnlockDB.IsPurchased(ID.Level_DownTown_B_));
			Assert.True(UnlockDB.IsNotPurchased(ID.HoverCar_B_));
			Assert.True(UnlockDB.IsNotPurchased(ID.Weapon_Missile));
			// The first load already stores None's code for this device in the pref.
			Assert.Equal(HashOf(IAPID.None, SystemInfo.deviceUniqueIdentifier), PlayerPrefs.GetString("Hash", ""));

			// AddPurchase takes the product id string; after the reload the pack and its item are
			// owned, read back from the pref.
			UnlockDB.AddPurchase("GamePack1");
			Restart();
			Assert.True(UnlockDB.IsPurchased(IAPID.GamePack1));
			Assert.True(UnlockDB.IsPurchased(ID.HoverCar_Speed_Diffuse_Liv05));
			// Contains, because the pref can hold more than one code.
			Assert.Contains(HashOf(IAPID.GamePack1, SystemInfo.deviceUniqueIdentifier), PlayerPrefs.GetString("Hash", ""));

			UnlockDB.RemovePurchase("GamePack1");
			Restart();
			Assert.True(UnlockDB.IsNotPurchased(IAPID.GamePack1));
			Assert.True(UnlockDB.IsPurchased(IAPID.None));
			// Removing the pack leaves the pref as it was at first load, holding None's code
			// alone.
			Assert.Equal(HashOf(IAPID.None, SystemInfo.deviceUniqueIdentifier), PlayerPrefs.GetString("Hash", ""));
			Restart();
		}

		// The Hash only owns a pack when it holds that pack's code for this device and graphics; an empty Hash still owns None.
		[Theory]
		[InlineData("this device", true)]
		[InlineData("another device", false)]
		[InlineData("plain pack name", false)]
		[InlineData("empty", false)]
		public void PurchaseHashCountsOnlyThisDevicesPackCode(string hash, bool owned)
		{
			Fresh();
			// "this device" uses the real device id so the code matches; "another device" changes
			// only the device part; "plain pack name" stores the bare id instead of a code;
			// "empty" stores an empty pref.
			string value = hash == "this device" ? HashOf(IAPID.GamePack1, SystemInfo.deviceUniqueIdentifier)
				: hash == "another device" ? HashOf(IAPID.GamePack1, "ffffffffffffffffffffffffffffffff")
				: hash == "plain pack name" ? "GamePack1" : "";
			PlayerPrefs.SetString("Hash", value);
			Assert.Equal(owned, UnlockDB.IsPurchased(IAPID.GamePack1));
			// Level_DownTown_F_ is expected to follow GamePack1's ownership in every case.
			Assert.Equal(owned, UnlockDB.IsPurchased(ID.Level_DownTown_F_));
			Assert.True(UnlockDB.IsPurchased(IAPID.None));
			Restart();
		}

		// ---------------------------------------------------------------- job 3: the store

		static IAPDialogController OpenDialogOnShip(FrontEndController fe, ID ship)
		{
			// A quick race opens vehicle choice; tapping a ship that is not owned must open the
			// store dialog, which the assert checks.
			Program.Tap(fe.m_pageSinglePlayer, "QuickRaceButton");
			Program.Tap(fe.m_pageVehicle_Shell, "Ship_" + ship);
			Assert.True(fe.m_iapDialogController.gameObject.activeSelf);
			return fe.m_iapDialogController;
		}

		static IAPDialogController.DisplayText[] ShownTexts(IAPDialogController d)
		{
			// Turns the indexes of active text objects into DisplayText values, so the array order
			// and the enum order must line up.
			return Enumerable.Range(0, d.m_displayText.Length).Where(i => d.m_displayText[i].gameObject.activeSelf)
				.Select(i => (IAPDialogController.DisplayText)i).ToArray();
		}

		[Fact]
		public void StoreDialogShowsTheModeAndTheUnpaidPurchaseFails()
		{
			Fresh();
			FrontEndController fe = Program.StartToSinglePlayer();
			AudioSource audio = fe.m_audioSource;
			// The chosen ship is stored so the test can check later that failing or cancelling a
			// purchase does not change it.
			ID ship = PersistentData.m_vehicleShell;
			IAPDialogController d = OpenDialogOnShip(fe, ID.HoverCar_B_);
			Assert.Equal(new[] { IAPDialogController.DisplayText.LockedAndUnPurchased }, ShownTexts(d));
			Assert.True(d.m_buyButton.gameObject.activeSelf);
			Assert.True(d.m_cancelButton.gameObject.activeSelf);
			Assert.False(d.m_restoreButton.gameObject.activeSelf);
			Assert.False(d.m_okButton.gameObject.activeSelf);
			Assert.Equal("GamePack1 : $0.99\nProduct GamePack1", d.m_purchaseInfo.text);
			Assert.Equal("GamePack1", IAP.m_globalInstance.GetProduct(0).definition.id);
			Assert.False(IAP.m_globalInstance.GetProduct(0).hasReceipt);

			// Buy plays the select sound, shows Please Wait and hides Buy and Cancel, so no second
			// purchase can start while one is pending.
			d.m_buyButton.onClick.Invoke();
			Assert.Equal(new[] { IAPDialogController.DisplayText.PleaseWait }, ShownTexts(d));
			Assert.False(d.m_buyButton.gameObject.activeSelf || d.m_cancelButton.gameObject.activeSelf);
			Assert.Same(fe.m_buttonSelect, audio.lastOneShotClip);
			// The failure answer arrives within these two steps, and the dialog then offers only
			// OK.
			Program.Step(2);
			Assert.Equal(new[] { IAPDialogController.DisplayText.PurchaseFailed }, ShownTexts(d));
			Assert.True(d.m_okButton.gameObject.activeSelf);
			// OK closes the dialog with the back sound, and nothing is bought.
			Program.Tap(d.m_okButton);
			Assert.False(d.gameObject.activeSelf);
			Assert.Same(fe.m_buttonBack, audio.lastOneShotClip);
			Assert.True(UnlockDB.IsNotPurchased(IAPID.GamePack1));
			Assert.Equal(ship, PersistentData.m_vehicleShell);

			// Unlocked but unpaid: the other text; Cancel closes it with the back sound. No late answer comes.
			UnlockDB.Unlock(ID.HoverCar_B_);
			Program.Tap(fe.m_pageVehicle_Shell, "Ship_" + ID.HoverCar_B_);
			Assert.Equal(new[] { IAPDialogController.DisplayText.UnPurchased }, ShownTexts(d));
			// The one-shot count is kept so the test can show Cancel plays exactly one sound.
			int sounds = audio.oneShotCount;
			Program.Tap(d.m_cancelButton);
			Assert.False(d.gameObject.activeSelf);
			Assert.Equal(sounds + 1, audio.oneShotCount);
			Assert.Same(fe.m_buttonBack, audio.lastOneShotClip);
			// Waiting past the timeout checks that a closed dialog is not opened again.
			TestGame.Seconds(11f);
			Assert.False(d.gameObject.activeSelf);
			Assert.Equal(ship, PersistentData.m_vehicleShell);
			Restart();
		}

		// A purchase the test lets through reaches ProcessPurchase, which on this (Linux) player neither validates nor adds
		// the pack and sends no answer: after 10 s the dialog says something went wrong; the pack stays unpaid.
		[Fact]
		public void PurchaseLetThroughOnThisPlatformTimesOutUnpaid()
		{
			Fresh();
			FrontEndController fe = Program.StartToSinglePlayer();
			IAPDialogController d = OpenDialogOnShip(fe, ID.HoverCar_Speed_);
			// This switch is static; finally turns it off again so later tests see failing
			// purchases even if an assert throws.
			UnityPurchasing.TestPurchasesGoThrough = true;
			try
			{
				d.m_buyButton.onClick.Invoke();
				// At 9 s the dialog is still waiting; 1.5 s more takes it past 10 s.
				TestGame.Seconds(9f);
				Assert.Equal(new[] { IAPDialogController.DisplayText.PleaseWait }, ShownTexts(d));
				TestGame.Seconds(1.5f);
			}
			finally
			{
				UnityPurchasing.TestPurchasesGoThrough = false;
			}
			Assert.Equal(new[] { IAPDialogController.DisplayText.SomethingWentWrong }, ShownTexts(d));
			Assert.True(d.m_okButton.gameObject.activeSelf);
			Assert.False(d.m_buyButton.gameObject.activeSelf);
			Assert.True(UnlockDB.IsNotPurchased(IAPID.GamePack1));
			// Checking again after the reload shows nothing was saved to disk.
			Restart();
			Assert.True(UnlockDB.IsNotPurchased(IAPID.GamePack1));
			Program.Tap(d.m_okButton);
			Assert.False(d.gameObject.activeSelf);
			Restart();
		}

		// ---------------------------------------------------------------- job 5: analytics

		[Fact]
		public void LevelStartAndExitSendTheirAnalyticsEvents()
		{
			// Restart comes first so UnlockDB reloads under the state that FreshStart sets up.
			Restart();
			SavedDataTests.FreshStart();
			TournamentController.m_tournamentRaceGUID = TournamentScene.RootGuid;	// as a visit to the map leaves it: the quick race clears it
			TournamentController.m_isInTournament = false;
			// Analytics events are written to the console, so it is captured; finally puts it back
			// and forgets the race records even if the race fails.
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				SavedDataTests.RaceTimeTrialOnMidtown();
				Assert.True(Program.BackToFrontEnd());
			}
			finally
			{
				Console.SetOut(console);
				SavedDataTests.ForgetRecords();
			}
			string[] lines = log.ToString().Split('\n');
			// The expected fields are built from the race's own settings; tournamentid is empty
			// because the race is not in a tournament, and the livery is read from PersistentData.
			string race = "{level=Level_DownTown_A_, direction=1, tournamentid=, difficulty=0.5, vehicle=HoverCar_A_, livery=" + PersistentData.m_vehicleLiveryIndex;
			// TrimEnd removes any carriage return that splitting on '\n' leaves at a line end.
			Assert.Equal("Analytics: StartLevel " + race + "}", lines.Single(l => l.StartsWith("Analytics: StartLevel")).TrimEnd());
			string end = lines.Single(l => l.StartsWith("Analytics: ExitLevel"));
			// StartsWith lets the exit line carry further fields after these.
			Assert.StartsWith("Analytics: ExitLevelComplete " + race + ", restarts=0, trackscrapes=" + PersistentData.m_numWallScrapes
				+ ", trackbangs=" + PersistentData.m_numWallBangs + "}", end);
			Restart();
		}

		// ---------------------------------------------------------------- rules: RNG and file helpers

		[Fact]
		public void RngScramblesAndUnscramblesIntsFloatsLongsAndStrings()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			RNG rng = new RNG();
			rng.Scramble(0, w);
			rng.Scramble(-123456789, w);
			rng.Scramble(3000000000u, w);
			rng.Scramble(31.5f, w);
			rng.Scramble(-9876543210123L, w);
			rng.Scramble("TITR 33554435#F 31.5 65", w);
			rng.Scramble("", w);
			rng.Scramble(40000, w);
			w.Flush();
			byte[] bytes = ms.ToArray();
			// Ints, the uint and the float take 4 bytes each and the long takes 8; a string is a
			// 4-byte length plus one byte per char, so 4+23 here and 4 for the empty one: 59 bytes
			// in all.
			Assert.Equal(4 + 4 + 4 + 4 + 8 + 4 + 23 + 4 + 4, bytes.Length);
			Assert.DoesNotContain("TITR", System.Text.Encoding.ASCII.GetString(bytes));
			Assert.NotEqual(new byte[4], bytes.Take(4).ToArray());

			BinaryReader r = new BinaryReader(new MemoryStream(bytes));
			RNG back = new RNG();
			Assert.Equal(0, back.UnScrambleInt(r));
			Assert.Equal(-123456789, back.UnScrambleInt(r));
			Assert.Equal(3000000000u, back.UnScrambleUInt(r));
			Assert.Equal(31.5f, back.UnScrambleFloat(r));
			Assert.Equal(-9876543210123L, back.UnScrambleLong(r));
			Assert.Equal("TITR 33554435#F 31.5 65", back.UnScrambleString(r));
			Assert.Equal("", back.UnScrambleString(r));
			// The 40000 written as an int is read here as a string length; it is over the limit,
			// so an empty string comes back.
			Assert.Equal("", back.UnScrambleString(r));		// a length over 32767 is refused

			// Another seed reads something else; a seed of 0 is the default one.
			Assert.NotEqual(0, new RNG(1, 2).UnScrambleInt(new BinaryReader(new MemoryStream(bytes))));
			Assert.Equal(0, new RNG(0, 5).UnScrambleInt(new BinaryReader(new MemoryStream(bytes))));
		}

		[Fact]
		public void FileHelpersWriteAndReadBackStringsVectorsAndQuaternions()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			FileHelpers.WriteLiteral(w, "SPLN");
			FileHelpers.WriteASCIIString(w, "Level_DownTown_A_");
			FileHelpers.WriteString(w, "Größe ✓");
			FileHelpers.Write(w, new Vector3(1.5f, -2f, 300.25f));
			FileHelpers.Write(w, new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
			w.Flush();

			BinaryReader r = new BinaryReader(new MemoryStream(ms.ToArray()));
			Assert.True(FileHelpers.CheckLiteral(r, "SPLN"));
			Assert.Equal("Level_DownTown_A_", FileHelpers.ReadASCIIString(r));
			// WriteString writes a char count and then two bytes per char, so the test reads the
			// count and passes count*2 bytes to GetString.
			int chars = r.ReadInt32();
			Assert.Equal("Größe ✓", FileHelpers.GetString(r.ReadBytes(chars * 2)));
			Vector3 v = FileHelpers.ReadVector(r);
			Assert.Equal(new[] { 1.5f, -2f, 300.25f }, new[] { v.x, v.y, v.z });
			Quaternion q = FileHelpers.ReadQuaternion(r);
			Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.9f }, new[] { q.x, q.y, q.z, q.w });
			// The stream is fully used up, so the writes add no extra bytes.
			Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
			// GetBytes writes two bytes per char, low byte first: 'A' gives 41 00 and U+2601 gives
			// 01 26.
			Assert.Equal(new byte[] { 0x41, 0x00, 0x01, 0x26 }, FileHelpers.GetBytes("A\u2601"));
			// A literal that differs only in its last char fails the check.
			Assert.False(FileHelpers.CheckLiteral(new BinaryReader(new MemoryStream(ms.ToArray())), "SPLX"));
		}

		[Theory]
		[InlineData("Hammer,HoverCar_B_,2", new[] { "Hammer", "HoverCar_B_", "2" })]
		[InlineData("\"Klaw\",HoverCar_Speed_,0", new[] { "Klaw", "HoverCar_Speed_", "0" })]
		[InlineData("\"Smith, John\",HoverCar_A_,1", new[] { "Smith, John", "HoverCar_A_", "1" })]
		[InlineData("a,\"x, y, z\",b", new[] { "a", "x, y, z", "b" })]
		[InlineData("\"\",,end", new[] { "", "", "end" })]
		[InlineData("\"comma at end,\"", new[] { "comma at end," })]
		[InlineData("single", new[] { "single" })]
		public void CsvRowsSplitOnCommasOutsideQuotes(string row, string[] fields)
		{
			// Quoted fields lose their quotes and keep the commas inside them; an empty quoted
			// field and an empty plain field both give "".
			Assert.Equal(fields, FileHelpers.ParseCSVRow(row));
		}
	}
}
