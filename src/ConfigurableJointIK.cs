/*
 * Solves a two-bone chain (root, mid, end) toward a target, with an elbow target as pole. It then
 * either writes the rotations straight to the bones or gives them to the bones' ConfigurableJoints
 * as target rotations, with speed-scaled springs. Start caches the joints, rigidbodies, drive
 * structs and original spring values, then disables the component, so it runs only once something
 * enables it. OnEnable frees the joints' angular motion and OnDisable limits it again. Each frame
 * Update calls IK, which leaves its results in rootRotation and midRotation for Update to apply,
 * and ReleaseBone lets one bone go limp and stops Update driving it.
 */
using UnityEngine;

public class ConfigurableJointIK : MonoBehaviour {
	public Transform 		root;
	public Transform 		mid;
	public Transform 		end;
	/// <summary>
	/// Results of IK, applied by Update; rootRotation is relative to the root's parent when there
	/// is one.
	/// </summary>
	Quaternion 				rootRotation;
	Quaternion 				midRotation;
	ConfigurableJoint		rootJoint;
	ConfigurableJoint		midJoint;
	Rigidbody				rootRBody;
	Rigidbody				midRBody;
	/// <summary>
	/// Local rotations taken at Start, passed to SetTargetRotationLocal as each joint's reference
	/// pose.
	/// </summary>
	Quaternion 				rootStartRotation;
	Quaternion 				midStartRotation;

	public Transform 			elbowTarget;
	public Transform 			target;

	public bool 				animatePhysics;
	/// <summary>
	/// Maps a bone's speed divided by its original spring, clamped to 0..1, to a new spring value;
	/// the default gives 1 at rest and falls to 0 once the speed reaches the original spring.
	/// </summary>
	public AnimationCurve 		velocityCompensation = new AnimationCurve(new Keyframe(0f,1f), new Keyframe(1f,0f));

	/// <summary>
	/// True selects the arm constants in Start and armsControl in Update; false selects the leg
	/// ones.
	/// </summary>
	public bool 				armOrLeg;

    /// <summary>
    /// Set once in Start from armOrLeg: fixAngle offsets the mid angle, switchSide flips its sign,
    /// and twistFix.x rolls the root about its right axis.
    /// </summary>
    private float fixAngle;
    private Vector3 twistFix;
    private int switchSide;

    /// <summary>
    /// JointDrive is a struct, so these are working copies; Update and ReleaseBone change
    /// positionSpring here and take effect only by assigning the copy back to the joint.
    /// </summary>
    private JointDrive rootAngularXDrive;
    private JointDrive rootAngularYZDrive;
    private JointDrive midAngularXDrive;
    private JointDrive midAngularYZDrive;

    /// <summary>
    /// Original springs from Start; Update divides speeds by these, and they keep their values
    /// while the drives themselves are rewritten.
    /// </summary>
    private float rootAngularXSpring;
    private float rootAngularYZSpring;
    private float midAngularXSpring;
    private float midAngularYZSpring;

    /// <summary>
    /// Set by ReleaseBone; a released bone's drives are left alone, and once both are set Update
    /// returns at once.
    /// </summary>
    public bool releaseRoot;
    public bool releaseMid;

