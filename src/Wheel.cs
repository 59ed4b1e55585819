/*
 * Tracks whether a wheel touches anything and, for the back wheel, the first contact's normal,
 * point and ground, plus a travel direction shown by a child "WheelDir" object. Awake stores the
 * instance in the static Front or Back slot by its front flag. Each physics step can pin the
 * rigidbody to posFix plus posOffset and copies its rotation onto visualWheel.
 */
using UnityEngine;

public class Wheel : MonoBehaviour {

	public static Wheel Back;
	public static Wheel Front;

	public bool front;

	public bool onTheGround = false;

	[HideInInspector]
	public Vector3 groundNormal;
	[HideInInspector]
	public Vector3 groundContact;
	public Vector3 wheelDirection;
	[HideInInspector]
	public Transform groundTransform;

	public Transform posFix;
	public Vector3 posOffset;
	public Transform visualWheel;

	[HideInInspector]
	public Collider coll;
		
	private Rigidbody rigid;

	public GameObject wheelDir;

	private bool isFixPos = true;

	void Awake() {
		
		// Only the back wheel creates wheelDir, which OnCollisionStay rotates.
		if (front) {
			Front = this;
		} else {
			Back = this;

			wheelDir = new GameObject();
			wheelDir.name = "WheelDir";
			wheelDir.transform.SetParent(transform);
			wheelDir.transform.localPosition = Vector3.zero;

		}
		rigid = GetComponent< Rigidbody >();
		coll = GetComponent< Collider >();

	}

	void FixedUpdate() {

		if (posFix != null && isFixPos) {
			rigid.position = posFix.position + posOffset;
		}

		if (visualWheel != null) {
			visualWheel.rotation = rigid.rotation;
		}
	}

	void OnCollisionStay(Collision collisionInfo) {

		onTheGround = true;

		if (!front) {

			ContactPoint contact = collisionInfo.contacts[0];
			// Only the first contact is used; the normal crossed with -X lies in the Y-Z plane, so
			// on flat ground with an upward normal it is +Z.
			wheelDirection = Vector3.Cross(contact.normal, -Vector3.right);
			
			// A normal parallel to X gives a zero vector, which LookRotation cannot use.
			if (wheelDirection != Vector3.zero) {
				wheelDir.transform.rotation = Quaternion.LookRotation(wheelDirection);
			}
			
			groundNormal = contact.normal;
			groundContact = contact.point;			
			groundTransform = contact.otherCollider.transform;
		}



	}

	/// <summary>
	/// Any contact ending sets this false, even while other contacts remain.
	/// </summary>
	void OnCollisionExit() {
		onTheGround = false;
	}

	void OnEnable() {

		if (!this.enabled)
		{
			return;
		}

		// A level rebuild clears onTheGround until the next contact.
		EventManager.StartListening("RebuildLevel", ResetWheel);

	}

	void OnDisable() {

		EventManager.StopListening("RebuildLevel", ResetWheel);

	}

	void ResetWheel() {

		onTheGround = false;

	}

	void EnableFixPos() {

	}

	void DisableFixPos() {

	}


}
