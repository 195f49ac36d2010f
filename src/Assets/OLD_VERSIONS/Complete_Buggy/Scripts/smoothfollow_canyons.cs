/*
 * Places a camera behind and above a followed target and keeps it aimed at that target, with
 * optional noise shake on top. Each LateUpdate stores the frame time in dt, which
 * LateUpdate_Vec3PosBlend and the shake code then read. The camera position comes from
 * LateUpdate_Vec3PosBlend, with the shake offset added, and then LookAt turns it toward the
 * target. Shakes are started by Explosion, LargeWeaponFired or SmallWeaponFired, and then run down
 * over later frames through UpdateShake and GetShake. Every enabled instance is kept in a static
 * list, so RegisterExplosion can shake all cameras at once.
 */
using UnityEngine; using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Camera-Control/Smooth Follow")]
public class SmoothFollow_Old : MonoBehaviour
{
    public Transform m_smoothFollowTarget;
    public Transform m_shipTarget;
	/// <summary>
	/// Smoothed and clamped acceleration term, written only by SetAcceleration. It is added to
	/// distance, so a positive value pulls the camera further back.
	/// </summary>
	private float m_acc;
	public float distance = 5f;
	[Range(0, 1)]
	public float m_accFilter = 0.05f;
	public float m_accMul = 0.25f;
	public float m_accMin = -1.0f;
	public float m_accMax = 1.0f;
	public float height = 2.5f;
	public float heightDamping = 2f;
	public float rotationDamping = 3f;
	/// <summary>
	/// Up vector that GetUpAxis uses only in SurfaceUp mode. SetUp moves it gradually toward each
	/// new surface normal.
	/// </summary>
	Vector3 m_surfaceUp = Vector3.up;
	[SerializeField]
	float m_surfaceBlend = 0.9f;
	public enum UpMode { WorldUp, TargetUp, SurfaceUp }
    public UpMode m_useUp;
	public Camera m_camera;
	/// <summary>
	/// One-shot triggers that can be ticked in the inspector. LateUpdate fires the matching shake
	/// and clears the flag in the same frame.
	/// </summary>
	public bool m_testExplosion;
	public bool m_testLargeWeapon;
	public bool m_testSmallWeapon;
	
	void Start() 
	{ 
		Init(); 
		// Start and OnEnable can both run for the same instance, so the Contains check keeps the
		// camera from being listed twice.
		if (!m_globalFollowCameras.Contains(this))
		{
			m_globalFollowCameras.Add(this);
		}
	}

	void OnEnable()
	{
		if (!m_globalFollowCameras.Contains(this))
		{
			m_globalFollowCameras.Add(this);
		}
	}

	void OnDisable()
	{
		// Removal runs on both disable and destroy, so a disabled camera no longer receives
		// RegisterExplosion calls until OnEnable adds it back.
		if (m_globalFollowCameras.Contains(this))
		{
			m_globalFollowCameras.Remove(this);
		}
	}

	void OnDestroy()
	{
		if (m_globalFollowCameras.Contains(this))
		{
			m_globalFollowCameras.Remove(this);
		}
	}




	/// <summary>
	/// Registry shared by every instance of this class.
	/// </summary>
	public static List<SmoothFollow_Old> m_globalFollowCameras = new List<SmoothFollow_Old>();

	
	public static void RegisterExplosion(Vector3 p)
	{
		Debug.Log ("Applying Explosion at " + p +" to " + m_globalFollowCameras.Count + " cameras");
		// Each camera works out its own amplitude from its distance to p inside Explosion, so
		// cameras far from the blast shake less.
		foreach (SmoothFollow_Old sf in m_globalFollowCameras)
		{
			sf.Explosion(p);
		}

	}
	
