/*
 * Fills a fixed set of result rows from the global race controller's racers, ordered by race end
 * time. The panel refreshes when enabled and on every new-lap event. It subscribes in OnEnable and
 * unsubscribes in both OnDisable and OnDestroy. Rows past the racer count are cleared and hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class RaceResultsPanel : MonoBehaviour
{
    public RaceResultsItem[] m_items;

	// Use this for initialization
	void OnEnable()
    {
        RaceController.AddNewLapHandler(NewLapHandler);
        UpdatePanel();
	}

    void OnDisable()
    {
        RaceController.RemoveNewLapHandler(NewLapHandler);
    }

    void OnDestroy()
    {
        RaceController.RemoveNewLapHandler(NewLapHandler);
    }


    private void NewLapHandler()
    {
        UpdatePanel();
    }


    private void UpdatePanel()
    {
        // Without a global controller the rows keep whatever they last showed.
        if(RaceController.m_globalController == null)
        {
            return;
        }

        RacerData[] racers = RaceController.m_globalController.GetRacers();

        Result[] racerResults = new Result[racers.Length];

        int count = 0;
        foreach (RacerData racer in racers)
        {
            racerResults[count++] = new Result(racer.m_racerName, racer.RaceEndTime);
        }

        // Sorts ascending by float CompareTo, so PositiveInfinity sorts after every finite time.
        System.Array.Sort<Result>(racerResults, new ResultSort());

        count = 0;
        for (; count < racerResults.Length; count++)
        {
            // m_items needs at least as many entries as there are racers, or this index throws.
            m_items[count].enabled = true;

            // A time that is infinite or at most 1 second shows "Still to Finish" with dots. For
            // example, 0 gives the placeholder and 83.5 gives a real time.
            if (racerResults[count].time != float.PositiveInfinity && racerResults[count].time > 1.0f)
            {
                m_items[count].SetItem(count, racerResults[count].name, racerResults[count].time);
            }
            else
            {
                m_items[count].SetItem(count, "Still to Finish");
            }
        }

        // Starts at the first row no racer used, so leftover rows from a larger field are hidden.
        count = racerResults.Length;
        for (; count < m_items.Length; count++)
        {
            m_items[count].DisableItem();
        }
	}


    private class Result
    {
        public string name;
        public float time;

        public Result(string n, float t)
        {
            name = n;
            time = t;
        }
    }

    private class ResultSort : IComparer<Result>
    {
        public int Compare(Result x, Result y)
        {
            return x.time.CompareTo(y.time);
        }
    }
}
