/*
 * Drives a character's head joint and IK animator flags from the shared game controller's state.
 * While the player is alive, Update eases the head joint's spin toward a value taken from the bike
 * motor's torque, and LateUpdate pins the head to its starting local position. Once dead, the head
 * is turned to face along the pelvis velocity, and the animator's "isMoving" and "ObstacleAhead"
 * flags follow sphere tests around the pelvis. The "ToRagdoll" and "ToggleGravity" events restore
 * or stiffen the head joint's drives, using values cached in Awake.
 */
using UnityEngine;

public class CharacterPhysicController : MonoBehaviour
{

    public Animator animatorIK;
    public Transform head;
    Rigidbody headRBody;
    ConfigurableJoint headJoint;
    Vector3 headStartPosition;
    Quaternion headStartRotation;
    public Transform pelvis;
    Rigidbody pelvisRBody;

    public LayerMask hitLayerMask;
    JointDrive xDrive;
    JointDrive yzDrive;

    public float collisionCheckDistance = 1f;
    public float collisionCheckRadius = 1f;

    void Awake () {
        headRBody = head.GetComponent<Rigidbody>();
        headJoint = head.GetComponent<ConfigurableJoint>();
        headStartPosition = head.localPosition;
        headStartRotation = head.localRotation;
        pelvisRBody = pelvis.GetComponent<Rigidbody>();
        // The original drives are kept so that ResetHead can restore them after SetHead replaces
        // them.
        xDrive = headJoint.angularXDrive;
        yzDrive = headJoint.angularYZDrive;
    }
    void LateUpdate()
    {
        if (!InGameController.Instance.dead)
        {
            // This runs after Update, so any positional drift of the head is undone and only its
            // rotation changes while alive.
            head.localPosition = headStartPosition;
        }
    }
    void Update () {
 
        if (!InGameController.Instance.dead)
        {
            // Only negative torque counts, clamped to [-1, 0]. For example, torque -0.5 gives a
            // target of -5 and a lerp factor of fixedDeltaTime * 1.5, while any positive torque
            // eases toward 0 at twice fixedDeltaTime.
            float torque = Mathf.Clamp(InGameController.Instance.bikeMotor.torque, -1, 0);
            float newY = Mathf.Lerp(headJoint.targetAngularVelocity.y, (torque * 10), Time.fixedDeltaTime * (2 + torque));
            headJoint.targetAngularVelocity = new Vector3(0, (newY), 0);

        }
        else
        {
            // Below 1 unit per second the body counts as at rest, which also keeps LookRotation
            // from getting a near-zero vector.
            if (pelvisRBody.velocity.magnitude > 1)
            {
                Quaternion targetRotation = Quaternion.LookRotation(pelvisRBody.velocity);
                targetRotation *= Quaternion.Euler(0, 0, -90);

                if (head.parent)
                    targetRotation = Quaternion.Inverse(head.parent.rotation) * targetRotation;

                if (headRBody.IsSleeping())
                {
                    // The joint target is only acted on once the body is woken.
                    headRBody.WakeUp();
                }


                headJoint.SetTargetRotationLocal(targetRotation, headStartRotation);


                if (!animatorIK.GetBool("isMoving"))
                {
                    animatorIK.SetBool("isMoving", true);
                }


                // If the sweep misses, CheckSphere still catches colliders that overlap the pelvis
                // sphere, because SphereCast ignores colliders it starts inside.
                if (Physics.SphereCast(pelvis.position, collisionCheckRadius, pelvisRBody.velocity.normalized, out RaycastHit hit, collisionCheckDistance, hitLayerMask))
                {
                    Debug.DrawLine(pelvis.position, hit.point);
                    if (!animatorIK.GetBool("ObstacleAhead"))
                    {
                        animatorIK.SetBool("ObstacleAhead", true);
                    }

                }
                else if (Physics.CheckSphere(pelvis.position, collisionCheckRadius, hitLayerMask))
                {
                    if (!animatorIK.GetBool("ObstacleAhead"))
                    {
                        animatorIK.SetBool("ObstacleAhead", true);
                    }
                }
                else
                {
                    if (animatorIK.GetBool("ObstacleAhead"))
                    {
                        animatorIK.SetBool("ObstacleAhead", false);

                    }
                }
            }
            else
            {
                // When the pelvis is nearly still, both animator flags are cleared.
                if (animatorIK.GetBool("isMoving"))
                {
                    animatorIK.SetBool("isMoving", false);

                }
                if (animatorIK.GetBool("ObstacleAhead"))
                {
                    animatorIK.SetBool("ObstacleAhead", false);

                }
            }
        }
        

    }
    private void OnEnable()
    {
        if (!enabled) return;
        EventManager.StartListening("ToRagdoll", ResetHead);
        EventManager.StartListening("ToggleGravity", SetHead);
    }
    private void OnDisable()
    {
        EventManager.StopListening("ToRagdoll", ResetHead);
        EventManager.StopListening("ToggleGravity",SetHead);

    }
    void ResetHead()
    {
        // Clears the spin set by Update and puts back the drives cached in Awake.
        headJoint.targetAngularVelocity = new Vector3(0f, 0, 0);
        headJoint.angularXDrive = xDrive;
        headJoint.angularYZDrive = yzDrive;
    }
    void SetHead()
    {
        if (!InGameController.Instance.dead)
        {
            // Aims the head at its start rotation and raises both springs to 100. The X damper and
            // both maximum forces are kept, and the YZ damper is set to 10.
            headJoint.SetTargetRotationLocal(headStartRotation, headStartRotation);
            headJoint.angularXDrive = ChangeJointDrive(100, headJoint.angularXDrive.positionDamper, headJoint.angularXDrive.maximumForce);
            headJoint.angularYZDrive = ChangeJointDrive(100, 10, headJoint.angularYZDrive.maximumForce);
        }
    }
    JointDrive ChangeJointDrive(float spring, float damper, float force)
    {
        // Any JointDrive field not set here keeps its default value.
        JointDrive drive = new JointDrive();
        drive.positionSpring = spring;
        drive.positionDamper = damper;
        drive.maximumForce = force;

        return drive;
    }

    public void SetLegsUp(float weight)
    {
        // Layers 1 to 4 of the IK animator hold the legs-up, legs-down, arms-up and arms-down
        // poses, and the weight is passed straight through.
        animatorIK.SetLayerWeight(1, weight);

    }
    public void SetLegsDown(float weight)
    {
        animatorIK.SetLayerWeight(2, weight);

    }
    public void SetArmsUp(float weight)
    {
        animatorIK.SetLayerWeight(3, weight);

    }
    public void SetArmsDown(float weight)
    {
        animatorIK.SetLayerWeight(4, weight);

    }
}
