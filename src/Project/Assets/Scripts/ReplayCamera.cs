/*
 * Turns a trigger volume into a replay camera shot. When the player's racer enters the collider,
 * the player's own camera is disabled and the child camera switches on, and on exit the reverse
 * happens. Each LateUpdate places the child camera statically, along the Pos spline over time, or
 * along it by the player's progress through the volume. It then aims the camera statically, at the
 * player with a velocity lead, or along the Look spline in the same two ways. Init must find the
 * child camera, splines and collider before any trigger fires.
 */
using UnityEngine;

public class ReplayCamera : MonoBehaviour {

    public enum TargetMode
    {
        Static = 0,
        Player,
        Spline_Time,
        Spline_Player
    };

    public enum PositionMode
    {
        Static = 0,
        Spline_Time,
        Spline_Player
    };

    public TargetMode m_targetMode;
    public PositionMode m_positionMode;

    public float m_targetSplineTotalTimeSec = 5.0f;
    public float m_positionSplineTotalTimeSec = 5.0f;

    private GameObject m_cameraObj;
    private Camera m_camera;
    private CurvySpline m_posSpline;
    private CurvySpline m_lookSpline;

    // player stuff
    Collider m_collider;
    /// <summary>
    /// The racer being filmed; while it is null the shot is idle and LateUpdate only smooths dt.
    /// </summary>
    GameObject m_currentTrackedPlayer;

    float m_targetVal = 0.0f;
    float m_positionVal = 0.0f;

    WipeoutPhysics wp;
    /// <summary>
    /// Smoothed frame time, starting near 1/30 s, used to scale the look-ahead on the player.
    /// </summary>
    float dt = 0.1f/3f;


	void Start(){
        Init();
    }

    // ----------------------------------------------------------------------------------------
    /* initialize */
    public void Init()
    {
        // already inited?!
        if (m_camera != null)
            return;

        m_camera = GetComponentInChildren<Camera>();
        if (m_camera == null)
        {
            StopPlayback.Now("Replay Camera needs a camera!", gameObject);
        }
        else
        {
            m_cameraObj = m_camera.gameObject;
        }

        // find our splines
        CurvySpline[] splines = GetComponentsInChildren<CurvySpline>();
        foreach(CurvySpline spline in splines)
        {
            // A name containing both words counts as the position spline.
            if (spline.name.Contains("Pos"))
                m_posSpline = spline;
            else if (spline.name.Contains("Look"))
                m_lookSpline = spline;
            else
                StopPlayback.Now("Replay Camera Spline names must contain the word 'Pos' or 'Look'", gameObject);
        }


        //checkpoint management 
        m_collider = GetComponent<Collider>();
        // The collider must be a trigger for OnTriggerEnter and OnTriggerExit to fire.
        m_collider.isTrigger = true;

        // The replay camera stays off until a player enters.
        m_camera.gameObject.SetActive(false);
    }