	void Start () {
		rootStartRotation = root.localRotation;
		midStartRotation = mid.localRotation;
		rootJoint = root.GetComponent<ConfigurableJoint>();
		midJoint = mid.GetComponent<ConfigurableJoint>();
		rootRBody = root.GetComponent<Rigidbody>();
		midRBody = mid.GetComponent<Rigidbody>();

		rootAngularXDrive = rootJoint.angularXDrive;
		rootAngularYZDrive = rootJoint.angularYZDrive;
		midAngularXDrive = midJoint.angularXDrive;
		midAngularYZDrive = midJoint.angularYZDrive;
		rootAngularXSpring = rootJoint.angularXDrive.positionSpring;
		rootAngularYZSpring = rootJoint.angularYZDrive.positionSpring;
		midAngularXSpring = midJoint.angularXDrive.positionSpring;
		midAngularYZSpring = midJoint.angularYZDrive.positionSpring;

        if (armOrLeg) {
            fixAngle = -90;
            twistFix = new Vector3(-90, 0, 0);
            switchSide = -1;

        }
        else {
            fixAngle = 90;
            twistFix = new Vector3(-270, 0, 0);
            switchSide = 1;
        }

        // OnEnable runs before Start, so the joints are first freed and then set back to Limited
        // by the OnDisable this line causes; the component stays idle until enabled from outside.
        enabled = false;
    }
    //--------------------------------------------------------------
    private void OnEnable() 
	{
        // OnEnable can run before Start has cached the joint, hence the lookup here and in
        // OnDisable.
        if (!rootJoint)
        {
            rootJoint = root.GetComponent<ConfigurableJoint>();
        }

        rootJoint.angularXMotion = ConfigurableJointMotion.Free;
        rootJoint.angularYMotion = ConfigurableJointMotion.Free;
        rootJoint.angularZMotion = ConfigurableJointMotion.Free;

        if (!midJoint)
        {
            midJoint = mid.GetComponent<ConfigurableJoint>();
        }

        midJoint.angularXMotion = ConfigurableJointMotion.Free;
        midJoint.angularYMotion = ConfigurableJointMotion.Free;
        midJoint.angularZMotion = ConfigurableJointMotion.Free;
    }
    //--------------------------------------------------------------
    private void OnDisable () 
	{
        if (!rootJoint)
        {
            rootJoint = root.GetComponent<ConfigurableJoint>();
        }

        rootJoint.angularXMotion = ConfigurableJointMotion.Limited;
        rootJoint.angularYMotion = ConfigurableJointMotion.Limited;
        rootJoint.angularZMotion = ConfigurableJointMotion.Limited;

        if (!midJoint)
        {
            midJoint = mid.GetComponent<ConfigurableJoint>();
        }

        midJoint.angularXMotion = ConfigurableJointMotion.Limited;
        midJoint.angularYMotion = ConfigurableJointMotion.Limited;
        midJoint.angularZMotion = ConfigurableJointMotion.Limited;
    }
    //--------------------------------------------------------------
    void Update () 
		{
		//for testing purposes
		if(releaseRoot && releaseMid)
			return;

		// IK only computes; the branches below decide whether the result goes to the transforms or
		// to the joints.
		IK();
		if(!animatePhysics)
		{
			root.localRotation = rootRotation;
			mid.localRotation = midRotation;
		}
		else
		{
			// Sleeping bodies are woken before each joint is given its new target rotation.
			if(rootRBody.IsSleeping())
				rootRBody.WakeUp();
            ConfigurableJointExtensions.SetTargetRotationLocal(rootJoint, rootRotation, rootStartRotation);
			if (midRBody.IsSleeping())
				midRBody.WakeUp();
			ConfigurableJointExtensions.SetTargetRotationLocal(midJoint, midRotation, midStartRotation);

            // velocity based adjustment for joint strength
            float animatedSpringX = velocityCompensation.Evaluate(Mathf.Clamp01(rootRBody.velocity.magnitude / rootAngularXSpring));
			// Each of these four springs is the curve evaluated at speed over that drive's
			// original spring; with the default curve, spring 10 and speed 5 give 0.5, a body at
			// rest gives 1, and speed 10 or more gives 0.
			float animatedSpringYZ = velocityCompensation.Evaluate(Mathf.Clamp01(rootRBody.velocity.magnitude / rootAngularYZSpring));
			float animatedMidSpringX = velocityCompensation.Evaluate(Mathf.Clamp01(midRBody.velocity.magnitude / midAngularXSpring));
			float animatedMidSpringYZ = velocityCompensation.Evaluate(Mathf.Clamp01(midRBody.velocity.magnitude / midAngularYZSpring));

            // The arm or leg control value from InGameController, times 5, is added on top, so
            // with the default curve the spring never falls below that amount.
            if (armOrLeg)
            {
                animatedSpringX += InGameController.Instance.armsControl * 5;
                animatedSpringYZ += InGameController.Instance.armsControl * 5;
                animatedMidSpringX += InGameController.Instance.armsControl * 5;
                animatedMidSpringYZ += InGameController.Instance.armsControl * 5;
            }
            else
            {
                animatedSpringX += InGameController.Instance.legsControl * 5;
                animatedSpringYZ += InGameController.Instance.legsControl * 5;
                animatedMidSpringX += InGameController.Instance.legsControl * 5;
                animatedMidSpringYZ += InGameController.Instance.legsControl * 5;
            }

            // Only bones that are not released get their springs rewritten.
            if (!releaseRoot)
            {
                rootAngularXDrive.positionSpring = animatedSpringX;
                rootAngularYZDrive.positionSpring = animatedSpringYZ;
                rootJoint.angularXDrive = rootAngularXDrive;
                rootJoint.angularYZDrive = rootAngularYZDrive;
            }
            if (!releaseMid)
            {
                midAngularXDrive.positionSpring = animatedMidSpringX;
                midAngularYZDrive.positionSpring = animatedMidSpringYZ;
                midJoint.angularXDrive = midAngularXDrive;
                midJoint.angularYZDrive = midAngularYZDrive;
            }
		}
	}
	//--------------------------------------------------------------
    void IK () 
		{
		// length1 and length2 are the current bone lengths from world positions, and length3 is
		// the distance from the root to the target.
		float 		length1 =  Vector3.Distance(root.position, mid.position);
		float 		length2 =  Vector3.Distance(mid.position, end.position);
		float 		length3 =  Vector3.Distance(target.position, root.position);
		Quaternion 	root2pole = Quaternion.identity;
		Quaternion 	pole2target = Quaternion.identity;

		// Looks from the root toward the target, with up toward the elbow target, which fixes the
		// plane the chain bends in.
		pole2target.SetLookRotation(target.position - root.position, elbowTarget.position - root.position);

		// If too close - fix mid repeat axis
		if(Mathf.Abs(length1-length2) > length3)
		{
			// Target nearer than the length difference of the bones: the mid bone gets 180 degrees
			// of local Y, keeping its current X and Z.
			Vector3 fixedLocalEulerAngles = new Vector3(mid.localEulerAngles.x,180,mid.localEulerAngles.z);
			this.midRotation = Quaternion.Euler(fixedLocalEulerAngles);
			root2pole.eulerAngles = new Vector3(0, -270, 0);
		}
		// If too far - fix mid repeat axis
		else if(Mathf.Abs(length1+length2) < length3)
		{
			// Target beyond both bone lengths together: the mid bone gets 0 degrees of local Y,
			// keeping X and Z.
			Vector3 fixedLocalEulerAngles = new Vector3(mid.localEulerAngles.x,0,mid.localEulerAngles.z);
			this.midRotation = Quaternion.Euler(fixedLocalEulerAngles);
			root2pole.eulerAngles = new Vector3(0, -270, 0);
		}
		else
		{
            // Reached only when length3 lies between the bones' length difference and their sum,
            // which keeps the law-of-cosines ratio within -1..1 for Asin. Asin of it is 90 degrees
            // minus the angle between the bones. With all lengths 1 the ratio is 0.5 and Asin
            // gives 30, so a leg gets 30+90=120 about Y and an arm gets -30-90=-120.
            Quaternion q = Quaternion.AngleAxis(switchSide * (Mathf.Asin((length1 * length1 + length2 * length2 - length3 * length3) / (2 * length1 * length2))) * Mathf.Rad2Deg + fixAngle, Vector3.up);
            this.midRotation = q;
            // Same ratio for the angle at the root between the bone and the target line, minus 90;
            // with all lengths 1 that is 30-90=-60 about Z.
            root2pole.eulerAngles = new Vector3(0, -270, (Mathf.Asin((length3 * length3 + length1 * length1 - length2 * length2) / (2 * length3 * length1))) * Mathf.Rad2Deg - 90);
		}

		// The look rotation is composed with the in-plane root offset, then rolled by twistFix.x
		// (-90 arm, -270 leg) about its right axis.
		this.rootRotation = pole2target * root2pole;
		this.rootRotation *= Quaternion.AngleAxis(twistFix.x, Vector3.right);

		// Moves the world-space result into the parent's space, because it is applied as a local
		// rotation.
		if(this.root.parent)
			this.rootRotation = Quaternion.Inverse(this.root.parent.rotation) * this.rootRotation ;
	}
	//--------------------------------------------------------------
	public void ReleaseBone(bool rootOrMid)
	{
		// True releases the root bone, false the mid bone.
		if(rootOrMid)
		{
            // Limited motion, zero position spring and an identity target leave the bone hanging
            // within its joint limits, and the release flag keeps Update from restoring the
            // springs.
            rootJoint.angularXMotion = ConfigurableJointMotion.Limited;
            rootJoint.angularYMotion = ConfigurableJointMotion.Limited;
            rootJoint.angularZMotion = ConfigurableJointMotion.Limited;

            rootAngularXDrive.positionSpring = 0;
            rootAngularYZDrive.positionSpring = 0;
            rootJoint.angularXDrive = rootAngularXDrive;
            rootJoint.angularYZDrive = rootAngularYZDrive;
            rootJoint.targetRotation = Quaternion.identity;
            releaseRoot = true;
		}else
		{
            midJoint.angularXMotion = ConfigurableJointMotion.Limited;
            midJoint.angularYMotion = ConfigurableJointMotion.Limited;
            midJoint.angularZMotion = ConfigurableJointMotion.Limited;

            midAngularXDrive.positionSpring = 0;
            midAngularYZDrive.positionSpring = 0;
            midJoint.angularXDrive = midAngularXDrive;
            midJoint.angularYZDrive = midAngularYZDrive;
            midJoint.targetRotation = Quaternion.identity;
            releaseMid = true;
		}
	}
    //--------------------------------------------------------------
}
