/*
 * Tracks in vis whether this object's renderer is currently seen by a camera.
 */
using UnityEngine;

public class EngineGlowHandler : MonoBehaviour
{
    public bool vis = true;

    void OnBecameVisible()
    {
        vis = true;
    }

    void OnBecameInvisible()
    {
        vis = false;
    }
}
