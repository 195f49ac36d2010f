/*
 * Shows one of two strings by the welcome-screen preference, re-read on Start and every enable so
 * the text follows later changes.
 */
using UnityEngine;
using UnityEngine.UI;


public class UISetTextInWelcomeMode : MonoBehaviour
{
    public string m_inWelcomeMode;
    public string m_inNormalMode;

    public Text m_textItem;

    void Start()
    {
        DoUpdate();
    }

    private void OnEnable()
    {
        DoUpdate();
    }

    void DoUpdate()
    {
        if (PersistentData.GetPlayerPrefs_ShowWelcomeScreen())
        {
            m_textItem.text = m_inWelcomeMode;
        }
        else
        {
            m_textItem.text = m_inNormalMode;
        }
    }

}
