/*
 * When enabled, offers player one's best lap and race time to persistent storage for the current
 * front-end track and direction. It then reads back the stored record and shows the stored times
 * next to this session's times.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeTrialResultsPanel : MonoBehaviour {

    public Text m_bestLapTimeEver;
    public Text m_bestLapTimeThisSession;
    public Text m_bestRaceTimeEver;
    public Text m_raceTimeThisSession;
	
    // Use this for initialization
	void OnEnable () {
        UpdatePanel();
	}

    private void UpdatePanel()
    {
        if(RaceController.m_globalController == null)
        {
            return;
        }

        RacerData player = RaceController.m_globalController.GetPlayer1();

        float bestlapTime = player.BestLapTime;
        float raceTime = player.RaceTime;
        // The save runs before the read, so the "ever" fields already reflect this session's times
        // whenever they were stored.
        PersistentData.TimeTrial_SetIfBetter(PersistentData.m_frontEndTrackName, PersistentData.FrontEndTrackForwardDirection, bestlapTime, raceTime);
        

        PersistentData.TimeTrialResult result = PersistentData.TimeTrial_Get(PersistentData.m_frontEndTrackName, PersistentData.FrontEndTrackForwardDirection);


        // The "ever" fields come from the stored record, while the session fields below use the
        // racer's own values.
        m_bestLapTimeEver.text = RaceController.TimeToString(result.lapTime);
        m_bestRaceTimeEver.text = RaceController.TimeToString(result.raceTime);

        m_raceTimeThisSession.text = RaceController.TimeToString(raceTime);
        m_bestLapTimeThisSession.text = RaceController.TimeToString(bestlapTime);
    }
}
