/*
 * Drives a camera that is a child of the ship and is placed each frame at a fixed local offset
 * behind and above a sub-target. That offset is nudged by smoothed terms taken from the ship
 * rigidbody's vertical velocity and yaw rate. Shake offsets from the shared shake timer are added
 * to both the position and the look-at point. Every enabled instance is listed statically so that
 * RegisterExplosion can shake all of them. Either SetTarget, or the fallback in LateUpdate, must
 * supply the target and rigidbody before the offset can be computed.
 */
using UnityEngine; using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Camera-Control/Smooth Follow")]
public class SmoothFollow : MonoBehaviour
{
    public Transform m_smoothFollowTarget;
    public Transform m_shipTarget;
    public Rigidbody m_shipRigidBody;
    public float distance = 5f;
    private float m_acc;
    [Range(0, 1)]
    public float m_accFilter = 0.05f;
    public float m_accMul = 0.25f;
    public float m_accMin = -1.0f;
    public float m_accMax = 1.0f;
    public float height = 2.5f;
    public float heightDamping = 2f;
    public float rotationDamping = 3f;
    Vector3 m_surfaceUp = Vector3.up;
    [SerializeField]
    float m_surfaceBlend = 0.9f;
    public enum UpMode { WorldUp, TargetUp, SurfaceUp }
    public UpMode m_useUp;
    public Camera m_camera;
    public bool m_testExplosion;
    public bool m_testLargeWeapon;
    public bool m_testSmallWeapon;

