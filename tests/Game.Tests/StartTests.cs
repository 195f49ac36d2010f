/*
 * Plays a quick race from the front end to its results and back. It checks that all four racers
 * are listed, sit at a plausible height, and that the front-end scene returns.
 */
using System;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void QuickRaceFromTheFrontEndRunsToTheResults()
		{
			RaceController rc = TestGame.StartQuickRace();
			Assert.True(Program.Race());

			UIController ui = UnityEngine.Object.FindObjectOfType<UIController>();
			RaceResultsItem[] items = ui.m_raceResultsPanel.GetComponentsInChildren<RaceResultsItem>();
			string[] names = Array.ConvertAll(rc.GetRacers(), r => r.m_racerName);
			Assert.Equal(4, names.Length);
			foreach (string n in names)
				Assert.Contains(items, i => i.m_name.text == n);
			// Every racer's height must lie between 0.5 and 2.
			Assert.All(rc.GetRacers(), r => Assert.InRange(r.transform.position.y, 0.5f, 2f));

			Assert.True(Program.BackToFrontEnd());
			Assert.Equal("FrontEnd", SceneManager.GetActiveScene().name);
		}
	}
}
