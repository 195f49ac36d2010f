using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Example;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	// The audio jobs: music, engine synthesis, scrapes and crashes, ambient audio and the HUD's announcement queue,
	// on the example's scenes; then the rules they rest on (FFT, wave tables, envelopes, decibels).
	public class AudioTests
	{
		// Added after EngineSynth on a ship: Unity chains an object's audio filters in component order, so this one
		// receives what the synth wrote.
		public class FilterRecorder : MonoBehaviour
		{
			/// <summary>
			/// One RMS per filter call. In this host that is one per frame, so ten steps give ten
			/// entries.
			/// </summary>
			public List<float> m_rms = new List<float>();

			void OnAudioFilterRead(float[] data, int channels)
			{
				m_rms.Add(Rms(data, 0, data.Length));
			}
		}

		/// <summary>
		/// Root mean square of d[start .. start+count). The divisor is at least 1, so count 0 gives
		/// 0 rather than NaN. Example: {1, -1, 1, -1} gives 1.
		/// </summary>
		static float Rms(float[] d, int start, int count)
		{
			double s = 0;
			for (int i = start; i < start + count; i++)
				s += d[i] * d[i];
			return (float)Math.Sqrt(s / Math.Max(1, count));
		}

		static AnimationCurve Curve(float t0, float v0, float t1, float v1)
		{
			return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
		}

		// A touch at a place of a HUD panel, given as the game normalises it (-1..1 across, -1..1 up).
		// ---------------------------------------------------------------- 1. music

		[Fact]
		public void MusicFadesInCrossFadesIntoTheRaceAndBackAndQuietensWhilePaused()
		{
			TestGame.NewDataDir();
			FrontEndController fe = Program.StartToSinglePlayer();
			BackgroundMusic music = BackgroundMusic.m_instance;
			AudioSource feLoop = music.m_audSrc;
			Assert.True(feLoop.isPlaying && feLoop.loop && feLoop.clip == music.m_clip);
			// Still at the start of its fade-in on the first frame. After 5.5 s it has reached the
			// saved front-end volume.
			Assert.True(feLoop.volume < 0.2f, "fading in: " + feLoop.volume);
			TestGame.Seconds(5.5f);
			Assert.Equal(PersistentData.GetPlayerPrefs_FEMusicVolume(), feLoop.volume, 3);

			// The options' music value is the in-game music's volume (its decibels in the mixer: MixerGetsVolumesInDecibels).
			fe.m_musicVolumeSlider.value = 0.5f;

			// In game: an intro and main pair, the intro once, the main loop from where the intro ends, the front-end loop faded out.
			fe.SetUIMode("quickrace");
			Program.Step(2);
			fe.SetVehicleShell(UnlockDB.UnlockableID.HoverCar_A_);
			fe.SetVehicleWeapons(UnlockDB.UnlockableID.Weapon_MachineGun);
			fe.SetTrack(UnlockDB.UnlockableID.Level_DownTown_A_);
			fe.PlayGame();
			AudioSource[] sources = music.GetComponentsInChildren<AudioSource>();
			// The game pair is told apart by loop: the intro has loop off, the main track loops.
			AudioSource intro = sources.First(s => s != feLoop && !s.loop);
			AudioSource main = sources.First(s => s != feLoop && s.loop);
			int pair = Array.IndexOf(music.m_gameTracks, intro.clip);
			// m_gameTracks holds pairs: an intro at an even index and its main loop right after
			// it.
			Assert.True(pair >= 0 && pair % 2 == 0 && main.clip == music.m_gameTracks[pair + 1], "pair " + pair);
			Assert.True(intro.isPlaying && !main.isPlaying && feLoop.isPlaying);
			int frames = 0;
			// Main must not start while the intro plays. 150 frames (5 s at 30 fps) bound the
			// wait.
			while (intro.isPlaying)
			{
				Assert.False(main.isPlaying);
				Program.Step();
				Assert.True(++frames < 30 * 5, "the intro ends");
			}
			Program.Step();
			// At most two frames of main have played, so it followed the intro's end with no gap.
			Assert.True(main.isPlaying && main.time < 2f / 30f, "main at " + main.time);
			TestGame.Seconds(7f);
			Assert.False(feLoop.isPlaying);
			// After the 7 s cross-fade, main sits at the options value set above.
			Assert.Equal(0.5f, main.volume, 3);
			Assert.True(main.isPlaying && !intro.isPlaying);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<BackgroundMusic>());

			// Pause (the in-game menu) lowers the music to a fifth, resume restores it.
			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			Program.Tap(ui.m_inGameMenuButton);
			TestGame.Seconds(2f);
			// A fifth of 0.5.
			Assert.Equal(0.1f, main.volume, 3);
			Program.Tap(ui.m_menuPanel, "ResumeButton");
			TestGame.Seconds(2f);
			Assert.Equal(0.5f, main.volume, 3);

			// Back to the front end: the front-end loop comes back and the game music stops; still the one instance.
			Program.Tap(ui.m_inGameMenuButton);
			TestGame.Seconds(2f);
			Program.Tap(ui.m_menuPanel, "MenuExitButton");
			Program.WaitUntil(() => SceneManager.GetActiveScene().name == "FrontEnd", 5f, "the front end");
			TestGame.Seconds(2f);
			Assert.True(feLoop.isPlaying);
			Assert.Equal(PersistentData.GetPlayerPrefs_FEMusicVolume(), feLoop.volume, 2);
			Assert.False(intro.isPlaying || main.isPlaying);
			Assert.Same(music, BackgroundMusic.m_instance);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<BackgroundMusic>());

			// Back again while the cross-fade into the game still runs: the front-end loop plays on.
			music.SetMode(BackgroundMusic.Mode.InGame);
			// Ten frames is short of the cross-fade, so the switch back lands mid-fade.
			Program.Step(10);
			music.SetMode(BackgroundMusic.Mode.FrontEnd);
			TestGame.Seconds(2f);
			Assert.True(feLoop.isPlaying);
		}

		// ---------------------------------------------------------------- 2. engine sound

		[Fact]
		public void EngineSynthIsSilentAtFirstThenPlaysItsOscillatorsByThrottleAndSpeed()
		{
			RaceController rc = TestGame.StartQuickRace();
			RacerData player = rc.GetPlayer1();
			FilterRecorder all = player.gameObject.AddComponent<FilterRecorder>();
			// A rival's synth with only its SAMPLE oscillator heard: the clip's samples arrive through SampleManager at GO.
			RacerData rival = rc.GetRacers().First(r => !r.m_isPlayer);
			// Every other oscillator is muted, so anything this filter hears comes from the
			// sample.
			foreach (EngineSynth.Oscillator o in rival.GetComponent<EngineSynth>().m_oscillator)
				if (o.m_waveType != EngineSynth.Oscillator.WaveType.SAMPLE)
					o.m_mix = 0f;
			FilterRecorder sample = rival.gameObject.AddComponent<FilterRecorder>();

			Program.Step(10);
			Assert.Equal(10, all.m_rms.Count);
			// Ten frames, ten filter calls, all exactly silent: the synth outputs nothing on its
			// first frames.
			Assert.All(all.m_rms, r => Assert.Equal(0f, r));
			TestGame.Seconds(1f);
			float idle = all.m_rms.Last();
			Assert.True(idle > 0.01f, "idle " + idle);
			// Exactly 0: before GO nothing else reaches this filter.
			Assert.Equal(0f, sample.m_rms.Last());

			Program.WaitUntil(() => rc.IsRacing(), 30f, "GO");
			Program.Step();
			Assert.True(sample.m_rms.Last() > 0.01f, "sample " + sample.m_rms.Last());

			// Thrust: the right joystick panel held high (0.8 up), touch id 1.
			EngineHost.SetTouches(Program.PanelTouch("RightJoystickPanel", 0f, 0.8f, 1));
			TestGame.Seconds(4f);
			// The average of the last ten frames evens out the per-frame RMS.
			float racing = all.m_rms.Skip(all.m_rms.Count - 10).Average();
			EngineHost.SetTouches();
			TestGame.Seconds(4f);
			float coasting = all.m_rms.Skip(all.m_rms.Count - 10).Average();
			Assert.True(racing > 2f * idle && coasting < 0.8f * racing, "idle " + idle + ", racing " + racing + ", coasting " + coasting);
		}

		// ---------------------------------------------------------------- 3. scrapes and crashes

		[Fact]
		public void WallScrapesRaiseTheScrapeSynthAndCrashesAlternateTheClipPlayersSources()
		{
			RaceController rc = TestGame.StartQuickRace();
			RacerData player = rc.GetPlayer1();
			ScrapeSynth scrape = player.GetComponentInChildren<ScrapeSynth>();
			Program.WaitUntil(() => rc.IsRacing(), 30f, "GO");
			// The RapidClipPlayer's two child sources. Crashes take them in turn, so starts[i]
			// must be i % 2.
			AudioSource[] clipSources = player.GetComponentInChildren<RapidClipPlayer>().GetComponentsInChildren<AudioSource>();
			Assert.Equal(2, clipSources.Length);

			// Thrust and steer right, into the outer wall, for five seconds; note each crash clip's start.
			Touch thrust = Program.PanelTouch("RightJoystickPanel", 0f, 0.8f, 1);
			// Id 2 on the left panel's right half steers right while thrusting.
			EngineHost.SetTouches(thrust, Program.PanelTouch("LeftJoystickPanel_R", 0f, 0f, 2));
			List<int> starts = new List<int>();
			List<float> startTimes = new List<float>();
			float[] lastTime = new float[2];
			bool[] wasPlaying = new bool[2];
			float loudest = 0f;
			// 150 frames is 5 s at 30 fps.
			for (int frame = 0; frame < 150; frame++)
			{
				Program.Step();
				loudest = Mathf.Max(loudest, scrape.m_audioSource.volume);
				for (int i = 0; i < 2; i++)
				{
					AudioSource s = clipSources[i];
					// A start is a source that began playing, or one whose time went back
					// (restarted while playing).
					if (s.isPlaying && (!wasPlaying[i] || s.time < lastTime[i]))
					{
						starts.Add(i);
						startTimes.Add(Time.time);
					}
					wasPlaying[i] = s.isPlaying;
					lastTime[i] = s.time;
				}
			}
			Assert.True(PersistentData.m_numWallScrapes > 0 && PersistentData.m_numWallBangs > 0);
			Assert.True(loudest > 0.2f, "scrape volume " + loudest);
			Assert.True(starts.Count >= 2, "crashes " + starts.Count);
			float clipLength = player.GetComponent<WipeoutPhysics>().m_shipVsWallCrash.length;
			for (int i = 0; i < starts.Count; i++)
			{
				Assert.Equal(i % 2, starts[i]);
				Assert.StartsWith("ShipVs", clipSources[starts[i]].clip.name);
				if (i > 0)
					Assert.True(startTimes[i] - startTimes[i - 1] >= clipLength - 0.01f, "crashes " + (startTimes[i] - startTimes[i - 1]) + " s apart");
			}

			// Off the walls the scrape dies away.
			EngineHost.SetTouches();
			TestGame.Seconds(3f);
			Assert.True(scrape.m_audioSource.volume < 0.01f, "scrape volume " + scrape.m_audioSource.volume);
			// The scrape loop keeps playing at near-zero volume rather than stopping.
			Assert.True(scrape.m_audioSource.isPlaying && scrape.m_audioSource.loop);
		}

		// ---------------------------------------------------------------- 4. ambient audio and HUD announcements

		// Midtown with the player alone (so the pads are the player's), set up as the front end sets up a quick race.
		static RaceController StartSoloRace()
		{
			TestGame.NewDataDir();
			Program.RegisterAll();
			RaceConfigurer.ConfigCompetitor me = new RaceConfigurer.ConfigCompetitor();
			me.m_name = RaceConfigurer.CompetitorName.RANDOM;
			me.m_physics = string.Empty;
			me.m_isPlayer = true;
			TournamentController.m_isInTournament = false;
			PersistentData.m_frontEndTrackName = UnlockDB.UnlockableID.Level_DownTown_A_;
			PersistentData.FrontEndTrackForwardDirection = true;
			PersistentData.m_frontEndGameMode = CompletionEvent.GameMode.RACE;
			PersistentData.m_frontEndSubGameMode = "";
			// Two laps, so the final-lap call comes at the first crossing of the line.
			PersistentData.m_frontEndNumLaps = 2;
			PersistentData.m_competitors = new[] { me };
			PersistentData.m_vehicleShell = UnlockDB.UnlockableID.HoverCar_A_;
			PersistentData.m_vehiclePhysics = "HoverCar_A_";
			PersistentData.m_vehicleLivery = null;
			PersistentData.m_vehicleWeapons = WeaponManager.WeaponType.MachineGun;
			PersistentData.m_timeDifficulty = new float[] { 31f, 32.25f, 33.5f };
			SceneManager.LoadScene("Level_Downtown_A_");
			Program.WaitUntil(() => RaceController.m_globalController != null, 5f, "the level");
			return RaceController.m_globalController;
		}

		[Fact]
		public void AmbienceLoopsAndHudAnnouncementsPlayOneAfterAnother()
		{
			RaceController rc = StartSoloRace();
			AudioSource announcer = UnityEngine.Object.FindObjectOfType<UIController>().m_audioSource;
			List<string> played = new List<string>();
			AudioClip current = null;
			bool wasPlaying = false;
			float wasTime = 0f;
			// Always returns false, so WaitUntil's outcome rests on the other condition. It is
			// called each frame to log each clip as it starts.
			Func<bool> watch = () =>
			{
				// && binds tighter than ||: the clip changed, or the same clip began playing
				// again.
				if (announcer.clip != current || announcer.isPlaying && !wasPlaying)
				{
					// the one before was heard to its end
					Assert.False(wasPlaying, current != null ? current.name + " cut off" : "");
					if (current != null)
						Assert.Equal(current.length, wasTime, 2);
					current = announcer.clip;
					played.Add(current.name);
				}
				wasPlaying = announcer.isPlaying;
				wasTime = announcer.time;
				return false;
			};

			// watch() comes first so that it runs on every frame, including the one where the race
			// check turns true.
			Program.WaitUntil(() => watch() || rc.IsRacing(), 30f, "GO");
			// Shown for 0.5 s, giving the TutorialAppear and TutorialDisappear sounds.
			rc.SetTutorialTextBox("Hold the right side to thrust", 0.5f);
			EngineHost.SetTouches(Program.PanelTouch("RightJoystickPanel", 0f, 0.8f, 1));
			Program.WaitUntil(() => watch() || played.Contains("FinalLap") && !announcer.isPlaying, 40f, "the final lap call");
			EngineHost.SetTouches();
			// Three countdown claxons, GO, the tutorial box, the pads along the lap, then the
			// final lap, in that order.
			Assert.Equal(new[] { "Claxon321", "Claxon321", "Claxon321", "ClaxonGO", "TutorialAppear", "TutorialDisappear",
				"SpeedUpPadHit", "OffensiveWeapon", "WeaponPadHit", "FinalLap" }, played);

			AmbientAudio ambience = UnityEngine.Object.FindObjectOfType<AmbientAudio>();
			AudioSource loop = ambience.GetComponent<AudioSource>();
			// The race ran past two lengths of the ambience clip, so the loop has wrapped yet
			// still plays.
			Assert.True(Time.time > 2f * ambience.m_clip.length);
			Assert.True(loop.isPlaying && loop.loop && loop.clip == ambience.m_clip);
		}

		// ---------------------------------------------------------------- rules

		static EngineSynth.Oscillator Osc(EngineSynth.Oscillator.WaveType type, float frequency = 1f)
		{
			// At 1 Hz by default, with a flat amplitude of 1 and a flat frequency envelope of 0,
			// so pitch stays at m_frequency.
			EngineSynth.Oscillator o = new EngineSynth.Oscillator();
			o.m_name = type.ToString();
			o.m_waveType = type;
			o.m_frequency = frequency;
			o.m_amplitudeEnvelope = Curve(0f, 1f, 1f, 1f);
			o.m_frequencyEnvelope = Curve(0f, 0f, 1f, 0f);
			// harmonics in the lowest tenth of the band only
			o.m_harmonicNoiseSpectrum = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.1f, 1f), new Keyframe(0.1001f, 0f), new Keyframe(1f, 0f));
			return o;
		}

		/// <summary>
		/// drive sets the envelopes once. Each sample then advances by 1/44100 s.
		/// </summary>
		static float[] Play(EngineSynth.Oscillator o, int count, float drive = 0f)
		{
			o.UpdateEnvelopes(drive);
			float[] v = new float[count];
			for (int i = 0; i < count; i++)
				v[i] = o.GetSample(1f / 44100f);
			return v;
		}

		// One period of each table at 1 Hz (44100 samples): the value at 0, 1/4, 1/2 and 3/4 of it.
		[Theory]
		[InlineData(EngineSynth.Oscillator.WaveType.SINE, 0f, 1f, 0f, -1f)]
		[InlineData(EngineSynth.Oscillator.WaveType.TRIANGLE, 0f, 1f, 0f, -1f)]
		[InlineData(EngineSynth.Oscillator.WaveType.SAWTOOTH, 0f, 0.5f, -1f, -0.5f)]
		[InlineData(EngineSynth.Oscillator.WaveType.SQUARE, 1f, 1f, -1f, -1f)]
		public void OscillatorWaveTables(EngineSynth.Oscillator.WaveType type, float v0, float v1, float v2, float v3)
		{
			EngineSynth.Oscillator o = Osc(type);
			// A sample rate of 44100, so at 1 Hz a period is 44100 samples and a quarter is 11025.
			o.Reset(44100);
			// One sample past a period: v[44100] starts the second period and must equal v[0].
			float[] v = Play(o, 44100 + 1);
			Assert.Equal(v0, v[0], 3);
			Assert.Equal(v1, v[11025], 3);
			Assert.Equal(v2, v[22050], 3);
			Assert.Equal(v3, v[33075], 3);
			Assert.Equal(v[0], v[44100], 3);
			Assert.All(v, x => Assert.InRange(x, -1f, 1f));
		}

		// The noise tables: white noise fills -1..1; harmonic noise is normalised to a peak of 1 and holds only the
		// harmonics its spectrum curve lets through.
		[Fact]
		public void NoiseTables()
		{
			EngineSynth.Oscillator white = Osc(EngineSynth.Oscillator.WaveType.WHITENOISE);
			white.Reset(44100);
			float[] w = Play(white, 44100);
			Assert.True(w.Min() < -0.9f && w.Max() > 0.9f && Math.Abs(w.Average()) < 0.05f);

			EngineSynth.Oscillator harmonic = Osc(EngineSynth.Oscillator.WaveType.HARMONICNOISE);
			harmonic.Reset(44100);
			// 32768, a power of two for the FFT.
			int n = 1 << 15;
			float[] h = Play(harmonic, n);
			Assert.Equal(1f, h.Max(x => Math.Abs(x)), 3);
			Exocortex.DSP.Transforms.RFFT(h, n, Exocortex.DSP.FourierDirection.Forward);
			double low = 0, high = 0;
			for (int k = 1; k < n / 2; k++)
			{
				// The power at bin k is summed from h[k] and h[n - k].
				double p = h[k] * h[k] + h[n - k] * h[n - k];
				// Below n/20 (1638) is the lowest tenth of the n/2 band. Two bins past the cut are
				// left out of both sums.
				if (k < n / 2 / 10) low += p;
				else if (k > n / 2 / 10 + 2) high += p;
			}
			Assert.True(high < 1e-6 * low, "low " + low + ", high " + high);
		}

		// The envelopes, driven by throttle or speed: the amplitude curve times the mix scales the wave, the frequency
		// curve adds to the oscillator's frequency.
		[Fact]
		public void EnvelopesScaleAmplitudeAndFrequency()
		{
			EngineSynth.Oscillator o = Osc(EngineSynth.Oscillator.WaveType.SQUARE);
			o.m_mix = 0.5f;
			o.m_amplitudeEnvelope = Curve(0f, 0f, 100f, 1f);
			o.m_frequencyEnvelope = Curve(0f, 0f, 100f, 1f);
			o.Reset(44100);
			// Drive 0 puts the amplitude curve at 0: silence.
			Assert.All(Play(o, 100, 0f), x => Assert.Equal(0f, x));

			o.Reset(44100);
			// Drive 100: amplitude 1 × mix 0.5 = 0.5; frequency 1 Hz + 1 = 2 Hz.
			float[] v = Play(o, 22051, 100f);
			// 2 Hz: a half period is 11025 samples
			Assert.Equal(0.5f, v[0], 4);
			Assert.Equal(0.5f, v[11024], 4);
			Assert.Equal(-0.5f, v[11025], 4);
			Assert.Equal(0.5f, v[22050], 4);

			o.Reset(44100);
			// Drive 50: amplitude 0.5 × mix 0.5 = 0.25 on the square's first, positive sample.
			Assert.Equal(0.25f, Play(o, 1, 50f)[0], 3);
		}

		// The options' values in the mixer, in decibels: 20 log10 of the value, -144 dB for silence.
		[Fact]
		public void MixerGetsVolumesInDecibels()
		{
			TestGame.Start("FrontEnd");
			FrontEndController fe = UnityEngine.Object.FindObjectOfType<FrontEndController>();
			float[] values = { 1f, 0.5f, 0.1f, 0f };
			// 20 log10(0.5) = -6.0206 and 20 log10(0.1) = -20. Zero would be -infinity, so it is
			// held at -144.
			float[] decibels = { 0f, -6.0206f, -20f, -144f };
			for (int i = 0; i < values.Length; i++)
			{
				fe.m_musicVolumeSlider.value = values[i];
				// Effects take the values in reverse, so the two sliders never match and each
				// mixer parameter is shown to follow its own slider.
				fe.m_sfxVolumeSlider.value = values[values.Length - 1 - i];
				Assert.Equal(decibels[i], TestGame.Mixer("MusicVolume"), 3);
				Assert.Equal(decibels[values.Length - 1 - i], TestGame.Mixer("SfxVolume"), 3);
			}
		}

		// A SAMPLE oscillator needs a mono clip: a stereo clip or none logs the error when the synth starts.
		[Fact]
		public void SampleOscillatorWithoutAMonoClipLogsItsError()
		{
			TestGame.NewDataDir();
			EngineSynth.Oscillator stereo = Osc(EngineSynth.Oscillator.WaveType.SAMPLE);
			stereo.m_name = "Stereo";
			// 4410 samples, 2 channels, 44100 Hz: a tenth of a second of stereo.
			stereo.m_sample = AudioClip.Create("StereoHum", 4410, 2, 44100, false);
			EngineSynth.Oscillator none = Osc(EngineSynth.Oscillator.WaveType.SAMPLE);
			none.m_name = "NoClip";
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			// The error is read from console output. The finally restores the console even if the
			// step throws.
			Console.SetOut(log);
			try
			{
				GameObject go = new GameObject("Engine");
				go.AddComponent<AudioSource>();
				go.AddComponent<EngineSynth>().m_oscillator = new[] { stereo, none };
				// One step starts the synth, which checks its oscillators' clips.
				EngineHost.Step();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("Error: Oscillator Stereo needs a mono audio clip", log.ToString());
			Assert.Contains("Error: Oscillator NoClip needs a mono audio clip", log.ToString());

			// A new process's sample manager, nothing loaded yet (as here, where no clip was taken): GO's update throws nothing.
			Type fresh = new AssemblyLoadContext(null, true).LoadFromAssemblyPath(typeof(EngineSynth).Assembly.Location).GetType("SampleManager");
			// A static Update with no arguments. The test passes if it does not throw.
			fresh.GetMethod("Update").Invoke(null, null);
		}
	}
}
