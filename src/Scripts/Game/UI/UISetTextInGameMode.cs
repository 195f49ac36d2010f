/*
 * Shows the label configured for the current front-end game mode, or a default when none matches,
 * refreshing on Start and each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISetTextInGameMode : MonoBehaviour
{
    [System.Serializable]
    public class Label
    {
        [SerializeField]
        public CompletionEvent.GameMode m_mode;

        [SerializeField]
        public string m_string;
    }


    [SerializeField]
    public string m_defaultLabel;
    public Label[] m_labels;
    public Text m_textItem;

	void Start ()
    {
        DoIt();		
	}

    private void OnEnable()
    {
        DoIt();
    }



    void DoIt()
    {
        bool found = false;
        // There is no break, so when several labels share a mode the last one wins.
        foreach (Label l in m_labels)
        {
            if (l.m_mode == PersistentData.m_frontEndGameMode)
            {
                m_textItem.text = l.m_string;
                found = true;
            }
        }

        if (!found)
        {
            m_textItem.text = m_defaultLabel;
        }
    }
}