    // ----------------------------------------------------------------------------------------
    /* update, set camera position and orientatio n*/
    void LateUpdate()
    {
        // Moving average that takes 1% of each new smoothed delta, so dt drifts slowly toward the
        // frame time.
        dt = dt * 0.99f + Time.smoothDeltaTime * 0.01f;

        if (m_currentTrackedPlayer == null)
            return;

        // get normalized distance
		float normalizedDistance = 0f;
		if(m_positionMode == PositionMode.Spline_Player || m_targetMode == TargetMode.Spline_Player){
	        // Distance of the player ahead of this transform's position along its forward axis.
	        normalizedDistance = Vector3.Dot(m_currentTrackedPlayer.transform.position - transform.position, transform.forward);
	        Vector3 sizeHalf = m_collider.bounds.extents;
	        Vector3 size = m_collider.bounds.size;
	        Vector3 along = new Vector3(Mathf.Abs(transform.forward.x), Mathf.Abs(transform.forward.y), Mathf.Abs(transform.forward.z));
	
	        // Adds half the box length along forward and divides by the full length, so 0 is one
	        // face and 1 the other: in a 20-unit box, a player 5 ahead gives (5 + 10) / 20 = 0.75.
	        // Taking the absolute forward picks the box's extent along that axis from its world
	        // bounds.
	        normalizedDistance = (normalizedDistance + Vector3.Dot(sizeHalf, along)) / Vector3.Dot(size, along);
		}
        // ------------------------------------------------------------------------------------
        /* determine position */
        switch(m_positionMode)
        {
            // static
            default:
            // Unknown values fall back to static, leaving the camera wherever it is.
            case PositionMode.Static:
                // do nothing
                break;
                // timed spline
            case PositionMode.Spline_Time:
                m_positionVal += Time.deltaTime;
                // Time since entry divided by the total runs from 0 at entry to 1 after
                // m_positionSplineTotalTimeSec seconds.
                m_cameraObj.transform.position = m_posSpline.Interpolate(m_positionVal / m_positionSplineTotalTimeSec, m_posSpline.Interpolation);
                break;
                // player based spline
            case PositionMode.Spline_Player:
                m_cameraObj.transform.position = m_posSpline.Interpolate(normalizedDistance, m_posSpline.Interpolation);
                break;
        }

        // ------------------------------------------------------------------------------------
        /* determine target */
        switch(m_targetMode)
        {
            // static
            default:
            case TargetMode.Static:
                // do nothing
                break;
                // player
            case TargetMode.Player:
                    Vector3 velo = wp.GetLinearVelocitySmoothed();
                // using smoothed velocity for lookup from replay camera
                    m_cameraObj.transform.LookAt(m_currentTrackedPlayer.transform.position + velo * (dt * 5), Vector3.up);
                break;
                // timed spline
            case TargetMode.Spline_Time:
                m_targetVal += Time.deltaTime;
                Vector3 lookAt = m_lookSpline.Interpolate(m_targetVal / m_targetSplineTotalTimeSec, m_lookSpline.Interpolation);
                m_cameraObj.transform.LookAt(lookAt, Vector3.up);
                break;
                // player based spline
            case TargetMode.Spline_Player:
                lookAt = m_lookSpline.Interpolate(normalizedDistance, m_lookSpline.Interpolation);
                m_cameraObj.transform.LookAt(lookAt, Vector3.up);
                break;
        }
    }

    // ----------------------------------------------------------------------------------------
    /* capture trigger enter */
    void OnTriggerEnter(Collider c)
    {
        // already started tracking?
        if (m_currentTrackedPlayer != null)
            return;

        RacerData rd = c.gameObject.GetComponent<RacerData>();

        // player?
        if (rd != null && rd.m_isPlayer)
        {
            m_currentTrackedPlayer = rd.gameObject;
            // Kept for the player's velocity and camera while tracking.
            wp = m_currentTrackedPlayer.GetComponent<WipeoutPhysics>();
            SetPlayerCameraEnabled(false);
            m_camera.gameObject.SetActive(true);
            // Timed splines restart from their beginning on each pass.
            m_targetVal = 0;
            m_positionVal = 0;
        }
    }

    // ----------------------------------------------------------------------------------------
    /* capture trigger exit */
    void OnTriggerExit(Collider c)
    {
        // not tracking?
        if (m_currentTrackedPlayer == null)
            return;

        RacerData rd = c.gameObject.GetComponent<RacerData>();
        
        // player?
        if (rd != null && rd.gameObject.GetInstanceID() == m_currentTrackedPlayer.GetInstanceID())
        {
            // Runs before wp is cleared, since the player camera is reached through wp.
            SetPlayerCameraEnabled(true);
            m_currentTrackedPlayer = null;
            wp = null;
            m_camera.gameObject.SetActive(false);
        }
    }

    // re-enable normal player camera
    void SetPlayerCameraEnabled(bool val)
    {
        wp.GetCamera().enabled = val;
    }
}
