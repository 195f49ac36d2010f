/*
 * Turns its own game object on or off based on the current runtime platform and whether this is a
 * development build (Debug.isDebugBuild). OnEnable works out a three-way result: -1 leaves the
 * active state alone, 0 deactivates and 1 activates. Awake calls OnEnable too, so the rule also
 * applies on instantiation. The six platform modes act only when the current platform is in
 * m_platforms, and the other four ignore the list.
 */
using UnityEngine;

public class UIActivateItemForPlatform : MonoBehaviour
{
    /// <summary>
    /// "Release" here means Debug.isDebugBuild is false.
    /// </summary>
    public enum Mode
    {
        ENABLE_ON_THESE_PLATFORMS_ALWAYS,
        DISABLE_ON_THESE_PLATFORMS_ALWAYS,

        ENABLE_ON_THESE_PLATFORMS_IN_DEVELOPMENT,
        DISABLE_ON_THESE_PLATFORMS_IN_DEVELOPMENT,

        ENABLE_ON_THESE_PLATFORMS_IN_RELEASE,
        DISABLE_ON_THESE_PLATFORMS_IN_RELEASE,

        ENABLE_IN_DEVELOPMENT,
        DISABLE_IN_DEVELOPMENT,

        ENABLE_IN_RELEASE,
        DISABLE_IN_RELEASE
    }

    public Mode m_mode;
    public RuntimePlatform[] m_platforms;

    // Because Unity's prefabs are a POS this makes it enable correctly when instantiated
    void Awake()
    {
        OnEnable();
    }

    void OnEnable()
    {
        // Stays -1 when a platform mode finds no matching platform, so the object keeps its
        // existing state.
        int setActive = -1;

        switch (m_mode)
        {
            case Mode.ENABLE_ON_THESE_PLATFORMS_ALWAYS:
            case Mode.DISABLE_ON_THESE_PLATFORMS_ALWAYS:

            case Mode.ENABLE_ON_THESE_PLATFORMS_IN_DEVELOPMENT:
            case Mode.DISABLE_ON_THESE_PLATFORMS_IN_DEVELOPMENT:

            case Mode.ENABLE_ON_THESE_PLATFORMS_IN_RELEASE:
            case Mode.DISABLE_ON_THESE_PLATFORMS_IN_RELEASE:
                // For example, ENABLE_ON_THESE_PLATFORMS_IN_RELEASE with the current platform
                // listed gives 0 in a debug build and 1 otherwise. An unlisted platform gives -1.
                foreach (RuntimePlatform rp in m_platforms)
                {
                    if (Application.platform == rp)
                    {
                        switch (m_mode)
                        {
                            case Mode.ENABLE_ON_THESE_PLATFORMS_ALWAYS:
                                setActive = 1;
                                break;
                            case Mode.DISABLE_ON_THESE_PLATFORMS_ALWAYS:
                                setActive = 0;
                                break;

                            case Mode.ENABLE_ON_THESE_PLATFORMS_IN_DEVELOPMENT:
                                setActive = Debug.isDebugBuild ? 1 : 0;
                                break;
                            case Mode.DISABLE_ON_THESE_PLATFORMS_IN_DEVELOPMENT:
                                setActive = Debug.isDebugBuild ? 0 : 1;
                                break;

                            case Mode.ENABLE_ON_THESE_PLATFORMS_IN_RELEASE:
                                setActive = Debug.isDebugBuild ? 0 : 1;
                                break;
                            case Mode.DISABLE_ON_THESE_PLATFORMS_IN_RELEASE:
                                setActive = Debug.isDebugBuild ? 1 : 0;
                                break;
                        }

                        // The inner switch's break only leaves that switch, so this check stops
                        // the loop at the first match.
                        if(setActive != -1)
                        {
                            break;
                        }
                    }
                }
                break;

            case Mode.ENABLE_IN_DEVELOPMENT:
                setActive = Debug.isDebugBuild ? 1 : 0;
                break;
            case Mode.DISABLE_IN_DEVELOPMENT:
                setActive = Debug.isDebugBuild ? 0 : 1;
                break;

            case Mode.ENABLE_IN_RELEASE:
                setActive = Debug.isDebugBuild ? 0 : 1;
                break;
            case Mode.DISABLE_IN_RELEASE:
                setActive = Debug.isDebugBuild ? 1 : 0;
                break;
        }

        // Deactivating here means that whenever something enables the object again, OnEnable runs
        // and the rule applies again.
        if (setActive == 0)
        {
            gameObject.SetActive(false);
        }
        else if (setActive == 1)
        {
            gameObject.SetActive(true);
        }
    }
}
