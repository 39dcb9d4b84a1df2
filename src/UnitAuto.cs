/*
 * Drives a physics car from input flags that outside callers set. Each FixedUpdate, Move turns
 * those flags into motor and brake torque on four WheelColliders, burns fuel, adds speed-squared
 * drag and sets the engine pitch. UpdateWheels then places and spins the visible wheels and
 * toggles slip particles and friction sound. Start picks model A or B tuning from the prefs
 * upgrade table and level, and writes suspension and friction into every collider. Health and fuel
 * are shared state changed by collisions, SetDamage, Die, AddFuel and AddHealth. Once either runs
 * out, Move counts fixed steps to a deadline and then reports defeat to the game menu.
 */
using UnityEngine;

public class UnitAuto : MonoBehaviour
{
	
	// -- Fields -----------------------------------------------------
	
	public WheelCollider				 wheel_collider_front_left;
	public WheelCollider				 wheel_collider_front_right;
	public WheelCollider				 wheel_collider_back_left;
	public WheelCollider				 wheel_collider_back_right;
	
	public ParticleSystem				 particle_system_front_left_a;
	public ParticleSystem				 particle_system_front_right_a;
	public ParticleSystem				 particle_system_back_left_a;
	public ParticleSystem				 particle_system_back_right_a;
	public ParticleSystem				 particle_system_front_left_b;
	public ParticleSystem				 particle_system_front_right_b;
	public ParticleSystem				 particle_system_back_left_b;
	public ParticleSystem				 particle_system_back_right_b;
	public ParticleSystem				 particle_system_smoke;
	public ParticleSystem				 particle_system_fire;
	
	public Transform					 transform_wheel_front_left;
	public Transform					 transform_wheel_front_right;
	public Transform					 transform_wheel_back_left;
	public Transform					 transform_wheel_back_right;
	public Transform					 transform_mass_center_auto;
	public Transform					 transform_mass_center_racer;
	
	public GameObject					 racer;
	
	public GameObject					 prefab_wheel;
	public GameObject[]					 prefabs_particle;
	public GameObject					 prefab_effect_spark;
	
	public Material						 material_effect_smoke_a;
	public Material						 material_effect_smoke_b;
	
	public AudioSource					 audio_source_engine_idle;
	public AudioSource					 audio_source_engine_shutdown;
	public AudioSource					 audio_source_auto_friction;
	public AudioSource					 audio_source_auto_hit;
	public AudioSource					 audio_source_auto_wheel;
	public AudioSource					 audio_source_auto_spring_front;
	public AudioSource					 audio_source_auto_spring_back;
	public AudioSource					 audio_source_auto_explosion;
	
	private ManagerMenuGame				 _manager_menu_game;
	
	private ManagerPrefs				 _manager_prefs;
	
	private MenuTimer					 _menu_timer;
	
	private MenuFuel					 _menu_fuel;
	private MenuHealth					 _menu_health;
	
	/// <summary>
	/// Four entries in the order front-left, front-right, back-left, back-right, filled in Start;
	/// FixedUpdate relies on Start having run first.
	/// </summary>
	private WheelData[]					 _wheels;
	
	/// <summary>
	/// Scratch values reused for each wheel inside UpdateWheels; none of them carries meaning
	/// between steps.
	/// </summary>
	private float						 _delta_time;
	private WheelHit					 _hit_wheel;
	private Vector3						 _position_wheel;
	private float						 _delta_wheel;
	
	private GameObject					 _wheel;
	private GameObject					 _particle;
	private GameObject					 _effect_spark;
	
	private HingeJoint					 _hinge_joint;
	private JointSpring					 _joint_spring;
	private JointLimits					 _joint_limits;
	
	private JointSpring					 _suspension_spring;
	
	private WheelFrictionCurve			 _forward_friction;
	
	/// <summary>
	/// Table of indexes into prefabs_particle used when the car explodes. Picks are random entries
	/// of this table, so an index listed twice in the A table is drawn twice as often.
	/// </summary>
	private int[]						 _particle_index;
	
	/// <summary>
	/// True drives forward and false drives in reverse. Move only switches to reverse while the
	/// brake is held and both sampled wheels report exactly zero rpm.
	/// </summary>
	private bool						 _direction;
	
	private float						 _wheel_radius;
	private float						 _wheel_offset;
	
	/// <summary>
	/// Per-wheel rotation for the current fixed step in degrees, recomputed for each wheel in
	/// UpdateWheels.
	/// </summary>
	private float						 _omega;
	
	private float						 _velocity;
	private float						 _angular_velocity;
	
	/// <summary>
	/// Engine rpm used only for the idle sound pitch. It is clamped to [_rpm_min, _rpm_max] in
	/// Accelerator and falls by _rpm_down each step when not driving.
	/// </summary>
	private float						 _rpm;
	
	private float						 _torque;
	private float						 _torque_engine;
	
	private float						 _rpm_front;
	private float						 _rpm_back;
	
	private float						 _rpm_min;
	private float						 _rpm_max;
	private float						 _rpm_down;
	
	private float						 _factor_rpm;
	
	private float						 _factor_drag;
	private float						 _force_drag;
	
	private float						 _slip_min;
	private float						 _slip_max;
	private float						 _slip;
	
	private float						 _torque_rotate;
	
	private float						 _fuel_max;
	private float						 _health_max;
	
	/// <summary>
	/// Current fuel and health, starting at the maxima chosen in Start; Move and Accelerator drain
	/// fuel, SetDamage drains health.
	/// </summary>
	private float						 _fuel;
	private float						 _health;
	
	private int							 _index_contact;
	
	private int							 _index_spark;
	private int							 _count_sparks;
	private float						 _emission_rate;
	
	private float						 _damage_factor;
	private float						 _damage;
	private bool						 _is_damage;
	
	/// <summary>
	/// Counts fixed steps since health or fuel ran out. Move reports defeat once it exceeds
	/// _time_defeat_end, which is set to 200, 250 or 300 depending on the cause.
	/// </summary>
	private int							 _time_defeat;
	private int							 _time_defeat_end;
	
	private bool						 _is_brake;
	private bool						 _is_accelerator;
	
	private bool						 _is_grounded;
	
	private bool						 _is_finish;
	
	/// <summary>
	/// _is_health turns false on a lethal hit or Die, and that also clears _is_fuel. _is_fuel alone
	/// turns false when fuel empties. _is_defeat blocks the pickups.
	/// </summary>
	private bool						 _is_defeat;
	private bool						 _is_health;
	private bool						 _is_fuel;
	
	/// <summary>
	/// Engine torque indexed by the engine upgrade level 0 to 10, for example level 3 gives 62. A
	/// level outside 0 to 10 throws IndexOutOfRangeException in Start.
	/// </summary>
	private readonly float[]			 _TORQUE			 			 = new float[] {56.0f, 58.0f, 60.0f, 62.0f, 64.0f, 66.0f, 68.0f, 70.0f, 72.0f, 74.0f, 76.0f};
		
