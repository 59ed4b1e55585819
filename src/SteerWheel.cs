/*
 * Copies the front fork's rotation onto this transform each physics step.
 */
using UnityEngine;

public class SteerWheel : MonoBehaviour {

	public Transform frontFork;

	void FixedUpdate () {
		transform.rotation = frontFork.rotation;
	}
}