    void Start()
    {
        Init();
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




    public static List<SmoothFollow> m_globalFollowCameras = new List<SmoothFollow>();


    public static void RegisterExplosion(Vector3 p)
    {
        Debug.Log("Applying Explosion at " + p +" to " + m_globalFollowCameras.Count + " cameras");
        foreach (SmoothFollow sf in m_globalFollowCameras)
        {
            sf.Explosion(p);
        }

    }

    /// <summary>
    /// Set the position to follow and camera to try and keep up vector
    /// </summary>
    public void SetTarget(Transform ship, Transform subTarget)
    {
        m_smoothFollowTarget = subTarget;
        m_shipTarget = ship;
        // LateUpdate reads this rigidbody's velocity every frame, so the ship object needs a
        // Rigidbody.
        m_shipRigidBody = ship.gameObject.GetComponent<Rigidbody>();
    }

    public void SetUp(Vector3 up)
    {
        m_surfaceUp = Vector3.Lerp(up, m_surfaceUp, m_surfaceBlend).normalized;
    }

    public void Init()
    {
        if (m_camera == null)
        {
            m_camera = GetComponent<Camera>();
        }
    }

    float SignedLog(float x)
    {
        // The logarithm compresses large inputs, and the +1 keeps the result 0 at x = 0. Positive
        // inputs are halved while negative ones are not. For example, x = 9 gives 0.5 and x = -9
        // gives -1.
        float sy = Mathf.Log10(Mathf.Abs(x) + 1.0f);
        return x >= 0.0f ? sy*0.5f : -sy;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Parents the camera to the ship only when it has no parent, so the local offsets below
        // are measured in the ship's space. An existing parent is left in place.
        if ( transform.parent == null )
        {
            transform.parent = m_shipTarget;
        }
        dt = Time.smoothDeltaTime;

        if (m_smoothFollowTarget == null)
        {
            // With no target, this frame only reports the problem and adopts the first
            // WipeoutPhysics found, together with its Rigidbody; the follow starts on the next
            // frame.
            StopPlayback.Now("The smoothFollow Target is not set. You need at least one player in the scene", this);
            WipeoutPhysics[] participants = FindObjectsOfType<WipeoutPhysics>();
            if (participants != null && participants.Length > 0)
            {
                m_smoothFollowTarget = participants[0].transform; //Get first player
                m_shipRigidBody = participants[0].GetComponent<Rigidbody>();
            }
            return;
        }

        Vector3 shake_pos = Vector3.zero;
        Vector3 shake_target = Vector3.zero;
        if (UpdateShake(dt))
        {
            GetShake(out shake_pos, out shake_target);
        }

        // Built in local axes: up by height, back along -forward by distance plus the filtered
        // acceleration, plus the shake offset.
        Vector3 finalClampedTarget = m_smoothFollowTarget.localPosition + Vector3.up * height - Vector3.forward * (distance + m_acc) + shake_pos;

        // The per-frame vertical movement is log-compressed and then scaled. For example, vy = 10
        // and dt = 0.02 give 0.2, log10(1.2) ≈ 0.079, halved to 0.040, and with heightDamping 2
        // the result is about 0.079.
        float heightMul = SignedLog( m_shipRigidBody.velocity.y *dt) * heightDamping;
        float rotMul = m_shipRigidBody.angularVelocity.y * dt * rotationDamping;
        // A factor of 0.5 averages the new value with last frame's, so each earlier frame's
        // contribution halves every frame.
        m_heightMul_Smoothed = Mathf.Lerp(heightMul, m_heightMul_Smoothed, 0.5f);
        m_rotMul_Smoothed = Mathf.Lerp(rotMul, m_rotMul_Smoothed, 0.5f);


        // Lowers the camera by the smoothed height term. Subtracting Vector3.left moves it along
        // local +x by the smoothed yaw term, so positive yaw spin shifts it sideways.
        transform.localPosition = finalClampedTarget - Vector3.up * m_heightMul_Smoothed - Vector3.left * m_rotMul_Smoothed;



        // Aims at the sub-target's world position, offset by the look-at shake.
        transform.LookAt(m_smoothFollowTarget.position + shake_target, GetUpAxis());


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
    /// Kept across frames so that the averaging in LateUpdate carries history from one frame to the
    /// next.
    /// </summary>
    private float m_heightMul_Smoothed;
    private float m_rotMul_Smoothed;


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
        return Vector3.up;
    }

    /// <summary>
    /// Used until the first LateUpdate overwrites it with Time.smoothDeltaTime.
    /// </summary>
    float dt = (1.0f / 30.0f);

    float m_shakeFrequency;
    AnimationCurve m_shakeTimeCurve;
    float m_shakeAmplitude;
    /// <summary>
    /// -1 marks no active shake. Starting a new shake resets it to 0 and replaces any shake already
    /// running.
    /// </summary>
    float m_shakeTimer = -1;

    void StartCameraShake(float frequency, float amplitude, AnimationCurve falloff)
    {
        m_shakeFrequency = frequency;
        m_shakeAmplitude = amplitude;
        m_shakeTimeCurve = falloff;
        m_shakeTimer = 0;
    }

    bool UpdateShake(float dt)
    {
        // A zero dt neither advances the timer nor applies an offset.
        if (m_shakeTimer < 0 || dt == 0)
        {
            return false;
        }
        m_shakeTimer += dt;
        // The shake ends once the timer passes the time of the falloff curve's last key.
        if (m_shakeTimer > m_shakeTimeCurve.keys[m_shakeTimeCurve.keys.Length - 1].time)
        {
            m_shakeTimer = -1;
        }
        return m_shakeTimer >= 0;
    }

    void GetShake(out Vector3 position, out Vector3 target)
    {
        // Position and look-at jitter sample separate Perlin noise paths. The curve value times
        // the amplitude scales both, and each axis is centred near zero.
        float t = m_shakeTimer * m_shakeFrequency;
        float amp = m_shakeTimeCurve.Evaluate(m_shakeTimer) * m_shakeAmplitude;
        float x = Mathf.PerlinNoise(t, 0.5f) - 0.5f;
        float y = Mathf.PerlinNoise(t, 0.25f) - 0.5f;
        float z = Mathf.PerlinNoise(t, 0.75f) - 0.5f;
        position = new Vector3(x, y, z) * amp;
        x = Mathf.PerlinNoise(0.5f, t) - 0.5f;
        y = Mathf.PerlinNoise(0.25f, t) - 0.5f;
        z = Mathf.PerlinNoise(0.75f, t) - 0.5f;
        target = new Vector3(x, y, z) * amp;


    }

    public float m_explosionFrequency = 10;
    public AnimationCurve m_explosionTimeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
    public AnimationCurve m_explosionDistanceCurve = new AnimationCurve(new Keyframe(0, 0.3f), new Keyframe(50, 0));
    public void Explosion(Vector3 wsp)
    {
        // Amplitude falls from 0.3 at the camera to 0 at 50 units, and with the default time curve
        // the shake fades over one second.
        StartCameraShake(m_explosionFrequency, m_explosionDistanceCurve.Evaluate((wsp - transform.position).magnitude), m_explosionTimeCurve);
    }

    public float m_largeWeaponFrequency = 50;
    public AnimationCurve m_largeWeaponTimeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0));
    public float m_largeWeaponAmplitude = 0.2f;

    public void LargeWeaponFired()
    {
        // With the default curve this shake lasts 0.5 s; the small-weapon shake lasts 0.25 s.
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
        // A moving average: by default each call moves 5% toward the scaled input. For example,
        // starting from 0 with acc 4, m_acc becomes 0.05, and the clamp then bounds it to
        // [m_accMin, m_accMax].
        m_acc = m_acc * (1 - m_accFilter) + acc * m_accFilter;
        m_acc = Mathf.Clamp(m_acc, m_accMin, m_accMax);
    }
}