	/// <summary>
	/// Multiplier 0 to 1 on the spring and damper deltas, indexed by the wheels upgrade. For model
	/// A at level 5: spring 1800 + 300 * 0.5 = 1950, damper 200 + 100 * 0.5 = 250.
	/// </summary>
	private readonly float[]			 _SPRING			 			 = new float[] {0.0f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f};
	/// <summary>
	/// Multiplier on the friction deltas by wheels upgrade. For model A at level 10: extremumValue
	/// 1.2 + 0.1 = 1.3, asymptoteValue 0.2 + 0.1 = 0.3.
	/// </summary>
	private readonly float[]			 _FRICTION						 = new float[] {0.0f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f};
	/// <summary>
	/// Stiffness scale indexed by prefs level, so only levels 0 to 3 are valid. Model A at level 1
	/// gives 760 * 0.9 = 684.
	/// </summary>
	private readonly float[]			 _STIFFNESS						 = new float[] {1.0f, 0.9f, 0.9f, 1.0f};
		
	/// <summary>
	/// Fuel and health maxima by upgrade level, 100 at level 0 up to 200 at level 10.
	/// </summary>
	private readonly int[]				 _FUEL 							 = new int[] {100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200};
	private readonly int[]				 _HEALTH						 = new int[] {100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200};
	
	private readonly int[]				 _PARTICLE_INDEX_A				 = new int[] {1, 1, 2, 4, 4, 5, 7, 7, 8};
	private readonly int[]				 _PARTICLE_INDEX_B				 = new int[] {0, 1, 2, 3, 4, 5, 6, 7, 8};
	
	private const bool					 _DIRECTION_FRONT				 = true;
	private const bool					 _DIRECTION_BACK				 = false;
		
	private const float					 _WHEEL_RADIUS_A				 = 0.6f;
	private const float					 _WHEEL_OFFSET_A 				 = 0.2f;
	
	private const float					 _WHEEL_RADIUS_B				 = 0.6f;
	private const float					 _WHEEL_OFFSET_B				 = 0.2f;
		
	/// <summary>
	/// Engine rpm range and per-step decay. The maximum also divides _rpm for pitch, so model B
	/// reaches full pitch later than model A.
	/// </summary>
	private const int					 _RPM_MIN_A						 = 0;
	private const int					 _RPM_MAX_A						 = 250;
	private const int					 _RPM_DOWN_A					 = 10;
	
	private const int					 _RPM_MIN_B						 = 0;
	private const int					 _RPM_MAX_B						 = 350;
	private const int					 _RPM_DOWN_B					 = 10;
		
	private const float					 _FACTOR_RPM_A					 = 5.0f;
	private const float					 _FACTOR_RPM_B					 = 5.0f;
		
	/// <summary>
	/// Drag is factor * speed squared. Model A at 10 m/s gets 30 * 100 = 3000 opposing the velocity
	/// each step.
	/// </summary>
	private const float					 _FACTOR_DRAG_A					 = 30.0f;
	private const float					 _FACTOR_DRAG_B					 = 27.0f;
		
	private const int					 _SPRING_A						 = 1800;
	private const int					 _SPRING_DELTA_A				 = 300;
		
	private const int					 _SPRING_B						 = 1800;
	private const int					 _SPRING_DELTA_B				 = 350;
		
	private const int					 _DAMPER_A						 = 200;
	private const int					 _DAMPER_DELTA_A				 = 100;
	
	private const int					 _DAMPER_B						 = 200;
	private const int					 _DAMPER_DELTA_B				 = 120;
		
	private const float					 _FRICTION_EXTREMUM_SLIP_A		 = 0.6f;
	private const float					 _FRICTION_ASYMPTOTE_SLIP_A 	 = 2.0f;
	private const float					 _FRICTION_EXTREMUM_VALUE_A		 = 1.2f;
	private const float					 _FRICTION_ASYMPTOTE_VALUE_A	 = 0.2f;
	private const float					 _FRICTION_EXTREMUM_DELTA_A		 = 0.1f;
	private const float					 _FRICTION_ASYMPTOTE_DELTA_A	 = 0.1f;
	
	private const float					 _FRICTION_STIFFNESS_A			 = 760.0f;
	
	private const float					 _FRICTION_EXTREMUM_SLIP_B		 = 0.6f;
	private const float					 _FRICTION_ASYMPTOTE_SLIP_B 	 = 2.0f;
	private const float					 _FRICTION_EXTREMUM_VALUE_B		 = 1.2f;
	private const float					 _FRICTION_ASYMPTOTE_VALUE_B	 = 0.2f;
	private const float					 _FRICTION_EXTREMUM_DELTA_B		 = 0.1f;
	private const float					 _FRICTION_ASYMPTOTE_DELTA_B	 = 0.1f;
	
	private const float					 _FRICTION_STIFFNESS_B 			 = 800.0f;
		
	/// <summary>
	/// Slip window in which wheel particles run. Slip at or below 0.2 counts as rolling, and at or
	/// above 4 no particles are shown.
	/// </summary>
	private const float					 _SLIP_MIN_A					 = 0.2f;
	private const float					 _SLIP_MAX_A					 = 4.0f;
		
	private const float					 _SLIP_MIN_B					 = 0.2f;
	private const float					 _SLIP_MAX_B					 = 4.0f;
		
	/// <summary>
	/// Multiplies every damage hit, so model B loses 20% more health per hit than model A.
	/// </summary>
	private const float					 _DAMAGE_FACTOR_A				 = 1.0f;
	private const float					 _DAMAGE_FACTOR_B				 = 1.2f;
		
	/// <summary>
	/// Airborne pitch torque starts at 2, grows 0.2 per fixed step and stops at 3: 2.0, 2.2, 2.4,
	/// 2.6, 2.8, 3.0.
	/// </summary>
	private const float					 _TORQUE_ROTATE_DELTA			 = 0.2f;
	private const float					 _TORQUE_ROTATE_MIN				 = 2.0f;
	private const float					 _TORQUE_ROTATE_MAX 			 = 3.0f;
		
	/// <summary>
	/// Torque is added only while the x angular velocity is inside plus or minus this value, which
	/// limits how fast the car flips in the air.
	/// </summary>
	private const float					 _ANGULAR_VELOCITY				 = 3.0f;
		
	/// <summary>
	/// Fuel used per fixed step: 0.1 always while driving is allowed, plus 0.02 each time
	/// Accelerator runs. At 100 fuel with the accelerator held, 0.12 per step empties the tank on
	/// step 834.
	/// </summary>
	private const float				 	 _CONSUMPTION_PASSIVE			 = 0.1f;
	private const float			 	     _CONSUMPTION_ACTIVE			 = 0.02f;
		
	/// <summary>
	/// When health is at or below 50, SetDamage starts light smoke and fire. AddHealth clears them
	/// once health is back at 50 or more.
	/// </summary>
	private const int					 _VALUE_DAMAGE_DANGER			 = 50;
		
