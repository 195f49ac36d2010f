/*
 * When enabled, shows player one's targets hit, weapons fired and hit ratio as a percentage. It
 * reads the stats only once per enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetPracticeResultsPanel : MonoBehaviour
{
    public Text m_targetsHitText;
    public Text m_weaponsFiredText;
    public Text m_hitRatioText;

    // Use this for initialization
    void OnEnable ()
    {
        UpdatePanel();
	}

    private void UpdatePanel()
    {
        if(RaceController.m_globalController == null)
        {
            return;
        }

        RacerData player = RaceController.m_globalController.GetPlayer1();
        

        int hit = player.m_targetsDamaged;
        int fired = player.m_weaponsFired;
        // The fired > 0 guard avoids dividing by zero. For example, 3 hits from 4 shots gives
        // 0.75, then 75, shown as "75.00%".
        float percentageOfHits = fired > 0 ? (float)hit / (float)fired : 0.0f;
        percentageOfHits *= 100.0f;

        m_targetsHitText.text = hit.ToString();
        m_weaponsFiredText.text = fired.ToString();
        m_hitRatioText.text = percentageOfHits.ToString("0.00") + "%";
    }
}
