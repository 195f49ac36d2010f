/*
 * Counts elapsed time toward a lifetime for an effect and can deactivate its GameObject when the
 * time runs out. Subclasses extend Update and read progress through GetT_01. An infinite lifetime
 * turns counting off.
 */
using UnityEngine;

public class EffectTimer : MonoBehaviour {

    [SerializeField]
    protected float m_timeToLive;

    [SerializeField]
    protected float m_currentTime;

    [SerializeField]
    protected bool m_disableGameObjectOnCompletion;

    // Use this for initialization
    void Start ()
    {
	
	}

    /// <summary>
    /// Passing false hides the object. Passing true restarts the timer with the given lifetime, and
    /// the default of 0 makes IsActive false at once.
    /// </summary>
    public virtual void SetActive(bool v, float timeToLive=0)
    {
        m_currentTime = 0;

        if(!v)
        {
            this.gameObject.SetActive(false);  
        }
        else
        {
            m_timeToLive = timeToLive;
            this.gameObject.SetActive(true);
        }
    }

    public bool IsActive()
    {
        return this.gameObject.activeSelf && m_currentTime < m_timeToLive;
    }

    // Update is called once per frame
    protected virtual void Update ()
    {
        float dt = Time.deltaTime;

        // With an infinite lifetime the count never advances, so the effect never expires.
        if(m_timeToLive != Mathf.Infinity)
        {
            if (m_currentTime > m_timeToLive)
            {
                if(m_disableGameObjectOnCompletion)
                {
                    this.gameObject.SetActive(false);
                }

                return;
            }

            // Example: with a 1 s lifetime, once the ticks add up to 1.02 s the count passes the
            // lifetime and the object is deactivated if the flag is set.
            m_currentTime += dt;

            if (m_currentTime > m_timeToLive)
            {
                if (m_disableGameObjectOnCompletion)
                {
                    this.gameObject.SetActive(false);
                }

                return;
            }
        }
    }

    /// <summary>
    /// Returns a time val from 0 to 1
    /// </summary>
    /// <returns></returns>
    protected float GetT_01()
    {
        if(m_timeToLive == Mathf.Infinity)
        {
            return 0;
        }

        // Example: 0.25 s into a 1 s lifetime gives 0.25, and at or beyond the lifetime the result
        // is 1. A zero lifetime also gives 1, because 0 < 0 is false and the division is skipped.
        return m_currentTime < m_timeToLive ? m_currentTime / m_timeToLive : 1;
    }

}