	/// <summary>
	/// Speed above which coasting and defeat apply a light drag brake; below it, brakes are
	/// released.
	/// </summary>
	private const int					 _VELOCITY_DEFEAT				 = 10;
		
	/// <summary>
	/// On racer death the hinge spring is removed and the upper limit is set to 20, letting the
	/// racer swing.
	/// </summary>
	private const float					 _JOINT_SPRING_DEFEAT			 = 0.0f;
	private const float					 _JOINT_MAX_DEFEAT				 = 20.0f;
		
	/// <summary>
	/// Fixed steps from death or empty tank until defeat is reported.
	/// </summary>
	private const int					 _TIME_DEFEAT_RACER				 = 200;
	private const int					 _TIME_DEFEAT_AUTO				 = 300;
	private const int					 _TIME_DEFEAT_FUEL				 = 250;
	
	/// <summary>
	/// Pitch = 1 + _rpm / _rpm_max * 1.6, so 1.0 at zero rpm and 2.6 at full rpm.
	/// </summary>
	private const float					 _SOUND_PITCH					 = 1.6f;
		
	/// <summary>
	/// Second index into _manager_prefs.upgrade, whose first index is the car model.
	/// </summary>
	private const int					 INDEX_ENGINE					 = 0;
	private const int					 INDEX_WHEELS					 = 1;
	private const int					 INDEX_FUEL						 = 2;
	private const int					 INDEX_HEALTH					 = 3;
		
	/// <summary>
	/// Random.Range with ints excludes the upper bound, so each hit spawns 2 or 3 sparks.
	/// </summary>
	private const int					 _COUNT_SPARKS_MIN				 = 2;
	private const int					 _COUNT_SPARKS_MAX				 = 4;
		
	/// <summary>
	/// Start rate for slip particles is 20 / slip, capped at 40. Slip 0.25 gives 80, capped to 40,
	/// and slip 2 gives 10.
	/// </summary>
	private const int					 _EMISSION_RATE 				 = 20;
	private const int					 _EMISSION_RATE_MAX				 = 40;
		
	/// <summary>
	/// Smallest wheel displacement on landing that plays the spring sound, at volume |displacement|
	/// * 4. A displacement of 0.1 gives 0.4.
	/// </summary>
	private const float					 _FACTOR_SPRING					 = 0.005f;
	/// <summary>
	/// Wheel impact speed above which the wheel thump plays, at volume (speed - 8) * 0.2. At 13 the
	/// volume is 1.0.
	/// </summary>
	private const float					 _FACTOR_WHEEL					 = 8.0f;
		
	private const float					 _FACTOR_SOUND_SPRING			 = 4.0f;
	private const float					 _FACTOR_SOUND_WHEEL			 = 0.2f;
	
	// -- Unity events -----------------------------------------------
	
	private void Awake()
	{
		// Every particle system starts switched off with zero rate. PlayParticleSystem and
		// StopParticleSystem use enableEmission as their on/off state, so it must start false.
		particle_system_front_left_a.enableEmission = false;
		particle_system_front_right_a.enableEmission = false;
		particle_system_back_left_a.enableEmission = false;
		particle_system_back_right_a.enableEmission = false;
			
		particle_system_front_left_b.enableEmission = false;
		particle_system_front_right_b.enableEmission = false;
		particle_system_back_left_b.enableEmission = false;
		particle_system_back_right_b.enableEmission = false;
		
		particle_system_smoke.enableEmission = false;
		particle_system_fire.enableEmission = false;
		
		particle_system_front_left_a.emissionRate = 0.0f;
		particle_system_front_right_a.emissionRate = 0.0f;
		particle_system_back_left_a.emissionRate = 0.0f;
		particle_system_back_right_a.emissionRate = 0.0f;
			
		particle_system_front_left_b.emissionRate = 0.0f;
		particle_system_front_right_b.emissionRate = 0.0f;
		particle_system_back_left_b.emissionRate = 0.0f;
		particle_system_back_right_b.emissionRate = 0.0f;
		
		// Light smoke material; SetDamage swaps in material_effect_smoke_b when the car explodes.
		particle_system_smoke.renderer.material = material_effect_smoke_a;
	}
	