	/// <summary>
	/// Set the position to follow and camera to try and keep up vector
	/// </summary>
	public void SetUp(Vector3 up)
	{
		// Keeps 90% of the old up vector and takes 10% of the new one. For example, old (0,1,0)
		// and new (1,0,0) blend to (0.1,0.9,0), which normalizes to about (0.11,0.99,0). Repeated
		// calls therefore converge on a steady surface normal over several frames rather than
		// jumping.
		m_surfaceUp = Vector3.Lerp(up, m_surfaceUp, m_surfaceBlend).normalized;
	}
	
	public void Init () 
	{
		if (m_camera == null) { m_camera = GetComponent<Camera>(); }
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
		// Stored in a field because the position blend and the shake timer both read it later in
		// this frame.
		dt = Time.smoothDeltaTime;
		
		if (m_smoothFollowTarget == null) 
		{
			// With no target, nothing below can run. This frame only reports the problem and picks
			// the first WipeoutPhysics found as the target, so the camera starts following on the
			// next frame.
			StopPlayback.Now("The smoothFollow Target is not set. You need at least one player in the scene",this);
			WipeoutPhysics[] participants = FindObjectsOfType<WipeoutPhysics>();
			if (participants != null && participants.Length > 0)
				m_smoothFollowTarget = participants[0].transform; //Get first player
			return;
		}
		
		Vector3 shake_pos = Vector3.zero;
		Vector3 shake_target = Vector3.zero;
		if (UpdateShake(dt))
		{
			GetShake(out shake_pos, out shake_target);
		}

        // Only the Vec3PosBlend variant drives the camera here.
        Vector3 clampedTarget = LateUpdate_Vec3PosBlend();

        clampedTarget += shake_pos;
		transform.position = clampedTarget;
		
		//looking at the target's position + a shake
		transform.LookAt(m_smoothFollowTarget.position + shake_target,GetUpAxis());


		if (m_testExplosion)
		{
			m_testExplosion = false;
			Explosion(this.transform.position);
		}
		if (m_testLargeWeapon)
		{
			m_testLargeWeapon = false;
			LargeWeaponFired();
		}
		if (m_testSmallWeapon)
		{
			m_testSmallWeapon = false;

			SmallWeaponFired();
		}
	}

	/// <summary>
	/// Pulls newPos in front of nearby competitor ships that sit between it and the target. Player
	/// 1 itself is skipped, and so is any ship more than two logical segments away.
	/// </summary>
	void CollideWithShips(ref Vector3 newPos)
	{
		RaceController rc = RaceController.m_globalController;
		if (rc == null)
		{
			return;
		}

		RaycastHit hit = new RaycastHit();
        
        RacerData player1 = rc.GetPlayer1();
        int curSeg = player1.LogicalSplineCurrentSegment;
        for ( int i = 0; i < rc.GetNumCompetitors(); ++i)
        {
            RacerData otherShip = rc.GetCompetitor(i);
            if (otherShip.GetInstanceID() == player1.GetInstanceID())
            {
                continue;
            }
            int segDelta = rc.GetLogicalWrappedDeltaAbs(otherShip.LogicalSplineCurrentSegment, curSeg);
			
            if (segDelta > 2)
            {
                // ship too far away... check next one;
                continue;
            }
            Vector3 toTarget = newPos - m_smoothFollowTarget.position;
            // The ray starts four times the camera-to-target offset beyond the camera. For
            // example, with the target at the origin and newPos at (0,0,-5), the origin is
            // (0,0,-25) and the ray length is 25. This lets a ship just behind the camera also be
            // detected.
            Vector3 ray_origin = (newPos + toTarget * 4);

            toTarget = m_smoothFollowTarget.position - ray_origin;
            float len = toTarget.magnitude;
            toTarget *= (1.0f / len);


            Ray ray = new Ray(ray_origin, toTarget);
            if (otherShip.Physics.Raycast(ray, ref hit, len))
			{
				// Places the camera 1.5 units short of the hit point, on the ray's origin side. In
				// the example, a hit at distance 18 gives (0,0,-8.5).
				newPos = ray.origin + ray.direction * (hit.distance - 1.5f);
            }

        }
	}

	
	Vector3 GetUpAxis()
	{
		switch (m_useUp)
		{
			case UpMode.WorldUp:
				return Vector3.up;
			case UpMode.TargetUp:
				return m_smoothFollowTarget.up;
			case UpMode.SurfaceUp:
				return m_surfaceUp;
		}
		// Reached only for enum values outside the three named cases.
		return Vector3.up;
	}

