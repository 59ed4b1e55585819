/*
 * Marks a body part with a joint as broken when a hard enough hit comes from another layer. A
 * break shows its bone mesh and slackens its joint's angular drives, and FixBone undoes both.
 * Awake saves the joint's limits and drives so FixBone can write them back, then fixes the bone
 * once so it starts hidden and whole. Each break is reported to
 * InGameController.Instance.breakableBones, which keeps the list it later fixes.
 */
using UnityEngine;

public class BreakableBone : MonoBehaviour {

	public MeshRenderer boneMesh;

	[HideInInspector]
	public bool broken = false;					//Has the bone been broken by a collision?

	public bool breakMuscles = true;

	private ConfigurableJoint joint;
	private SoftJointLimit lowAngularXLimit;
	private SoftJointLimit highAngularXLimit;
	private SoftJointLimit angularYLimit;
	private SoftJointLimit angularZLimit;
	private JointDrive angularXDrive;
	private JointDrive angularYZDrive;

	private Rigidbody rigid;

	void Awake() {

		joint = GetComponent<ConfigurableJoint>();

		// Values are saved only when breakMuscles is set, and FixBone and BreakBone check the same
		// condition, so unsaved defaults are never written to the joint.
		if (joint != null && breakMuscles) {
			lowAngularXLimit = joint.lowAngularXLimit;
			highAngularXLimit = joint.highAngularXLimit;
			angularYLimit = joint.angularYLimit;
			angularZLimit = joint.angularZLimit;
			angularXDrive = joint.angularXDrive;
			angularYZDrive = joint.angularYZDrive;
		}

		// Runs after the save, so the joint gets back the same settings it started with and
		// boneMesh is hidden.
		FixBone();

		rigid = GetComponent<Rigidbody>();
	}

	public void FixBone() {

		boneMesh.enabled = false;

		broken = false;

		if (joint != null && breakMuscles) {

			joint.lowAngularXLimit = lowAngularXLimit;
			joint.highAngularXLimit = highAngularXLimit;
			joint.angularYLimit = angularYLimit;
			joint.angularZLimit = angularZLimit;
			joint.angularXDrive = angularXDrive;
			joint.angularYZDrive = angularYZDrive;
		}
	}

	public void BreakBone() {

		boneMesh.enabled = true;

		broken = true;

		if (joint != null && breakMuscles) {

			// Copies of the saved drives are zeroed, so the stored originals stay intact for
			// FixBone.
			JointDrive tmpAngularXDrive = angularXDrive;
			JointDrive tmpAngularYZDrive = angularYZDrive;

			tmpAngularXDrive.positionSpring = 0;
			tmpAngularXDrive.positionDamper = 0;
			tmpAngularYZDrive.positionSpring = 0;
			tmpAngularYZDrive.positionDamper = 0;
			joint.angularXDrive = tmpAngularXDrive;
			joint.angularYZDrive = tmpAngularYZDrive;

			joint.angularXMotion = ConfigurableJointMotion.Limited;
			joint.angularYMotion = ConfigurableJointMotion.Limited;
			joint.angularZMotion = ConfigurableJointMotion.Limited;

		}

	}

	void OnCollisionEnter(Collision col) {

		// A broken bone ignores further hits until FixBone clears the flag, so the controller gets
		// one report per break.
		if (broken) {
			return;
		}

		if (col.gameObject.layer == gameObject.layer) {
			return;
		}

		float force = col.impulse.magnitude;
		// Dividing by mass clamped to 0..1 raises the force only for light bodies: impulse 2 at
		// mass 0.5 gives 4, above the default hitMin of 3, while any mass of 1 or more leaves it
		// unchanged.
		force /= Mathf.Clamp01(rigid.mass);

		if (force > InGameController.Instance.breakableBones.hitMin) {
			
			BreakBone();
			// The controller gets the relative speed, not the scaled impulse, and uses it for
			// sound volume.
			InGameController.Instance.breakableBones.BreakBone(col.relativeVelocity.magnitude, transform, this);
			
		}

	}

	public int RandomSign() {
		return Random.value < 0.5f ? 1 : -1;
	}



}
