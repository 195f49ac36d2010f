/*
 * Shows one row of a results table: a zero-padded position, a name, and either a formatted time or
 * a dotted placeholder. Filling a row activates its object, and DisableItem blanks the row and
 * hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceResultsItem : MonoBehaviour {

    public Text m_position;
    public Text m_name;
    public Text m_time;

	public void SetItem(int position, string name, float time)
    {
        // The position is zero-based: index 0 shows "01" and index 9 shows "10".
        m_position.text = (position + 1).ToString("00");
        m_name.text = name;
        m_time.text = RaceController.TimeToString_Thousandths(time);

        gameObject.SetActive(true);
    }

    public void SetItem(int position, string name)
    {
        m_position.text = (position + 1).ToString("00");
        m_name.text = name;
        m_time.text = ".........";

        gameObject.SetActive(true);
    }

    public void ClearItem()
    {
        m_position.text = string.Empty;
        m_name.text = string.Empty;
        m_time.text = string.Empty;

        // The row stays active with blank text; only DisableItem hides it.
        gameObject.SetActive(true);
    }

    public void DisableItem()
    {
        ClearItem();
        gameObject.SetActive(false);
    }
}
