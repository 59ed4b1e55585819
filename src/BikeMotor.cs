/*
 * Drives a physics bike or bicycle built from several linked rigidbodies, which Start looks up by
 * child path. FixedUpdate turns the accelerate, brake and lean input from InGameController into
 * wheel torque, braking velocity changes and lean forces. Update drives the engine sound, smoke,
 * skid marks and the pelvis pose, and for a bicycle it also turns the chain wheel and pedals.
 * AccelValue is called from both loops and also sets speedCheck and isBreaking, which the physics
 * and skid code read afterwards. Boost runs as a coroutine fed by a held boost that spends
 * boostLevel and a timed boost that adds boostTime. EventManager events registered in OnEnable
 * reset or pause this state, or swap the wheel colliders for ragdoll mode.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BikeMotor : MonoBehaviour {

    /// <summary>
    /// Used only for the bicycle pelvis sway in Control: the pelvis rolls between plus and minus
    /// half of jiggleAngle and slides sideways between -jiggleDistance and +jiggleDistance as the
    /// chain wheel turns.
    /// </summary>
    public float jiggleAngle = 10;
    public float jiggleDistance = .2f;

    /// <summary>
    /// Start reads this flag once to look up the chain wheel and pedals, so it must be set before
    /// Start runs. When true, Update animates those parts and EngineSound takes its values from the
    /// rear wheel spin instead of from the smoothed torque.
    /// </summary>
    public bool bicycle;
    Transform chainWheel;
    Transform[] pedals;
    /// <summary>
    /// Rear wheel x spin divided by its angular velocity cap, so it stays within -1 to 1 while the
    /// wheel stays under the cap. It sets how fast the chain wheel turns and is passed to
    /// engineSound.acceleration.
    /// </summary>
    public float bicycleAcceleration;

    /// <summary>
    /// Target drive torque at full throttle; torqueFactor scales how quickly torque moves toward it
    /// on the ground.
    /// </summary>
    public float maxTorque = 50;
    public float torqueFactor = .2f;

    [HideInInspector]
    public Rigidbody bikeFrame, frontWheel, rearWheel,
        frontFork, rearFork;
    SphereCollider frontWheelCollider;
    SphereCollider rearWheelCollider;
    MeshCollider frontWheelMeshCollider;
    MeshCollider rearWheelMeshCollider;
    [HideInInspector]
    public Rigidbody character;

    /// <summary>
    /// Wheel components on the two wheel bodies. They supply the ground contact flags, the wheel
    /// direction and the collider whose friction is changed.
    /// </summary>
    Wheel wheelFrontInfo, wheelBackInfo;

    ConfigurableJoint characterJoint;
    [HideInInspector]
    public Transform pelvis;

    /// <summary>
    /// FixedUpdate evaluates this at torque / maxTorque to scale the torque lerp rate. The default
    /// runs from 1 to 0, so torque builds quickly from zero and slowly near the maximum; at a
    /// torque of 25 of 50 the rate factor is 0.5.
    /// </summary>
    public AnimationCurve torqueCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

    /// <summary>
    /// Drive torque carried between physics steps. It is smoothed toward maxTorque times
    /// acceleration and forced to 0 in some braking cases and by Reset.
    /// </summary>
    public float torque;
    /// <summary>
    /// Bounds for the direct push on the rear wheel: the push is clamped between force / 3 and
    /// force.
    /// </summary>
    public float force = 30;

    public float boostLevel;
    public float maxAngularVelocity = 30;
    /// <summary>
    /// Forward speed cap while accelerating; braking uses a fifth of it. It also scales speed into
    /// the 0 to 1 ratios used for friction, engine sound and smoke.
    /// </summary>
    public float maxSpeed = 30;
    /// <summary>
    /// When the frame moves faster than this, FixedUpdate pushes each body with minus its momentum.
    /// The braking code also divides by this value when speed is above maxSpeed.
    /// </summary>
    public float generalSpeedLimit = 50;

    public float boostPower = 70;
    public float boostTime = 3;

    [HideInInspector]
    public bool isBoostActive;
    /// <summary>
    /// Seconds of timed boost left. Above zero, a Boost coroutine is either running or waiting for
    /// Freeze to restart it.
    /// </summary>
    float totalBoostTime;

    ParticleSystem boostParticles;

    public float maxBoostLevel = 1;

    /// <summary>
    /// Enumerator of the most recently started Boost, kept so Reset and Freeze can stop it.
    /// </summary>
    IEnumerator boostCoroutine;

    public float maxLeanFront = 30;
    public float maxLeanBack = 30;
    public float maxLeanAir = 30;

    public float pelvisHighLean = 70;
    public float pelvisMidLean = 50;

    /// <summary>
    /// Set by AccelValue to maxSpeed when accelerating and to maxSpeed / 5 when braking. With no
    /// input it keeps its last value.
    /// </summary>
    float speedCheck;
    /// <summary>
    /// Signed forward speed of the rear wheel along its wheelDir transform; it is negative when
    /// rolling backwards.
    /// </summary>
    float currentSpeed;

    [HideInInspector]
    public float absSpeed;

    public bool showSkidmarks;

    /// <summary>
    /// Set only by AccelValue and Dead. It is true only while braking when moving forward faster
    /// than 3, or when only the front wheel is grounded and the bike is moving.
    /// </summary>
    bool isBreaking;
    /// <summary>
    /// Lean strength chosen in Control each frame and used by FixedUpdate for the grounded lean
    /// force.
    /// </summary>
    float lean;
    public float leanPositionFactor = .1f;

    ParticleSystem smokeParticles;
    float smokeEmission;
    float smokeSize;

    /// <summary>
    /// Added to the rear wheel's starting dynamic friction, evaluated at absSpeed / maxSpeed. The
    /// default adds 1 at standstill and 0 at maxSpeed.
    /// </summary>
    public AnimationCurve frictionCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
    float rearWheelStartFriction;
    public Text debugVelocity;

    float frontWheelRadius;
    float rearWheelRadius;

    [HideInInspector]
    public float acceleration;

    public EngineSound engineSound;
    /// <summary>
    /// Smoothed torque used only for the engine pitch, kept apart from the physics torque.
    /// </summary>
    float soundTroque;

    /// <summary>
    /// Starts at -1 so the first SkidMarks call always sends a volume to the sound manager, even
    /// when that volume is 0.
    /// </summary>
    float skidVolume = -1f;

    // Use this for initialization
    void Start () {
        // Every lookup below is dereferenced at once, so each named child path and component must
        // exist.
        bikeFrame = transform.Find("Frame").GetComponent<Rigidbody>();
        frontWheel = transform.Find("WheelFront").GetComponent<Rigidbody>();
        rearWheel = transform.Find("WheelBackPhysical").GetComponent<Rigidbody>();

        wheelFrontInfo = frontWheel.GetComponent<Wheel>();
        wheelBackInfo = rearWheel.GetComponent<Wheel>();

        frontFork = transform.Find("FrontFork").GetComponent<Rigidbody>();
        rearFork = transform.Find("BackFork").GetComponent<Rigidbody>();
        character = transform.Find("Frame/Character").GetComponent<Rigidbody>();
        characterJoint = transform.Find("Frame/Character").GetComponent<ConfigurableJoint>();
        pelvis = transform.Find("Frame/Character/Armature/Pelvis").GetComponent<Transform>();

        frontWheelCollider = frontWheel.GetComponent<SphereCollider>();
        rearWheelCollider = rearWheel.GetComponent<SphereCollider>();

        frontWheelMeshCollider = frontWheel.gameObject.GetComponentInChildren<MeshCollider>();
        rearWheelMeshCollider = rearWheel.gameObject.GetComponentInChildren<MeshCollider>();

        boostParticles = transform.Find("Frame/BoostParticles").GetComponent<ParticleSystem>();
        smokeParticles = transform.Find("WheelBackPhysical/SmokeParticles").GetComponent<ParticleSystem>();

        // The smoke's starting rate and size are stored so SkidMarks can scale from them instead
        // of from values it has already reduced.
        smokeEmission = smokeParticles.GetEmissionRate();
        smokeSize = smokeParticles.startSize;

        // The wheel caps set here also divide the wheel spin into the 0 to 1 values used for
        // bicycleAcceleration and the engine RPM.
        bikeFrame.maxAngularVelocity = maxAngularVelocity;
        rearWheel.maxAngularVelocity = maxAngularVelocity;
        frontWheel.maxAngularVelocity = maxAngularVelocity;

        bikeFrame.centerOfMass = transform.Find("Frame/CenterOfMass").localPosition;

        // The sphere radii are saved so UnDead can restore them after Dead shrinks them to 0.1.
        frontWheelRadius = frontWheelCollider.radius;
        rearWheelRadius = rearWheelCollider.radius;

        // The skid sound is started once here on the rear wheel; SkidMarks afterwards only changes
        // its volume.
        SoundManager.Instance.PlaySfxAtPosition("Skid", Vector3.zero, rearWheel.transform, true, 0, true, 0, 1, false, 1);

        if (GameObject.Find("DebugCanvas/VelocityText") != null)
        {
            debugVelocity = GameObject.Find("DebugCanvas/VelocityText").GetComponent<Text>();
        }

        // This baseline is read once. FixedUpdate rebuilds the friction from it each step, so the
        // curve value does not pile up over time.
        rearWheelStartFriction = wheelBackInfo.coll.material.dynamicFriction;

        if (bicycle)
        {
            chainWheel = transform.Find("Frame/ChainWheel");
            pedals = new Transform[2];
            pedals[0] = transform.Find("Frame/ChainWheel/Pedal_L");
            pedals[1] = transform.Find("Frame/ChainWheel/Pedal_R");
        }
    }

    /// <summary>
    /// Accelerate wins when both inputs read exactly 1, and any other input value counts as no
    /// input. Braking returns -1/3. Each call also sets speedCheck and isBreaking.
    /// </summary>
    float AccelValue()
    {
        float accel = 0;
        if (InGameController.Instance.AccelValue == 1)
        {
            accel = 1;
        }
        else if (InGameController.Instance.BrakeValue == 1)
        {
            accel = -1;
        }

        if (accel > 0)
        {
            speedCheck = maxSpeed;
            isBreaking = false;
            return accel;
        }
        else if (accel < 0)
        {
            speedCheck = maxSpeed / 5;
            // For example, at currentSpeed 2 with both wheels down, brake input does not set
            // isBreaking, so FixedUpdate drives the bike in reverse instead of locking the wheels.
            if ((currentSpeed > 3) || (wheelFrontInfo.onTheGround && !wheelBackInfo.onTheGround && absSpeed > 0f))
            {
                isBreaking = true;
            }
            else
            {
                isBreaking = false;
            }
            return accel / 3f;
        }
        isBreaking = false;
        return accel;
    }

    /// <summary>
    /// Positive means lean back and negative means lean forward. FixedUpdate's front wheel braking
    /// check needs exactly -1.
    /// </summary>
    float LeanValue()
    {
        float lean = InGameController.Instance.LeanBackValue - InGameController.Instance.LeanForwardValue;
        return lean;
    }

    /// <summary>
    /// Pushes along the body's up axis at a point offset by direction along its forward axis, so
    /// the torque about the body grows with that offset and its sign sets the way it tips.
    /// </summary>
    void ApplyLeanForce(Rigidbody body, float direction)
    {
        Vector3 testPoint = body.transform.position + direction * body.transform.forward;
        body.AddForceAtPosition(body.transform.up, testPoint);
    }

	/// <summary>
	/// Moves the character joint target forward or back by leanPositionFactor and picks the lean
	/// strength; with no lean input it uses maxLeanBack.
	/// </summary>
	void Control () {
        var target = characterJoint.targetPosition;
        if (LeanValue() < 0)
        {
            lean = maxLeanFront;
            target.z = -1 * leanPositionFactor;
        }
        else if (LeanValue() > 0)
        {
            lean = maxLeanBack;
            target.z = 1 * leanPositionFactor;
        }
        else
        {
            target.z = 0;
            lean = maxLeanBack;
        }
        characterJoint.targetPosition = target;

        // The pelvis tilt grows by 75 degrees per unit the character sits away from local z -0.25,
        // clamped between the mid and high lean. For example, z -0.2 gives 50 + 3.75 = 53.75
        // degrees.
        var distanceLoss = character.transform.localPosition.z + 0.25f;

        var pelvisLean = pelvisMidLean + 0.15f * Mathf.Abs(distanceLoss) / 0.002f;

        pelvis.localRotation = Quaternion.Euler(Mathf.Clamp(pelvisLean, pelvisMidLean, pelvisHighLean), 0.0f, 0.0f) * Quaternion.Euler(90.0f, 90.0f, 0f);
        // Resetting the position here gives the bicycle sway below a zero starting point each
        // frame.
        pelvis.localPosition = Vector3.zero;

        if (bicycle)
        {
            // The chain wheel's facing angle, divided by 180 and made absolute, gives 0 to 1 and
            // back to 0 over one turn, so the pelvis sways once per pedal revolution.
            float pick = Mathf.Abs(Mathf.Atan2(chainWheel.forward.z, chainWheel.forward.y) * Mathf.Rad2Deg / 180f);
            pick = Mathf.SmoothStep(0, 1, pick);
            pelvis.localRotation = Quaternion.Slerp(pelvis.localRotation * Quaternion.Euler(jiggleAngle / 2 * Vector3.forward),
                                                    pelvis.localRotation * Quaternion.Euler(-jiggleAngle / 2 * Vector3.forward), pick);


            // Maps pick 0 to -jiggleDistance and pick 1 to +jiggleDistance.
            pelvis.localPosition = new Vector3(pick * jiggleDistance * 2 - jiggleDistance, pelvis.localPosition.y, pelvis.localPosition.z);
        }
    }

    private void Update()
    {
        EngineSound();

        DebugValues();

        SkidMarks();

        // The bicycle animation, sound and skid work all run before the dead check, so they keep
        // going while dead.
        if (bicycle)
        {
            if (AccelValue() > 0)
            {
                // While accelerating, the value follows the wheel spin directly. Otherwise it
                // eases toward the spin scaled by the input size (1/3 when braking, 0 with no
                // input), so the pedals slow down when coasting.
                bicycleAcceleration = (rearWheel.angularVelocity.x / rearWheel.maxAngularVelocity);
            }
            else
            {
                bicycleAcceleration = Mathf.Lerp(bicycleAcceleration, (rearWheel.angularVelocity.x / rearWheel.maxAngularVelocity) * Mathf.Abs(AccelValue()), Time.deltaTime * 5f);
            }
            chainWheel.Rotate(Vector3.right * bicycleAcceleration * 1000 * Time.deltaTime);

            // Copying the frame's rotation each frame keeps the pedals from turning with the chain
            // wheel they are parented to.
            pedals[0].rotation = this.bikeFrame.rotation;
            pedals[1].rotation = this.bikeFrame.rotation;
        }

        if (InGameController.Instance.dead)
            return;

        Control();
    }

    public void DebugValues()
    {
        if (debugVelocity == null)
            return;

        debugVelocity.text = "Velocity: " + currentSpeed;
    }

    /// <summary>
    /// For the motor, the sound value is half the torque ratio plus half a speed ratio. On the
    /// ground that speed ratio is absSpeed / maxSpeed, and in the air it is the signed wheel spin.
    /// For example, soundTroque 25 of 50 at speed 15 of 30 gives 0.5 before smoothing.
    /// </summary>
    void EngineSound()
    {
        if (!bicycle)
        {
            float troqueValue = 0;
            if (wheelBackInfo.onTheGround)
            {
                soundTroque = Mathf.Lerp(soundTroque, maxTorque * AccelValue(), Time.deltaTime);
                troqueValue = (soundTroque / maxTorque + (absSpeed / maxSpeed)) / 2;
            }
            else
            {
                soundTroque = Mathf.Lerp(soundTroque, maxTorque * AccelValue(), Time.deltaTime * 3);
                float wheelSpeed = rearWheel.angularVelocity.magnitude * Mathf.Sign(rearWheel.angularVelocity.x) / maxAngularVelocity;
                troqueValue = (soundTroque / maxTorque + wheelSpeed) / 2;
            }
            engineSound.RPMvalue = Mathf.Clamp01(Mathf.Lerp(engineSound.RPMvalue, troqueValue, Time.deltaTime * 5f));
        }
        else
        {
            // The bicycle passes the raw spin ratio through without smoothing or clamping.
            engineSound.RPMvalue = (rearWheel.angularVelocity.x / rearWheel.maxAngularVelocity);
            engineSound.acceleration = bicycleAcceleration;
        }
    }

    void FixedUpdate()
    {
        // Each body gets a force equal to minus its momentum. This runs before the dead check, so
        // the speed limit also acts on a ragdoll.
        if (bikeFrame.velocity.magnitude > generalSpeedLimit)
        {
            character.AddForce(-character.velocity * character.mass);
            bikeFrame.AddForce(-bikeFrame.velocity * bikeFrame.mass);
            rearWheel.AddForce(-rearWheel.velocity * rearWheel.mass);
            frontWheel.AddForce(-frontWheel.velocity * frontWheel.mass);
            frontFork.AddForce(-frontFork.velocity * frontFork.mass);
            rearFork.AddForce(-rearFork.velocity * rearFork.mass);
        }

        currentSpeed = wheelBackInfo.wheelDir.transform.InverseTransformDirection(rearWheel.velocity).z;
        absSpeed = Mathf.Abs(currentSpeed);

        if (InGameController.Instance.dead)
            return;

        wheelBackInfo.coll.material.dynamicFriction = rearWheelStartFriction + frictionCurve.Evaluate(absSpeed / maxSpeed);

        // AccelValue refreshes speedCheck and isBreaking here, before the drive logic below reads
        // them.
        acceleration = AccelValue();
        float leanDirection = LeanValue();

        if (wheelBackInfo.onTheGround)
        {
            // For example, at torque 0, maxTorque 50 and full throttle, the default curve gives 1,
            // so torque moves fixedDeltaTime * 0.2 of the way toward 50 this step. In the air,
            // torque decays toward zero instead.
            float torqueValue = torqueCurve.Evaluate(torque / maxTorque);
            torque = Mathf.Lerp(torque, maxTorque * acceleration, Time.fixedDeltaTime * torqueValue * torqueFactor);
        }
        else
        {
            torque = Mathf.Lerp(torque, 0, Time.fixedDeltaTime);
        }

        if ((acceleration != 0 && wheelBackInfo.onTheGround) || (acceleration != 0 && wheelFrontInfo.onTheGround))
        {
            // Leftover forward torque is dropped when brake input arrives.
            if (torque > 0 && acceleration < 0)
            {
                torque = 0;
            }
            // When braking, the velocity of each grounded wheel is cut, the front wheel only when
            // it alone is grounded and the rider leans forward, and then both wheel spins are
            // zeroed, which locks the wheels.
            if (isBreaking)
            {
                if (wheelBackInfo.onTheGround)
                {
                    if (absSpeed > maxSpeed)
                    {
                        // VelocityChange removes a fraction of velocity each step. At 15 of a
                        // maxSpeed of 30 this is (1 - 0.5) / 3, about 17%. Above maxSpeed the
                        // divisor switches to generalSpeedLimit, and the factor is kept from going
                        // below zero past that limit.
                        rearWheel.AddForce(-rearWheel.velocity * Mathf.Clamp01(1 - (absSpeed / generalSpeedLimit)) / 3, ForceMode.VelocityChange);
                    }
                    else
                    {
                        // The cut shrinks as speed nears maxSpeed: near standstill it removes a
                        // third of the velocity, and at 24 of 30 it removes about 6.7 percent.
                        rearWheel.AddForce(-rearWheel.velocity * (1 - (absSpeed / maxSpeed)) / 3, ForceMode.VelocityChange);
                    }
                }
                if (wheelFrontInfo.onTheGround)
                {
                    if (!wheelBackInfo.onTheGround)
                    {
                        if (leanDirection == -1f)
                        {
                            if (absSpeed > maxSpeed)
                            {
                                frontWheel.AddForce(-frontWheel.velocity * Mathf.Clamp01(1 - (absSpeed / generalSpeedLimit)) / 3, ForceMode.VelocityChange);
                            }
                            else
                            {
                                frontWheel.AddForce(-frontWheel.velocity * (1 - (absSpeed / maxSpeed)) / 3, ForceMode.VelocityChange);
                            }
                        }
                    }
                    else
                    {
                        // With both wheels down, acceleration is -1/3 here, so the front wheel is
                        // pushed backward along its direction with a third of maxTorque.
                        frontWheel.AddForce(wheelFrontInfo.wheelDirection * acceleration * maxTorque);
                    }
                }
                rearWheel.angularVelocity = Vector3.zero;
                frontWheel.angularVelocity = Vector3.zero;
            }
            else
            {
                // With the defaults, forward drive stops at a frame speed of 30, and reverse from
                // brake input stops at 6.
                if (bikeFrame.velocity.magnitude < speedCheck)
                {
                    // The torque is applied in world space: -Vector3.left is world +x.
                    rearWheel.AddTorque(-Vector3.left * torque);
                    if (wheelBackInfo.onTheGround)
                    {
                        if (acceleration > 0f)
                        {
                            // The push is the torque clamped to between force / 3 and force. With
                            // force 30, a torque of 5 pushes with 10 and a torque of 50 pushes
                            // with 30.
                            float forceValue = Mathf.Clamp(Mathf.Abs(torque), force/3, force);
                            rearWheel.AddForce(wheelBackInfo.wheelDirection * forceValue * acceleration);
                        }
                        else if (acceleration < 0f)
                        {
                            // Reverse drive scales by wheel spin instead of torque, with the same
                            // clamp, multiplied by -1/3.
                            float forceValue = Mathf.Clamp(rearWheel.angularVelocity.magnitude, force/3, force);
                            rearWheel.AddForce(wheelBackInfo.wheelDirection * forceValue * acceleration);
                        }
                    }
                }
            }
        }
        else
        {
            // With no wheel on the ground, input only spins the rear wheel with the full
            // maxTorque.
            if (acceleration != 0)
            {
                rearWheel.AddTorque(-Vector3.left * maxTorque * acceleration);
            }
        }

        if (leanDirection != 0)
        {
            // In the air, the lean tips the whole frame using the maxLeanAir offset and tilts the
            // rider 20 degrees. On the ground, it tips only the rider using the lean from Control
            // and tilts the rider 10 degrees.
            if (!wheelBackInfo.onTheGround && !wheelFrontInfo.onTheGround)
            {
                ApplyLeanForce(bikeFrame, leanDirection * maxLeanAir);
                characterJoint.targetRotation = Quaternion.Euler(new Vector3(leanDirection * 20, 0, 0));
            }
            else
            {
                ApplyLeanForce(character, leanDirection * lean);
                characterJoint.targetRotation = Quaternion.Euler(new Vector3(leanDirection * 10, 0, 0));
            }
        }
    }

    /// <summary>
    /// Runs smoke, skid marks and skid volume for two cases. Braking on the ground scales with the
    /// speed ratio. A wheelspin, meaning x spin above 3 while forward speed is under 0.5, scales
    /// with the spin ratio. Anything else turns the smoke off and sets the volume to 0.
    /// </summary>
    void SkidMarks()
    {
        float volume = 0;

        if (wheelBackInfo.onTheGround && isBreaking)
        {
            if (smokeParticles.GetEmission() == false)
            {
                smokeParticles.SetEmission(true);
            }
            float breakValue = Mathf.Clamp01(absSpeed / maxSpeed);
            smokeParticles.SetEmissionRate(smokeEmission * breakValue);
            smokeParticles.startSize = smokeSize * breakValue;

            if (showSkidmarks)
            {
                // The mark intensity passed here is 0.1 below the smoke scale.
                Skidmarks.Instance.AddSkidMark(wheelBackInfo.groundTransform, wheelBackInfo.groundContact, wheelBackInfo.groundNormal, wheelBackInfo.wheelDirection, breakValue - .1f);
            }
            volume = breakValue;
        }
        else if (wheelBackInfo.onTheGround && rearWheel.angularVelocity.x > 3 && currentSpeed < .5f)
        {
            if (smokeParticles.GetEmission() == false)
            {
                smokeParticles.SetEmission(true);
            }
            float breakValue = Mathf.Clamp01((rearWheel.angularVelocity / rearWheel.maxAngularVelocity).magnitude);
            smokeParticles.SetEmissionRate(smokeEmission * breakValue);
            smokeParticles.startSize = smokeSize * breakValue;

            volume = breakValue;
        }
        else
        {
            volume = 0;
            if (smokeParticles.GetEmission())
            {
                smokeParticles.SetEmission(false);
            }
        }
        // The sound manager is called only when the volume changes between frames.
        if(volume != skidVolume)
        {
            skidVolume = volume;
            SoundManager.Instance.VolumeSfx("Skid", skidVolume);
        }
    }

    /// <summary>
    /// Shrinks the wheel spheres and enables the mesh colliders for ragdoll mode; UnDead restores
    /// the radii saved in Start.
    /// </summary>
    public void Dead()
    {
        isBreaking = false;
        frontWheelCollider.radius = .1f;
        rearWheelCollider.radius = .1f;
        frontWheelMeshCollider.enabled = true;
        rearWheelMeshCollider.enabled = true;
    }

    public void UnDead()
    {
        frontWheelCollider.radius = frontWheelRadius;
        rearWheelCollider.radius = rearWheelRadius;
        frontWheelMeshCollider.enabled = false;
        rearWheelMeshCollider.enabled = false;
    }

    /// <summary>
    /// Every listener added here is removed under the same name in OnDisable.
    /// </summary>
    void OnEnable()
    {
        if (!this.enabled)
        {
            return;
        }
        EventManager.StartListening("RebuildLevel", Reset);
        EventManager.StartListening("Boost", InstantBoost);
        EventManager.StartListening("ToggleGravity", Freeze);
        EventManager.StartListening("ToRagdoll", Dead);
        EventManager.StartListening("FromRagdoll", UnDead);
        EventManager.StartListening("Retry", Retry);
    }

    void OnDisable()
    {
        EventManager.StopListening("RebuildLevel", Reset);
		EventManager.StopListening("Boost", InstantBoost);
		EventManager.StopListening("ToggleGravity", Freeze);
        EventManager.StopListening("ToRagdoll", Dead);
        EventManager.StopListening("FromRagdoll", UnDead);
        EventManager.StopListening("Retry", Retry);
    }

    /// <summary>
    /// A timed boost already running takes over the held boost, so no second coroutine starts.
    /// </summary>
    public void EnableBoost()
    {
        // A held boost starts only while boostLevel is above 0. If timed boost is running, only
        // the flag is set, and the running loop spends level before it spends time.
        if (!isBoostActive && boostLevel > 0)
        {
            isBoostActive = true;
            if (totalBoostTime <= 0)
            {
                boostCoroutine = Boost();
                StartCoroutine(boostCoroutine);
            }
        }
    }

    public void DisableBoost()
    {
        // The flag is cleared only after some boost has been started; the running loop then ends
        // unless timed boost remains.
        if (boostCoroutine != null)
        {
            isBoostActive = false;
        }
    }

    /// <summary>
    /// A boost already running, held or timed, takes the added time, so no second coroutine starts.
    /// </summary>
    public void InstantBoost()
    {
        // The running state is read before the time is added, since the added time alone would
        // make it look as if a boost were already running.
        bool boosting = isBoostActive || totalBoostTime > 0;
        totalBoostTime += boostTime;
        if (!boosting)
        {
            boostCoroutine = Boost();
            StartCoroutine(boostCoroutine);
        }
    }

    /// <summary>
    /// Clears the drive torque, boost state and effects. boostLevel is left as it is; Retry sets it
    /// to zero.
    /// </summary>
    public void Reset()
    {
        soundTroque = 0;
        engineSound.RPMvalue = 0;
        characterJoint.targetRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        torque = 0;
        isBoostActive = false;
        totalBoostTime = 0;
        if (boostCoroutine != null)
        {
            StopCoroutine(boostCoroutine);
        }
        boostParticles.Stop();
        boostParticles.Clear();
        smokeParticles.Clear();
        SoundManager.Instance.StopSfx("Boost");
    }

    public void Retry()
    {
        boostLevel = 0;
    }

    public void Freeze()
    {
        // Freezing stops the coroutine but keeps totalBoostTime and isBoostActive, so unfreezing
        // starts a new Boost that carries on with the remaining amounts.
        if(InGameController.Instance.gameState == InGameController.GameState.Game)
        {
            if (InGameController.Instance.freezed)
            {
                if (boostCoroutine != null)
                {
                    SoundManager.Instance.StopSfx("Boost");
                    StopCoroutine(boostCoroutine);
                }
                if(boostParticles != null)
                {
                    boostParticles.Pause();
                }
            }
            else if (isBoostActive || totalBoostTime > 0)
            {
                boostCoroutine = Boost();
                StartCoroutine(boostCoroutine);
            }
            else
            {
                if(boostParticles != null)
                {
                    // Play resumes particles paused by a freeze, and Stop then ends emission so
                    // the existing particles finish.
                    boostParticles.Play();
                    boostParticles.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Runs once per physics step while timed boost remains, or while boost is held and level is
    /// left. Timed boost only counts down while the held boost is not spending level.
    /// </summary>
    IEnumerator Boost()
    {
        boostParticles.Play();
        SoundManager.Instance.PlaySfxAtPosition("Boost", Vector3.zero, bikeFrame.transform, true, 1f, true, 0, 1f, false, 1f);
        // The loop keeps pushing while timed boost remains or while held boost has level left,
        // checking again after each physics step.
        while (totalBoostTime > 0 || (isBoostActive && boostLevel > 0))
        {
            // The push is applied slightly above the frame's position along its up axis.
            bikeFrame.AddForceAtPosition(bikeFrame.transform.forward * boostPower, bikeFrame.position + bikeFrame.transform.up * .1f);
            if (isBoostActive && boostLevel > 0)
            {
                boostLevel -= Time.fixedDeltaTime;
            }
            else if(totalBoostTime > 0)
            {
                totalBoostTime -= Time.fixedDeltaTime;
            }
            // Forces full RPM each step, overriding the smoothing in EngineSound while the boost
            // runs.
            engineSound.RPMvalue = 1;
            yield return new WaitForFixedUpdate();
        }
        // On exit, the timed boost, the held flag, the sound and the particles are all cleared,
        // even if the loop ended only because boostLevel ran out.
        totalBoostTime = 0;
        SoundManager.Instance.StopSfx("Boost");
        isBoostActive = false;
        boostParticles.Stop();
    }
}
