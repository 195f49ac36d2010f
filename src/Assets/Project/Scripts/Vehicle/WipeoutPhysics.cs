/*
 * Drives one hovering racer as a Unity rigid body. Initialise binds named child objects (engines,
 * air brakes, nose node, weapon mounts), the input sets, spline data and the start grid. After
 * that, Update handles per-frame visuals, HUD, weapon timers and AI fire choices, while
 * FixedUpdate turns the active JoystickSet into forces. Each physics step raycasts the track to
 * get a surface gravity vector, then runs input processing and the hover, control, drag,
 * stabilisation, nose-down and boost forces in that order, followed by assist or start-grid
 * snapping, lap detection and wrong-way reset. Player, AI, idle and playback inputs share one
 * JoystickData interface, so AI driving works by writing rates into virtual sticks that the same
 * input path reads back. Tuning lives in public fields that the nested Data class parses from a
 * text resource of presets, copies in and out, and writes back as text or CSV.
 */
#pragma warning disable RECS0018 // Comparison of floating point numbers with equality operator
#pragma warning disable 0219

using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class WipeoutPhysics : MonoBehaviour
{
	/// <summary>
	/// Low is 0 and High is 1; DoAvoidance turns the closing speed into one of these and uses it as
	/// the lowest digit of the avoidance table index.
	/// </summary>
	public enum eRelativeSpeed
	{
		Low,
		High,
	}

	/// <summary>
	/// Yes is 0 and No is 1, so in the avoidance index the right flag adds 0 or 2 and the left flag
	/// adds 0 or 4.
	/// </summary>
	public enum eOvertakeAllowed
	{
		Yes,
		No,
	}

	/// <summary>
	/// Three values, so the other ship's position steps the avoidance index by 24 and our own by
	/// 72.
	/// </summary>
	public enum eRacingLinePos
	{
		Left,
		On,
		Right,
	}

	/// <summary>
	/// Its value 0 to 2 steps the avoidance index by 8, which is one full row of eight entries in
	/// the table.
	/// </summary>
	public enum eTrackCurve
	{
		Left,
		Straight,
		Right,
	}

	/// <summary>
	/// Max is not a trigger; it sizes m_collisionBox so that each of the five real triggers has one
	/// slot.
	/// </summary>
	public enum CollisionTrigger
	{
		Top_Front,
		Front,
		Left,
		Right,
		Top_Rear,
		Max,
	}

	/// <summary>
	/// Invalid is only set while an AI ship is going limp and matches no behaviour case; the other
	/// values each select an AIBehaviour_ call in DoAIFixedUpdate.
	/// </summary>
	public enum OvertakeResponse
	{
		Invalid,
		Race,
		OvertakeLeft,
		OvertakeRight,
		MatchSpeed,
		Brake,
		AvoidCollision,
	}

	/// <summary>
	/// Chooses the branch ProcessKeyAndTouchInputs uses to turn left/right presses into
	/// m_steerForce for non-AI ships; AI ships bypass it and use stick positions directly.
	/// </summary>
	public enum SteerMode
	{
		Linear,
		Freeky,
		FCurve,
		Analog
	}

	// Indexed by relative speed, overtake right, overtake left, track curve, opponent racing line position and our racing line position
	static OvertakeResponse[] m_avoidanceTable = new OvertakeResponse[]{
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.MatchSpeed,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.MatchSpeed,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,

		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.MatchSpeed,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,

		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.OvertakeRight,	OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.MatchSpeed,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.OvertakeLeft,	OvertakeResponse.OvertakeRight,	OvertakeResponse.OvertakeRight,	OvertakeResponse.MatchSpeed,	OvertakeResponse.Brake,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,
		OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race,			OvertakeResponse.Race
	};

	//these members get serialised as presets
	[HeaderAttribute("Physics Parameters")]
	public SteerMode m_steerInputMode = SteerMode.Linear;		// Steering input mode
	/// <summary>
	/// When true, thrust eases toward full whenever the right stick or fire button is down; when
	/// false, the right stick's vertical position is mapped through m_touchResponse_LR.
	/// </summary>
	public bool m_useDigitalThrottleInputs = false;
	public float m_stableForce = 10.0f;							// Torque used to try to get our forward vector horizontal
	public float m_stableForceD = -20.0f;						// Torque affected by the angular velocity of the axis we are correcting
	public float m_stableForceL = 10.0f;						// Torque used to level the craft in its vertical body normal / right vector plane
	public float m_groundEffectForce = 0.5f;					// Size of the bumpiness force from the four lower underside engines
	public float m_groundEffectVerticalVelocityScale;			// Change in ground effect force due to the vertical velocity of the craft
	public float m_maxElevatorForce = 1.0f;						// Force that drives the torque that effects up and down motion of the nose
	public float m_brakeSpinUp = 0.1f;							// Rate at which the brakes build up from input
	public float m_brakeSpinDown = 0.2f;						// Rate at which the brakes spin down when released
	public float m_maxBrakeForce = 5.0f;						// Maximum force the brakes will exert (instantaneously)
	[RangeAttribute(0, 1)]
	public float m_steerSpinUp = 0.1f;							// Rate at which the steer force is built up (0 to 1.0)
	[RangeAttribute(0, 1)]
	public float m_steerSpinDown = 0.3f;						// Rate at which the steer force spins down (0 to 1.0)
	/// <summary>
	/// Also the clamp for Linear mode and the output scale for the FCurve and Analog steering
	/// modes.
	/// </summary>
	public float m_maxTurnSpeed = 0.1f;							// Maximum steering force
	public float m_baseMaxTurnSpeed = 0.1f;
	public float m_aiMaxTurnSpeed = 0.1f;
	public float m_steerDamping = 0.5f;							// Angular velocity scaler for steer damping (as you release the stick)
	[RangeAttribute(0, 1)]
	public float m_thrustSpinUp = 0.2f;							// for Digital throttle input, the spinUp rate
	public float m_maxForwardThrust = 5.0f;						// Maximum forward propulsion force
	public float m_maxForwardThrustForAI = 5.0f;						// Maximum forward propulsion force
	/// <summary>
	/// Captured from m_maxForwardThrust at the end of Initialise; FixedUpdate eases
	/// m_maxForwardThrust back toward it by at most 0.2 per step, so a temporary change to the
	/// maximum wears off.
	/// </summary>
	public float m_maxForwardThrustBaseValue = 5.0f;						// Maximum forward propulsion value
	public Vector3 m_speedUpAccelerationVector = Vector3.zero;	// The additional forward force vector we use for a temporary speed up
	/// <summary>
	/// ApplySpeedupForces counts this down by the fixed step; UpdateEngineGlow and the boost
	/// effects in Update also read it.
	/// </summary>
	public float m_speedUpAccelerationDuration = 0.0f;			// Remaining time the speed up force is applied
	public float m_lateralDrag = 0.5f;							// Scalar on drag forces perpendicular to the ships lateral vector
	public float m_verticalDrag = 1.5f;							// Scalar on drag forces perpendicular to the ships vertical vector
	public float m_maxAngularVelocity = 4.0f;					// rigidBody.MaxAngularVelocity 

	[TooltipAttribute("As linear velocity increases, this curve is used to directly multiply the steer force being applied")]
	public AnimationCurve m_steerLinearVelocityFadeOff = new AnimationCurve(new Keyframe[] { new Keyframe(0,1), new Keyframe(100, 1) });
	[TooltipAttribute("As angular velocity increases, this curve is used to directly multiply the steer force being applied")]
	public AnimationCurve m_steerAngularVelocityFadeOff = new AnimationCurve(new Keyframe[] { new Keyframe(0,1), new Keyframe(2, 1) });
	[TooltipAttribute("As linear velocity increases, this curve is used to multiply the spinUP value")]
	public AnimationCurve m_steerLinearVelocitySpinUpFadeOff = new AnimationCurve(new Keyframe[] { new Keyframe(0,1), new Keyframe(100, 1) });
	[TooltipAttribute("As linear velocity increases, this curve is used to multiply the spinDOWN value")]
	public AnimationCurve m_steerLinearVelocitySpinDownFadeOff = new AnimationCurve(new Keyframe[] { new Keyframe(0,1), new Keyframe(100, 1) });
	[TooltipAttribute("As angular velocity increases, this curve is used to multiply the spinUP value")]
	public AnimationCurve m_steerAngularVelocitySpinUpFadeOff = new AnimationCurve(new Keyframe[] { new Keyframe(0,1), new Keyframe(2, 1) });
	[TooltipAttribute("As angular velocity increases, this curve is used to multiply the spinDOWN value")]
	public AnimationCurve m_steerAngularVelocitySpinDownFadeOff = new AnimationCurve(new Keyframe[] { new Keyframe(0,1), new Keyframe(2, 1) });
	[TooltipAttribute("In FCurve Mode, steerSpinUp/Down is used to drive a cursor that moves along this curve as the final force output.")]
	public AnimationCurve m_steerControlRamp = new AnimationCurve(new Keyframe[] { new Keyframe(0,0,2,2), new Keyframe(1, 1, 0,0) });
	[TooltipAttribute("This curve governs the vertical forces applied to the vehicle based in its height above the ground.")]
	public AnimationCurve m_groundEffectFadeOff = new AnimationCurve(new Keyframe[] { new Keyframe(0, 15), new Keyframe(2.7f, -3) });
	/// <summary>
	/// Its keys give a dead zone: inputs between -0.1 and 0.1 map to 0, and ±1 maps to ±1. Thrust
	/// and elevator also pass through this curve, not only Analog steering.
	/// </summary>
	[TooltipAttribute("In Analog mode, the steer value from the joystick is mapped through this curve.")]
	public AnimationCurve m_touchResponse_LR = new AnimationCurve(new Keyframe[] { new Keyframe(-1,-1,1,1), new Keyframe(-0.1f,0,1,0),new Keyframe(0.1f,0,0,1), new Keyframe(1,1,1,1) });

	/// <summary>
	/// Converted once in Initialise to m_liftDotLimit = cos(limit); for 22 degrees that is about
	/// 0.927, and ApplyDragForces adds lift only while m_orientationDot is above it.
	/// </summary>
	public float m_liftDegreesLimit = 22.0f;					// Nose up angle above which lift is applied
	public float m_liftAmount = 0.01f;							// Amount of lift that occurs on forward dot (this number is how much as a multiplier to how fast you are going forwards)

	public string m_currentPresetName = "DefaultSettings";		// Name of the preset currently styling the ship
	/// <summary>
	/// Each wall contact restarts m_wallRepelTimeout at this value; ApplyUserControlForces divides
	/// the remaining timeout by it to find how far through the timeout the ship is.
	/// </summary>
	public float m_WallRepelTimeoutConstant = 0.2f;				// Timeout for applying wall repel forces
	/// <summary>
	/// At the moment of contact the steer scale is multiplied by this value (0.1 by default),
	/// returning linearly to 1 as the timeout runs out.
	/// </summary>
	public float m_wallRepelTimeoutSteerMultiplier = 0.1f;		// Steer force multiplier when hitting a wall
	public float m_noseMustDip_HeightAboveGround = 2.0f;		// Height above ground where ship will start to orient nose down
	public float m_noseMustDip_ForwDotGravityCompare;			// Our forward vector when compared to our gravity vector (normalised themselves)
	public float m_noseMustDip_LinearForce;						// Downward force applied while above the nose dip height
	public float m_noseMustDip_TorqueForce = 2.0f;				// Torque we apply to compensate the motion of the ship about its right axis
	public float m_lateralPushBack = 20.0f;						// How much to modulate the push back-from-wall forces from the wall normal
	public float m_lateralSteerBack = 3.0f;						// how much sideways steering results from a side scrape
	public float m_lateralRollBack;								// Roll torque applied from wall hits
	/// <summary>
	/// Only carried to and from presets by this class.
	/// </summary>
	public UnlockDB.UnlockableID m_preferedVehicleShell;
	/// <summary>
	/// Grows by about 0.01 per wall contact toward a ceiling of 10, the point where 0.999x + 0.01 =
	/// x, and scales the wall push-back.
	/// </summary>
	private float m_wallRepelForce = 0.0f;						// The decaying wall repel force
	private float m_wallRepelTimeout = 0.0f;					// Timeout with wall hit

	/// <summary>
	/// Non-zero also lets FixedUpdate try an upward ray when the downward ones miss, and switches
	/// the follow camera to surface-up mode.
	/// </summary>
	public int m_allowAGRaycasts;								// Allow the raycast gravity corrections along the ship's own down axis

	[HeaderAttribute("FollowCamera Parameters")]
	public float m_followCamDistance = 5.0f;
	public float m_followCamHeight = 2.5f;
	public float m_followCamHeightDamping = 2.0f;
	public float m_followCamRotationDamping = 3.0f;
	public float m_followCamFOV = 60.0f;

	[HeaderAttribute("AI Parameters")]
	public int m_aiLookAhead = 25;
	/// <summary>
	/// Gain on the target's sideways offset in AIBehaviour_Race's steering sum.
	/// </summary>
	public float m_aiPos_P = 2.0f;
	/// <summary>
	/// Gain on yaw rate in the same sum; negative so it opposes the current turn.
	/// </summary>
	public float m_aiAngVel_D = -5.0f;
	/// <summary>
	/// Scales the lookup response; AIBehaviour_Race negates it, so the default -0.4 contributes
	/// +0.4 times the response.
	/// </summary>
	public float m_aiLinVel_D = -0.4f;
	/// <summary>
	/// Indexed by CollisionTrigger; DoAIFixedUpdate treats any value above zero as that zone being
	/// occupied.
	/// </summary>
	public int[] m_collisionBox = new int[(int)CollisionTrigger.Max];

	/// <summary>
	/// Only looked up for the player ship, in GetFollowCameraGameObject, so it stays null on AI
	/// ships and every camera call is guarded.
	/// </summary>
	SmoothFollow m_followCamera = null;
	Camera m_followCameraCmp = null;
	/// <summary>
	/// Shown or hidden together by ActivateCameraRenderMeshes.
	/// </summary>
	public GameObject [] m_cameraEffectedRenderers;

	//helpers
	private GameObject m_stable_fl;
	/// <summary>
	/// The four corner hover engines; ApplyQuadCopterForces uses all four without null checks, so
	/// the ship hierarchy must contain each Engine_Stable_ name.
	/// </summary>
	private GameObject m_stable_fr;
	private GameObject m_stable_rl;
	private GameObject m_stable_rr;
	/// <summary>
	/// Thrust, brake and steer engines may appear any number of times; each receives the same force
	/// at its own position.
	/// </summary>
	private List<GameObject> m_thrust = new List<GameObject>();
	private List<GameObject> m_brakeL = new List<GameObject>();
	private List<GameObject> m_brakeR = new List<GameObject>();
	private List<GameObject> m_steer = new List<GameObject>();
	/// <summary>
	/// Each mount list is paired with a round-robin index that FireCurrentWeapon advances modulo
	/// the list size.
	/// </summary>
	private List<GameObject> m_weaponPoint_Gun = new List<GameObject>();		int m_weaponPoint_NextGun = 0;
	private List<GameObject> m_weaponPoint_Missile = new List<GameObject>();	int m_weaponPoint_NextMissile = 0;
	private List<GameObject> m_weaponPoint_Mine = new List<GameObject>();		int m_weaponPoint_NextMine = 0;

	/// <summary>
	/// Only this ship's colliders; passed to the weapon manager when firing and used by Raycast.
	/// </summary>
	private Collider [] m_colliders;
	private EngineSynth m_engineSynth;
	WeaponManager.WeaponType m_weaponType;
	WeaponManager.WeaponType m_autoFireWeaponType = WeaponManager.WeaponType.None;	// Before the player pushes fire, are we auto firing?
	float m_autoFireCountDown = -1.0f;												// The timeout before auto firing. This is reset if the player hits the fire button

	//Force tracking
	private float m_thrustForce = 0.0f;				// propulsion, brake and steer forces are created from thrustSpinUp & 
	private float m_brakeLForce = 0.0f;				// the input of the player, each frame these new forces are
	private float m_brakeRForce = 0.0f;				// then added to the vehicle once per physics update
	private float m_steerForce = 0.0f;				
	private float m_elevatorForce = 0.0f;			// Elevator is just in response to player input on that axis (no spin up and damping req), it is also processed per frame
	private float m_goLimpTimer = 0.0f;				// Timer for how long the ship will go limp after a head-on collision
	/// <summary>
	/// Starts at 3, so the first shot waits three seconds; ResetWeaponFire sets it to -1 so the
	/// next Update may fire at once.
	/// </summary>
	private float m_fireRepeatDelaySec = 3.0f;				// time to next go off
	
	//Steer Auto-rotation damping
	private float m_currSteerDamping = 0.0f;
													
	/// <summary>
	/// Kept in -1..1; its sign gives the steer direction and its magnitude is the position on
	/// m_steerControlRamp.
	/// </summary>
	private float m_steerControlRampCursor = 0;		// FCurve mode cursor (like a thrust bar values)
	/// <summary>
	/// 0 to 1 blend between the stowed and raised air brake rotations; rises 0.02 per physics step
	/// while braking and falls 0.04 per step otherwise.
	/// </summary>
	private float m_brakeLAnimPos = 0;
	private float m_brakeRAnimPos = 0;

	private float m_angVelDelta = 0.0f;			// For the speed slowdown when spinning out vs. braking.
	private float m_speed = 0.0f;				// speed in m/s
	Vector3 m_linVelNorm = new Vector3();		// Normalised velocity of our craft
	float m_speedMPH = 0.0f;					// speed in miles per hour
	private float m_prevSpeedMPH = 0.0f;		// previous frame speed for acceleration recordings
	Color m_debugColourFL = new Color();		// helper for debug GUI rendering
	Color m_debugColourFR = new Color();		// helper for debug GUI rendering
	Color m_debugColourRL = new Color();		// helper for debug GUI rendering
	Color m_debugColourRR = new Color();		// helper for debug GUI rendering
	float m_groundEffectFL = 0.0f;				//
	float m_groundEffectFR = 0.0f;				// Per engine ground effect forces, shown in the debug GUI display
	float m_groundEffectRL = 0.0f;				//
	float m_groundEffectRR = 0.0f;				//
	float m_joystickSteerResponse = 0.0f;		// Translation of joystick x input to a force response (each frame)
	float m_velocitySteerScale = 0.0f;			// This is the scale applied to all control forces as speed and spin increases
	Vector3 m_debugStabilisationForce = Vector3.zero; // debug rendering var

	//AI
	private RacerData m_racerData = null;				// Link back to where we control our racer data (name, AIness, etc)
	private AISplineData m_splineData = null;			// Flexible ai data path this racer will follow
	private Vector3 m_previousNoseNodePos = new Vector3();	// Used to track the ships movement to see if we cross the start/finish line
	bool m_isWrongWay = false;							// Determines if we are heading into the incorrect direction for a particular spline
	Transform m_noseNode = null;						// NoseNode (that crosses the start/end of race) for this racer
	/// <summary>
	/// Ring buffer of the last 120 AI targets; m_debugAITargetPosIndex wraps modulo its length.
	/// </summary>
	Vector3[] m_debugAITargetPos = new Vector3[120];	// AI_Debug
	int m_debugAITargetPosIndex = 0;					// AI_Debug
	OvertakeResponse m_avoid = OvertakeResponse.Race;	// debug var
	float m_debugAIPVResponse = 0.0f;					// The ships current Position / Velocity response from the LookUp table
	float m_debugAIPVInputP = 0.0f;						// The ships current Position input to the response curve
	float m_debugAIPVInputV = 0.0f;						// The ships current Velocity input to the response curve
	float m_debugDistSqr = 0.0f;						// Squared distance to the racer ahead
	float m_debugRelSpeed = 0.0f;						// Relative speed to the racer ahead
	TextMesh m_debugAI_SplineData = null;				// Plot this ships ideal racing line position on the track (white billboard flag)
	GameObject m_debugAI_SplineGO = null;				// Plot this ships ideal racing line position on the track (white billboard flag)
	/// <summary>
	/// Angular velocity about the ship's own up axis in rad/s, positive for a right turn; set in
	/// ProcessKeyAndTouchInputs.
	/// </summary>
	float m_yawRate = 0.0f;
	float m_yawRateAbs = 0.0f;
	/// <summary>
	/// Peak hold of the absolute yaw rate: it jumps to any higher value, otherwise decays 1% toward
	/// the current one per physics step. It is only shown in the HUD text.
	/// </summary>
	float m_debugFilteredYawRate = 0.0f;

	//Ground Height parns
	float m_heightAboveGround = 0.0f;					// How height are we above ground

	// Recording
	bool m_isPressingLeft = false;
	/// <summary>
	/// Both flags are cleared at the start of each input pass and read by ApplyAssistForces to
	/// shift the assist target 1 m toward the pressed side.
	/// </summary>
	bool m_isPressingRight = false;

	//AUDIO
	[HeaderAttribute("Audio")]
	public AudioClip m_shipVsShipCrash;					// Audio for hitting another ship
	public AudioClip m_shipVsTrackCrash;				// Audio for hitting the track (and not other ships or walls)
	public AudioClip m_shipVsWallCrash;					// Audio for hitting a wall

	public RapidClipPlayer m_clipPlayer;				// Clip player for short sounds only (heavy crash sounds of 2sec or less)
	float m_bangAudioDuration = 0.0f;					// So we do not play crash sounds immediately over the top of each other
	public ScrapeSynth m_scrapeSynth;					// Synth for our little ship scrapes

	//effect var
	[HeaderAttribute("Emission")]
	public Color m_emitNormalHigh;						// High end of the idle glow pulse
	public Color m_emitNormalLow;						// Low end of the idle glow pulse
	public Color m_emitTurbo;							// Turbo glow colour
	public Color m_emitHitWeapon;						// Glow colour when hit by a weapon
	public Color m_emitHitWall;							// Glow colour when hitting a wall
	public float m_emitNormalPulseSpeed = 4.0f;			// Pulse from low to high cycle length (sec)
	float glowTimer = 0.0f;								// glow timer for animating ship glow states
	float glowTimerMax = 3.0f;							// timer for turbo and start to reach this value before we clamp it (glow max is always 1.0)
	/// <summary>
	/// Glow timers in seconds, clamped to 0..2 and reduced by frame time in UpdateEngineGlow;
	/// m_hitWall gains 1 per forward wall contact.
	/// </summary>
	public float m_hitWall = 0.0f;
	public float m_hitWeapon = 0.0f;

	//Speed Boost
	[HeaderAttribute("Effects")]
	public EffectTimer [] m_speedBoostEffects;
	/// <summary>
	/// Played while thrust is above 1 or speed is over 10 mph, with particle speed between 1.5 and
	/// 3.5 depending on the throttle fraction.
	/// </summary>
	public ParticleSystem [] m_engineJetParticleSystems;

	//Track Lighting
	MeshRenderer[] m_renderers;
	/// <summary>
	/// Shader property ids resolved in Initialise; -1 until then.
	/// </summary>
	int m_shaderEmitTintID = -1;
	int m_shaderSpecularScaleID = -1;

	//Raycasts
	public Projector [] m_projectorBasedShadows;
	public EngineGlowRaycaster [] m_raycastBasedShadows;
	public bool m_useRaycastShadows = false;				// If false, then we use projectors instead (in tandem with raycasts)

	/// <summary>
	/// Built from m_stabilityLayers on the first Initialise; every ground raycast in FixedUpdate is
	/// limited to it.
	/// </summary>
	int m_stabilityLayerMask = 0;						// Raycast mask
	string[]m_stabilityLayers = { "Track_Layer" };		// raycast layer list for stability

	//Debug
	Vector3 m_raycastHitPosMain = new Vector3();		// Raycast hit closest
	[HeaderAttribute("Debug")]
	public bool m_showDebugValues = false;
	public bool m_drawDebugTracks = false;
	public bool m_debugAISplines = false;
	static public Camera m_debugCamera = null;			// used for billboarding text position outdata from unit units
	Text m_debugHudText = null;

	//HUD parts
	[HeaderAttribute("Replay Capture")]
	public GameObject m_replayCameraGroup;					// Grouping object for cinematic control and cameras
	/// <summary>
	/// Found by name on the first BindToJoystick call and reused for every player joystick.
	/// </summary>
	Canvas m_inGameCanvas = null;
	ThrustBar m_speedBar = null;
	ThrustBar m_thrustBar = null;
	Text m_linearSpeedText = null;
	Text m_angularSpeedText = null;
	UILineRenderer m_graph1 = null;
	UILineRenderer m_graph2 = null;
	UILineRenderer m_graph3 = null;
	UILineRenderer m_graph4 = null;
	Transform m_startGridNode = null;			// Start node for this vehicle

	//Global vars for GUI based updates
	private float rightSteerPercent = 0.0f;		// Our lateral right (0-1)
	private float leftSteerPercent = 0.0f;		// Our lateral left (0-1)
	/// <summary>
	/// AI only: yaw rate low-passed with 20% of the new value per frame so the air brake animation
	/// does not flicker.
	/// </summary>
	private float dampedYawRate = 0.0f;			// Damp the yaw rate over time

	//Input sets
	JoystickSet m_aiControlledInput;
	JoystickSet m_userControlledInput;
	JoystickSet m_idleControlledInput;
	JoystickSet m_recorderControlledInput;
	/// <summary>
	/// Every input read goes through this set; the Set*Input methods switch it, and it starts on
	/// the user set.
	/// </summary>
	JoystickSet m_currentInput;

	//================================ Rigid body and Torque based Motion =========================
	Rigidbody m_rigidBody;
	Vector3 m_gravityVector = new Vector3();			// Calculated from raycast against world
	Vector3 m_gravityVectorNormalised = new Vector3();	// Same, but assumed to be a unit vector

	/// <summary>
	/// Child pivots found by name in BindEngines; Update slerps them between the stored Down and Up
	/// rotations.
	/// </summary>
	GameObject m_leftAirBrakePivot;
	GameObject m_rightAirBrakePivot;
	Quaternion m_leftAirBrakePivotLocalRotation_Down;
	Quaternion m_rightAirBrakePivotLocalRotation_Down;
	Quaternion m_leftAirBrakePivotLocalRotation_Up;
	Quaternion m_rightAirBrakePivotLocalRotation_Up;

	/// <summary>
	/// Cosine of m_liftDegreesLimit, set in Initialise.
	/// </summary>
	float m_liftDotLimit;

	/// <summary>
	/// The preset tables are static, so every ship shares the names and Data loaded once by
	/// LoadPresets.
	/// </summary>
	public static string[] m_presets;
	public static Dictionary<string, Data> m_presetNameToData = null;
	public static Data m_choice;

	public Text GetDebugText() { return m_debugHudText; }
	/// <summary>
	/// Null for ships that never looked up the follow camera.
	/// </summary>
	public Camera GetCamera()
	{
		return m_followCameraCmp;
	}
	public SmoothFollow GetSmoothFollowCamera()
	{
		return m_followCamera;
	}
	/// <summary>
	/// Raw rigid body velocity; GetLinearVelocitySmoothed returns the low-passed one.
	/// </summary>
	public Vector3 GetLinearVelocity()
	{
		return m_rigidBody.velocity;
	}
	/// <summary>
	/// Low-passed in Update; each frame keeps 90% of the old value.
	/// </summary>
	public Vector3 GetLinearVelocitySmoothed()
	{
		return m_smoothedLinearVelocity;
	}
	public string GetCurrentInputMode()
	{
		return m_currentInput.m_name;
	}

	private Vector3 m_smoothedLinearVelocity = Vector3.zero;

	//Input interface
	public void SetIdleInput() { m_currentInput = m_idleControlledInput; }
	/// <summary>
	/// Switching changes only which JoystickSet is read; each set keeps its own state.
	/// </summary>
	public void SetUserInput() { m_currentInput = m_userControlledInput; }
	public void SetAIInput() { m_currentInput = m_aiControlledInput; }
	/// <summary>
	/// Returns the playback set so the caller can drive its controls with SetFingerDown.
	/// </summary>
	public JoystickSet SetPlaybackInput() { m_currentInput = m_recorderControlledInput; return m_recorderControlledInput; }


	/// <summary>
	/// Asks the weapon manager about whichever weapon CurrentActiveWeapon would fire now.
	/// </summary>
	public bool WeaponRequiresReticle()
	{
		return WeaponManager.m_globalWeaponManager.WeaponRequiresReticle(CurrentActiveWeapon());
	}

	/// <summary>
	/// A defensive weapon state overrides the chosen weapon with mines.
	/// </summary>
	public WeaponManager.WeaponType CurrentActiveWeapon()
	{
		//if weapon pickup is active use the machine gun, otherwise they get priority
		return m_racerData.IsDefensiveWeapon() ? WeaponManager.WeaponType.Mine : GetPlayersPreferedWeapon();
	}	

	/// <summary>
	/// None falls back to the heavy machine gun, so callers always get a fireable type.
	/// </summary>
	public WeaponManager.WeaponType GetPlayersPreferedWeapon()
	{
		if (m_weaponType == WeaponManager.WeaponType.None)
			return WeaponManager.WeaponType.HeavyMachineGun;
		else
			return m_weaponType;
	}
	/// <summary>
	/// Stored as chosen; a None here still yields the heavy machine gun from
	/// GetPlayersPreferedWeapon.
	/// </summary>
	public void SetPlayersPreferedWeapon(WeaponManager.WeaponType type)
	{
		m_weaponType = type;
	}	
	public AISplineData GetSplineData()				{ return m_splineData; }
	public RacerData GetRacerData()					{ return m_racerData; }
	public Vector3 GetAngularVelocity() 			{ return m_rigidBody.angularVelocity; }
	public float GetSteerForce()					{ return m_steerForce; }	// -maxTurnSpeed to +maxTurnSpeed
	public float GetThrustForce() 					{ return m_thrustForce; } 	// 0 to m_maxForwardThrust
	public float GetLBrakeForce()					{ return m_brakeLForce; } 	// 0 to m_maxBrakeForce
	public float GetRBrakeForce() 					{ return m_brakeRForce; } 

	/// <summary>
	/// These read the current set, so they report AI or playback presses as well as touches.
	/// </summary>
	public bool GetFireButton()						{ return m_currentInput.m_fireButton.IsFingerDown; }
	public bool GetLSteerButton()					{ return m_currentInput.m_leftJoystick_L.IsFingerDown; }
	public bool GetRSteerButton()					{ return m_currentInput.m_leftJoystick_R.IsFingerDown; }
	public bool GetThrustButton()					{ return m_currentInput.m_rightJoystick.IsFingerDown; }
	public bool GetLBrakeButton()					{ return m_currentInput.m_leftBrakeButton.IsFingerDown; }
	public bool GetRBrakeButton()					{ return m_currentInput.m_rightBrakeButton.IsFingerDown; }
	public bool GetFullBrakeButton()				{ return m_currentInput.m_fullBrakeButton.IsFingerDown; }


	/// <summary>
	/// Classifies one child by exact name, except weapon mounts, which match any name containing
	/// WeaponPoint and must carry a WeaponMount component. Unmatched names are ignored, and a
	/// repeated Engine_Stable_ name keeps the last one found.
	/// </summary>
	private void BindEngines(GameObject go)
	{
		if (go.name == "Engine_Thrust") m_thrust.Add(go);
		else if(go.name == "Engine_Stable_FL") m_stable_fl = go;
		else if(go.name == "Engine_Stable_FR") m_stable_fr = go;
		else if(go.name == "Engine_Stable_RL") m_stable_rl = go;
		else if(go.name == "Engine_Stable_RR") m_stable_rr = go;
		else if(go.name == "Engine_Brake_L") m_brakeL.Add(go);
		else if(go.name == "Engine_Brake_R") m_brakeR.Add(go);
		else if(go.name == "Engine_Steer") m_steer.Add(go);
		else if (go.name == "NoseNode") m_noseNode = go.transform;
		else if (go.name == "LeftAirBrakePivot")
		{
			m_leftAirBrakePivot = go;
			m_leftAirBrakePivotLocalRotation_Down = go.transform.localRotation;
			// Raises the pivot 90 degrees about its own right axis to capture the Up pose; the
			// pivot stays in that pose until Update first slerps it.
			go.transform.RotateAround(go.transform.position, go.transform.right, -90);
			m_leftAirBrakePivotLocalRotation_Up = go.transform.localRotation;
		}
		else if (go.name == "RightAirBrakePivot")
		{
			m_rightAirBrakePivot = go;
			m_rightAirBrakePivotLocalRotation_Down = go.transform.localRotation;
			go.transform.RotateAround(go.transform.position, go.transform.right, -90);
			m_rightAirBrakePivotLocalRotation_Up = go.transform.localRotation;
		}
		else if (go.name.Contains("WeaponPoint"))
		{
			// A mount whose type is not Gun, Missile or Mine is not added to any list.
			var mountCmp = go.GetComponent<WeaponMount>();
			switch (mountCmp.m_type)
			{
				case (WeaponMount.Type.Gun)		: m_weaponPoint_Gun.Add(go); break;
				case (WeaponMount.Type.Missile)	: m_weaponPoint_Missile.Add(go); break;
				case (WeaponMount.Type.Mine)	: m_weaponPoint_Mine.Add(go); break;
			}
		}
	}

	/// <summary>
	/// Wraps one listener in a new EventTrigger entry for the given event type and appends it,
	/// leaving existing entries in place.
	/// </summary>
	void AddCallback(EventTrigger dst, EventTriggerType type, UnityAction<BaseEventData> callback)
	{
		EventTrigger.Entry entry = new EventTrigger.Entry();
		EventTrigger.TriggerEvent trigger = new EventTrigger.TriggerEvent();
		trigger.AddListener(callback);
		entry.eventID = type;
		entry.callback = trigger;
		dst.triggers.Add(entry);
	}

	/// <summary>
	/// Returns a touch-driven joystick bound to the named UI object, or an idle joystick that never
	/// reports a press when no object has that name, so the input set never gets a null member.
	/// </summary>
	JoystickData BindToJoystick(string name)
	{
		if (m_inGameCanvas == null)
		{
			GameObject ui = GameObject.Find("InGameUI");
			if (ui != null)
			{
				m_inGameCanvas = ui.GetComponent<Canvas>();
			}
		}

		JoystickData_Player joystick = new JoystickData_Player(m_inGameCanvas);
		GameObject obj = GameObject.Find(name);
		if (obj != null)
		{
			// SetRectTransform needs a Button on the object, since it reads the button's sprites.
			joystick.SetRectTransform(obj.transform as RectTransform);
		}
		else
		{
			Debug.Log("Unable to find game object " + name);
			return new JoystickData_Idle();
		}
		return joystick;
	}

	/*
	 * FindBindings is used to get access to the propulsion objects under whatever renderable classes we use for presenting the various ships 
	 * models and textures etc. Anything called Engine_Thrust will get recorded as part of the thrust list and so forth for anything else
	*/
	private void FindBindingsRecursive(GameObject go)
	{
		// Everything outside the child loop runs again at every level of the recursion. Because it
		// follows the loop, the input sets and HUD bindings left in place are the ones made by the
		// outermost call.
		m_linearSpeedText = RaceController.m_globalController.m_uiCtrl.m_debugLinearSpeedText;
        m_angularSpeedText = RaceController.m_globalController.m_uiCtrl.m_debugAngularSpeedText;

        // RacerData must be on the same object; later steps read its AI and player flags.
        m_racerData = GetComponent<RacerData>();
		m_racerData.Physics = this;


		// Depth first: each child is classified, then its own children are searched.
		for (int i = 0; i < go.transform.childCount; ++i)
		{
			GameObject childGO = go.transform.GetChild(i).gameObject;
			BindEngines(childGO);
			FindBindingsRecursive(childGO);
		}

		m_userControlledInput = new JoystickSet("User");
		m_aiControlledInput = new JoystickSet("AI");
		m_idleControlledInput = new JoystickSet("Idle");
		m_recorderControlledInput = new JoystickSet("RecordingPlayback");

        // HUD is created on Start so here I need to just enable it. This is because the need to manipulate UI Text must happen
        // after the UI is drawn (in between XCanvas.Start() and X.Update), whereas this has already happend when BindToJoystick is
        // called from within FindBindingsRecursive
        RaceController.m_globalController.m_uiCtrl.m_hudPanel.SetActive(true);

		// Human ships get touch joysticks bound to named HUD panels; AI ships fill the user set
		// with AI joysticks so the user set is still complete.
		if (!m_racerData.m_isAIControlled)
		{
			m_userControlledInput.m_leftJoystick_L = BindToJoystick("LeftJoystickPanel_L");
			m_userControlledInput.m_leftJoystick_R = BindToJoystick("LeftJoystickPanel_R");
			m_userControlledInput.m_rightJoystick = BindToJoystick("RightJoystickPanel");
			m_userControlledInput.m_fireButton = BindToJoystick("FireButton");
			m_userControlledInput.m_fullBrakeButton = BindToJoystick("BrakeButton");
			m_userControlledInput.m_leftBrakeButton = BindToJoystick("LeftBrakeButton");
			m_userControlledInput.m_rightBrakeButton = BindToJoystick("RightBrakeButton");

			GameObject g = GameObject.Find("ThrustBar");
			if (g != null)
			{
				m_thrustBar = g.GetComponent<ThrustBar>();
			}
			else
			{
				m_thrustBar = null;
			}

			g = GameObject.Find("SpeedBar");
			if (g != null)
			{
				m_speedBar = g.GetComponent<ThrustBar>();
			}
			else
			{
				// Without a SpeedBar object playback is stopped; a ThrustBar is optional.
				StopPlayback.Now("Unable to find UI object named SpeedBar", this);
			}
		}
		else
		{
			m_userControlledInput.m_leftJoystick_L = new JoystickData_AI();
			m_userControlledInput.m_leftJoystick_R = new JoystickData_AI();
			m_userControlledInput.m_rightJoystick = new JoystickData_AI();
			m_userControlledInput.m_fireButton = new JoystickData_AI();
			m_userControlledInput.m_fullBrakeButton = new JoystickData_AI();
			m_userControlledInput.m_leftBrakeButton = new JoystickData_AI();
			m_userControlledInput.m_rightBrakeButton = new JoystickData_AI();
		}


		// Every set gets all seven members because JoystickSet.Update and FixedUpdate call each
		// one without null checks.
		m_aiControlledInput.m_leftJoystick_L = new JoystickData_AI();
		m_aiControlledInput.m_leftJoystick_R = new JoystickData_AI();
		m_aiControlledInput.m_rightJoystick = new JoystickData_AI();
		m_aiControlledInput.m_fireButton = new JoystickData_AI();
		m_aiControlledInput.m_fullBrakeButton = new JoystickData_AI();
		m_aiControlledInput.m_leftBrakeButton = new JoystickData_AI();
		m_aiControlledInput.m_rightBrakeButton = new JoystickData_AI();

		m_idleControlledInput.m_leftJoystick_L = new JoystickData_Idle();
		m_idleControlledInput.m_leftJoystick_R = new JoystickData_Idle();
		m_idleControlledInput.m_rightJoystick = new JoystickData_Idle();
		m_idleControlledInput.m_fireButton = new JoystickData_Idle();
		m_idleControlledInput.m_fullBrakeButton = new JoystickData_Idle();
		m_idleControlledInput.m_leftBrakeButton = new JoystickData_Idle();
		m_idleControlledInput.m_rightBrakeButton = new JoystickData_Idle();

		m_recorderControlledInput.m_leftJoystick_L = new JoystickData_RecorderPlayback();
		m_recorderControlledInput.m_leftJoystick_R = new JoystickData_RecorderPlayback();
		m_recorderControlledInput.m_rightJoystick = new JoystickData_RecorderPlayback();
		m_recorderControlledInput.m_fireButton = new JoystickData_RecorderPlayback();
		m_recorderControlledInput.m_fullBrakeButton = new JoystickData_RecorderPlayback();
		m_recorderControlledInput.m_leftBrakeButton = new JoystickData_RecorderPlayback();
		m_recorderControlledInput.m_rightBrakeButton = new JoystickData_RecorderPlayback();

		// For an AI ship the user set already holds AI joysticks, so DoAIFixedUpdate's rates take
		// effect even before SetAIInput is called.
		m_currentInput = m_userControlledInput;

		// Non-player ships disable the first ReflectionProbe found in their children, so one must
		// exist.
		if (!m_racerData.m_isPlayer)
		{
			//kill the reflection probe
			var probe = GetComponentInChildren<ReflectionProbe>();
			probe.enabled = false;
		}


	}

	/*
	 * Apply Physics specific information to the rigid body
	 */
	void BindToRigidBody()
	{
		// Centre of mass at the object origin and a unit inertia tensor make a torque act equally
		// on all three axes. Gravity is turned off because FixedUpdate adds its own
		// surface-aligned gravity each step.
		m_rigidBody = GetComponent<Rigidbody>();
		m_rigidBody.centerOfMass = Vector3.zero;
		m_rigidBody.inertiaTensor = Vector3.one;
		m_rigidBody.inertiaTensorRotation = Quaternion.identity;
		m_rigidBody.useGravity = false;
		// Interpolation smooths rendering between physics steps; continuous detection keeps fast
		// ships from passing through thin colliders between steps.
		m_rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
		m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous;
	}

	/// <summary>
	/// When no RaceConfigurer exists the ship initialises itself; otherwise Initialise must already
	/// have run, because m_racerData and, for the player, m_followCamera are read right after.
	/// </summary>
	public void Start()
	{
		if (null == FindObjectOfType<RaceConfigurer>())
		{
			Initialise();
		}
		
		if (m_racerData.m_isPlayer)
		{
			m_debugCamera = m_followCamera.m_camera;
		}

		// Debug text objects are numbered from zero, so start position 1 looks for Text_DebugAI_0.
		GameObject debugHudTextGO = GameObject.Find("Text_DebugAI_" + (m_racerData.m_startPosition-1).ToString());
		if (debugHudTextGO != null)
		{
			m_debugHudText = debugHudTextGO.GetComponent<Text> ();
		}
		else
		{
			m_debugHudText = null;
		}

		SetupShadows();
	}

	/// <summary>
	/// false destroys the camera group object rather than deactivating it.
	/// </summary>
	public void SetActiveReplayCameras(bool enable)
	{
		if (enable)
		{
			m_replayCameraGroup.SetActive(enable);
		}
		else
		{
			GameObject.Destroy(m_replayCameraGroup);
		}
	}

	/// <summary>
	/// One shadow kind is active at a time: raycast shadows when m_useRaycastShadows is true,
	/// projectors otherwise.
	/// </summary>
	public void SetupShadows()
	{
		//set up the tight handling raycastbased shadows over projector shadaows
		foreach (var o in m_raycastBasedShadows)
		{
			o.gameObject.SetActive(m_useRaycastShadows);
		}

		foreach (var o in m_projectorBasedShadows)
		{
			o.gameObject.SetActive(!m_useRaycastShadows);
		}
	}

	/// <summary>
	/// Order matters: the bindings supply m_racerData and m_noseNode, which the start grid,
	/// InitTrainingMarker and spline setup need, and the thrust base value is captured last.
	/// </summary>
	public void Initialise()
	{
		//Bind and initialise all physics objects for this ship
		FindBindingsRecursive(this.gameObject);
		BindToRigidBody();

		//collision
		m_colliders = this.GetComponentsInChildren<Collider>(false);
		
		//set up the contact offset to allow 
		var colliders = GetComponentsInChildren<Collider>();
		foreach (var c in colliders)
		{
			// A contact offset of 0.1 lets contacts be generated slightly before colliders
			// actually touch.
			c.contactOffset = 0.1f;
		}

		//set up track lighting for this sceneObject
		m_renderers = GetComponentsInChildren<MeshRenderer>();
		m_shaderSpecularScaleID = Shader.PropertyToID("_SpecularScale");
		m_shaderEmitTintID = Shader.PropertyToID("_EmitTint");

		// Any reflection probe usage other than Off becomes BlendProbes; light probes are turned
		// off for every renderer.
		foreach (MeshRenderer r in m_renderers)
		{
			if(r.reflectionProbeUsage != UnityEngine.Rendering.ReflectionProbeUsage.Off)
				r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
				
			r.useLightProbes = false;
		}
		
		GameObject go = GameObject.Find("StartGridAI_Prefab");
		if (go != null)
		{
			// Start position 3 looks for child 3, or 3_reverse_ when the track runs backwards.
			string startCellName = m_racerData.m_startPosition.ToString();
			if (!PersistentData.FrontEndTrackForwardDirection)
			{
				startCellName += "_reverse_";
			}

			m_startGridNode = go.transform.FindChild(startCellName);

			transform.position = m_startGridNode.position;
			transform.rotation = m_startGridNode.rotation;
		}
		else
		{
			Debug.LogWarning("There is no start grid on this level. Please add the prefab.",this);
		}

		InitTrainingMarker();

		//Hack to set the ships last start position as we start the game (our CurrentLogicalSplineSegment will update as we pass the start nextframe)
		if (m_splineData != null && m_splineData.IsValid())
		{
            // Picks the AI spline from the nose position and grid slot, and the lighting spline
            // closest to the ship.
            m_racerData.m_currentAISpline = m_splineData.GetStartSpline(m_noseNode.position, m_racerData.m_startPosition);
            m_racerData.m_currentLightingSpline = m_splineData.GetClosestRaceSpline(transform.position);
		}

		// The layer mask is built only once; later Initialise calls reuse it.
		if (m_stabilityLayerMask == 0)
		{
			m_stabilityLayerMask = LayerMask.GetMask(m_stabilityLayers);
		}

		if (m_racerData.m_isPlayer)
		{
			GetFollowCameraGameObject();//only needed in case needed already during menu startup
		} 

		//cacluate the lift dot limit
		m_liftDotLimit = Mathf.Cos(Mathf.PI / 180.0f * m_liftDegreesLimit);

		if (m_racerData.m_isPlayer)
		{
			// A tournament-forced weapon wins over the saved vehicle weapon; AI ships always start
			// on the heavy machine gun.
			m_weaponType = (PersistentData.m_tournamentForcedWeapon != WeaponManager.WeaponType.None) ? PersistentData.m_tournamentForcedWeapon : PersistentData.m_vehicleWeapons;
		}
		else
		{
			m_weaponType = WeaponManager.WeaponType.HeavyMachineGun;
		}

		//setup engine synth
		m_engineSynth = GetComponent<EngineSynth>();
		m_maxForwardThrustBaseValue = m_maxForwardThrust;
	}

	/// <summary>
	/// Does nothing for ships without a follow camera; Init is called after the new values are set
	/// so SmoothFollow starts from them.
	/// </summary>
	private void SetFollowCamParams()
	{
		if (m_followCamera != null)
		{
			m_followCamera.distance = m_followCamDistance;
			m_followCamera.height = m_followCamHeight;
			m_followCamera.heightDamping = m_followCamHeightDamping;
			m_followCamera.rotationDamping = m_followCamRotationDamping;
			m_followCamera.Init();
			m_followCamera.m_camera.fieldOfView = m_followCamFOV;
		}
	}

	/// <summary>
	/// Looks up the GameCamera object only once and returns the cached component after that. The
	/// Camera component is cached whether or not SmoothFollow was found.
	/// </summary>
	public GameObject GetFollowCameraGameObject()
	{
		if (m_followCamera == null)
		{
			GameObject go = GameObject.Find("GameCamera");
			m_followCamera = go.GetComponent<SmoothFollow>();
			if (m_followCamera != null)
			{
				m_followCamera.SetTarget(this.transform, this.transform.FindChild("CameraTrackingNode"));
				SetFollowCamParams();					
			}
			else
			{
				Debug.LogWarning("Player was unable to find Game Camera");
			}
			m_followCameraCmp = go.GetComponent<Camera>();
		}
		return m_followCamera != null ? m_followCamera.gameObject : null;
	}

	/// <summary>
	/// Per-frame work only: visuals, HUD, weapon timers and the AI fire choice, with forces left to
	/// FixedUpdate. Nothing runs while the race is paused, so the timers here stop too.
	/// </summary>
	private void Update()
	{
		//if paused, get out of Dodge.
		if (RaceController.m_globalController.IsPaused())
		{
			return;
		}


		float smoothPercent = 0.9f;//ratio of old to new that is transfered in a frame.
		// Exponential smoothing: each frame keeps 90% of the old value, so a sudden change is
		// about 65% through after ten frames.
		m_smoothedLinearVelocity = (m_smoothedLinearVelocity * (smoothPercent) + m_rigidBody.velocity * (1.0f - smoothPercent));

		if (Input.GetKeyDown(KeyCode.Escape))	// For android exit
		{
			Application.Quit();
		}

		// Touch joysticks poll here; AI joysticks only record their previous state here and work
		// out presses in FixedUpdate.
		m_currentInput.Update();

		//Right Left brake anims
		{
			float steerMaxSpeed = m_maxTurnSpeed;
			// Air brakes only lift for steering above 30 mph, reaching half travel at 90 mph: at
			// 60 mph the factor is (60-30)/60*0.5 = 0.25.
			float steerFactor = Mathf.Clamp01((m_speedMPH - 30.0f) / 60.0f) * 0.5f;

			if (!m_racerData.m_isAIControlled) // Player mode
			{
				// Fraction of full steer on each side scaled by speed, so a full right steer at 60
				// mph raises the right brake to 0.25.
				rightSteerPercent = m_steerForce > 0.0f ? (m_steerForce / steerMaxSpeed) * steerFactor : 0.0f;
				leftSteerPercent = m_steerForce < 0.0f ? -(m_steerForce / steerMaxSpeed) * steerFactor : 0.0f;
			}
			else // ai mode
			{
				// AI ships animate from the smoothed yaw rate instead, with a 0.01 dead band;
				// Quaternion.Slerp clamps values above 1.
				dampedYawRate = Mathf.Lerp(dampedYawRate, m_yawRate, 0.2f);

				rightSteerPercent = dampedYawRate > 0.01f ? dampedYawRate : 0.0f;
				leftSteerPercent = dampedYawRate < -0.01f ? -dampedYawRate : 0.0f;
			}

			// The larger of brake deployment and steer lift sets each pivot's blend from Down to
			// Up.
			m_leftAirBrakePivot.transform.localRotation = Quaternion.Slerp(	m_leftAirBrakePivotLocalRotation_Down,
																			m_leftAirBrakePivotLocalRotation_Up,
																			Mathf.Max(m_brakeLAnimPos, leftSteerPercent));
			m_rightAirBrakePivot.transform.localRotation = Quaternion.Slerp(m_rightAirBrakePivotLocalRotation_Down,
																			m_rightAirBrakePivotLocalRotation_Up,
																			Mathf.Max(m_brakeRAnimPos, rightSteerPercent));
		}


		bool hasPropulsion = false;
		if (m_maxForwardThrust > 0)
		{
			// Jets show while thrust is above 1 or speed is above 10 mph; the outer check keeps
			// the lerp fraction from dividing by zero.
			if (m_thrustForce > 1.0f || m_speedMPH > 10.0f)
			{
				hasPropulsion = true;
				foreach (var particleSystem in m_engineJetParticleSystems)
				{
					particleSystem.Play();
					particleSystem.startSpeed = Mathf.Lerp(1.5f, 3.5f, m_thrustForce / m_maxForwardThrust);
				}
			}
		}

		if (!hasPropulsion)
		{
			foreach(var particleSystem in m_engineJetParticleSystems)
			{
				particleSystem.Stop();
			}
		}

		m_racerData.UpdateWeaponTarget();

		//keep count of any fire repeat rate delays
		float dt = Time.deltaTime;		

		// The repeat delay counts down by frame time, and a shot can only go out once it has
		// expired. Autofire is tested first, so a running autofire countdown fires without the
		// ammo and button checks.
		if (m_fireRepeatDelaySec <= 0.0f)
		{
			//important to do autofire ahead of player fire ensures player control takes over
			if (m_autoFireCountDown > 0.0f)								//autofire
			{
				m_fireRepeatDelaySec = FireCurrentWeapon(false);				
			}			
			else if (m_racerData.GetAmmoCount() > 0 
				&& m_currentInput.m_fireButton.IsFingerDown 
				&& m_racerData.IsWeaponActive() == true)			//User
			{
				// The returned delay is the wait before the next shot.
				m_fireRepeatDelaySec = FireCurrentWeapon(true);
				// Only this branch reduces ammo; shots from the autofire branch are not counted.
				m_racerData.ReduceAmmoCount();												//currently the only way to keep count of ammo used
			}			
		}
		else
		{
			m_fireRepeatDelaySec -= dt;
		}

		//keep count of the autofire timeout
		if (m_autoFireCountDown > 0.0f)
		{
			// When the countdown crosses zero, the autofire type and timer are cleared together.
			m_autoFireCountDown -= dt;
			if (m_autoFireCountDown <= 0.0f)
			{
				SetAutoFireWeaponParams(WeaponManager.WeaponType.None, -1.0f);
			}
		}
		

		//=======================
		if (m_followCamera != null)
		{
			// The camera follows the surface normal only when ship-down raycasts are enabled.
			m_followCamera.m_useUp = (m_allowAGRaycasts != 0) ? SmoothFollow.UpMode.SurfaceUp : SmoothFollow.UpMode.WorldUp;
			m_followCamera.SetUp(-m_gravityVectorNormalised);
		}

		if (m_speedBar != null)
		{
			// The bar shows a fraction of 100 mph, so 50 mph fills half.
			float val = m_speedMPH / 100.0f;
            m_speedBar.SetValue(val);
            if (m_linearSpeedText != null && m_linearSpeedText.gameObject.activeSelf)
            {
                m_linearSpeedText.text = m_speedMPH.ToString("0.0") + "mph";
            }
            if (m_angularSpeedText != null && m_angularSpeedText.gameObject.activeSelf)
            {
                m_angularSpeedText.text = m_yawRateAbs.ToString("0.0") + "rps (Max:" + m_debugFilteredYawRate.ToString("0.0") + ")";
            }
        }

        if (m_thrustBar != null)
		{
			if (m_maxForwardThrust > 0.0f) 
			{
				// Throttle fraction of the current max thrust; skipped when max thrust is zero.
				float val = m_thrustForce / m_maxForwardThrust;
				m_thrustBar.SetValue(val);
			}
		}

		UpdateLighting();

        UpdateWrongWayIndicator();

        UpdateEngineGlow();

		if (m_bangAudioDuration > 0.0f)
		{
			m_bangAudioDuration -= dt;		//recduce crash sound audio limitter
		}

		//make the speedup effects visible
		if (m_speedBoostEffects.Length > 0 && m_speedUpAccelerationDuration > 0.0f)
		{
			if(m_speedBoostEffects[0].IsActive() == false)
			{
				for(int i = 0; i < m_speedBoostEffects.Length; ++i)
				{
					m_speedBoostEffects[i].SetActive(true,m_speedUpAccelerationDuration);
				}
			}
		}
		
		// AI only decides whether to hold fire here; steering and throttle are chosen in
		// FixedUpdate.
		if (m_racerData.m_isAIControlled == true)
		{
			DoAIUpdate();
		}

		m_racerData.DoUpdate(dt);
	}

	/// <summary>
	/// Holds the AI fire button fully down while it has a target, ammo and an active weapon outside
	/// a procession, and releases it otherwise; the AI joystick turns this into a press in
	/// FixedUpdate.
	/// </summary>
	private void DoAIUpdate()
	{
		if (m_racerData.m_targetedObjectForWeapon != null &&
			m_racerData.GetAmmoCount() > 0 &&
			m_racerData.IsWeaponActive() == true &&
			m_racerData.IsInProcession() == false)
		{
			m_currentInput.m_fireButton.SetXRate(1.0f);
		}
		else
		{
			m_currentInput.m_fireButton.SetXRate(0.0f);
		}
	}

	/// <summary>
	/// Builds one emissive tint per frame and writes it to every renderer. It starts from a sine
	/// pulse between the two idle colours, cross-fades to the turbo colour by remaining boost time,
	/// then toward the wall and weapon hit colours.
	/// </summary>
	void UpdateEngineGlow()
	{
		// glowTimer wraps at glowTimerMax (3), so with pulse speed 4 a full sine cycle takes 0.75
		// s.
		glowTimer += Time.deltaTime * m_emitNormalPulseSpeed;
		if(glowTimer > glowTimerMax)
		{
			glowTimer = 0.0f;
		}

		float t = (glowTimer / glowTimerMax) * Mathf.PI * 2.0f;

		// Full turbo colour while at least 0.5 s of boost remains, fading out over the last half
		// second: 0.25 s left gives 0.5.
		float boostScale = Mathf.Clamp01(m_speedUpAccelerationDuration * 2.0f);

		Color cNormal = Color.Lerp(m_emitNormalHigh, m_emitNormalLow, (Mathf.Sin(t) * 0.5f) + 0.5f) * (1.0f - boostScale);
		Color cTemp = Color.Lerp (cNormal,m_emitTurbo, boostScale);
		// Hit timers drain one unit per second; Color.Lerp clamps its weight to 1, so a value of 2
		// holds the full hit colour for a second and then fades over the next.
		m_hitWall = Mathf.Clamp (m_hitWall - Time.deltaTime, 0.0f, 2.0f);
		m_hitWeapon = Mathf.Clamp (m_hitWeapon - Time.deltaTime, 0.0f, 2.0f);

		cTemp = Color.Lerp(cTemp, m_emitHitWall, m_hitWall);
		cTemp = Color.Lerp(cTemp, m_emitHitWeapon, m_hitWeapon);

		foreach (Renderer r in m_renderers)
		{
			// Renderer.material gives each renderer its own material instance, so the tint affects
			// only this ship.
			r.material.SetColor(m_shaderEmitTintID, cTemp); 
		}
	}

	// Returns the new repeat delay
	private float FireCurrentWeapon(bool playerPressed)
	{
		// Player presses fire the active weapon, and autofire repeats the type stored when
		// autofire began. Each case takes the next mount of that kind in round-robin order, so
		// with two gun mounts the shots alternate 0, 1, 0.
		WeaponManager.WeaponType type = WeaponManager.WeaponType.None;
		if (playerPressed)
			type = CurrentActiveWeapon();
		else
			type = m_autoFireWeaponType;

		WeaponMount mountCmp = null;

		switch (type)
		{
			case (WeaponManager.WeaponType.MachineGun):
			case (WeaponManager.WeaponType.HeavyMachineGun):
				{
					mountCmp = m_weaponPoint_Gun[m_weaponPoint_NextGun].GetComponent<WeaponMount>();
					m_weaponPoint_NextGun = (m_weaponPoint_NextGun + 1) % m_weaponPoint_Gun.Count;
					// A player machine gun shot starts a one-second autofire window, so one press
					// keeps the gun firing through the repeat delays.
					if(playerPressed)
					{
						//this allows the player to instance one machine gun to shoot continuously
						//AI continues to shoot continuously
						SetAutoFireWeaponParams(type, 1.0f);		
					}
				}
				//impact shake
				if (m_followCamera != null)
				{
					m_followCamera.SmallWeaponFired();
				} 
				break;
			case (WeaponManager.WeaponType.Missile):
				{
					mountCmp = m_weaponPoint_Missile[m_weaponPoint_NextMissile].GetComponent<WeaponMount>();
					m_weaponPoint_NextMissile = (m_weaponPoint_NextMissile + 1) % m_weaponPoint_Missile.Count;
				}
				//impact shake
				if (m_followCamera != null)
				{
					m_followCamera.LargeWeaponFired();
				} 
				break;
			case (WeaponManager.WeaponType.Mine):
				{
					mountCmp = m_weaponPoint_Mine[m_weaponPoint_NextMine].GetComponent<WeaponMount>();
					m_weaponPoint_NextMine = (m_weaponPoint_NextMine + 1) % m_weaponPoint_Mine.Count;
				}
				break;
		}
		AudioClip hitAudio;
		// The weapon manager returns the new repeat delay and may hand back an impact sound.
		float newRepeatDelaySec = WeaponManager.m_globalWeaponManager.Fire(type, m_colliders, mountCmp.transform, m_rigidBody.velocity, m_racerData.m_targetedObjectForWeapon, out hitAudio, m_racerData);
		if(hitAudio != null)
		{
			m_clipPlayer.PlaySound(hitAudio);
		}
		mountCmp.Trigger();

		return newRepeatDelaySec;
	}

	/// <summary>
	/// Clears weapon timers and wall-contact state; speed, forces and pose are left for ResetTo.
	/// </summary>
	public void Reset()
	{
		ResetWeaponFire();
		SetAutoFireWeaponParams(WeaponManager.WeaponType.None, -1.0f);
		m_wallRepelForce = 0.0f;
		m_wallRepelTimeout = 0.0f;
	}

	/// <summary>
	/// Autofire state is left alone here; Reset clears it separately.
	/// </summary>
	public void ResetWeaponFire()
	{
		//only reset the repeat timer
		m_fireRepeatDelaySec = -1.0f;
	}
	private void SetAutoFireWeaponParams(WeaponManager.WeaponType type, float time)
	{
		m_autoFireWeaponType = type;
		m_autoFireCountDown = time;
	}

	/// <summary>
	/// Player only: wrong way means the ship's forward vector is more than 90 degrees from the
	/// logical spline direction at the current segment.
	/// </summary>
	private void UpdateWrongWayIndicator()
	{
	    if (m_racerData.m_isPlayer && m_splineData != null && m_splineData.IsValid())
        {
            var fwd = m_splineData.LogicalSpline_GetForwardDirection(m_racerData.LogicalSplineCurrentSegment);
            m_isWrongWay = Vector3.Dot(transform.forward, fwd) < 0.0f;
            RaceController.m_globalController.m_uiCtrl.SetWrongWayIndicator(m_isWrongWay);
        }
	}

	/// <summary>
	/// Samples the lighting spline at the ship. The RGB part tints every material, and the alpha,
	/// clamped to 0..1, drives the specular scale from 0.25 to 1; alpha is then forced to 1 before
	/// the colour is used.
	/// </summary>
	private void UpdateLighting ()
	{
		if (m_splineData != null && m_splineData.IsValid())
		{
			m_racerData.m_currentLightingSpline.ForwardFromPoint(transform.position, 2);	//auto move ahead for lighting data
			Color c = m_racerData.m_currentLightingSpline.GetLighting(transform.position);
			float specScale = Mathf.Clamp01(c.a);
			c.a = 1.0f;
			foreach (Renderer r in m_renderers)
			{
                r.material.color = c;
				r.material.SetFloat(m_shaderSpecularScaleID, Mathf.Lerp(0.25f, 1.0f, specScale));
			}			
		}		
	}
	//=========== FIXED UPDATE ===========

	void FixedUpdate()
	{
		//if paused, get out of Dodge.
		if (RaceController.m_globalController.IsPaused())
		{
			return;
		}

		// AI joysticks turn their stored rates into presses here, before any force code reads
		// them.
		m_currentInput.FixedUpdate();

		m_speed = m_rigidBody.velocity.magnitude;
		// Unit direction of travel used by DoAvoidance.
		m_linVelNorm = m_rigidBody.velocity * (1.0f / m_speed);

		m_prevSpeedMPH = m_speedMPH; 

		// 1 m/s is about 2.237 mph, so 10 m/s reads as 22.4 mph.
		m_speedMPH = m_speed * 2.2369363f;	// 2.23 for MPH

		//This can now be changed individually so we have room for modifying gravity BAKED into each track, even though we have the raycasts over the surface
		m_gravityVector = new Vector3(0, -9.8f, 0);
		// The defaults are world-down gravity and a ground point at the body itself, which gives a
		// height of zero when no ray hits.
		m_raycastHitPosMain = m_rigidBody.position;

		RaycastHit hitInfo;


		// Ground search, first hit wins: along the ship's own down axis when allowed, then
		// straight down, then straight up when allowed, each ray reaching 20 m on the stability
		// layers. Gravity becomes 9.8 along the negative hit normal, so a floor with normal
		// (0,1,0) gives (0,-9.8,0) and a banked or inverted surface pulls the ship onto itself.
		if (m_allowAGRaycasts > 0 && Physics.Raycast(new Ray(transform.position, -transform.up), out hitInfo, 20.0f, m_stabilityLayerMask))
		{
			m_gravityVector = -hitInfo.normal * 9.8f;
			m_raycastHitPosMain = hitInfo.point;
		}
		else
		{
			if (Physics.Raycast(new Ray(transform.position, Vector3.down), out hitInfo, 20.0f, m_stabilityLayerMask))
			{
				m_gravityVector = -hitInfo.normal * 9.8f;
				m_raycastHitPosMain = hitInfo.point;
			}
			else if (m_allowAGRaycasts > 0 && Physics.Raycast(new Ray(transform.position, Vector3.up), out hitInfo, 20.0f, m_stabilityLayerMask))
			{
				m_gravityVector = -hitInfo.normal * 9.8f;
				m_raycastHitPosMain = hitInfo.point;
			} 
		}
		m_gravityVectorNormalised = m_gravityVector.normalized;

		// The stabiliser aims the ship's up at the surface normal; m_orientationDot is 1 when
		// level with it and 0 at 90 degrees.
		m_desiredUpAxis = -m_gravityVectorNormalised;
		m_orientationDot = Vector3.Dot(m_rigidBody.transform.up, m_desiredUpAxis);
		// Straight-line distance from the body to the ray hit, used by the nose-down check.
		m_heightAboveGround = (m_rigidBody.position - m_raycastHitPosMain).magnitude;

		if (m_racerData.m_isAIControlled)
		{
			// AI writes new stick rates here; the joysticks already converted the previous rates
			// at the top of this step, so these take effect on the next step.
			DoAIFixedUpdate(Time.fixedDeltaTime);
		}
		
		// Scaling by mass gives the same acceleration whatever the ship's mass.
		m_rigidBody.AddForce(m_gravityVector * m_rigidBody.mass);	// Move these onto the vehicle (each thruster has a raycast)

		//Begin Physics
		ProcessKeyAndTouchInputs();
		// Input must be processed first because every following step reads the forces it sets.
		ApplyQuadCopterForces();
		ApplyUserControlForces();
		ApplyDragForces();
		ApplyStabilisationForces();
		ApplyNoseDownForces();
		ApplySpeedupForces(Time.fixedDeltaTime);
		//End Physics

		if(PersistentData.m_frontEndAssistLevel > 0.0f && !m_racerData.m_isAIControlled && m_racerData.m_isPlayer && RaceController.m_globalController.IsRacing())
		{
			// Assist applies only to the human player while racing with a non-zero assist level.
			// Otherwise, on the start grid, the ship is pinned to its grid cell horizontally and
			// in rotation, keeping its own height.
			ApplyAssistForces();
		}else if(RaceController.m_globalController.IsOnStartGrid() && m_startGridNode != null)
		{
			//snap to any wonk, rotational or positional updates
			Vector3 pos = new Vector3(m_startGridNode.position.x,transform.position.y,m_startGridNode.position.z);
			transform.position = pos;
			transform.rotation = m_startGridNode.rotation;
		}

		//postCheck
		bool didLap = UpdateRacePositionData();
		// The lap fraction from CheckFinishLine is scaled by the fixed step to give the part-step
		// time passed to NewLap. It needs last step's nose position, which is why
		// m_previousNoseNodePos is updated only afterwards.
		if (didLap)
		{
			float lapTimeFraction = 0.0f;

			m_splineData.CheckFinishLine(m_noseNode.position, m_previousNoseNodePos, out lapTimeFraction);
			RaceController.m_globalController.NewLap(m_racerData, lapTimeFraction * Time.fixedDeltaTime);
		}

		//detect forced reset
		CheckForForcedResetToTrack();

		m_previousNoseNodePos = m_noseNode.position;

		// Eases max thrust back to its base value by at most 0.2 per step: with base 5, a value of
		// 6 goes to 5.8, then 5.6, until it reaches 5.
		m_maxForwardThrust += Mathf.Clamp((m_maxForwardThrustBaseValue - m_maxForwardThrust), -0.2f, 0.2f); 

		// Throttle fraction against the base value, or zero when the base is zero.
		m_engineSynth.SetThrottleAndSpeed(((m_maxForwardThrustBaseValue > 0.0f) ? (m_thrustForce / m_maxForwardThrustBaseValue) : 0.0f), m_speedMPH);

		//wall collision timeouts
		if(m_wallRepelTimeout > 0.0f)
		{
			// The wall repel force holds while the timeout runs, then decays 5% per step, leaving
			// about 36% after 20 steps.
			m_wallRepelTimeout -= Time.fixedDeltaTime;
		}
		else
		{
			m_wallRepelForce *= 0.95f;
		}

		if (m_followCamera != null)
        {
			// Speed change in mph over one physics step.
			m_followCamera.SetAcceleration(m_speedMPH - m_prevSpeedMPH);
        }
    }	//=========== FIXED UPDATE END=========

	/// <summary>
	/// Pulls the player ship toward the AI spline, scaled by the assist level. A torque turns the
	/// nose toward the spline direction 10 samples ahead, and a velocity change pulls the position
	/// toward the current spline point.
	/// </summary>
	void ApplyAssistForces()
	{
		// When ForwardFromPoint returns false the cursor is set onto m_raceSplines[1], whereas the
		// AI paths use index 0.
		if(m_racerData.m_currentAISpline.ForwardFromPoint(transform.position, 1) == false)//autoMove along
		{
			m_racerData.m_currentAISpline.SetSpline(m_splineData.m_raceSplines[1], m_splineData.m_startSplinesJoinLeft);
		} 


		m_splineData.MoveToClosestSpline(m_racerData.m_currentAISpline, transform.position);
		
		//SkyhookCorrection
		Vector3 fwdAhead,rightAhead;
		const int skyLookAhead = 10;
		m_racerData.m_currentAISpline.LookAhead(skyLookAhead, out rightAhead, out fwdAhead, m_splineData.m_raceSplines[0], m_splineData.m_startSplinesJoinLeft);//lookAhead & interpolate

		// The cross product's length is the sine of the angle between nose and spline direction,
		// so the turn vanishes when aligned and is largest at 90 degrees.
		Vector3 cross = Vector3.Cross(transform.forward,fwdAhead);
		m_rigidBody.AddTorque(cross * (10.0f * Time.fixedDeltaTime) * PersistentData.m_frontEndAssistLevel, ForceMode.VelocityChange);


		//positionCorrection
		Vector3 targetPos,right;
		targetPos = m_racerData.m_currentAISpline.GetPositionAndRight(out right);
		// Holding a steer side shifts the target 1 m along the spline's right vector.
		if(m_isPressingLeft)
		{
			targetPos-= right*1.0f;
		}
		if(m_isPressingRight)
		{
			targetPos+= right*1.0f;	
		}

		Vector3 offset = targetPos-transform.position;
		// The height difference is dropped so the pull is horizontal in world space.
		offset.y = 0;
		Vector3 dir = offset.normalized;
		// Subtracting 20% of the velocity along the pull direction damps the approach: a ship 2 m
		// off and moving 5 m/s toward the target gets a pull of 2 - 1 = 1 before scaling by step
		// and assist level.
		Vector3 p =  dir * Vector3.Dot(dir, m_rigidBody.velocity);
		//correction velocity. add in linear velocity stopper.
		Vector3 distanceCorrectionNormed = (offset-p*0.2f);//removeLinearVelocityComponet parallel to distance correction to avoid buzzing suring inside the spline pipe.
		m_rigidBody.AddForce(distanceCorrectionNormed * (Time.fixedDeltaTime * PersistentData.m_frontEndAssistLevel), ForceMode.VelocityChange);


	}

	/// <summary>
	/// Advances the logical spline trackers from the nose position and reports a lap when the high
	/// tide segment number drops, which happens when it wraps past the last segment back to the
	/// start.
	/// </summary>
	bool UpdateRacePositionData()
	{
		bool updatedLapCount = false;

		if (m_splineData != null && m_splineData.IsValid())
        {
			//record position for the player ship
			int newHighTideSeg = m_splineData.LogicalSpline_SegmentForwardFromPoint(m_noseNode.position, m_racerData.LogicalSplineHighTideSegment);
			float dist = m_splineData.LogicalSpline_SubSegmentDistance(newHighTideSeg, m_noseNode.position);
			if (newHighTideSeg < m_racerData.LogicalSplineHighTideSegment)
			{
				updatedLapCount = true;
			}

			m_racerData.SetLogicalSplineHighTideSegment(newHighTideSeg, m_splineData.LogicalSpline_GetSegmentDistance(newHighTideSeg), dist);

			// AI ships use the high tide segment as their current segment
			int newCurrSeg = newHighTideSeg;
			// Player ships search for their own current segment from the last one, so it can fall
			// behind the high tide when driving backwards; AI ships reuse the high tide.
			if (!m_racerData.m_isAIControlled)
			{
				newCurrSeg = m_splineData.LogicalSpline_SegmentFromPoint(m_noseNode.position, m_racerData.LogicalSplineCurrentSegment);
				dist = m_splineData.LogicalSpline_SubSegmentDistance(newCurrSeg, m_noseNode.position);
			}
				
			m_racerData.SetLogicalSplineCurrentSegment(newCurrSeg, m_splineData.LogicalSpline_GetSegmentDistance(newCurrSeg), dist);
		}
		return updatedLapCount;
	}

	/// <summary>
	/// A wrong-way ship more than 10 segments away from its high tide segment is reset to the
	/// track.
	/// </summary>
	private void CheckForForcedResetToTrack()
	{
		if (m_isWrongWay)
		{
			int diff = Mathf.Abs(m_racerData.LogicalSplineCurrentSegment - m_racerData.LogicalSplineHighTideSegment);
			if (diff > 10)
			{
				RaceController.m_globalController.ResetToTrack(m_racerData);
			}
		}
	}

	/// <summary>
	/// Simpler AI: pushes the ship straight at the look-ahead target with a velocity change of 1%
	/// of the offset per step, so 20 m off gives 0.2 m/s, and records the target in the debug ring.
	/// </summary>
	void DoAIFixedUpdate_Pinball(float dt)
	{
		if (m_splineData == null || m_splineData.IsValid() == false)
		{
			return;
		}

		if (m_racerData.m_currentAISpline.ForwardFromPoint(m_noseNode.position, 1) == false)
		{
			m_racerData.m_currentAISpline.SetSpline(m_splineData.m_raceSplines[0], m_splineData.m_startSplinesJoinLeft);
		}

		// locate
		m_splineData.MoveToClosestSpline(m_racerData.m_currentAISpline, transform.position);

        m_racerData.ComputeCurrentRacingLinePos(m_rigidBody.position);

		Vector3 fwd, right;
		Vector3 target = m_racerData.m_currentAISpline.LookAhead(GetCurrentLookAhead(), out right, out fwd, m_splineData.m_raceSplines[0], m_splineData.m_startSplinesJoinLeft);
		Vector3 dif = target - m_rigidBody.position;
		m_rigidBody.AddForce(dif * 0.01f, ForceMode.VelocityChange);
		
		//AI_DEBUG
		m_debugAITargetPos[m_debugAITargetPosIndex] = target;
		m_debugAITargetPosIndex = (m_debugAITargetPosIndex + 1) % m_debugAITargetPos.Length;
	}

    /// <summary>
    /// Halves the look-ahead during a procession with a shift, so 25 becomes 12.
    /// </summary>
    int GetCurrentLookAhead()
    {
        return m_racerData.IsInProcession() ? (m_aiLookAhead >> 1) : m_aiLookAhead;
    }

    /// <summary>
    /// Chooses an AI behaviour each step. With no valid spline nothing happens. While going limp
    /// all sticks are released, and with a front trigger occupied the ship brakes. Otherwise the
    /// avoidance response, or Race during the first two seconds, picks a target and throttle,
    /// adjusted for occupied side triggers.
    /// </summary>
    void DoAIFixedUpdate(float dt)
	{
		if (m_splineData == null || m_splineData.IsValid() == false)
		{
			return;
		}

		// If the cursor cannot advance, it is reset to the first race spline.
		if (m_racerData.m_currentAISpline.ForwardFromPoint(m_noseNode.position, 1) == false)
		{
			m_racerData.m_currentAISpline.SetSpline(m_splineData.m_raceSplines[0], m_splineData.m_startSplinesJoinLeft);
		}

		// locate
		m_splineData.MoveToClosestSpline(m_racerData.m_currentAISpline, transform.position);

        m_racerData.ComputeCurrentRacingLinePos(m_rigidBody.position);

        Vector3 fwd, right;
		// Look-ahead point on the current spline; DoAvoidance may move it, and the behaviours
		// steer toward it.
		Vector3 closestShipPos = m_racerData.m_currentAISpline.LookAhead(GetCurrentLookAhead(), out right, out fwd, m_splineData.m_raceSplines[0], m_splineData.m_startSplinesJoinLeft);

        //if you have slowed down for some reason stop doing funky stuff
        if (m_goLimpTimer > 0.0f)
		{
			//small periods of you just bumped into them buddy.
			m_goLimpTimer -= dt;
			
			// Invalid matches no behaviour case, so the limp state shows up as such in the debug
			// text.
			m_avoid = OvertakeResponse.Invalid;
			m_currentInput.m_leftJoystick_R.SetXRate(0);
			m_currentInput.m_leftJoystick_L.SetXRate(0);
			m_currentInput.m_rightJoystick.SetYRate(0);
			m_currentInput.m_fireButton.SetRate(0.0f,0.0f);
			m_currentInput.m_leftBrakeButton.SetRate(0.0f,0.0f);
			m_currentInput.m_rightBrakeButton.SetRate(0.0f,0.0f);
			m_currentInput.m_fullBrakeButton.SetRate(0.0f,0.0f);
		
		}
		else
		{			
			Transform closestShipAhead = null;
			int[] cb = m_collisionBox;
			// Front or top-front contact overrides every avoidance choice with full braking.
			if(cb[(int)CollisionTrigger.Top_Front] > 0 || cb[(int)CollisionTrigger.Front] > 0)
			{
				AIBehaviour_Brake();
			}
			else
			{
				if(RaceController.m_globalController.GetCurrentRaceTime() < 2.0f)
				{
					m_avoid = OvertakeResponse.Race;
				}
				else
				{
					m_avoid = DoAvoidance(ref closestShipPos, ref fwd, ref right, out closestShipAhead);
				}

				bool blockLeft = (cb[(int)CollisionTrigger.Left] > 0);
				bool blockRight = (cb[(int)CollisionTrigger.Right] > 0);

				switch (m_avoid)
				{
					case (OvertakeResponse.Brake):				AIBehaviour_Brake();							break;
					case (OvertakeResponse.MatchSpeed):			AIBehaviour_MatchSpeed(closestShipPos);			break;
					// Overtakes aim 4 m to the side of the look-ahead point at 1.5 times throttle,
					// and fall back to matching speed when that side's trigger is occupied.
					case (OvertakeResponse.OvertakeLeft):			
						{
							if(!blockLeft)
								AIBehaviour_Race(closestShipPos - right*4.0f, 1.5f);
							else
								AIBehaviour_MatchSpeed(closestShipPos);
						}
						break;
					case (OvertakeResponse.OvertakeRight):		
						{
							if(!blockRight)
								AIBehaviour_Race(closestShipPos + right*4.0f, 1.5f);
							else
								AIBehaviour_MatchSpeed(closestShipPos);
						}
						break;
					case (OvertakeResponse.Race):				
						{
							// With only one side occupied, the target moves 3 m toward the free
							// side; with both or neither occupied it stays on the line.
							if(blockLeft && !blockRight)
							{
								closestShipPos = closestShipPos + right * 3.0f;
							}
							else if(!blockLeft && blockRight)
							{
								closestShipPos = closestShipPos - right * 3.0f;
							}
			    				AIBehaviour_Race(closestShipPos, 1.0f);				
						}
						break;
					case (OvertakeResponse.AvoidCollision):	AIBehaviour_Avoid(closestShipPos, closestShipAhead);	break;
				}
			}

			// During a game-mode procession, speed is held near 65 to 70 mph by overwriting the
			// brake and throttle rates: at 75 mph the brake rate is 0.5, at 60 mph the thrust rate
			// is 0.5, and between 65 and 70 both are zero.
			if (m_racerData.IsInProcession() && RaceInitiator.m_globalGameMode == RaceInitiator.SceneMode.GAME)
			{
			    float leftIntensity = Mathf.Clamp(m_speedMPH - 70.0f, 0, 10) / 10;
			    float rightIntensity = Mathf.Clamp(65f - m_speedMPH, 0, 10) / 10;
                m_currentInput.m_fullBrakeButton.SetRate(leftIntensity, leftIntensity);
                m_currentInput.m_rightJoystick.SetYRate(rightIntensity);
            }
        }
	}

	/// <summary>
	/// Full brake on both sides with all sticks released.
	/// </summary>
	void AIBehaviour_Brake()
	{		
		m_currentInput.m_leftJoystick_R.SetXRate(0);
		m_currentInput.m_leftJoystick_L.SetXRate(0);
		m_currentInput.m_rightJoystick.SetYRate(0);
		m_currentInput.m_leftBrakeButton.SetRate(0.0f,0.0f);
		m_currentInput.m_rightBrakeButton.SetRate(0.0f,0.0f);
		m_currentInput.m_fullBrakeButton.SetRate(1.0f,1.0f);
	}
	/// <summary>
	/// Race sets all brakes to zero, so the half brake has to be written after it.
	/// </summary>
	void AIBehaviour_MatchSpeed(Vector3 targetPos)
	{		
		AIBehaviour_Race(targetPos, 1.0f);
		m_currentInput.m_leftBrakeButton.SetRate(0.0f,0.0f);
		m_currentInput.m_rightBrakeButton.SetRate(0.0f,0.0f);
		m_currentInput.m_fullBrakeButton.SetRate(0.5f, 0.5f);
	}
	/// <summary>
	/// Turns a target point into virtual stick rates. Steering sums the target's sideways offset, a
	/// yaw-rate damping term and a lookup response on lateral velocity and offset from the spline,
	/// the last weighted by how closely the nose follows the spline. Throttle follows how far ahead
	/// the target lies, and all brakes are released.
	/// </summary>
	void AIBehaviour_Race(Vector3 targetPos, float throttleMul)
	{
		//AI_DEBUG
		m_debugAITargetPos[m_debugAITargetPosIndex] = targetPos;
		m_debugAITargetPosIndex = (m_debugAITargetPosIndex + 1) % m_debugAITargetPos.Length;
		
		// Removes the component of the absolute target position along the ship's up axis.
		targetPos -= m_rigidBody.transform.up * Vector3.Dot(m_rigidBody.transform.up, targetPos);
		Vector3 target = targetPos - m_rigidBody.position;

		Vector3 offset = (m_rigidBody.position - m_racerData.m_currentAISpline.CurrentPosition).normalized;

		// These dots are not normalised, so they grow with distance: a target 20 m straight ahead
		// gives 20.
		float lookAheadDot = Vector3.Dot(m_rigidBody.transform.forward, target);
		float lookAheadDotSide = Vector3.Dot(m_rigidBody.transform.right, target);

		float yawRate = Vector3.Dot(m_rigidBody.angularVelocity, m_rigidBody.transform.up);
		float posOffset = Vector3.Dot(offset, m_racerData.m_currentAISpline.CurrentRight);
		float linVel = Vector3.Dot(m_rigidBody.velocity, m_racerData.m_currentAISpline.CurrentRight);
		// Zero when the nose points across or against the spline, so the lookup term cannot fight
		// a sharp turn.
		float forwardness = Mathf.Clamp01(Vector3.Dot(m_rigidBody.transform.forward, m_racerData.m_currentAISpline.CurrentForward));
		float res = LookupTester.GetXZ(linVel, posOffset);

		//AI_DEBUG
		m_debugAIPVResponse = res;
		m_debugAIPVInputP = posOffset;
		m_debugAIPVInputV = linVel;

		//attempt at steering from position
		float sx = (lookAheadDotSide * m_aiPos_P) +	//basic steering seek
				    (yawRate * m_aiAngVel_D) +		//vel nulling
				    (res * -m_aiLinVel_D * forwardness);	//lateral look up resonse - do not affect turns with diverging nose positions

		// The sign picks the stick and the magnitude becomes the rate. For AI ships that rate
		// becomes m_steerForce directly, so sx is not capped by m_maxTurnSpeed.
		if (sx > 0.0f)		// Yawing right is positive
		{
			m_currentInput.m_leftJoystick_R.SetXRate(sx);
			m_currentInput.m_leftJoystick_L.SetXRate(0);
		}
		else if (sx < 0.0f) // Yawing left is negative
		{
			m_currentInput.m_leftJoystick_L.SetXRate(-sx);
			m_currentInput.m_leftJoystick_R.SetXRate(0);
		}
		else
		{
			m_currentInput.m_leftJoystick_L.SetXRate(0);
			m_currentInput.m_leftJoystick_R.SetXRate(0);
		}
		
		if (lookAheadDot > 0.1f) //forward
		{
			// With the target 20 m ahead and 2 m to the side (over 0.3), the rate is 20 * 0.5 *
			// throttleMul; any rate of 1 or more keeps the stick down every step.
			float thrust = Mathf.Abs(lookAheadDotSide) > 0.3f ? 0.5f : 1.0f;	//If we are arcing a lot, do not use so much fwd
			m_currentInput.m_rightJoystick.SetYRate(lookAheadDot * thrust * throttleMul);
		}
		else
		{
			m_currentInput.m_rightJoystick.SetYRate(0);
		}

		m_currentInput.m_leftBrakeButton.SetRate(0.0f,0.0f);
		m_currentInput.m_rightBrakeButton.SetRate(0.0f,0.0f);
		m_currentInput.m_fullBrakeButton.SetRate(0.0f,0.0f);
	}

	/// <summary>
	/// Aims 4 m to the other ship's right at three-quarter throttle. DoAvoidance only returns
	/// AvoidCollision after finding a ship, so ship is set here.
	/// </summary>
	void AIBehaviour_Avoid(Vector3 targetPos, Transform ship)
	{
		AIBehaviour_Race(targetPos + ship.right * 4.0f, 0.75f);
	}

	/// <summary>
	/// Draws the stored AI targets as cyan crosses joined in order by magenta lines, skipping the
	/// link from the newest to the oldest, and fills the debug text.
	/// </summary>
	private void DrawDebugSplineData()
	{
		for (int i = 0; i < m_debugAITargetPos.Length; ++i)
		{
			Debug.DrawLine(m_debugAITargetPos[i] - Vector3.forward, m_debugAITargetPos[i] + Vector3.forward, new Color(0,1,1));
			Debug.DrawLine(m_debugAITargetPos[i] - Vector3.up, m_debugAITargetPos[i] + Vector3.up, new Color(0,1,1));
			Debug.DrawLine(m_debugAITargetPos[i] - Vector3.right, m_debugAITargetPos[i] + Vector3.right, new Color(0,1,1));
			if (i != m_debugAITargetPosIndex-1)
			{
				Debug.DrawLine(m_debugAITargetPos[i], m_debugAITargetPos[(i + 1) % m_debugAITargetPos.Length], new Color(1 ,0, 1));
			}
		}


		if (m_debugHudText != null)
		{
			m_debugHudText.text = string.Empty;
			m_debugHudText.text += m_racerData.m_currentAISpline.ToString() +
				"\nDist:" + m_debugDistSqr.ToString() +
				", RelSpd:" + m_debugRelSpeed.ToString() +
				"\n" + m_racerData.m_currentAISpline.LateralOffset.ToString() + "(" + m_racerData.RacingLinePos.ToString() + ")" +
				"\n" + m_racerData.RacingLinePos.ToString() +
				"\n" + m_avoid.ToString() +
				"\n" + m_racerData.LogicalSplineCurrentSegment + " of " + m_splineData.m_logicalSpline.m_segPos.Length +
				"\n" + m_racerData.LogicalSplineHighTideSegment + " of " + m_splineData.m_logicalSpline.m_segPos.Length +
				"\n" + m_debugAIPVResponse + " = Lookup(" + m_debugAIPVInputP + ", " + m_debugAIPVInputV + ")\n";
		}
	}


	
	/// <summary>
	/// Takes the first AISplineData that Resources.FindObjectsOfTypeAll returns, initialises it,
	/// and seeds both logical segment trackers from the nose position so that the first lap check
	/// starts from a valid segment.
	/// </summary>
	void InitTrainingMarker()
	{
		AISplineData [] splineDataArray = (AISplineData[]) Resources.FindObjectsOfTypeAll(typeof(AISplineData));
		if (splineDataArray != null && splineDataArray.Length > 0)
		{
			m_splineData = splineDataArray[0];
		}
		else
		{
			m_splineData = null;
		}
		
		if (m_splineData != null && m_splineData.IsValid())
        {
			//Initialise the AISpline program now
			m_splineData.InitialiseAISplineData();

			//Create the segment tracker for the native physics update
			m_racerData.m_numPositionSplineSegments = m_splineData.GetNumPositionSegments();
			m_racerData.m_numLogicalSplineSegments = m_splineData.LogicalSpline_GetNumSegments();

			//Set the Logical Segments of the race pos
			int newSeg = m_splineData.LogicalSpline_SegmentFromPoint(m_noseNode.position);
			float dist = m_splineData.LogicalSpline_SubSegmentDistance(newSeg, m_noseNode.position);

			{
				m_racerData.SetLogicalSplineHighTideSegment(newSeg, m_splineData.LogicalSpline_GetSegmentDistance(newSeg), dist);
				m_racerData.SetLogicalSplineCurrentSegment(newSeg, m_splineData.LogicalSpline_GetSegmentDistance(newSeg), dist);
			}
		}
	}



	/// <summary>
	/// Labels start at y 34 because guiTop is advanced before each one; the per-engine values are
	/// drawn only during the Repaint event.
	/// </summary>
	private void OnGUI()
	{
		if (m_showDebugValues == false)
			return;

		float guiTop = 10.0f;
		float guiLineHeight = 24.0f;

		GUI.Label(new Rect(10.0f, guiTop+=guiLineHeight, 500.0f, guiLineHeight), "AngVelDot : " + m_angVelDelta.ToString());
		GUI.Label(new Rect(10.0f, guiTop+=guiLineHeight, 500.0f, guiLineHeight), "Steer Force: " + m_steerForce.ToString());
		GUI.Label(new Rect(10.0f, guiTop+=guiLineHeight, 500.0f, guiLineHeight), "Steer Stick: " + m_joystickSteerResponse);
		GUI.Label(new Rect(10.0f, guiTop+=guiLineHeight, 500.0f, guiLineHeight), "Speed : " + m_speed.ToString() + "m/s   Velocity Steer Scale : " + m_velocitySteerScale);


        if (m_stable_fl != null && Event.current.type.Equals(EventType.Repaint))
        {
			m_guiStyle.normal.textColor = Color.black;
			m_guiStyle.alignment = TextAnchor.MiddleCenter;
			DrawTextAtTransform(m_stable_fl.transform, m_groundEffectFL.ToString());
			DrawTextAtTransform(m_stable_fr.transform, m_groundEffectFR.ToString());
			DrawTextAtTransform(m_stable_rl.transform, m_groundEffectRL.ToString());
			DrawTextAtTransform(m_stable_rr.transform, m_groundEffectRR.ToString());


        }
	}

	/// <summary>
	/// GUI coordinates grow downward, so the screen y is flipped; the 200 by 200 label is centred
	/// on the point.
	/// </summary>
	public static void DrawTextAtTransform(Transform trn, string text)
	{
		if (Camera.current != null)
		{
			Vector3 screenPos = Camera.current.WorldToScreenPoint(trn.position);
			GUI.Label(new Rect(screenPos.x-100, Screen.height - screenPos.y-100, 200, 200), text, m_guiStyle);
		}
	}


	//======================== Physics ==========================
	static public GUIStyle m_guiStyle = new GUIStyle();

	// Keyboard input is ignored for AI controlled ships and while idle
	bool GetKey(KeyCode c)
	{
		if (m_racerData.m_isAIControlled)
			return false;

		if (m_currentInput == m_idleControlledInput)
			return false;

		return Input.GetKey(c);
	}

	//As above, but needed for WeaponFire.
	bool GetKeyDown(KeyCode c)
	{
		if (m_racerData.m_isAIControlled)
			return false;
		
		if (m_currentInput == m_idleControlledInput)
			return false;

		return Input.GetKeyDown(c);
	}

	/// <summary>
	/// Left has priority: x is -1 if the left half is pressed, +1 if only the right is, 0
	/// otherwise, and y comes from whichever half is pressed.
	/// </summary>
	Vector2 CombineJoysticks(JoystickData lj, JoystickData rj)
	{
		Vector2 ret = Vector2.zero;
		if (lj.IsFingerDown)
		{
			ret.x = -1.0f;
			ret.y = lj.position.y;
		}
		else if (rj.IsFingerDown)
		{
			ret.x = 1.0f;
			ret.y = rj.position.y;
		}
		return ret;
	}


	/// <summary>
	/// Converts the current input set into the values the apply methods use: brake forces and
	/// animation, steer force by mode, thrust and elevator. Everything changes once per physics
	/// step, so the spin rates are per-step amounts.
	/// </summary>
	void ProcessKeyAndTouchInputs()
	{
		// Combine inputs. Allow input of both players. Because the design says left is -ve, only one left stick can be active at a time.
		Vector2 joystickLL = CombineJoysticks(m_currentInput.m_leftJoystick_L, m_currentInput.m_leftJoystick_R);
		Vector2 joystickR = m_currentInput.m_rightJoystick.position;

		//------------------------------------------------- BRAKES -------------------------------------------
		if ((m_currentInput.m_leftBrakeButton.IsFingerDown || m_currentInput.m_fullBrakeButton.IsFingerDown))
		{
			// Brake force climbs by m_brakeSpinUp per step up to the max, so 0.1 per step reaches
			// 5 in 50 steps. Each braking side also multiplies thrust by 0.9, so full brake gives
			// 0.81 per step.
			m_brakeLForce = Mathf.Clamp(m_brakeLForce + m_brakeSpinUp, 0, m_maxBrakeForce);
			m_thrustForce *= 0.9f;	//braking also bleeds off thrust
			// The animation reaches full deployment in 50 steps and retracts in 25.
			m_brakeLAnimPos = Mathf.Clamp01(m_brakeLAnimPos + 0.02f);
		}
		else
		{
			m_brakeLForce = Mathf.Clamp(m_brakeLForce - m_brakeSpinDown, 0, m_maxBrakeForce);
			m_brakeLAnimPos = Mathf.Clamp01(m_brakeLAnimPos - 0.04f);
		}

		if ((m_currentInput.m_rightBrakeButton.IsFingerDown || m_currentInput.m_fullBrakeButton.IsFingerDown))
		{
			m_brakeRForce = Mathf.Clamp(m_brakeRForce + m_brakeSpinUp, 0, m_maxBrakeForce);
			m_thrustForce *= 0.9f;	//braking also bleeds off thrust
			m_brakeRAnimPos = Mathf.Clamp01(m_brakeRAnimPos + 0.02f);
		}
		else
		{
			m_brakeRForce = Mathf.Clamp(m_brakeRForce - m_brakeSpinDown, 0, m_maxBrakeForce);
			m_brakeRAnimPos = Mathf.Clamp01(m_brakeRAnimPos - 0.04f);
		}

		// Remap joystick response through our animation graph.
		m_joystickSteerResponse = m_touchResponse_LR.Evaluate(joystickLL.x);

		// Yaw rate about our up axis
		m_yawRate = Vector3.Dot(m_rigidBody.angularVelocity, m_rigidBody.transform.up);
		m_yawRateAbs = Mathf.Abs(m_yawRate);
		m_debugFilteredYawRate = m_yawRateAbs > m_debugFilteredYawRate ? m_yawRateAbs : (m_debugFilteredYawRate * 0.99f) + (m_yawRateAbs * 0.01f);

		//spinUP & SpinDown
		float steerUpFadeScale = m_steerAngularVelocitySpinUpFadeOff.Evaluate(m_yawRateAbs);
		float steerDownFadeScale = m_steerAngularVelocitySpinDownFadeOff.Evaluate(m_yawRateAbs);

		float linVelScalarSpinUp = m_steerLinearVelocitySpinUpFadeOff.Evaluate(m_speedMPH);
		float linVelScalarSpinDown = m_steerLinearVelocitySpinDownFadeOff.Evaluate(m_speedMPH);

		// Each spin rate is scaled by two curves multiplied together, one on yaw rate and one on
		// speed in mph.
		steerUpFadeScale *= linVelScalarSpinUp;
		steerDownFadeScale *= linVelScalarSpinDown;

		//factor for AIvs user ship input
		m_isPressingLeft = false;
		m_isPressingRight = false;

		//spinUpDown values
		float steer = 0.0f;
		float rate = 1.0f;

		//damp values
		m_currSteerDamping = 0.0f;
		
		// Human steering by mode; AI steering below reads stick positions directly.
		if(m_racerData.m_isAIControlled == false)
		{
			switch(m_steerInputMode)
			{
				case(SteerMode.Freeky):
				{
					if (m_currentInput.m_leftJoystick_L.IsFingerDown)
					{
						steer = -m_maxTurnSpeed;
						rate = m_steerSpinUp * steerUpFadeScale;
						m_currSteerDamping = 0.0f;
						m_isPressingLeft = true;
					}
					else if (m_currentInput.m_leftJoystick_R.IsFingerDown)
					{
						steer = m_maxTurnSpeed;
						rate = m_steerSpinUp * steerUpFadeScale;
						m_currSteerDamping = 0.0f;
						m_isPressingRight = true;
					}
					else
					{
						steer = 0.0f;
						rate = m_steerSpinDown * steerDownFadeScale;
						m_currSteerDamping = m_steerDamping;
					}

					// Exponential blend toward the target: with rate 0.1 and target 0.1, the force
					// goes 0.01, 0.019, 0.0271 over three steps.
					m_steerForce = (rate * steer) + ((1.0f - rate) * m_steerForce);

					break;
				}
				case(SteerMode.Linear):
				{
					if(m_currentInput.m_leftJoystick_L.IsFingerDown == true)
					{
						m_currSteerDamping = 0.0f;
						// Pressing against the current direction first snaps the force to zero;
						// after that it ramps by the spin-up amount each step within
						// ±m_maxTurnSpeed.
						if(m_steerForce <= 0) m_steerForce -= (m_steerSpinUp * steerUpFadeScale);
						else m_steerForce = 0;
						m_steerForce = Mathf.Clamp(m_steerForce, -m_maxTurnSpeed, m_maxTurnSpeed);
						m_isPressingLeft = true;
					}
					else if(m_currentInput.m_leftJoystick_R.IsFingerDown == true)
					{
						m_currSteerDamping = 0.0f;
						if(m_steerForce >= 0) m_steerForce += m_steerSpinUp * steerUpFadeScale; 
						else m_steerForce = 0;
						m_steerForce = Mathf.Clamp(m_steerForce, -m_maxTurnSpeed, m_maxTurnSpeed);
						m_isPressingRight = true;
					}
					else
					{
						m_currSteerDamping = m_steerDamping;

						// On release the force ramps back to zero from either side without
						// overshooting.
						if (m_steerForce > 0) m_steerForce = Mathf.Clamp(m_steerForce - (m_steerSpinDown * steerDownFadeScale), 0, m_maxTurnSpeed);
						else if(m_steerForce < 0) m_steerForce = Mathf.Clamp(m_steerForce + (m_steerSpinDown * steerDownFadeScale), -m_maxTurnSpeed, 0);
					}
					
					break;
				}
				case(SteerMode.FCurve):
				{
					if (m_currentInput.m_leftJoystick_L.IsFingerDown)
					{
						m_currSteerDamping = 0.0f;
						// Same ramp as Linear, but applied to a -1..1 cursor.
						if(m_steerControlRampCursor <= 0) m_steerControlRampCursor -= (m_steerSpinUp * steerUpFadeScale);
						else m_steerControlRampCursor = 0;
						m_steerControlRampCursor = Mathf.Clamp(m_steerControlRampCursor, -1, 1);
						m_isPressingLeft = true;
					}
					else if (m_currentInput.m_leftJoystick_R.IsFingerDown)
					{
						m_currSteerDamping = 0.0f;
						if(m_steerControlRampCursor >= 0) m_steerControlRampCursor += (m_steerSpinUp * steerUpFadeScale);
						else m_steerControlRampCursor = 0;
						m_steerControlRampCursor = Mathf.Clamp(m_steerControlRampCursor, -1, 1);
						m_isPressingRight = true;
					}
					else
					{
						m_currSteerDamping = m_steerDamping;
						
						if (m_steerControlRampCursor > 0) m_steerControlRampCursor = Mathf.Clamp(m_steerControlRampCursor - (m_steerSpinDown * steerDownFadeScale), 0, 1);
						else if(m_steerControlRampCursor < 0) m_steerControlRampCursor = Mathf.Clamp(m_steerControlRampCursor + (m_steerSpinDown * steerDownFadeScale), -1, 0);
					}
					
					// Output magnitude reads the ramp curve at the cursor's absolute value, then
					// takes the cursor's sign: with the default curve a cursor of -1 gives
					// -m_maxTurnSpeed.
					float steerForceMagnitude = m_steerControlRamp.Evaluate(m_steerControlRampCursor < 0 ? -m_steerControlRampCursor : m_steerControlRampCursor);
					m_steerForce = steerForceMagnitude * m_maxTurnSpeed * (m_steerControlRampCursor < 0 ? -1.0f : 1.0f);

					break;
				}
				case (SteerMode.Analog):
				{
					if (m_currentInput.m_leftJoystick_L.IsFingerDown || m_currentInput.m_leftJoystick_R.IsFingerDown)
					{
						// CombineJoysticks only yields -1, 0 or +1 for x, so this is the curve's
						// value at ±1 times max turn.
						m_steerForce = m_joystickSteerResponse * m_maxTurnSpeed;
					}
					else
					{
						m_steerForce = 0.0f;
					}

					break;
				}
			}
		}
		else //AI steering input - temp joystick input simulator
		{			
			if (m_currentInput.m_leftJoystick_L.IsFingerDown)
			{
				// The AI stick position is the rate AIBehaviour_Race set, so it becomes the steer
				// force unchanged.
				m_steerForce = -m_currentInput.m_leftJoystick_L.position.x;
				m_currSteerDamping = 0.0f;
				m_isPressingLeft = true;
			}
			else if (m_currentInput.m_leftJoystick_R.IsFingerDown)
			{
				m_steerForce = m_currentInput.m_leftJoystick_R.position.x;
				m_currSteerDamping = 0.0f;
				m_isPressingRight = true;
			}
			else
			{
				m_steerForce = 0.0f;
				m_currSteerDamping = m_steerDamping;
			}
		}

		//------------------------------------------------- THRUST -------------------------------------------
		float targetThrust = 0.0f;
		if (m_useDigitalThrottleInputs)
		{
			targetThrust = 0.0f;
			if (m_currentInput.m_rightJoystick.IsFingerDown || m_currentInput.m_fireButton.IsFingerDown)
			{
				targetThrust = m_maxForwardThrust;
			}

			// Digital mode approaches the target exponentially; with spin-up 0.2, thrust reaches
			// about 67% of max in five steps.
			m_thrustForce = (m_thrustSpinUp * targetThrust) + ((1.0f - m_thrustSpinUp) * m_thrustForce);
		}
		else
		{
			// Analog mode maps right stick height through the dead-zone curve, so inside ±0.1
			// there is no thrust.
			m_thrustForce = m_touchResponse_LR.Evaluate(joystickR.y) * m_maxForwardThrust;
		}

		// Elevator comes from the vertical position of whichever left stick half is pressed.
		m_elevatorForce = m_touchResponse_LR.Evaluate(joystickLL.y) * m_maxElevatorForce;
	}
						
	/// <summary>
	/// Applies the forces ProcessKeyAndTouchInputs chose at each engine's position: thrust along
	/// the thrust engines' up, steer along the steer engines' down, brakes along the brake engines'
	/// up, plus steer damping and elevator torque.
	/// </summary>
	void ApplyUserControlForces()
	{
		m_velocitySteerScale = m_steerLinearVelocityFadeOff.Evaluate(m_speedMPH) *
							   m_steerAngularVelocityFadeOff.Evaluate(m_yawRateAbs);

		if (m_wallRepelTimeout > 0.0f)
		{
			// Just after a wall hit the fraction is 1 and steering is multiplied by
			// m_wallRepelTimeoutSteerMultiplier; halfway through the timeout it is halfway back to
			// 1.
			m_velocitySteerScale *= Mathf.Lerp(1.0f, m_wallRepelTimeoutSteerMultiplier, (m_wallRepelTimeout / m_WallRepelTimeoutConstant));
		}

		//-------------------------------------------------- Forward motion --------------------------------------
		// addForce is in world (including mass of the rigid body)
		foreach (GameObject go in m_thrust)
		{
			m_rigidBody.AddForceAtPosition(m_thrustForce * go.transform.up, go.transform.position);
		}

		//-------------------------------------------------- STEER -----------------------------------------------
		float yawRateScalar = m_velocitySteerScale;

		foreach (GameObject go in m_steer)
		{
			m_rigidBody.AddForceAtPosition((m_steerForce * yawRateScalar) * -go.transform.up, go.transform.position);
		}

		//---------- Steer Negation ---------------------
		if (m_currSteerDamping > 0.0f)
		{
			// The damping torque opposes spin about the surface normal in proportion to
			// m_currSteerDamping, which is non-zero only while no steer is held.
			float damper = Vector3.Dot(-m_gravityVectorNormalised, m_rigidBody.angularVelocity);
			m_rigidBody.AddTorque(-m_gravityVectorNormalised * (-damper * m_currSteerDamping));
		}

		//-------------------------------------------------- ELEVATOR --------------------------------------------
		m_rigidBody.AddRelativeTorque(m_elevatorForce * yawRateScalar * transform.right);

		//-------------------------------------------------- BRAKES ----------------------------------------------
		if (m_brakeRForce > 0.0f)
		{
			foreach (GameObject go in m_brakeR)
			{
				m_rigidBody.AddForceAtPosition(m_brakeRForce * go.transform.up, go.transform.position);
			}
		}

		if (m_brakeLForce > 0.0f)
		{
			foreach (GameObject go in m_brakeL)
			{
				m_rigidBody.AddForceAtPosition(m_brakeLForce * go.transform.up, go.transform.position);
			}
		}
	}
	/// <summary>
	/// cos 45° is about 0.707 and cos 90° is about 0; ApplyStabilisationForces multiplies the
	/// levelling force by 10 past 45 degrees of tilt and by 100 past 90.
	/// </summary>
	float m_orientationDotLimit = Mathf.Cos(Mathf.PI / 4.0f);
	float m_orientationDotLimit2 = Mathf.Cos(Mathf.PI / 2.0f);

	//apply stabilisation torques to negate pitch roll and yaw angular vel while correcting towards down direction

	Vector3 m_desiredUpAxis;
	float m_orientationDot;
	/// <summary>
	/// A spring-damper torque turns the ship's up toward m_desiredUpAxis about the axis given by
	/// their cross product, then pitch and roll rates are damped by m_stableForceL. Inside
	/// FixedUpdate, Time.deltaTime returns the fixed step.
	/// </summary>
	void ApplyStabilisationForces()
	{
		float deltaTime = Time.deltaTime;

		float stableForce = m_stableForce;

		if (m_orientationDot < m_orientationDotLimit2)
		{
			stableForce *= 100.0f;
		}
		else if (m_orientationDot < m_orientationDotLimit)
		{
			stableForce *= 10.0f;
		}

		Vector3 cross = Vector3.Cross(m_rigidBody.transform.up, m_desiredUpAxis);
		// Angular velocity along the correction axis feeds the damping term; m_stableForceD is
		// negative by default, so the term resists the rotation.
		float dot = Vector3.Dot(m_rigidBody.angularVelocity, cross);

		m_debugStabilisationForce = (cross * stableForce) + (cross * (dot * m_stableForceD));
		m_rigidBody.AddTorque(m_debugStabilisationForce * deltaTime);

		float upDot = Vector3.Dot(m_rigidBody.angularVelocity, transform.right);
		m_rigidBody.AddTorque(transform.right * (-upDot * m_stableForceL * deltaTime));

		float forwardDot = Vector3.Dot(m_rigidBody.angularVelocity, transform.forward);
		m_rigidBody.AddTorque(transform.forward * (-forwardDot * m_stableForceL * deltaTime));
	}
	
	/// <summary>
	/// Only above the dip height: a constant world-down push, plus a force along gravity 1 m ahead
	/// of the centre whenever forward·gravity is below the compare value, which pitches the nose
	/// toward the ground.
	/// </summary>
	void ApplyNoseDownForces()
	{
		if (m_heightAboveGround > m_noseMustDip_HeightAboveGround)
		{
			//level override

			m_rigidBody.AddForce(Vector3.down * m_noseMustDip_LinearForce);

			float f = Vector3.Dot(m_rigidBody.transform.forward, m_gravityVectorNormalised);
			if (f < m_noseMustDip_ForwDotGravityCompare)
			{
				m_rigidBody.AddForceAtPosition(m_gravityVectorNormalised * m_noseMustDip_TorqueForce, m_rigidBody.transform.position + m_rigidBody.transform.forward);
			}
		}
	}
	/// <summary>
	/// Each corner engine's ground-effect force is computed from its down axis, its position and
	/// the shared vertical-velocity term, stored for the debug display, and applied along that
	/// engine's up at its position, so uneven heights tilt the ship.
	/// </summary>
	void ApplyQuadCopterForces()
	{
		Vector3 gravNrm = m_gravityVectorNormalised;

		// Positive when moving along gravity, so a falling ship gets a positive term scaled by
		// m_groundEffectVerticalVelocityScale.
		float verticalVelocity = Vector3.Dot(gravNrm, m_rigidBody.velocity);	// + == falling, - == rising
		float hoverVelocityScale = verticalVelocity * m_groundEffectVerticalVelocityScale;

		// Apply matrix dots and energy from thrusters depending on playerinput. 
		m_groundEffectFL = ComputeGroundEffect(hoverVelocityScale, -m_stable_fl.transform.up, m_stable_fl.transform.position, out m_debugColourFL);
		m_groundEffectFR = ComputeGroundEffect(hoverVelocityScale, -m_stable_fr.transform.up, m_stable_fr.transform.position, out m_debugColourFR);
		m_groundEffectRL = ComputeGroundEffect(hoverVelocityScale, -m_stable_rl.transform.up, m_stable_rl.transform.position, out m_debugColourRL);
		m_groundEffectRR = ComputeGroundEffect(hoverVelocityScale, -m_stable_rr.transform.up, m_stable_rr.transform.position, out m_debugColourRR);

		m_rigidBody.AddForceAtPosition(m_groundEffectFL * m_stable_fl.transform.up, m_stable_fl.transform.position);
		m_rigidBody.AddForceAtPosition(m_groundEffectFR * m_stable_fr.transform.up, m_stable_fr.transform.position);
		m_rigidBody.AddForceAtPosition(m_groundEffectRL * m_stable_rl.transform.up, m_stable_rl.transform.position);
		m_rigidBody.AddForceAtPosition(m_groundEffectRR * m_stable_rr.transform.up, m_stable_rr.transform.position);
	}

	/// <summary>
	/// A constant world-space boost force each step until the remaining time drops to zero or
	/// below.
	/// </summary>
	void ApplySpeedupForces(float dt)
	{
		if (m_speedUpAccelerationDuration > 0.0f)
		{
			m_speedUpAccelerationDuration -= dt;
			m_rigidBody.AddForce(m_speedUpAccelerationVector);
		}
	}

	/// <summary>
	/// Squares while keeping the sign: -3 gives -9, so drag built from it always opposes motion.
	/// </summary>
	float SignAwareSquare(float v)
	{
		return (v >= 0.0f) ? (v * v) : -(v * v);
	}

	/// <summary>
	/// Quadratic drag along the ship's three axes, with a fixed forward coefficient of 0.01 and
	/// tunable lateral and vertical ones. Lift along up is added for forward motion while
	/// m_orientationDot is above m_liftDotLimit. At 50 m/s forward the drag is 25 and the lift 0.5
	/// with the default lift amount.
	/// </summary>
	void ApplyDragForces()
	{
		Vector3 v = m_rigidBody.velocity;

		Vector3 forwardAxis = transform.forward.normalized;
		Vector3 lateralAxis = transform.right.normalized;
		Vector3 verticalAxis = transform.up.normalized;

		//if nose is deflected upwards greater than a small degree, we provide a slight drag dependant upon speed
		//to create a lift effect.
		float d = Vector3.Dot(v, forwardAxis);
		float lift = 0.0f;
		if (m_orientationDot > m_liftDotLimit)
		{
			lift = (d < 0.0f) ? 0.0f : (d * m_liftAmount);
		}

		float dc = SignAwareSquare(d) * 0.01f;
		float rh = SignAwareSquare(Vector3.Dot(v, lateralAxis)) * m_lateralDrag;
		float h = SignAwareSquare(Vector3.Dot(v, verticalAxis)) * m_verticalDrag;

		m_rigidBody.AddForce(-dc * forwardAxis);
		m_rigidBody.AddForce(-rh * lateralAxis);
		m_rigidBody.AddForce((-h + lift) * verticalAxis);
	}

	void OnCollisionEnter(Collision collision)
	{
	}

	/// <summary>
	/// Runs for each touching collider every physics step. Contacts are sorted by the other
	/// collider's physic material name into wall, ship (AI ships only) and track handlers, each
	/// collecting scrape and bang samples. Audio then runs per category, and any scrape sparks at
	/// the first contact point.
	/// </summary>
	void OnCollisionStay(Collision collision)
	{
		List<float> scrapeSamples = new List<float>();
		List<float> bangSamples = new List<float>();

		List<float> scrapeSamples_sh = new List<float>();
		List<float> bangSamples_sh = new List<float>();

		List<float> scrapeSamples_tr = new List<float>();
		List<float> bangSamples_tr = new List<float>();


		float relVelMag = collision.relativeVelocity.magnitude;
		Vector3 relVelNrm = collision.relativeVelocity * (1.0f / relVelMag);

		Vector3 gravVec = m_gravityVectorNormalised;

		foreach (ContactPoint contact in collision.contacts)
		{
			//get the info
			string name = contact.otherCollider.material.name;

			// Absolute cosine between relative velocity and contact normal: near 0 for a glancing
			// scrape, near 1 head-on.
			float dot = Mathf.Abs(Vector3.Dot(relVelNrm, contact.normal));

			// Tested in order, so a name containing both Wall and Track is handled as a wall.
			if (name.Contains("Wall"))
			{
				DoShipToWallCollision(ref scrapeSamples, ref bangSamples, collision, contact, dot, relVelMag, gravVec);
			}
			else if (name.Contains("Ship") && m_racerData.m_isAIControlled)
			{
				//Only AI ships react to ship collisions
				DoShipToShipCollision(ref scrapeSamples_sh, ref bangSamples_sh, collision, contact, dot, relVelMag);
			}
			else if (name.Contains("Track"))
			{
				DoShipToTrackCollision(ref scrapeSamples_tr, ref bangSamples_tr, collision, contact, dot, relVelMag);
			}
		}

		bool spark = false;
		bool bangBangs = false;
		ProcessCollisionAudio(ref scrapeSamples_tr, ref bangSamples_tr, ref spark, ref bangBangs, m_shipVsTrackCrash);
		ProcessCollisionAudio(ref scrapeSamples, ref bangSamples, ref spark, ref bangBangs, m_shipVsWallCrash);
		ProcessCollisionAudio(ref scrapeSamples_sh, ref bangSamples_sh, ref spark, ref bangBangs, m_shipVsShipCrash);
		if (spark)
		{
			WeaponManager.m_globalWeaponManager.FireWallSparks(collision.contacts[0].point, collision.contacts[0].normal, Vector3.zero);	
		}
	}

	/// <summary>
	/// Averages each list. A non-zero scrape average sets the scrape synth intensity; for bangs the
	/// average only decides whether PlayBang is called, since PlayBang ignores intensity. Each
	/// non-empty list sets its flag.
	/// </summary>
	private void ProcessCollisionAudio(ref List<float> scrape, ref List<float> bang, ref bool sparks, ref bool bangs, AudioClip clip)
	{
		float intensity = 0.0f;

		if (scrape.Count > 0)
		{
			foreach (float s in scrape)
				intensity += s;

			intensity = intensity * (1.0f / scrape.Count);
			if (intensity != 0.0f) PlayScrape(intensity);
			sparks = true;
		}

		if (bang.Count > 0)
		{
			intensity = 0.0f;
			foreach (float s in bang)
				intensity += s;

			intensity = intensity * (1.0f / bang.Count);
			if (intensity != 0.0f) PlayBang(intensity, clip);
			bangs = true;
		}
	}

	/// <summary>
	/// A glancing contact (dot under 0.25) faster than 7 m/s counts as a scrape weighted by 1 -
	/// dot; everything else is a bang sampled by relative speed. The ship and wall handlers use the
	/// same split.
	/// </summary>
	private static void DoShipToTrackCollision(ref List<float> scrape, ref List<float> bang, Collision collision, ContactPoint contact, float dotVelNrm, float relVelMag)
	{
		if (dotVelNrm < 0.25f && relVelMag > 7.0f)
		{
			scrape.Add(1.0f - dotVelNrm);
		}
		else
		{
			bang.Add(relVelMag);
		}
	}

	private void DoShipToShipCollision(ref List<float> scrape, ref List<float> bang, Collision collision, ContactPoint contact, float dotVelNrm, float relVelMag)
	{
		// Bumping the player from behind makes this AI ship go limp for 0.25 s and lose 20% of its
		// thrust.
		RacerData rd = contact.otherCollider.gameObject.GetComponent<RacerData>();
		if (rd != null && rd.m_isPlayer && AIsInFrontOfB(rd.transform, m_racerData.transform))
		{
			m_goLimpTimer = 0.25f;
			m_thrustForce *= 0.8f;
		}

		if (dotVelNrm < 0.25f && relVelMag > 7.0f)
		{
			scrape.Add(1.0f - dotVelNrm);
		}
		else
		{
			bang.Add(relVelMag);
		}
	}

	/// <summary>
	/// Pushes away from the wall along the contact normal, reduced for floor-like normals, adds a
	/// side push 1 m ahead of the centre and a roll torque depending on how side-on the ship is.
	/// </summary>
	private void DoShipToWallCollision(ref List<float> scrape, ref List<float> bang, Collision collision, ContactPoint contact, float dotVelNrm, float relVelMag, Vector3 gravVec)
	{
		//Accumulate the scaling up delicately from free floating (so we can carry players in side collisions) to a maximum one we use
		m_wallRepelForce = (m_wallRepelForce * 0.999f) + 0.010000001f;
		m_wallRepelTimeout = m_WallRepelTimeoutConstant;

		float y = Mathf.Abs(Vector3.Dot(contact.normal, gravVec));
		// With m_lateralPushBack 20, a vertical wall (y 0) and repel 0.01, the push is 20 * 1 *
		// 1.01 = 20.2; a floor normal (y 1) gives none.
		float magn = m_lateralPushBack * (1.0f - y) * (1.0f + m_wallRepelForce);

		//Above we add push back from the wall. Down below we coax the ships layout and orientation to match the analog transition. by biasing our lateral orientation in and out of the wall
		float sidewaysScrapeOrientationEased = -Vector3.Dot(m_rigidBody.transform.right, contact.normal);
		float sidewaysScrapeForceDown = Mathf.Abs(sidewaysScrapeOrientationEased);

		float sideForce = m_lateralSteerBack * sidewaysScrapeForceDown;
		float sideRoll = m_lateralRollBack * sidewaysScrapeOrientationEased;

		if (magn != 0.0f)
		{
			m_rigidBody.AddForce(contact.normal * magn);
		}

		if (sideForce != 0.0f)
		{
			m_rigidBody.AddForceAtPosition(contact.normal * sideForce, transform.position + transform.forward);
		}

		if(sideRoll != 0.0f)
		{
			m_rigidBody.AddRelativeTorque(Vector3.forward * sideRoll);
		}

		//Forward collision
		float f = Vector3.Dot(m_rigidBody.transform.forward, contact.normal);
		// When the nose points into or along the wall (forward·normal not positive), thrust loses
		// 0.3 times the square of side-on-ness, so a fully side-on contact cuts 30% and a nose-on
		// one nothing, and each such contact adds a second to the wall glow.
		if (f <= 0.0f)
		{
			//Reduce thrust depending on how side on the impact is
			m_thrustForce = m_thrustForce - (0.3f * sidewaysScrapeForceDown * sidewaysScrapeForceDown * m_thrustForce);

			m_hitWall++;
		}

		if (dotVelNrm < 0.25f && relVelMag > 7.0f)
		{
			scrape.Add(1.0f - dotVelNrm);

			if (m_racerData.m_isPlayer && m_racerData.IsInProcession() == false)
			{
				// The wall scrape and bang counters only count for the player outside a
				// procession.
				++PersistentData.m_numWallScrapes;
			}
		}
		else
		{
			bang.Add(relVelMag);

			if (m_racerData.m_isPlayer && m_racerData.IsInProcession() == false)
			{
				++PersistentData.m_numWallBangs;
			}
		}
	}

	private void PlayScrape(float intensity)
	{
		if (m_scrapeSynth != null) m_scrapeSynth.SetIntensity(intensity);
	}

	/// <summary>
	/// Crash clips cannot overlap: after one plays, others are ignored for twice its length, so a
	/// 1.5 s clip blocks the next for 3 s.
	/// </summary>
	private void PlayBang(float intensity, AudioClip clip)
	{
		if (m_bangAudioDuration <= 0.0f)
		{
			m_clipPlayer.PlaySound(clip);
			m_bangAudioDuration = clip.length * 2.0f;
		}
	}

	/// <summary>
	/// True when A lies in the half space in front of B.
	/// </summary>
	private bool AIsInFrontOfB(Transform ta, Transform tb)
	{
		Vector3 dir = ta.position - tb.position;
		return Vector3.Dot(dir, tb.forward) > 0.0f;
	}

	//======================== Presets ==========================
	public static bool IsInitialised()
	{
		// Presets count as loaded once the dictionary exists, even if the file held none.
		return m_presetNameToData != null;
	}

	/// <summary>
	/// Reads the Physics text resource as alternating lines, a preset name and then its Data line,
	/// counting both. m_index records load order. A repeated name makes Dictionary.Add throw, and a
	/// name on the last line leaves a null data line for Parse.
	/// </summary>
	public static void LoadPresets()
	{
		m_presetNameToData = new Dictionary<string, Data>();
		List<string> presetNames = new List<string>();

		TextAsset asset = Resources.Load("Physics") as TextAsset;
		StreamReader reader = new StreamReader(new MemoryStream(asset.bytes));
		int lineCount = 0;
		string line;
		while ((line = reader.ReadLine()) != null)
		{
			++lineCount;
			string presetName = line;
			string presetData = reader.ReadLine();
			++lineCount;

			Data d = new Data();
			d.Parse(presetData);
			d.m_index = m_presetNameToData.Count;
			m_presetNameToData.Add(presetName, d);
			presetNames.Add(presetName);
		}
		reader.Close();

		m_presets = presetNames.ToArray();
		Debug.Log(lineCount.ToString() + " lines read with " + m_presets.Length.ToString() + " presets");
	}

	/// <summary>
	/// Loads presets on first use, copies the named preset into this ship and its camera, and binds
	/// the rigid body if Initialise has not, so it can run before Initialise. An unknown name makes
	/// the dictionary indexer throw.
	/// </summary>
	public void ApplyPreset(string name)
	{
		m_currentPresetName = name;
		if (!IsInitialised())
		{
			LoadPresets();
		}

		m_presetNameToData[name].WriteTo(this);
		SetFollowCamParams();

		if (m_rigidBody == null)
		{
			BindToRigidBody();
		}
		// Only this value goes straight to the rigid body; the force code reads the others each
		// step.
		m_rigidBody.maxAngularVelocity = m_maxAngularVelocity;
		Debug.Log("Applying Preset " + name + " DONE");
	}

	/// <summary>
	/// Plain copy of the tunable fields with text round-tripping: ToString writes space-separated
	/// name=value pairs that Parse reads back, and ToCSV and CSV_Titles give comma rows. m_index is
	/// set by LoadPresets and is not copied by ReadFrom or WriteTo.
	/// </summary>
	public class Data
	{
		/// <summary>
		/// Position in load order; part of both Equals and the hash.
		/// </summary>
		public int m_index;

		public SteerMode m_steerInputMode;
		public bool m_useDigitalThrottleInputs;

		public float m_stableForce = 10.0f;
		public float m_stableForceD = -20.0f;
		public float m_stableForceL = 10.0f;
		public float m_groundEffectForce = 0.5f;
		public float m_groundEffectVerticalVelocityScale;
		public float m_maxElevatorForce = 1.0f;
		public float m_brakeSpinUp = 0.1f;
		public float m_brakeSpinDown = 0.2f;
		public float m_maxBrakeForce = 5.0f;
		public float m_steerSpinUp = 0.1f;
		public float m_steerSpinDown = 0.3f;
		public float m_maxTurnSpeed = 0.1f;
		public float m_steerDamping = 0.5f;
		public float m_thrustSpinUp = 0.2f;
		public float m_maxForwardThrust = 5.0f;
		public float m_lateralDrag = 0.5f;
		public float m_verticalDrag = 1.5f;
		public float m_maxAngularVelocity = 4.0f;
		public AnimationCurve m_groundEffectFadeOff			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 15), new Keyframe(2.7f, -3) });

		public AnimationCurve m_steerLinVelFadeOff			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 1), new Keyframe(100, 1) });
		public AnimationCurve m_steerAngVelFadeOff			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 1), new Keyframe(2, 1) });
		public AnimationCurve m_steerControlRamp			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 0, 2, 2), new Keyframe(1, 1, 0, 0) });

		public AnimationCurve m_steerAngVelSpinUp			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 1), new Keyframe(2, 1) });
		public AnimationCurve m_steerAngVelSpinDown			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 1), new Keyframe(2, 1) });
		public AnimationCurve m_steerLinVelSpinUp			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 1), new Keyframe(100, 1) });
		public AnimationCurve m_steerLinVelSpinDown			= new AnimationCurve(new Keyframe[] { new Keyframe(0, 1), new Keyframe(100, 1) });

		public float m_lateralPushBack = 20.0f;
		public float m_lateralSteerBack = 1.0f;
		public float m_lateralRollBack = 5.0f;

		public float m_liftDegreesLimit = 22.0f;
		public float m_liftAmount = 0.01f;
		public float m_noseMustDip_HeightAboveGround = 2.0f;
		public float m_noseMustDip_ForwDotGravityCompare;
		public float m_noseMustDip_LinearForce;
		public float m_noseMustDip_TorqueForce = 2.0f;

		public float m_followCamDistance = 5.0f;
		public float m_followCamHeight = 2.5f;
		public float m_followCamHeightDamping = 2.0f;
		public float m_followCamRotationDamping = 3.0f;
		public float m_followCamFOV = 60.0f;

		public UnlockDB.UnlockableID m_preferedVehicleShell;

		public int m_aiLookAhead = 25;
		public float m_aiPos_P = 2.0f;
		public float m_aiAngVel_D = -5.0f;
		public float m_aiLinVel_D = -0.4f;

		public Data() : base() { }

		/// <summary>
		/// Null or non-Data objects compare unequal; otherwise the field comparison below decides.
		/// </summary>
		public override bool Equals(System.Object obj)
		{
			// If parameter is null return false.
			if (obj == null)
			{
				return false;
			}

			// If parameter cannot be cast to Data return false.
			WipeoutPhysics.Data p = obj as WipeoutPhysics.Data;
			if ((System.Object)p == null)
			{
				return false;
			}

			// Return true if the fields match:
			return Equals(p);
		}

		/// <summary>
		/// Compares every field with ==, including m_index, so two presets with the same values but
		/// different load positions are unequal.
		/// </summary>
		public bool Equals(WipeoutPhysics.Data x)
		{
			return
			/*index*/		(m_index == x.m_index) &&
							(m_steerInputMode == (x.m_steerInputMode)) &&
							(m_useDigitalThrottleInputs == (x.m_useDigitalThrottleInputs)) &&
							/*stabilization*/ (m_stableForce == (x.m_stableForce)) &&
							(m_stableForceD == (x.m_stableForceD)) &&
							(m_stableForceL == (x.m_stableForceL)) &&
							/*effect of ground as we are above it*/ (m_groundEffectForce == (x.m_groundEffectForce)) &&
							(m_groundEffectVerticalVelocityScale == (x.m_groundEffectVerticalVelocityScale)) &&
							/*[tilt] drives the rate of motion forward when this position is received*/ (m_maxElevatorForce == (x.m_maxElevatorForce)) &&
							/*brakes*/ (m_brakeSpinUp == (x.m_brakeSpinUp)) &&
							(m_brakeSpinDown == (x.m_brakeSpinDown)) &&
							(m_maxBrakeForce == (x.m_maxBrakeForce)) &&
							/*steering*/ (m_steerSpinUp == (x.m_steerSpinUp)) &&
							(m_steerSpinDown == (x.m_steerSpinDown)) &&
							(m_maxTurnSpeed == (x.m_maxTurnSpeed)) &&
							(m_steerDamping == (x.m_steerDamping)) &&
							/*thrust*/ (m_thrustSpinUp == (x.m_thrustSpinUp)) &&
							(m_maxForwardThrust == (x.m_maxForwardThrust)) &&
							/*drag*/ (m_lateralDrag == (x.m_lateralDrag)) &&
							(m_verticalDrag == (x.m_verticalDrag)) &&
							/*FollowCamera*/ (m_followCamDistance == (x.m_followCamDistance)) &&
							(m_followCamHeight == (x.m_followCamHeight)) &&
							(m_followCamHeightDamping == (x.m_followCamHeightDamping)) &&
							(m_followCamRotationDamping == (x.m_followCamRotationDamping)) &&
							(m_followCamFOV == (x.m_followCamFOV)) &&
							/*FCurves*/ (m_groundEffectFadeOff == (x.m_groundEffectFadeOff)) &&
							(m_steerLinVelFadeOff == (x.m_steerLinVelFadeOff)) &&
							(m_steerAngVelFadeOff == (x.m_steerAngVelFadeOff)) &&
							(m_steerControlRamp == (x.m_steerControlRamp)) &&
							(m_steerAngVelSpinUp == (x.m_steerAngVelSpinUp)) &&
							(m_steerAngVelSpinDown == (x.m_steerAngVelSpinDown)) &&
							(m_steerLinVelSpinUp == (x.m_steerLinVelSpinUp)) &&
							(m_steerLinVelSpinDown == (x.m_steerLinVelSpinDown)) &&
							/*X_Axis_Bumps*/ (m_lateralPushBack == (x.m_lateralPushBack)) &&
							(m_lateralSteerBack == (x.m_lateralSteerBack)) &&
							(m_lateralRollBack == (x.m_lateralRollBack)) &&
							(m_maxAngularVelocity == (x.m_maxAngularVelocity)) &&
							/*Lift*/ (m_liftDegreesLimit == (x.m_liftDegreesLimit)) &&
							/*NoseDown*/ (m_noseMustDip_HeightAboveGround == (x.m_noseMustDip_HeightAboveGround)) &&
							(m_noseMustDip_ForwDotGravityCompare == (x.m_noseMustDip_ForwDotGravityCompare)) &&
							(m_noseMustDip_LinearForce == (x.m_noseMustDip_LinearForce)) &&
							(m_noseMustDip_TorqueForce == (x.m_noseMustDip_TorqueForce)) &&
							/*Bank*/ (m_liftAmount == (x.m_liftAmount)) &&
							/*unlockables*/ (m_preferedVehicleShell == (x.m_preferedVehicleShell))&&

							/* AI */	(m_aiLookAhead == x.m_aiLookAhead) &&
							(m_aiPos_P == x.m_aiPos_P) &&
							(m_aiAngVel_D == x.m_aiAngVel_D) &&
							(m_aiLinVel_D == x.m_aiLinVel_D)
					;
		}

		/// <summary>
		/// XOR of each field's hash; every field used here is also compared in Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return m_index.GetHashCode() ^
					m_steerInputMode.GetHashCode() ^
					m_useDigitalThrottleInputs.GetHashCode() ^
					m_stableForce .GetHashCode() ^
					m_stableForceD.GetHashCode() ^
					m_stableForceL.GetHashCode() ^
					m_groundEffectForce.GetHashCode() ^
					m_groundEffectVerticalVelocityScale.GetHashCode() ^
					m_maxElevatorForce.GetHashCode() ^
					m_brakeSpinUp.GetHashCode() ^
					m_brakeSpinDown.GetHashCode() ^
					m_maxBrakeForce.GetHashCode() ^
					m_steerSpinUp.GetHashCode() ^
					m_steerSpinDown.GetHashCode() ^
					m_maxTurnSpeed.GetHashCode() ^
					m_steerDamping.GetHashCode() ^
					m_thrustSpinUp.GetHashCode() ^
					m_maxForwardThrust.GetHashCode() ^
					m_lateralDrag.GetHashCode() ^
					m_verticalDrag.GetHashCode() ^
					m_followCamDistance.GetHashCode() ^
					m_followCamHeight.GetHashCode() ^
					m_followCamHeightDamping.GetHashCode() ^
					m_followCamRotationDamping.GetHashCode() ^
					m_followCamFOV.GetHashCode() ^
					m_groundEffectFadeOff.GetHashCode() ^
					m_steerLinVelFadeOff.GetHashCode() ^
					m_steerAngVelFadeOff.GetHashCode() ^
					m_steerControlRamp.GetHashCode() ^
					m_steerAngVelSpinUp.GetHashCode() ^
					m_steerAngVelSpinDown.GetHashCode() ^
					m_steerLinVelSpinUp.GetHashCode() ^
					m_steerLinVelSpinDown.GetHashCode() ^
					m_lateralPushBack.GetHashCode() ^
					m_lateralSteerBack.GetHashCode() ^
					m_lateralRollBack.GetHashCode() ^
					m_maxAngularVelocity.GetHashCode() ^
					m_liftDegreesLimit.GetHashCode() ^
					m_noseMustDip_HeightAboveGround.GetHashCode() ^
					m_noseMustDip_ForwDotGravityCompare.GetHashCode() ^
					m_noseMustDip_LinearForce.GetHashCode() ^
					m_noseMustDip_TorqueForce.GetHashCode() ^
					m_liftAmount.GetHashCode() ^
					m_preferedVehicleShell.GetHashCode() ^
					m_aiLookAhead.GetHashCode() ^
					m_aiPos_P.GetHashCode() ^
					m_aiAngVel_D.GetHashCode() ^
					m_aiLinVel_D.GetHashCode()
					;
		}

		/// <summary>
		/// Emits one entry per field in a fixed order, each as an optional title, an optional '='
		/// and an optional value, followed by the separator. The callers below choose titles only,
		/// values only, or title=value for Parse.
		/// </summary>
		public string ToString(bool csv, bool equal, bool title, bool data)
		{
			string splitString = csv ? "," : " ";
			string tmp = string.Empty;
			// Every entry ends with the separator, so the output ends with a trailing comma or
			// space.
			tmp +=	(title ? "steerInputMode"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? ((int)m_steerInputMode).ToString()										: string.Empty) + splitString +
					(title ? "useDigitalThrottle"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_useDigitalThrottleInputs.ToString()										: string.Empty) + splitString +
					(title ? "stableForce"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_stableForce.ToString()													: string.Empty) + splitString +
					(title ? "stableForceD"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_stableForceD.ToString()													: string.Empty) + splitString +
					(title ? "stableForceL"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_stableForceL.ToString()													: string.Empty) + splitString +
					(title ? "groundEffectForce"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_groundEffectForce.ToString()												: string.Empty) + splitString +
					(title ? "groundEffectVerticalVelocityScale"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_groundEffectVerticalVelocityScale.ToString()								: string.Empty) + splitString +
					(title ? "maxElevatorForce"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_maxElevatorForce.ToString()												: string.Empty) + splitString +
					(title ? "brakeSpinUp"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_brakeSpinUp.ToString()													: string.Empty) + splitString +
					(title ? "brakeSpinDown"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_brakeSpinDown.ToString()													: string.Empty) + splitString +
					(title ? "maxBrakeForce"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_maxBrakeForce.ToString()													: string.Empty) + splitString +
					(title ? "steerSpinUp"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_steerSpinUp.ToString()													: string.Empty) + splitString +
					(title ? "steerSpinDown"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_steerSpinDown.ToString()													: string.Empty) + splitString +
					(title ? "maxTurnSpeed"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_maxTurnSpeed.ToString()													: string.Empty) + splitString +
					(title ? "steerDamping"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_steerDamping.ToString()													: string.Empty) + splitString +
					(title ? "thrustSpinUp"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_thrustSpinUp.ToString()													: string.Empty) + splitString +
					(title ? "maxForwardSpeed"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_maxForwardThrust.ToString()												: string.Empty) + splitString +
					(title ? "lateralDrag"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_lateralDrag.ToString()													: string.Empty) + splitString +
					(title ? "verticalDrag"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_verticalDrag.ToString()													: string.Empty) + splitString +
					(title ? "followCamDistance"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_followCamDistance.ToString()												: string.Empty) + splitString +
					(title ? "followCamHeight"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_followCamHeight.ToString()												: string.Empty) + splitString +
					(title ? "followCamHeightDamping"		: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_followCamHeightDamping.ToString()										: string.Empty) + splitString +
					(title ? "followCamRotationDamping"		: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_followCamRotationDamping.ToString()										: string.Empty) + splitString +
					(title ? "followCamFOV"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_followCamFOV.ToString()													: string.Empty) + splitString +
					(title ? "lateralPushBack"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_lateralPushBack.ToString()												: string.Empty) + splitString +
					(title ? "lateralSteerBack"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_lateralSteerBack.ToString()												: string.Empty) + splitString +
					(title ? "lateralRollBack"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_lateralRollBack.ToString()												: string.Empty) + splitString +
					(title ? "maxAngularVelocity"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_maxAngularVelocity.ToString()												: string.Empty) + splitString +
					(title ? "groundEffectFadeOff"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_groundEffectFadeOff)								: string.Empty) + splitString +      
					(title ? "steerVelocityFadeOff"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_steerLinVelFadeOff)								: string.Empty) + splitString +      
					(title ? "steerAngVelFadeOff"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_steerAngVelFadeOff)								: string.Empty) + splitString +      
					(title ? "steerControlRamp"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_steerControlRamp)								: string.Empty) + splitString +   
					(title ? "steerAngVelSpinUp"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_steerAngVelSpinUp)								: string.Empty) + splitString +      
					(title ? "steerAngVelSpinDown"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_steerAngVelSpinDown)								: string.Empty) + splitString +      
					(title ? "steerLinVelSpinUp"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_steerLinVelSpinUp)								: string.Empty) + splitString +      
					(title ? "steerLinVelSpinDown"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? PrintFCurve(m_steerLinVelSpinDown)								: string.Empty) + splitString +      
					(title ? "liftDegreesLimit"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_liftDegreesLimit.ToString()												: string.Empty) + splitString +
					(title ? "liftAmount"					: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_liftAmount.ToString()													: string.Empty) + splitString +
					(title ? "noseMustDip_HeightAboveGround"				: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_noseMustDip_HeightAboveGround.ToString()									: string.Empty) + splitString +
					(title ? "noseMustDip_ForwDotGravityCompare"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_noseMustDip_ForwDotGravityCompare.ToString()								: string.Empty) + splitString +
					(title ? "noseMustDip_LinearForce"		: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_noseMustDip_LinearForce.ToString()										: string.Empty) + splitString +
					(title ? "noseMustDip_TorqueForce"		: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? m_noseMustDip_TorqueForce.ToString()										: string.Empty) + splitString +
					(title ? "preferedVehicleShell"			: string.Empty)	+ (equal ? "=" : string.Empty) + (data ? ((int)m_preferedVehicleShell).ToString()									: string.Empty) + splitString + 
					(title ? "m_aiLookAhead"				: string.Empty) + (equal ? "=" : string.Empty) + (data ? m_aiLookAhead.ToString()											: string.Empty) + splitString +
					(title ? "m_aiPos_P"					: string.Empty) + (equal ? "=" : string.Empty) + (data ? m_aiPos_P.ToString()												: string.Empty) + splitString +
					(title ? "m_aiAngVel_D"					: string.Empty) + (equal ? "=" : string.Empty) + (data ? m_aiAngVel_D.ToString()											: string.Empty) + splitString +
					(title ? "m_aiLinVel_D"					: string.Empty) + (equal ? "=" : string.Empty) + (data ? m_aiLinVel_D.ToString()											: string.Empty) + splitString;
			return tmp;
		}
		/// <summary>
		/// A fresh Data provides the instance; only titles are emitted, so its values do not
		/// matter.
		/// </summary>
		public static string CSV_Titles()
		{
			Data d = new Data();
			return d.ToString(true, false, true, false);
		}
		public string ToCSV()
		{
			return ToString(true, false, false, true);
		}
		public override string ToString()
		{
			return ToString(false, true, true, true);
		}

		/// <summary>
		/// Splits on spaces, then each token on '='; unknown keys are ignored, so the empty token
		/// left by the trailing space is skipped. Floats use the invariant culture, and a token
		/// matching a key but lacking '=' throws on toks[1].
		/// </summary>
		public void Parse(string input)
		{
			string[] tokens = input.Split(' ');
			foreach (string s in tokens)
			{
				string[] toks = s.Split('=');
				if (toks[0] == "steerInputMode")					{ m_steerInputMode = (WipeoutPhysics.SteerMode)(int.Parse(toks[1]));			}
				else if (toks[0] == "useDigitalThrottle")			{ m_useDigitalThrottleInputs = bool.Parse(toks[1]);								}
				else if (toks[0] == "stableForce")					{ m_stableForce = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "stableForceD")					{ m_stableForceD = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "stableForceL")					{ m_stableForceL = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "groundEffectForce")			{ m_groundEffectForce = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "groundEffectVerticalVelocityScale")			{ m_groundEffectVerticalVelocityScale = float.Parse(toks[1], CultureInfo.InvariantCulture);												}
				else if (toks[0] == "maxElevatorForce")				{ m_maxElevatorForce = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "brakeSpinUp")					{ m_brakeSpinUp = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "brakeSpinDown")				{ m_brakeSpinDown = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "maxBrakeForce")				{ m_maxBrakeForce = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "steerSpinUp")					{ m_steerSpinUp = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "steerSpinDown")				{ m_steerSpinDown = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "maxTurnSpeed")					{ m_maxTurnSpeed = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "steerDamping")					{ m_steerDamping = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "thrustSpinUp")					{ m_thrustSpinUp = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "maxForwardSpeed")				{ m_maxForwardThrust = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "lateralDrag")					{ m_lateralDrag = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "verticalDrag")					{ m_verticalDrag = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "followCamDistance")			{ m_followCamDistance = float.Parse(toks[1], CultureInfo.InvariantCulture);									}
				else if (toks[0] == "followCamHeight")				{ m_followCamHeight = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "followCamHeightDamping")		{ m_followCamHeightDamping = float.Parse(toks[1], CultureInfo.InvariantCulture);								}
				else if (toks[0] == "followCamRotationDamping")		{ m_followCamRotationDamping = float.Parse(toks[1], CultureInfo.InvariantCulture);							}
				else if (toks[0] == "followCamFOV")					{ m_followCamFOV = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "groundEffectFadeOff")			{ m_groundEffectFadeOff =  ParseFCurve(toks[1]);								}
				else if (toks[0] == "steerVelocityFadeOff")			{ m_steerLinVelFadeOff = ParseFCurve(toks[1]);									}
				else if (toks[0] == "steerAngVelFadeOff")			{ m_steerAngVelFadeOff = ParseFCurve(toks[1]);									}
				else if (toks[0] == "steerControlRamp")				{ m_steerControlRamp = ParseFCurve(toks[1]);									}
				else if (toks[0] == "steerAngVelSpinUp")			{ m_steerAngVelSpinUp = ParseFCurve(toks[1]);									}
				else if (toks[0] == "steerAngVelSpinDown")			{ m_steerAngVelSpinDown = ParseFCurve(toks[1]);									}
				else if (toks[0] == "steerLinVelSpinUp")			{ m_steerLinVelSpinUp = ParseFCurve(toks[1]);									}
				else if (toks[0] == "steerLinVelSpinDown")			{ m_steerLinVelSpinDown = ParseFCurve(toks[1]);									}
				else if (toks[0] == "lateralPushBack")				{ m_lateralPushBack = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "lateralSteerBack")				{ m_lateralSteerBack = float.Parse(toks[1], CultureInfo.InvariantCulture);									}
				else if (toks[0] == "lateralRollBack")				{ m_lateralRollBack = float.Parse(toks[1], CultureInfo.InvariantCulture);										}
				else if (toks[0] == "maxAngularVelocity")			{ m_maxAngularVelocity = float.Parse(toks[1], CultureInfo.InvariantCulture);									}
				else if (toks[0] == "liftDegreesLimit")				{ m_liftDegreesLimit = float.Parse(toks[1], CultureInfo.InvariantCulture);									}
				else if (toks[0] == "liftAmount")					{ m_liftAmount = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "noseMustDip_HeightAboveGround")				{ m_noseMustDip_HeightAboveGround = float.Parse(toks[1], CultureInfo.InvariantCulture);						}
				else if (toks[0] == "noseMustDip_ForwDotGravityCompare")			{ m_noseMustDip_ForwDotGravityCompare = float.Parse(toks[1], CultureInfo.InvariantCulture);					}
				else if (toks[0] == "noseMustDip_LinearForce")		{ m_noseMustDip_LinearForce = float.Parse(toks[1], CultureInfo.InvariantCulture);								}
				else if (toks[0] == "noseMustDip_TorqueForce")		{ m_noseMustDip_TorqueForce = float.Parse(toks[1], CultureInfo.InvariantCulture);								}
				else if (toks[0] == "preferedVehicleShell")			{ m_preferedVehicleShell = (UnlockDB.UnlockableID)int.Parse(toks[1]);			}
				else if (toks[0] == "m_aiLookAhead")				{ m_aiLookAhead = int.Parse(toks[1]);											}
				else if (toks[0] == "m_aiPos_P")					{ m_aiPos_P = float.Parse(toks[1], CultureInfo.InvariantCulture);												}
				else if (toks[0] == "m_aiAngVel_D")					{ m_aiAngVel_D = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
				else if (toks[0] == "m_aiLinVel_D")					{ m_aiLinVel_D = float.Parse(toks[1], CultureInfo.InvariantCulture);											}
			}
		}

		/// <summary>
		/// Copies the ship's tuning into this Data; curves are rebuilt through CopyFCurve so later
		/// edits to the ship do not change the preset.
		/// </summary>
		public void ReadFrom(WipeoutPhysics wp)
		{
			m_steerInputMode = wp.m_steerInputMode;
			m_useDigitalThrottleInputs = wp.m_useDigitalThrottleInputs;
			m_stableForce = wp.m_stableForce;
			m_stableForceD = wp.m_stableForceD;
			m_stableForceL = wp.m_stableForceL;
			m_groundEffectForce = wp.m_groundEffectForce;
			m_groundEffectVerticalVelocityScale = wp.m_groundEffectVerticalVelocityScale;
			m_maxElevatorForce = wp.m_maxElevatorForce;
			m_brakeSpinUp = wp.m_brakeSpinUp;
			m_brakeSpinDown = wp.m_brakeSpinDown;
			m_maxBrakeForce = wp.m_maxBrakeForce;
			m_steerSpinUp = wp.m_steerSpinUp;
			m_steerSpinDown = wp.m_steerSpinDown;
			m_maxTurnSpeed = wp.m_maxTurnSpeed;
			m_steerDamping = wp.m_steerDamping;
			m_thrustSpinUp = wp.m_thrustSpinUp;
			m_maxForwardThrust = wp.m_maxForwardThrust;
			m_lateralDrag = wp.m_lateralDrag;
			m_verticalDrag = wp.m_verticalDrag;
			m_followCamDistance = wp.m_followCamDistance;
			m_followCamHeight = wp.m_followCamHeight;
			m_followCamHeightDamping = wp.m_followCamHeightDamping;
			m_followCamRotationDamping = wp.m_followCamRotationDamping;
			m_followCamFOV = wp.m_followCamFOV;
			m_groundEffectFadeOff  = CopyFCurve( wp.m_groundEffectFadeOff );
			m_steerLinVelFadeOff = CopyFCurve( wp.m_steerLinearVelocityFadeOff );
			m_steerAngVelFadeOff = CopyFCurve( wp.m_steerAngularVelocityFadeOff );
			m_steerControlRamp = CopyFCurve( wp.m_steerControlRamp );
			m_steerAngVelSpinUp = CopyFCurve( wp.m_steerAngularVelocitySpinUpFadeOff );
			m_steerAngVelSpinDown = CopyFCurve( wp.m_steerAngularVelocitySpinDownFadeOff );
			m_steerLinVelSpinUp = CopyFCurve( wp.m_steerLinearVelocitySpinUpFadeOff );
			m_steerLinVelSpinDown = CopyFCurve( wp.m_steerLinearVelocitySpinDownFadeOff );
			m_lateralPushBack = wp.m_lateralPushBack;
			m_lateralSteerBack = wp.m_lateralSteerBack;
			m_lateralRollBack = wp.m_lateralRollBack;
			m_maxAngularVelocity = wp.m_maxAngularVelocity;
			m_liftDegreesLimit = wp.m_liftDegreesLimit;
			m_liftAmount = wp.m_liftAmount;
			m_noseMustDip_HeightAboveGround = wp.m_noseMustDip_HeightAboveGround;
			m_noseMustDip_ForwDotGravityCompare = wp.m_noseMustDip_ForwDotGravityCompare;
			m_noseMustDip_LinearForce = wp.m_noseMustDip_LinearForce;
			m_noseMustDip_TorqueForce = wp.m_noseMustDip_TorqueForce;
			m_preferedVehicleShell = wp.m_preferedVehicleShell;
			m_aiLookAhead = wp.m_aiLookAhead;
			m_aiPos_P = wp.m_aiPos_P;
			m_aiAngVel_D = wp.m_aiAngVel_D;
			m_aiLinVel_D = wp.m_aiLinVel_D;
		}
		/// <summary>
		/// Reverse of ReadFrom; the ship gets its own curve copies, so no curve object is shared
		/// between a preset and a ship.
		/// </summary>
		public void WriteTo(WipeoutPhysics wp)
		{
			wp.m_steerInputMode = m_steerInputMode;
			wp.m_useDigitalThrottleInputs = m_useDigitalThrottleInputs;
			wp.m_stableForce = m_stableForce;
			wp.m_stableForceD = m_stableForceD;
			wp.m_stableForceL = m_stableForceL;
			wp.m_groundEffectForce = m_groundEffectForce;
			wp.m_groundEffectVerticalVelocityScale = m_groundEffectVerticalVelocityScale;
			wp.m_maxElevatorForce = m_maxElevatorForce;
			wp.m_brakeSpinUp = m_brakeSpinUp;
			wp.m_brakeSpinDown = m_brakeSpinDown;
			wp.m_maxBrakeForce = m_maxBrakeForce;
			wp.m_steerSpinUp = m_steerSpinUp;
			wp.m_steerSpinDown = m_steerSpinDown;
			wp.m_maxTurnSpeed = m_maxTurnSpeed;
			wp.m_steerDamping = m_steerDamping;
			wp.m_thrustSpinUp = m_thrustSpinUp;
			wp.m_maxForwardThrust = m_maxForwardThrust;
			wp.m_lateralDrag = m_lateralDrag;
			wp.m_verticalDrag = m_verticalDrag;
			wp.m_followCamDistance = m_followCamDistance;
			wp.m_followCamHeight = m_followCamHeight;
			wp.m_followCamHeightDamping = m_followCamHeightDamping;
			wp.m_followCamRotationDamping = m_followCamRotationDamping;
			wp.m_followCamFOV = m_followCamFOV;
			wp.m_groundEffectFadeOff = CopyFCurve(m_groundEffectFadeOff);
			wp.m_steerLinearVelocityFadeOff = CopyFCurve(m_steerLinVelFadeOff);
			wp.m_steerAngularVelocityFadeOff = CopyFCurve(m_steerAngVelFadeOff);
			wp.m_steerControlRamp = CopyFCurve(m_steerControlRamp);
			wp.m_steerAngularVelocitySpinUpFadeOff = CopyFCurve(m_steerAngVelSpinUp);
			wp.m_steerAngularVelocitySpinDownFadeOff = CopyFCurve(m_steerAngVelSpinDown);
			wp.m_steerLinearVelocitySpinUpFadeOff = CopyFCurve(m_steerLinVelSpinUp);
			wp.m_steerLinearVelocitySpinDownFadeOff = CopyFCurve(m_steerLinVelSpinDown);
			wp.m_lateralPushBack = m_lateralPushBack;
			wp.m_lateralSteerBack = m_lateralSteerBack;
			wp.m_lateralRollBack = m_lateralRollBack;
			wp.m_maxAngularVelocity = m_maxAngularVelocity;
			wp.m_liftDegreesLimit = m_liftDegreesLimit;
			wp.m_liftAmount = m_liftAmount;
			wp.m_noseMustDip_HeightAboveGround = m_noseMustDip_HeightAboveGround;
			wp.m_noseMustDip_ForwDotGravityCompare = m_noseMustDip_ForwDotGravityCompare;
			wp.m_noseMustDip_LinearForce = m_noseMustDip_LinearForce;
			wp.m_noseMustDip_TorqueForce = m_noseMustDip_TorqueForce;
			wp.m_preferedVehicleShell = m_preferedVehicleShell;
			wp.m_aiLookAhead = m_aiLookAhead;
			wp.m_aiPos_P = m_aiPos_P;
			wp.m_aiAngVel_D = m_aiAngVel_D;
			wp.m_aiLinVel_D = m_aiLinVel_D;
		}

		/// <summary>
		/// Builds a new curve from per-key copies of tangents, tangent mode, time and value; other
		/// Keyframe fields keep their defaults.
		/// </summary>
		public static AnimationCurve CopyFCurve(AnimationCurve src)
		{
			List<Keyframe> keys = new List<Keyframe>();
			foreach (Keyframe k in src.keys)
			{
				Keyframe kf;
				kf = new Keyframe();
				kf.inTangent = k.inTangent;
				kf.outTangent = k.outTangent;
				kf.tangentMode = k.tangentMode;
				kf.time = k.time;
				kf.value = k.value;
				keys.Add(kf);
			}

			return new AnimationCurve(keys.ToArray());
		}

		/// <summary>
		/// Writes keys joined by '&lt;', each as inTangent|outTangent|tangentMode|time|value; null
		/// gives an empty string. Two flat keys at times 0 and 100 with value 1 give
		/// 0|0|0|0|1&lt;0|0|0|100|1.
		/// </summary>
		public static string PrintFCurve(AnimationCurve src)
		{
			if (src == null)
				return string.Empty;

			string tmp = string.Empty;
			int cnt = 0;
			foreach (Keyframe k in src.keys)
			{
				if (cnt != 0) tmp += "<";
				tmp += k.inTangent + "|";
				tmp += k.outTangent + "|";
				tmp += k.tangentMode + "|";
				tmp += k.time + "|";
				tmp += k.value;
				++cnt;
			}
			return tmp;
		}

		/// <summary>
		/// Inverse of PrintFCurve; every key must have all five parts, otherwise indexing or number
		/// parsing throws.
		/// </summary>
		public static AnimationCurve ParseFCurve(string src)
		{
			List<Keyframe> keys = new List<Keyframe>();
			string[] stokens = src.Split('<');
			foreach (string ss in stokens)
			{
				string[] stoks = ss.Split('|');
				Keyframe kf;

				kf = new Keyframe();
				kf.inTangent = float.Parse(stoks[0], CultureInfo.InvariantCulture);
				kf.outTangent = float.Parse(stoks[1], CultureInfo.InvariantCulture);
				kf.tangentMode = int.Parse(stoks[2]);
				kf.time = float.Parse(stoks[3], CultureInfo.InvariantCulture);
				kf.value = float.Parse(stoks[4], CultureInfo.InvariantCulture);
				keys.Add(kf);
			}
			return new AnimationCurve(keys.ToArray());
		}
	}


	/// <summary>
	/// Seven virtual controls read by the physics code; all must be assigned before Update or
	/// FixedUpdate, which call each one without null checks.
	/// </summary>
	public class JoystickSet
	{
		public string m_name;

		public JoystickData m_leftJoystick_L; 
		public JoystickData m_leftJoystick_R;
		public JoystickData m_rightJoystick;	
		public JoystickData m_fireButton;	
		public JoystickData m_leftBrakeButton;
		public JoystickData m_fullBrakeButton;
		public JoystickData m_rightBrakeButton;

		public JoystickSet(string name)
		{
			m_name = name;
		}

		public void Update()
		{
			m_leftJoystick_L.Update();
			m_leftJoystick_R.Update();
			m_rightJoystick.Update();

			m_fireButton.Update();
			m_leftBrakeButton.Update();
			m_rightBrakeButton.Update();
			m_fullBrakeButton.Update();
		}
		public void FixedUpdate()
		{
			m_leftJoystick_L.FixedUpdate();
			m_leftJoystick_R.FixedUpdate();
			m_rightJoystick.FixedUpdate();

			m_fireButton.FixedUpdate();
			m_leftBrakeButton.FixedUpdate();
			m_rightBrakeButton.FixedUpdate();
			m_fullBrakeButton.FixedUpdate();
		}
		/// <summary>
		/// base.ToString appends the type name after the positions.
		/// </summary>
		public override string ToString()
		{
			return m_name + " LL:" + m_leftJoystick_L.position.ToString() + " LR:" + m_leftJoystick_R.position.ToString() + " R:" + m_rightJoystick.position.ToString() +
				" " + base.ToString();
		}
	}
	
	/// <summary>
	/// Shared interface for touch, AI, idle and playback input. For touch input, wasFingerDown is
	/// copied at the start of each Update, so Pressed and Released hold for one Update after a
	/// change.
	/// </summary>
	public abstract class JoystickData
	{
		protected bool wasFingerDown = false;
		protected bool isFingerDown = false;
		public bool IsFingerDown { get { return isFingerDown; } }
		public bool IsFingerPressed { get { return isFingerDown && !wasFingerDown; } }
		public bool IsFingerReleased { get { return !isFingerDown && wasFingerDown; } }

		/// <summary>
		/// Stick position, within -1..1 on each axis for a tracked touch; the AI joystick stores
		/// its raw rate here.
		/// </summary>
		public Vector2 position = Vector2.zero;

		public abstract void Update();
		public abstract void FixedUpdate();
		public abstract void SetXRate(float v);
		public abstract void SetYRate(float v);
		public abstract void SetRate(float x, float y);

		public abstract void SetFingerDown(bool fd);
	}

	//Player controller, gets fed in from user input devices
	public class JoystickData_Player : JoystickData
	{
		RectTransform rectTransform = null;
		Button m_button = null;
		SpriteState m_baseSpriteState;
		Sprite m_baseImage;

		/// <summary>
		/// Finger tracked by this control, or -1 when none.
		/// </summary>
		public int fingerId = -1;
		private Touch m_currentTouch;
		private bool m_currentTouchIsValid;
		private bool m_forceFingerDownValues = false;
		private Canvas m_myCanvas;

		public JoystickData_Player(Canvas canvasIn)
		{
			m_myCanvas = canvasIn;
		}

		/// <summary>
		/// Refreshes the tracked touch by finger id from this frame's touches; the touch is invalid
		/// when that finger is gone or no finger is tracked.
		/// </summary>
		private void GetTouchByFingerId()
		{
			if (fingerId != -1)
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					if (Input.GetTouch(i).fingerId == fingerId)
					{
						m_currentTouch = Input.GetTouch(i);
						m_currentTouchIsValid = true;
						return;
					}
				}
			}
			m_currentTouchIsValid = false;
		}

		public void SetRectTransform(RectTransform t)
		{
			rectTransform = t;
			m_button = t.GetComponent<Button>();
			m_baseSpriteState = m_button.spriteState;
			m_baseImage = m_button.image.sprite;
		}

		/// <summary>
		/// Converts the touch to rect-local coordinates and divides by half the width and height,
		/// so with a centred pivot the rect spans -1..1: a touch 50 px right of centre on a 200 px
		/// wide panel gives x 0.5.
		/// </summary>
		public Vector2 GetTouchPosition()
		{
			if (fingerId == -1)
			{
				position = Vector2.zero;
			}
			else
			{
				RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, m_currentTouch.position, m_myCanvas.worldCamera, out position);
				position.x = (position.x / rectTransform.rect.width) * 2;
				position.y = (position.y / rectTransform.rect.height) * 2;
			}
			return position;
		}

		/// <summary>
		/// While not pressed, any touch inside the rect claims the control, and the last qualifying
		/// touch in the list wins because the loop does not stop. While pressed, the finger is
		/// dropped when its touch ends or when the position stored on the previous update is
		/// outside -1..1, so sliding off releases one update later. The button sprite mirrors the
		/// state.
		/// </summary>
		public override void Update()
		{
			wasFingerDown = isFingerDown;

			GetTouchByFingerId();

			// A state forced by SetFingerDown freezes the control: no polling and no sprite
			// update.
			if (m_forceFingerDownValues == true)
			{
				return;
			}

			if (!isFingerDown)
			{
				for (int i = 0; i < Input.touchCount; i++)
				{
					Touch t = Input.GetTouch(i);
					Vector2 position;

					RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, t.position, m_myCanvas.worldCamera, out position);
					position.x = (position.x / rectTransform.rect.width) * 2;
					position.y = (position.y / rectTransform.rect.height) * 2;

					if (position.x >= -1.0f && position.x <= 1.0f && position.y >= -1.0f && position.y <= 1.0f)
					{
						fingerId = t.fingerId;
						m_currentTouch = t;
						isFingerDown = true;
						GetTouchPosition();
					}
				}
			}
			else
			{
				if (!m_currentTouchIsValid)
				{
					fingerId = -1;
					isFingerDown = false;
					position = Vector2.zero;
				}
				else
				{
					if (Mathf.Abs(position.x) > 1.0f || Mathf.Abs(position.y) > 1.0f)
					{
						fingerId = -1;
						isFingerDown = false;
						position = Vector2.zero;
						m_currentTouchIsValid = false;
					}
					else
					{
						GetTouchPosition();
					}
				}
			}
			m_button.image.sprite = isFingerDown ? m_baseSpriteState.pressedSprite : m_baseImage;
		}

		public override void FixedUpdate()
		{
			//nothing here, this class is not the physics interface, that is the other 3 classes of input
		}
		
		public override void SetXRate(float v)
		{
		}
		
		public override void SetYRate(float v)
		{
		}
		public override void SetRate(float x, float y)
		{
		}


		/// <summary>
		/// Once called, the touch state stays forced; nothing here clears m_forceFingerDownValues.
		/// </summary>
		public override void SetFingerDown(bool fd)
		{
			m_forceFingerDownValues = true;
			isFingerDown = fd;
		}
	}

	/// <summary>
	/// Turns a rate into pulse-width presses: the phase inside a 1/30 s window, advanced by the
	/// fixed step, counts as pressed while it is below the rate's magnitude. A rate of 0.5 presses
	/// during the first half of each window, 1 or more is always pressed, and 0 never.
	/// </summary>
	public class JoystickData_AI : JoystickData
	{
		float m_rateX = 0.0f;
		float m_rateY = 0.0f;
		float m_time = 0.0f;
		float m_timeFrame = 1.0f / 30.0f;

		public JoystickData_AI()
		{
		}

		public override void Update()
		{
			wasFingerDown = isFingerDown;
		}

		public override void FixedUpdate()
		{
			// The phase wraps by at most one window per step.
			m_time += Time.fixedDeltaTime;
			if (m_time > m_timeFrame)
			{
				m_time -= m_timeFrame;
			}

			// Position carries the raw rate, not just its sign, so the reader sees the magnitude,
			// such as an AI steer rate of 0.3.
			position = Vector2.zero;
			isFingerDown = false;

			if ((m_time / m_timeFrame) < Mathf.Abs(m_rateX))
			{
				isFingerDown = true;
				position.x = m_rateX;
			}
			if ((m_time / m_timeFrame) < Mathf.Abs(m_rateY))
			{
				isFingerDown = true;
				position.y = m_rateY;
			}
		}

		public override void SetXRate(float v)
		{
			m_rateX = v;
		}

		public override void SetYRate(float v)
		{
			m_rateY = v;
		}
		public override void SetRate(float x, float y)
		{
			m_rateX = x;
			m_rateY = y;
		}

		public override void SetFingerDown(bool fd)
		{
		}
	}
	
	/// <summary>
	/// Every method does nothing, so the control never reports a press and its position stays zero.
	/// </summary>
	public class JoystickData_Idle : JoystickData
	{
		public JoystickData_Idle()
		{
		}
		public override void Update()
		{
		}
		public override void FixedUpdate()
		{
		}
		
		public override void SetXRate(float v)
		{
		}
		
		public override void SetYRate(float v)
		{
		}
		public override void SetRate(float x, float y)
		{
		}

		public override void SetFingerDown(bool fd)
		{
		}
	}

	//Could merge with AI joystick data as the interface is so simple
	public class JoystickData_RecorderPlayback : JoystickData
	{
		public JoystickData_RecorderPlayback()
		{
		}
		public override void Update()
		{
		}
		public override void FixedUpdate()
		{
		}
		
		public override void SetXRate(float v)
		{
		}
		
		public override void SetYRate(float v)
		{
		}
		public override void SetRate(float x, float y)
		{
		}


		/// <summary>
		/// Press state is set from outside; this class never changes position, so it stays zero.
		/// </summary>
		public override void SetFingerDown(bool fd)
		{
			isFingerDown = fd;
		}
	}

	/// <summary>
	/// Picks an overtake response against the racer ahead that RaceController reports as closest.
	/// Ships pulling away are ignored, very close ones get AvoidCollision and far ones Race, with
	/// closer bounds when the closing speed is under 20 m/s. Otherwise the situation is encoded
	/// into an index into m_avoidanceTable.
	/// </summary>
	OvertakeResponse DoAvoidance(ref Vector3 targetPos, ref Vector3 targetFwd, ref Vector3 targetNrm, out Transform closestShipAhead)
	{
		eRacingLinePos racePos = eRacingLinePos.On;
		eRacingLinePos targetRacePos = eRacingLinePos.On;
		eTrackCurve trackCurve = eTrackCurve.Straight;
		eOvertakeAllowed overtakeLeft = eOvertakeAllowed.Yes;
		eOvertakeAllowed overtakeRight = eOvertakeAllowed.Yes;
		
		//ships
		float distSq;
		RacerData rd = RaceController.m_globalController.GetRacerAheadAndClosestTo(m_racerData, out distSq);
		
		if (rd == null)
		{
			closestShipAhead = null;
			return OvertakeResponse.Race;
		}
		
		closestShipAhead = rd.transform;

		//reject heading away
		float velProjectedOnForward = Vector3.Dot(m_rigidBody.velocity - rd.Physics.m_rigidBody.velocity, m_linVelNorm);
		m_debugDistSqr = distSq;
		m_debugRelSpeed = velProjectedOnForward;

		float minButtCheekHandshakeVelocity = 20.0f;
		if(velProjectedOnForward < 0.0f)
		{
			return OvertakeResponse.Race;
		}
		
		// Distances are squared: under 20 m/s closing, beyond about 14.1 m (200) is ignored and
		// within about 4.5 m (20) is avoided; at 20 m/s or more the bounds are 20 m (400) and 10 m
		// (100).
		if(velProjectedOnForward < minButtCheekHandshakeVelocity)
		{
			if(distSq > 200)
			{
				return OvertakeResponse.Race;
			}
			if(distSq < 20)
			{
				return OvertakeResponse.AvoidCollision;
			}
		}
		else
		{
			if(distSq > 400)
			{
				return OvertakeResponse.Race;
			}
			if(distSq < 100)
			{
				return OvertakeResponse.AvoidCollision;
			}
		}
		
		// The variable is reused as the speed digit, 0 for Low and 1 for High.
		if(velProjectedOnForward < minButtCheekHandshakeVelocity)
		{
			velProjectedOnForward = (float)eRelativeSpeed.Low;
		}
		else
		{
			velProjectedOnForward = (float)eRelativeSpeed.High;
		}
		
		
		overtakeLeft = m_racerData.CanOvertakeLeft;
		overtakeRight = m_racerData.CanOvertakeRight;
		trackCurve = m_racerData.TrackCurve;
		racePos = m_racerData.RacingLinePos;
		targetRacePos = rd.RacingLinePos;
		
		int index = (int)velProjectedOnForward + 	//HighLowSpeeds
			(int)overtakeRight * 2 +
			(int)overtakeLeft * 2 * 2 +
			(int)trackCurve * 2 * 2 * 2 +
			(int)targetRacePos * 2 * 2 * 2 * 3 +
			(int)racePos * 2 * 2 * 2 * 3 * 3;
		
		return m_avoidanceTable[index];
	}

	/// <summary>
	/// Places the ship facing fwd and clears velocities, thrust, brakes, wall state and speed
	/// readings; steer force and input state are left as they are.
	/// </summary>
	public void ResetTo(Vector3 pos, Vector3 fwd)
	{
		transform.position = pos;
		transform.LookAt(pos + fwd);

		m_thrustForce = 0.0f; 
		m_brakeLForce = 0.0f; 
		m_brakeRForce = 0.0f;

		m_rigidBody.velocity = Vector3.zero;
		m_rigidBody.angularVelocity = Vector3.zero;

		m_wallRepelForce = 0.0f;
		m_wallRepelTimeout = 0.0f;
		m_speedMPH = m_prevSpeedMPH = 0.0f;
	}

	/// <summary>
	/// Casts only against this ship's colliders and keeps the nearest hit; hit is left unchanged
	/// when nothing is hit within maxDist.
	/// </summary>
	public bool Raycast(Ray ray, ref RaycastHit hit, float maxDist)
	{
		bool hadHit = false;
		float distance = Mathf.Infinity;

		foreach (Collider c in m_colliders)
		{
			RaycastHit newHit;
			if (c.Raycast(ray, out newHit, maxDist))
			{
				if (newHit.distance < distance)
				{
					hit = newHit;
					distance = newHit.distance;
					hadHit = true;
				}
			}
		}
		return hadHit;
	}

	/// <summary>
	/// Shows or hides every listed object together.
	/// </summary>
	public void ActivateCameraRenderMeshes(bool e)
	{
		foreach (GameObject o in m_cameraEffectedRenderers)
		{
			o.SetActive(e);
		}
	}
}