	private void Start()
	{
		// FindObjectOfType returns null when no such object exists, and later calls on these
		// references would then throw NullReferenceException.
		_manager_menu_game = (ManagerMenuGame) FindObjectOfType (typeof(ManagerMenuGame));
		
		_manager_prefs = (ManagerPrefs) FindObjectOfType (typeof(ManagerPrefs));
		
		_menu_timer = (MenuTimer) FindObjectOfType (typeof(MenuTimer));
		
		_menu_fuel = (MenuFuel) FindObjectOfType (typeof(MenuFuel));
		_menu_health = (MenuHealth) FindObjectOfType (typeof(MenuHealth));
		
		// HingeJoint.spring and limits are structs, so copies are kept here for Die to edit and
		// assign back.
		_hinge_joint = racer.GetComponent<HingeJoint>();
	
		_joint_spring = _hinge_joint.spring;
		_joint_limits = _hinge_joint.limits;
		
		// Centers of mass come from marker transforms placed on the car and racer.
		rigidbody.centerOfMass = transform_mass_center_auto.localPosition;
		racer.rigidbody.centerOfMass = transform_mass_center_racer.localPosition;
		
		// Both paired wheels on one axle share an axle's spring sound source, front or back.
		_wheels = new WheelData[4];
		
		_wheels[0] = SetupWheels(wheel_collider_front_left, transform_wheel_front_left, particle_system_front_left_a, particle_system_front_left_b, audio_source_auto_spring_front);
		_wheels[1] = SetupWheels(wheel_collider_front_right, transform_wheel_front_right, particle_system_front_right_a, particle_system_front_right_b, audio_source_auto_spring_front);
		_wheels[2] = SetupWheels(wheel_collider_back_left, transform_wheel_back_left, particle_system_back_left_a, particle_system_back_left_b, audio_source_auto_spring_back);
		_wheels[3] = SetupWheels(wheel_collider_back_right, transform_wheel_back_right, particle_system_back_right_a, particle_system_back_right_b, audio_source_auto_spring_back);
		
		_direction = _DIRECTION_FRONT;
		
		// Only models A and B are set up. Any other value leaves torque, limits and the
		// particle table at their defaults.
		switch (_manager_prefs.auto) {
		case Constants.Index.INDEX_AUTO_MODEL_A:
			_wheel_radius = _WHEEL_RADIUS_A;
			_wheel_offset = _WHEEL_OFFSET_A;
			
			// Every branch edits a copy of a collider's struct (suspensionSpring, forwardFriction)
			// and then assigns it back. Changing the copy alone would leave the collider as it
			// was.
			_torque_engine = _TORQUE[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_ENGINE]];
			_rpm_min = _RPM_MIN_A;
			_rpm_max = _RPM_MAX_A;
			_rpm_down = _RPM_DOWN_A;
			
			_factor_rpm = _FACTOR_RPM_A;
			
			_factor_drag = _FACTOR_DRAG_A;
			
			_suspension_spring = wheel_collider_front_left.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_A + _SPRING_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_A + _DAMPER_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_front_left.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_A;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_A;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_A + _FRICTION_EXTREMUM_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_A + _FRICTION_ASYMPTOTE_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			// The level stiffness scales only forward friction; sideways friction stays as set on
			// the colliders.
			_forward_friction.stiffness = _FRICTION_STIFFNESS_A * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_front_left.suspensionSpring = _suspension_spring;
			wheel_collider_front_left.forwardFriction = _forward_friction;
			
			_suspension_spring = wheel_collider_front_right.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_A + _SPRING_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_A + _DAMPER_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_front_right.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_A;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_A;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_A + _FRICTION_EXTREMUM_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_A + _FRICTION_ASYMPTOTE_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.stiffness = _FRICTION_STIFFNESS_A * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_front_right.suspensionSpring = _suspension_spring;
			wheel_collider_front_right.forwardFriction = _forward_friction;
			
			_suspension_spring = wheel_collider_back_left.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_A + _SPRING_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_A + _DAMPER_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_back_left.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_A;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_A;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_A + _FRICTION_EXTREMUM_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_A + _FRICTION_ASYMPTOTE_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.stiffness = _FRICTION_STIFFNESS_A * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_back_left.suspensionSpring = _suspension_spring;
			wheel_collider_back_left.forwardFriction = _forward_friction;
			
			_suspension_spring = wheel_collider_back_right.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_A + _SPRING_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_A + _DAMPER_DELTA_A * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_back_right.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_A;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_A;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_A + _FRICTION_EXTREMUM_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_A + _FRICTION_ASYMPTOTE_DELTA_A * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.stiffness = _FRICTION_STIFFNESS_A * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_back_right.suspensionSpring = _suspension_spring;
			wheel_collider_back_right.forwardFriction = _forward_friction;
			
			_slip_min = _SLIP_MIN_A;
			_slip_max = _SLIP_MAX_A;
			
			// Used only when the car explodes, to pick debris prefabs.
			_particle_index = _PARTICLE_INDEX_A;
			
			_damage_factor = _DAMAGE_FACTOR_A;
			break;
		// Same steps as model A, but with a higher rpm limit, lower drag, larger spring and damper
		// deltas, stiffer friction and a higher damage factor.
		case Constants.Index.INDEX_AUTO_MODEL_B:
			_wheel_radius = _WHEEL_RADIUS_B;
			_wheel_offset = _WHEEL_OFFSET_B;
			
			_torque_engine = _TORQUE[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_ENGINE]];
			_rpm_min = _RPM_MIN_B;
			_rpm_max = _RPM_MAX_B;
			_rpm_down = _RPM_DOWN_B;
			
			_factor_rpm = _FACTOR_RPM_B;
			
			_factor_drag = _FACTOR_DRAG_B;
			
			_suspension_spring = wheel_collider_front_left.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_B + _SPRING_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_B + _DAMPER_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_front_left.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_B;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_B;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_B + _FRICTION_EXTREMUM_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_B + _FRICTION_ASYMPTOTE_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.stiffness = _FRICTION_STIFFNESS_B * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_front_left.suspensionSpring = _suspension_spring;
			wheel_collider_front_left.forwardFriction = _forward_friction;
			
			_suspension_spring = wheel_collider_front_right.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_B + _SPRING_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_B + _DAMPER_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_front_right.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_B;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_B;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_B + _FRICTION_EXTREMUM_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_B + _FRICTION_ASYMPTOTE_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.stiffness = _FRICTION_STIFFNESS_B * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_front_right.suspensionSpring = _suspension_spring;
			wheel_collider_front_right.forwardFriction = _forward_friction;
			
			_suspension_spring = wheel_collider_back_left.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_B + _SPRING_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_B + _DAMPER_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_back_left.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_B;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_B;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_B + _FRICTION_EXTREMUM_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_B + _FRICTION_ASYMPTOTE_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.stiffness = _FRICTION_STIFFNESS_B * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_back_left.suspensionSpring = _suspension_spring;
			wheel_collider_back_left.forwardFriction = _forward_friction;
			
			_suspension_spring = wheel_collider_back_right.suspensionSpring;
			
			_suspension_spring.spring = _SPRING_B + _SPRING_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_suspension_spring.damper = _DAMPER_B + _DAMPER_DELTA_B * _SPRING[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			
			_forward_friction = wheel_collider_back_right.forwardFriction;
			
			_forward_friction.extremumSlip = _FRICTION_EXTREMUM_SLIP_B;
			_forward_friction.asymptoteSlip = _FRICTION_ASYMPTOTE_SLIP_B;
			_forward_friction.extremumValue = _FRICTION_EXTREMUM_VALUE_B + _FRICTION_EXTREMUM_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.asymptoteValue = _FRICTION_ASYMPTOTE_VALUE_B + _FRICTION_ASYMPTOTE_DELTA_B * _FRICTION[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_WHEELS]];
			_forward_friction.stiffness = _FRICTION_STIFFNESS_B * _STIFFNESS[_manager_prefs.level];
			
			wheel_collider_back_right.suspensionSpring = _suspension_spring;
			wheel_collider_back_right.forwardFriction = _forward_friction;

			_slip_min = _SLIP_MIN_B;
			_slip_max = _SLIP_MAX_B;

			_particle_index = _PARTICLE_INDEX_B;

