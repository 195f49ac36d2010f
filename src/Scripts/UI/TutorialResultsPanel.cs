/*
 * When enabled, only checks that a global race controller exists and displays nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialResultsPanel : MonoBehaviour
{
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

    }
}