    Vector3 LateUpdate_OriginalWithYHack()
	{
		// Calculate the current rotation angles
		float wantedRotationAngle = m_smoothFollowTarget.eulerAngles.y;
		// If the target is upside down (its up.y is not positive), the wanted height flips below
		// the target instead of above it.
		float wantedHeight = m_smoothFollowTarget.position.y + (m_smoothFollowTarget.up.y>0 ? height : -height);
		float currentRotationAngle = transform.eulerAngles.y;
		float currentHeight = transform.position.y;




		// Damp the rotation around the y-axis
		currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * dt);
		// Mathf.Lerp clamps its factor to [0,1]. With heightDamping 2 and dt 1/60, the camera
		// covers about 3.3% of the height gap per frame; a dt of 0.5 or more snaps it there at
		// once.
		currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * dt);
		// Convert the angle into a rotation
		Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		Vector3 vec3Position = m_smoothFollowTarget.position;
		// Places the camera distance + m_acc behind the target along the damped yaw only. Pitch
		// and roll of the target do not affect where the camera sits horizontally.
		vec3Position -= currentRotation * Vector3.forward * (distance + m_acc);

		// Set the height of the camera
		vec3Position = new Vector3 (vec3Position.x, currentHeight, vec3Position.z);

		return vec3Position;
	}

    Vector3 LateUpdate_Vec3PosBlend()
    {

        // Works pretty well but has problems when flying into the ground and trying to get out of it

        // Calculate the current rotation angles
        float wantedRotationAngle = m_smoothFollowTarget.eulerAngles.y;
        Vector3 wantedPosition = m_smoothFollowTarget.position + m_smoothFollowTarget.up * height;
        float currentRotationAngle = transform.eulerAngles.y;
        Vector3 currentPos = transform.position;





        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * dt);
        // The whole position is blended toward the point above the target along its own up axis,
        // but only the y component is used below. X and z still come from the damped yaw.
        currentPos = Vector3.Lerp(currentPos, wantedPosition, heightDamping * dt);
        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
        Vector3 vec3Position = m_smoothFollowTarget.position;
        vec3Position -= currentRotation * Vector3.forward * (distance + m_acc);

        // Set the height of the camera
        vec3Position = new Vector3(vec3Position.x, currentPos.y, vec3Position.z);



        return vec3Position;
    }


    Vector3 LateUpdate_Original()
    {

        // Calculate the current rotation angles
        float wantedRotationAngle = m_smoothFollowTarget.eulerAngles.y;
        float wantedHeight = m_smoothFollowTarget.position.y + height;
        float currentRotationAngle = transform.eulerAngles.y;
        float currentHeight = transform.position.y;




        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * dt);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * dt);
        // Convert the angle into a rotation
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);
        
        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        Vector3 vec3Position = m_smoothFollowTarget.position;
        vec3Position -= currentRotation * Vector3.forward * (distance + m_acc);

        // Set the height of the camera
        vec3Position = new Vector3(vec3Position.x, currentHeight, vec3Position.z);

        return vec3Position;
    }



	/// <summary>
	/// Used until the first LateUpdate overwrites it with Time.smoothDeltaTime.
	/// </summary>
	float dt = (1.0f / 30.0f);
	
	float m_shakeFrequency;
	AnimationCurve m_shakeTimeCurve;
	float m_shakeAmplitude;
	/// <summary>
	/// A negative value means no shake is running. StartCameraShake sets it to 0, and UpdateShake
	/// sets it back to -1 once the curve has ended.
	/// </summary>
	float m_shakeTimer = -1;

	void StartCameraShake (float frequency, float amplitude, AnimationCurve falloff)
	{
		m_shakeFrequency = frequency;
		m_shakeAmplitude = amplitude;
		m_shakeTimeCurve = falloff;
		m_shakeTimer = 0;
	}

	bool UpdateShake(float dt)
	{
		// When dt is zero (for example while paused), the timer does not advance and no offset is
		// applied this frame.
		if (m_shakeTimer < 0 || dt == 0)
		{
			return false;
		}

		m_shakeTimer += dt;
		// The shake lasts as long as the time of the falloff curve's last key, so the curve needs
		// at least one key.
		if (m_shakeTimer > m_shakeTimeCurve.keys[m_shakeTimeCurve.keys.Length - 1].time)
		{
			m_shakeTimer = -1;
		}
		return m_shakeTimer >= 0;
	}
	void GetShake(out Vector3 position, out Vector3 target)
	{
		// The frequency scales how fast the noise is sampled, and the falloff curve times the
		// amplitude sets the size of the offset.
		float t = m_shakeTimer * m_shakeFrequency;
        float amp = m_shakeTimeCurve.Evaluate(m_shakeTimer) * m_shakeAmplitude;
        // PerlinNoise returns values roughly in [0,1], so subtracting 0.5 centres each axis on
        // zero. Fixed second coordinates keep the three axes uncorrelated.
        float x = Mathf.PerlinNoise(t, 0.5f) - 0.5f;
        float y = Mathf.PerlinNoise(t, 0.25f) - 0.5f;
		float z = Mathf.PerlinNoise(t, 0.75f) - 0.5f;
		position = new Vector3(x,y,z) * amp;
		// The arguments are swapped relative to the position samples, so the look-at jitter
		// follows a different noise path from the position jitter.
		x = Mathf.PerlinNoise(0.5f, t) - 0.5f;
		y = Mathf.PerlinNoise( 0.25f, t) - 0.5f;
		z = Mathf.PerlinNoise(0.75f, t) - 0.5f;
		target = new Vector3(x,y,z) * amp;

        
    }

	public float m_explosionFrequency = 10;
	public AnimationCurve m_explosionTimeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
	public AnimationCurve m_explosionDistanceCurve = new AnimationCurve(new Keyframe(0, 0.3f), new Keyframe(50, 0));
	public void Explosion (Vector3 wsp)
	{
		// Amplitude falls with distance from the camera: 0.3 at the camera itself and 0 at 50
		// units. With the default time curve, the shake fades over one second.
		StartCameraShake(m_explosionFrequency, m_explosionDistanceCurve.Evaluate((wsp - transform.position).magnitude), m_explosionTimeCurve);
	}

	public float m_largeWeaponFrequency = 50;
	public AnimationCurve m_largeWeaponTimeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0));
	public float m_largeWeaponAmplitude = 0.2f;

	public void LargeWeaponFired()
	{
		StartCameraShake(m_largeWeaponFrequency, m_largeWeaponAmplitude, m_largeWeaponTimeCurve);
	}

	public float m_smallWeaponFrequency = 100;
	public AnimationCurve m_smallWeaponTimeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.25f, 0));
	public float m_smallWeaponAmplitude = 0.1f;

	public void SmallWeaponFired()
	{
		StartCameraShake(m_smallWeaponFrequency, m_smallWeaponAmplitude, m_smallWeaponTimeCurve);
	}

	public void SetAcceleration(float acc)
	{
		acc = acc * m_accMul;
		// An exponential moving average: each call moves m_acc 5% (by default) toward the scaled
		// input. For example, starting from 0 with acc 4, the scaled value is 1 and m_acc becomes
		// 0.05. The clamp keeps the distance change within [m_accMin, m_accMax].
		m_acc = m_acc * (1 - m_accFilter) + acc * m_accFilter;
		m_acc = Mathf.Clamp(m_acc, m_accMin, m_accMax);
	}
}
