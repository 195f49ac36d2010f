using System.IO;
using Xunit;

namespace Game.Tests
{
	public class SavedDataTests
	{
		[Fact]
		public void TimeTrialRecordIsKeptScrambledAndOnlyImproves()
		{
			string dir = TestGame.NewDataDir();
			TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
			PersistentData.TimeTrial_SetIfBetter(UnlockDB.UnlockableID.Level_DownTown_A_, true, 31.5f, 70.25f);
			PersistentData.TimeTrial_SetIfBetter(UnlockDB.UnlockableID.Level_DownTown_A_, true, 33f, 65f);
			byte[] file = File.ReadAllBytes(Path.Combine(dir, "persistent.dat"));
			Assert.DoesNotContain("TITR", System.Text.Encoding.ASCII.GetString(file));

			TestGame.SetStatic(typeof(PersistentData), "m_dataLoaded", false);
			PersistentData.TimeTrialResult r = PersistentData.TimeTrial_Get(UnlockDB.UnlockableID.Level_DownTown_A_, true);
			Assert.Equal(31.5f, r.lapTime);
			Assert.Equal(65f, r.raceTime);
			Assert.True(float.IsPositiveInfinity(PersistentData.TimeTrial_Get(UnlockDB.UnlockableID.Level_DownTown_A_, false).lapTime));
		}
	}
}
