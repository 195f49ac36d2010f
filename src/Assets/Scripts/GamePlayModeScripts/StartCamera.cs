/*
 * Plays an intro camera move on the game camera before handing control back to the game camera's
 * SmoothFollow. Init finds the child Camera, which serves only as the start pose, and the child
 * splines, then deactivates that child camera. SetGameCamera must be called before Play. Play
 * copies the start pose onto the game camera, disables its SmoothFollow and activates this object.
 * LateUpdate then moves and aims the game camera by elapsed time, and when both tracks are
 * finished it deactivates itself and re-enables SmoothFollow.
 */
using UnityEngine;

public class StartCamera : MonoBehaviour {

    public enum PositionMode { StartCam_Static, StartCam_Spline_Time }
    public enum TargetMode { StartCam_Static, StartCam_Player, StartCam_Spline_Time }

    public TargetMode m_targetMode;
    public PositionMode m_positionMode;

    public float    m_targetSplineTotalTimeSec  = 5.0f;
    public float    m_positionSplineTotalTimeSec = 5.0f;

    private GameObject m_baseCameraObj;
    private Camera m_camera;

    private CurvySpline m_posSpline;
    private CurvySpline m_lookSpline;

    private GameObject m_currentTrackedPlayer;

    private float m_targetVal;
    private float m_positionVal;


    // Object we will move
    private GameObject m_actualCamera;
    private SmoothFollow m_actualCameraPositionComponent;

    private bool m_isPlaying = false;

    // Use this for initialization
    void Start()
    {
        Init();
    }

    /// <summary>
    /// Returns at once after a camera has been found, so later calls do nothing.
    /// </summary>
    public void Init()
    {
        if(m_camera != null)
        {
            return;
        }

        m_camera = GetComponentInChildren<Camera>();
        if(m_camera == null)
        {
            StopPlayback.Now("StartCamera needs a camera!", this.gameObject);
        }
        else
        {
            m_baseCameraObj = m_camera.gameObject;
        }

        CurvySpline[] splines = GetComponentsInChildren<CurvySpline>();

        foreach(CurvySpline spline in splines)
        {
            // A name containing both words counts as Pos because Pos is tested first. A later
            // spline with a matching name replaces an earlier one.
            if(spline.name.Contains("Pos"))
            {
                m_posSpline = spline;
            }
            else if(spline.name.Contains("Look"))
            {
                m_lookSpline = spline;
            }
            else
            { 
                StopPlayback.Now("StartCamera Spline names must contain the word 'Pos' or 'Look'", this.gameObject);
            }
        }

        m_camera.gameObject.SetActive(false);
        m_isPlaying = false;
    }


    void LateUpdate()
    {
        bool positionMatch = true;
        bool targetMatch = true;

        float t = 0.0f;
        // positionMatch and targetMatch start true, so a static mode counts as finished at once.
        // With both modes static, the sequence ends in the first LateUpdate after Play.
        switch(m_positionMode)
        {
            case PositionMode.StartCam_Static:
                break;
            case PositionMode.StartCam_Spline_Time:

                m_positionVal += Time.deltaTime;

                // Example with the 5 s default: after 2.5 s, t is 0.5, a parameter halfway along
                // the spline. The position track is done once t reaches 1.
                t = m_positionVal / m_positionSplineTotalTimeSec; 
                m_actualCamera.transform.position = m_posSpline.Interpolate(t, m_posSpline.Interpolation);
                positionMatch = t >= 1.0f;

                break;
        }

        switch(m_targetMode)
        {
            case TargetMode.StartCam_Static:
                break;
            // Player mode never clears targetMatch, so the length of the sequence then comes from
            // the position track alone.
            case TargetMode.StartCam_Player:

                if(m_currentTrackedPlayer != null)
                {
                    m_actualCamera.transform.LookAt(m_currentTrackedPlayer.transform.position, Vector3.up);
                }

                break;
            case TargetMode.StartCam_Spline_Time:

                m_targetVal += Time.deltaTime;

                t = m_targetVal / m_targetSplineTotalTimeSec; 
                Vector3 target = m_lookSpline.Interpolate(t, m_lookSpline.Interpolation);

                m_actualCamera.transform.LookAt(target, Vector3.up);

                targetMatch = t >= 1.0f;

                break;
        }

        if(positionMatch && targetMatch)
        {
            m_isPlaying = false;
            // Deactivating this object stops LateUpdate until Play activates it again.
            this.gameObject.SetActive(false);
            m_actualCameraPositionComponent.enabled = true;
        }
    }


    public bool IsPlaying()
    {
        // True only between Play and the frame in which both tracks finish, or until Init runs
        // again.
        return m_isPlaying;
    }

    public void Play()
    {
        // Both timers restart from zero so that each Play runs the full length of the splines.
        m_positionVal = m_targetVal = 0.0f;
        this.gameObject.SetActive(true);
        m_actualCamera.transform.position = m_baseCameraObj.transform.position;
        m_actualCamera.transform.rotation = m_baseCameraObj.transform.rotation;
        m_isPlaying = true;
        // SmoothFollow stays disabled while the scripted motion drives the game camera.
        m_actualCameraPositionComponent.enabled = false;
    }

    public void SetPlayer(GameObject player)
    {
        m_currentTrackedPlayer = player;
    }

    public void SetGameCamera(SmoothFollow c)
    {
        m_actualCamera = c.gameObject;
        m_actualCameraPositionComponent = c;
    }
}