			_damage_factor = _DAMAGE_FACTOR_B;
			break;
		}
		
		// Fuel and health maxima are set after the switch and so apply to any model value; both
		// start full.
		_fuel_max = _FUEL[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_FUEL]];
		_health_max = _HEALTH[_manager_prefs.upgrade[_manager_prefs.auto, INDEX_HEALTH]];

		_fuel = _fuel_max;
		_health = _health_max;
		
		// Gives the HUD meters their starting values before any SetNext calls.
		_menu_fuel.SetPrev(_fuel);
		_menu_health.SetPrev(_health);
		
		_torque_rotate = 0.0f;
		
		_is_brake = false;
		_is_accelerator = false;

		_is_grounded = false;

		_is_finish = false;

		_is_defeat = false;
		_is_health = true;
		_is_fuel = true;
		
		// Every car sound uses the single sound volume from prefs. The wheel and spring sources
		// are given new volumes later when they play.
		audio_source_engine_idle.volume = _manager_prefs.sound;
		audio_source_engine_shutdown.volume = _manager_prefs.sound;
		audio_source_auto_friction.volume = _manager_prefs.sound;
		audio_source_auto_hit.volume = _manager_prefs.sound;
		audio_source_auto_wheel.volume = _manager_prefs.sound;
		audio_source_auto_spring_front.volume = _manager_prefs.sound;
		audio_source_auto_spring_back.volume = _manager_prefs.sound;
		audio_source_auto_explosion.volume = _manager_prefs.sound;

		audio_source_engine_idle.Play ();
	}

	/// <summary>
	/// Move runs before UpdateWheels because UpdateWheels uses the _velocity that Move measures at
	/// its end to compute slip.
	/// </summary>
	private void FixedUpdate()
	{
		Move();
		UpdateWheels();
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		// Both reset for each collision, so at most one damage hit is taken per OnCollisionEnter,
		// however many contacts it has.
		_index_contact = 0;
		_is_damage = false;
		
		while (_index_contact < collision.contacts.Length) {
			// Only contacts on this car's own colliders count. Body hits against anything but a
			// barrier cause damage in proportion to the impact speed, once per collision.
			if (!_is_damage && collision.contacts[_index_contact].thisCollider.tag == Constants.Tags.AUTO && collision.contacts[_index_contact].otherCollider.tag != Constants.Tags.BARRIER) {
				_is_damage = true;
				// Damage grows with the whole collision's relative speed, not with the single
				// contact.
				_damage = Constants.Damage.FACTOR_AUTO * collision.relativeVelocity.magnitude;

				SetDamage(_damage, collision, _index_contact);
			}

			// The wheel thump uses the grounded state from the last Move. It only plays while the
			// car is not fully grounded and when the sound is not already running.
			if (collision.contacts[_index_contact].thisCollider.tag == Constants.Tags.WHEEL && !audio_source_auto_wheel.isPlaying && !_is_grounded) {
				if (collision.relativeVelocity.magnitude > _FACTOR_WHEEL) {
					audio_source_auto_wheel.volume = (collision.relativeVelocity.magnitude - _FACTOR_WHEEL) * _FACTOR_SOUND_WHEEL;
					audio_source_auto_wheel.Play ();
				}
			}

			_index_contact++;
		}
	}

	public void SetDamage(float damage, Collision collision, int index)
	{
		// Hits at or below Constants.Damage.THRESHOLD are ignored entirely: no sparks, no health
		// loss, no sound.
		if (damage > Constants.Damage.THRESHOLD) {
			_count_sparks = Random.Range(_COUNT_SPARKS_MIN, _COUNT_SPARKS_MAX);
			
			if (collision.contacts.Length > 0) {
				_index_spark = 0;
				
				while (_index_spark < _count_sparks) {
					_effect_spark = (GameObject) Instantiate(prefab_effect_spark);
					// All sparks spawn at the single contact point given by index.
					_effect_spark.transform.position = collision.contacts[index].point;
					
					_index_spark++;
				}
			}

			// Model B hit with damage 20 loses 20 * 1.2 = 24 health.
			_health -= damage * _damage_factor;
			
			if (_health <= 0.0f) {
				_health = 0.0f;
				
				// The explosion runs once: _is_health is cleared inside, and a finished car keeps
				// health 0 without exploding.
				if (!_is_finish && _is_health) {
					_time_defeat = 0;
					// Clearing _is_fuel too sends Move into its no-driving branch, where
					// BrakeDefeat releases input and coasts the wreck.
					_time_defeat_end = _TIME_DEFEAT_AUTO;
					
					_is_health = false;
					_is_fuel = false;
					
					_is_defeat = true;

					// Each wheel detaches independently with even odds, so anywhere from none to
					// four come off. A detached wheel hides its collider and model, and a loose
					// wheel prefab spawns at its pose with the car's current velocity.
					if (Random.value >= 0.50f) {
						wheel_collider_front_left.gameObject.SetActive (false);
						transform_wheel_front_left.gameObject.SetActive(false);
						
						_wheel = (GameObject) Instantiate(prefab_wheel);

						_wheel.transform.position = transform_wheel_front_left.position;
						_wheel.transform.rotation = transform_wheel_front_left.rotation;
						
						_wheel.rigidbody.velocity = rigidbody.velocity;
					}
					
					if (Random.value >= 0.50f) {
						wheel_collider_front_right.gameObject.SetActive (false);
						transform_wheel_front_right.gameObject.SetActive (false);

						_wheel = (GameObject) Instantiate(prefab_wheel);

						_wheel.transform.position = transform_wheel_front_right.position;
						_wheel.transform.rotation = transform_wheel_front_right.rotation;
						
						_wheel.rigidbody.velocity = rigidbody.velocity;
					}
					
					if (Random.value >= 0.50f) {
						wheel_collider_back_left.gameObject.SetActive (false);
						transform_wheel_back_left.gameObject.SetActive (false);

						_wheel = (GameObject) Instantiate(prefab_wheel);

						_wheel.transform.position = transform_wheel_back_left.position;
						_wheel.transform.rotation = transform_wheel_back_left.rotation;
						
						_wheel.rigidbody.velocity = rigidbody.velocity;
					}
					
					if (Random.value >= 0.50f) {
						wheel_collider_back_right.gameObject.SetActive (false);
						transform_wheel_back_right.gameObject.SetActive (false);

						_wheel = (GameObject) Instantiate(prefab_wheel);

						_wheel.transform.position = transform_wheel_back_right.position;
						_wheel.transform.rotation = transform_wheel_back_right.rotation;
						
						_wheel.rigidbody.velocity = rigidbody.velocity;
					}
					
					particle_system_smoke.renderer.material = material_effect_smoke_b;
					
					particle_system_smoke.enableEmission = true;
					particle_system_fire.enableEmission = true;

					particle_system_smoke.emissionRate = _EMISSION_RATE_MAX;
					particle_system_fire.emissionRate = _EMISSION_RATE_MAX;
					
					particle_system_smoke.Play();
					particle_system_fire.Play();
					
					// Spawns as many debris prefabs as the table has entries, each picked at
					// random from the table, so repeats are possible.
					for (int i = 0; i < _particle_index.Length; ++i) {
						_particle = (GameObject) Instantiate(prefabs_particle[_particle_index[Random.Range(0, _particle_index.Length)]]);
					
						_particle.transform.position = transform.position;
						_particle.transform.rotation = transform.rotation;
					}
					
					// Constraints end up as FreezePositionX only, so the car and racer are free to
					// rotate on every axis for the tumble.
					rigidbody.constraints = RigidbodyConstraints.None;
					rigidbody.constraints = RigidbodyConstraints.FreezePositionX;
					
					racer.rigidbody.constraints = RigidbodyConstraints.None;
					racer.rigidbody.constraints = RigidbodyConstraints.FreezePositionX;
					
					// Random impulse and spin of magnitude 10000 throw the wreck in a new
					// direction each time.
					rigidbody.AddForce (Random.onUnitSphere * 10000, ForceMode.Impulse);
					rigidbody.AddTorque (Random.onUnitSphere * 10000, ForceMode.Impulse);

					audio_source_engine_idle.Stop();
					audio_source_auto_explosion.Play();
				}
			} else if (_health <= _VALUE_DAMAGE_DANGER) {
				if (!particle_system_smoke.enableEmission) {
					particle_system_smoke.renderer.material = material_effect_smoke_a;
					particle_system_smoke.enableEmission = true;

					particle_system_fire.emissionRate = _EMISSION_RATE_MAX;
					particle_system_fire.Play();
				}
			} else {
				// A hit that leaves health above 50 turns the danger smoke off if AddHealth raised
				// health in between.
				if (particle_system_smoke.enableEmission) {
					particle_system_smoke.enableEmission = false;
					particle_system_fire.Stop();
				}
			}

			// The health meter gets the post-hit value, clamped to 0 on a lethal hit.
			_menu_health.SetNext(_health);

			// A lethal hit plays only the explosion, because _is_health is already false by this
			// point.
			if (_is_health) {
				audio_source_auto_hit.Play();
			}
		}
	}

	public void Die()
	{
		// Health is zeroed even after finishing, but the defeat steps run only for the first death
		// before the finish.
		_health = 0.0f;
		
		if (!_is_finish && _is_health) {
			_time_defeat = 0;
			_time_defeat_end = _TIME_DEFEAT_RACER;

			_is_health = false;
			_is_fuel = false;
			
			_is_defeat = true;
			
			// The racer's hinge loses its spring and gets a wider upper limit so it falls limp.
			// The car does not explode on this path.
			_joint_spring.spring = _JOINT_SPRING_DEFEAT;
			_joint_limits.max = _JOINT_MAX_DEFEAT;
			
			_hinge_joint.spring = _joint_spring;
			_hinge_joint.limits = _joint_limits;
		
			_menu_health.SetNext(_health);
			_menu_health.SetDeath();
		}
	}
	
	public void AddFuel()
	{
		// Pickups are ignored after death or once defeat has been reported.
		if (_is_health && !_is_defeat) {
			_fuel = _fuel_max;

			_menu_fuel.SetNext(_fuel);

			// Resetting the counter and restoring _is_fuel stops Move's fuel countdown, so
			// refuelling before the deadline avoids defeat.
			_time_defeat = 0;
			
			_is_fuel = true;

			// The idle sound is restarted here because running dry stopped it.
			if (!audio_source_engine_idle.isPlaying) {
				audio_source_engine_idle.Play();
			}
		}
	}
	
	public void AddHealth()
	{
		if (_is_health && !_is_defeat) {
			// Health is capped at the maximum, so a pickup at 195 of 200 gives only 5.
			_health += Constants.Loot.HEALTH;

			if (_health >= _health_max) {
				_health = _health_max;
			}

			// Clears the danger smoke and fire that SetDamage started once health is at or above
			// 50.
			if (_health >= _VALUE_DAMAGE_DANGER && particle_system_smoke.enableEmission) {
				particle_system_smoke.enableEmission = false;
				particle_system_fire.Stop();
			}

			_menu_health.SetNext(_health);
		}
	}
	
	public void SetDownBrake()
	{
		// The four input setters only store flags; Move reads them on the next fixed step.
		_is_brake = true;
	}
	
	public void SetUpBrake()
	{
		_is_brake = false;
	}
	
	public void SetDownAccelerator()
	{
		_is_accelerator = true;
	}
	
	public void SetUpAccelerator()
	{
		_is_accelerator = false;
	}
	
	public void Finish()
	{
		// After this, Move stops the defeat countdown and brakes through BrakeFinish, or through
		// BrakeDefeat if fuel is already out. A later lethal hit no longer explodes the car.
		_is_finish = true;
	}
	
	public bool IsHealth()
	{
		return _is_health;
	}

	private WheelData SetupWheels(WheelCollider collider, Transform transform, ParticleSystem particle_a, ParticleSystem particle_b, AudioSource audio_source)
	{
		// Per-wheel record filled once in Start. ground starts true so a wheel touching down on
		// its first step plays no spring sound.
		WheelData _data = new WheelData();
		
		_data.transform = transform;
		_data.collider = collider;
		
		_data.particle_a = particle_a;
		_data.particle_b = particle_b;
		
		// Local rest pose; an airborne wheel hangs _wheel_offset below its y.
		_data.position_start = transform.localPosition;
		
		_data.rotation = 0.0f;
		
		_data.ground = true;

		_data.audio_source = audio_source;

		return _data;
	}
	
	private void Move()
	{
		// The countdown runs only before the finish. Once _time_defeat passes the deadline, for
		// example step 251 after fuel runs out, the game menu is told of defeat and the timer's
		// defeat state is switched off.
		if (!_is_finish) {
			if (!_is_health || !_is_fuel) {
				_time_defeat++;

				if (_time_defeat > _time_defeat_end) {
					_manager_menu_game.OnGameDefeat();
					_menu_timer.OffDefeat();

					_is_defeat = true;
				}
			}
		}
		
		// Cleared each step; only Accelerator sets it again.
		_torque = 0.0f;

		// Rpm is sampled from the right-side wheels only, for the reverse switch.
		_rpm_front = wheel_collider_front_right.rpm;
		_rpm_back = wheel_collider_back_right.rpm;
		
		// Grounded needs at least one back wheel and one front wheel touching. It controls
		// airborne rotation and the wheel thump.
		if ((wheel_collider_back_left.isGrounded || wheel_collider_back_right.isGrounded) && (wheel_collider_front_left.isGrounded || wheel_collider_front_right.isGrounded)) {
			_is_grounded = true;
		} else {
			_is_grounded = false;
		}
		
		if (!_is_finish && _is_health && _is_fuel) {
			// Brake while moving forward brakes. Once both sampled wheels read exactly 0 rpm, one
			// step clears all torque and switches to reverse, and from then on holding brake
			// drives backward through Accelerator.
			if (_is_brake) {
				if (_direction == _DIRECTION_FRONT) {
					if (_rpm_front == 0.0f && _rpm_back == 0.0f) {
						_direction = _DIRECTION_BACK;
						
						wheel_collider_back_left.motorTorque = 0.0f;
						wheel_collider_back_right.motorTorque = 0.0f;
						
						wheel_collider_front_left.motorTorque = 0.0f;
						wheel_collider_front_right.motorTorque = 0.0f;
						
						wheel_collider_back_left.brakeTorque = 0.0f;
						wheel_collider_back_right.brakeTorque = 0.0f;
						
						wheel_collider_front_left.brakeTorque = 0.0f;
						wheel_collider_front_right.brakeTorque = 0.0f;
					} else {
						Brake ();
					}
				} else {
					Accelerator();
				}	

				// Rotation only acts while airborne; see RotateBrake.
				RotateBrake();
			} else if (_is_accelerator) {
				// The accelerator always returns the car to forward drive, even straight from
				// reversing.
				_direction = _DIRECTION_FRONT;

				Accelerator ();

				wheel_collider_back_left.brakeTorque = 0.0f;
				wheel_collider_back_right.brakeTorque = 0.0f;
			
				wheel_collider_front_left.brakeTorque = 0.0f;
				wheel_collider_front_right.brakeTorque = 0.0f;
				
				RotateAccelerator();
			} else {
				// Coasting: rpm decays 10 per step down to the minimum. Above speed 10 a light
				// brake (40 rear, 20 front) slows the car; below it the wheels roll free.
				_rpm -= _rpm_down;
				
				if (_rpm < _rpm_min) {
					_rpm = _rpm_min;
				}
				
				wheel_collider_back_left.motorTorque = 0.0f;
				wheel_collider_back_right.motorTorque = 0.0f;
				
				wheel_collider_front_left.motorTorque = 0.0f;
				wheel_collider_front_right.motorTorque = 0.0f;

				if (_velocity > _VELOCITY_DEFEAT) {
					wheel_collider_back_left.brakeTorque = 40.0f;
					wheel_collider_back_right.brakeTorque = 40.0f;
					
					wheel_collider_front_left.brakeTorque = 20.0f;
					wheel_collider_front_right.brakeTorque = 20.0f;
				} else {
					wheel_collider_back_left.brakeTorque = 0.0f;
					wheel_collider_back_right.brakeTorque = 0.0f;
					
					wheel_collider_front_left.brakeTorque = 0.0f;
					wheel_collider_front_right.brakeTorque = 0.0f;
				}
			}

			// Passive use applies on every driving step, whatever the input.
			_fuel -= _CONSUMPTION_PASSIVE;

			if (_fuel <= 0.0f) {
				_fuel = 0.0f;

				// The first time fuel empties starts a 250-step countdown and the engine shutdown
				// sound. The flag test keeps this from repeating when Accelerator already handled
				// it this step.
				if (_is_health && _is_fuel) {
					_time_defeat = 0;
					_time_defeat_end = _TIME_DEFEAT_FUEL;

					_is_fuel = false;

					audio_source_engine_idle.Stop();
					audio_source_engine_shutdown.Play();
				}
			}

			_menu_fuel.SetNext(_fuel);
		} else {
			// Reached when finished, dead or out of fuel. Health death also clears _is_fuel, so
			// BrakeFinish runs only for a finished car that still has fuel.
			_rpm -= _rpm_down;

			if (_rpm < _rpm_min) {
				_rpm = _rpm_min;
			}
			
			// Air rotation still works here while an input flag remains set. BrakeDefeat and
			// BrakeFinish clear both flags, so this works only until the next press.
			if (_is_brake) {
				RotateBrake();
			} else if (_is_accelerator) {
				RotateAccelerator();
			}
			
			_direction = _DIRECTION_FRONT;

			if (!_is_fuel) {
				BrakeDefeat();
			} else {
				BrakeFinish();
			}
		}
		
		// Speed measured here feeds next step's coasting brake and this step's slip in
		// UpdateWheels.
		_velocity = rigidbody.velocity.magnitude;

		_force_drag = _factor_drag * _velocity * _velocity;
		
		// Drag always opposes the current velocity; at 5 m/s model B gets 27 * 25 = 675.
		rigidbody.AddForce(-rigidbody.velocity.normalized * _force_drag);

		// At model A with _rpm 125, pitch is 1 + 0.5 * 1.6 = 1.8.
		audio_source_engine_idle.pitch = 1.0f + (_rpm / _rpm_max) * _SOUND_PITCH;
			
		_omega *= _wheel_radius;
	}
	
	private void Brake()
	{
		// Rear wheels get twice the front brake torque.
		wheel_collider_back_left.brakeTorque = 80.0f;
		wheel_collider_back_right.brakeTorque = 80.0f;

		wheel_collider_front_left.brakeTorque = 40.0f;
		wheel_collider_front_right.brakeTorque = 40.0f;
	}
	
	private void BrakeDefeat()
	{
		// Coasts the wreck or empty car with the same light brake as the coasting branch in Move.
		if (_velocity > _VELOCITY_DEFEAT) {
			wheel_collider_back_left.brakeTorque = 40.0f;
			wheel_collider_back_right.brakeTorque = 40.0f;
			
			wheel_collider_front_left.brakeTorque = 20.0f;
			wheel_collider_front_right.brakeTorque = 20.0f;
		} else {
			wheel_collider_back_left.brakeTorque = 0.0f;
			wheel_collider_back_right.brakeTorque = 0.0f;
			
			wheel_collider_front_left.brakeTorque = 0.0f;
			wheel_collider_front_right.brakeTorque = 0.0f;
		}
		
		wheel_collider_back_left.motorTorque = 0.0f;
		wheel_collider_back_right.motorTorque = 0.0f;
		
		wheel_collider_front_left.motorTorque = 0.0f;
		wheel_collider_front_right.motorTorque = 0.0f;
		
		// Clearing the input flags stops a held button from applying air rotation on later steps.
		_is_accelerator = false;
		_is_brake = false;
	}
	
	private void BrakeFinish()
	{
		// Locks the rear wheels hard and leaves the front free, bringing a finished car to a stop.
		wheel_collider_back_left.brakeTorque = 200.0f;
		wheel_collider_back_right.brakeTorque = 200.0f;
		
		wheel_collider_front_left.brakeTorque = 0.0f;
		wheel_collider_front_right.brakeTorque = 0.0f;
		
		wheel_collider_back_left.motorTorque = 0.0f;
		wheel_collider_back_right.motorTorque = 0.0f;
		
		wheel_collider_front_left.motorTorque = 0.0f;
		wheel_collider_front_right.motorTorque = 0.0f;
		
		_is_accelerator = false;
		_is_brake = false;
	}
	
	private void Accelerator()
	{
		// Active use is on top of Move's passive 0.1. The empty-tank steps here match those in
		// Move, and the _is_fuel gate makes whichever runs first the only one to act.
		_fuel -= _CONSUMPTION_ACTIVE;

		if (_fuel <= 0.0f) {
			_fuel = 0.0f;

			if (_is_health && _is_fuel) {
				_time_defeat = 0;
				_time_defeat_end = _TIME_DEFEAT_FUEL;

				_is_fuel = false;

				audio_source_engine_idle.Stop();
				audio_source_engine_shutdown.Play();
			}
		}

		if (!_is_finish && _is_fuel) {
			_rpm = (Mathf.Abs (wheel_collider_back_right.rpm)) * _factor_rpm;
			_rpm = (Mathf.Abs (wheel_collider_back_right.rpm));
			
			// _ends up as the back-right wheel's absolute rpm, clamped; 300 rpm on model A becomes
			// 250.
			if (_rpm < _rpm_min) {
				_rpm = _rpm_min;
			} else if (_rpm > _rpm_max) {
				_rpm = _rpm_max;
			}
			
			// Reverse uses the same torque with the sign flipped.
			if (_direction == _DIRECTION_FRONT) {
				_torque = _torque_engine;
			} else {
				_torque = -_torque_engine;
			}
			
			// Every wheel gets the same motor torque, so the car has all-wheel drive.
			wheel_collider_back_left.motorTorque = _torque;
			wheel_collider_back_right.motorTorque = _torque;
			
			wheel_collider_front_left.motorTorque = _torque;
			wheel_collider_front_right.motorTorque = _torque;
		}
	}
	
	private void RotateBrake()
	{
		// Works only in the air. The first step below 2 jumps straight to 2, then each step adds
		// 0.2 up to 3. The value is kept between jumps, so a second jump continues from where the
		// last one stopped.
		if (!_is_grounded) {
			if (_torque_rotate < _TORQUE_ROTATE_MIN) {
				_torque_rotate = _TORQUE_ROTATE_MIN;
			} else {
				_torque_rotate += _TORQUE_ROTATE_DELTA;
				if (_torque_rotate > _TORQUE_ROTATE_MAX)
					_torque_rotate = _TORQUE_ROTATE_MAX;
			}
			
			// Torque about the car's right axis is added as acceleration, ignoring mass, and only
			// while spin about x is below 3.
			_angular_velocity = rigidbody.angularVelocity.x;
			
			if (_angular_velocity < _ANGULAR_VELOCITY)
				rigidbody.AddTorque(transform.right * _torque_rotate, ForceMode.Acceleration);
		}
	}
	
	private void RotateAccelerator()
	{
		if (!_is_grounded) {
			// This mirrors RotateBrake with negative torque. Carrying over a positive value from
			// braking resets it straight to -_TORQUE_ROTATE_MIN.
			if (_torque_rotate > -_TORQUE_ROTATE_MIN) {
				_torque_rotate = -_TORQUE_ROTATE_MIN;
			} else {
				_torque_rotate -= _TORQUE_ROTATE_DELTA;
				if (_torque_rotate < -_TORQUE_ROTATE_MAX)
					_torque_rotate = -_TORQUE_ROTATE_MAX;
			}
			
			// Mirrors the cap in RotateBrake: torque stops once x spin reaches -3.
			_angular_velocity = rigidbody.angularVelocity.x;
			
			if (_angular_velocity > -_ANGULAR_VELOCITY)
				rigidbody.AddTorque(transform.right * _torque_rotate, ForceMode.Acceleration);
		}
	}
	
	private void UpdateWheels()
	{
		_delta_time = Time.fixedDeltaTime;
		
		foreach (WheelData _wheel_data in _wheels) {
			// Starts from the current local position; only y is changed below.
			_position_wheel = _wheel_data.transform.localPosition;

			if (_wheel_data.collider.GetGroundHit(out _wheel_data.hit)) {
				// Distance from the wheel center to the contact point along the car's up axis,
				// minus the radius. Center 0.7 above the hit with radius 0.6 gives 0.1, and the
				// model is lowered by 0.1 to sit on the ground.
				_delta_wheel = Vector3.Dot(_wheel_data.transform.position - _wheel_data.hit.point, transform.up) - _wheel_radius;
				
				_position_wheel.y -= _delta_wheel;

				// The spring sound plays only on the air-to-ground step, and only if that axle's
				// shared source is free.
				if (!_wheel_data.ground) {
					_wheel_data.ground = true;

					if (Mathf.Abs (_delta_wheel) > _FACTOR_SPRING && !_wheel_data.audio_source.isPlaying) {
						_wheel_data.audio_source.volume = Mathf.Abs (_delta_wheel) * _FACTOR_SOUND_SPRING;
						_wheel_data.audio_source.Play ();
					}
				}
			} else {
				_wheel_data.ground = false;

				// Airborne wheels hang 0.2 below their rest height.
				_position_wheel.y = _wheel_data.position_start.y - _wheel_offset;
			}
			
			_wheel_data.transform.localPosition = _position_wheel;
			
			// Degrees turned this step: rpm * 360 / 60 * dt. At 100 rpm and dt 0.02 that is 12.
			_omega = _delta_time * _wheel_data.collider.rpm * 360.0f / 60.0f;
			
			// Mathf.Repeat keeps the angle in [0, 360) so it does not grow without bound.
			_wheel_data.rotation = Mathf.Repeat(_wheel_data.rotation + _omega, 360.0f);
			_wheel_data.transform.localRotation = Quaternion.Euler(_wheel_data.rotation, 0.0f, 0.0f);
			
			// Compares _omega times the radius with the body speed. Omega 12 and radius 0.6 give
			// 7.2; at speed 5 the slip is 2.2, inside the 0.2 to 4 window.
			_slip = Mathf.Abs(Mathf.Abs(_omega * _wheel_radius) - _velocity);
			
			if (_wheel_data.collider.isGrounded && _slip > _slip_min && _slip < _slip_max) {
				// Slip alone does not show particles; an input must also be held, so coasting with
				// slip stays clean.
				if (_is_accelerator || _is_brake) {
					PlayParticleSystem(_wheel_data.particle_a);
					PlayParticleSystem(_wheel_data.particle_b);
				} else {
					StopParticleSystem(_wheel_data.particle_a);
					StopParticleSystem(_wheel_data.particle_b);
				}
			} else {
				StopParticleSystem(_wheel_data.particle_a);
				StopParticleSystem(_wheel_data.particle_b);
			}
		}
	}
	
	private void PlayParticleSystem(ParticleSystem particle)
	{
		// Rate is set only on the off-to-on step, from the slip at that moment; it is not updated
		// while the wheel keeps slipping.
		if (!particle.enableEmission) {
			_emission_rate = _EMISSION_RATE / _slip;
				
			if (_emission_rate > _EMISSION_RATE_MAX) {
				_emission_rate = _EMISSION_RATE_MAX;
			}
			
			particle.enableEmission = true;
			
			particle.emissionRate = _emission_rate;
			
			particle.Play();
			
			// One friction source is shared by all wheels; it starts with the first wheel that
			// begins emitting.
			if (!audio_source_auto_friction.isPlaying) {
				audio_source_auto_friction.Play();
			}
		}
	}
	
	private void StopParticleSystem(ParticleSystem particle)
	{
		// Any wheel that stops emitting stops the shared friction sound, even while other wheels
		// still emit.
		if (particle.enableEmission) {
			particle.enableEmission = false;
			
			particle.Stop();

			if (audio_source_auto_friction.isPlaying) {
				audio_source_auto_friction.Stop();
			}
		}
	}

	/// <summary>
	/// Reference type, so changes made through the foreach variable in UpdateWheels persist in
	/// _wheels.
	/// </summary>
	private class WheelData
	{
		
		public Transform				 transform;
		public WheelCollider			 collider;

		public ParticleSystem			 particle_a;
		public ParticleSystem			 particle_b;

		public Vector3					 position_start;
		
		/// <summary>
		/// Filled by GetGroundHit each step while the wheel touches ground.
		/// </summary>
		public WheelHit					 hit;
		
		/// <summary>
		/// Accumulated visual spin in degrees, kept in [0, 360).
		/// </summary>
		public float					 rotation;
		
		/// <summary>
		/// Contact state from the previous step, used to detect landing.
		/// </summary>
		public bool						 ground;

		public AudioSource				 audio_source;
	}

}
