/*
 * Pins a rigidbody's chosen position axes to where it stood at Start and strips chosen rotation
 * axes on each physics step, and separately turns the rotateChildren about Y in 90-degree steps.
 * FixedUpdate does the pinning, while RotateY, SetYRotation and the SmoothRotateY coroutine share
 * addRotation and lastYAngle to drive the children's turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Freezes the GameObject's transform axes
/// Useful for preventing the Player from doing any stunt
/// </summary>
public class FreezeConstraints : MonoBehaviour {
    // Position freeze    
    public bool xPosition = true;
    public bool yPosition;
    public bool zPosition;
    private Vector3 startPos;

    // Rotation    
    public bool xRotation;
    public bool yRotation;
    public bool zRotation;
    public Transform[] rotateChildren;
    private Rigidbody rigid;
    private IEnumerator rotateYCoroutine;

    private Quaternion deltaRotation;
    public Vector3 addRotation;
    private float lastYAngle;

    private void Start() {
        startPos = transform.position;
        rigid = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Sets the specified transform axes position back to it's Start position
    /// and clears the specified rotation axes
    /// </summary>
    private void FixedUpdate() {
        // Skips the step when the body sleeps or both speeds are below 0.01, leaving a resting
        // body's pose unwritten.
        if (rigid.IsSleeping() || (rigid.velocity.magnitude < 0.01f && rigid.angularVelocity.magnitude < 0.01f))
            return;

        if (xPosition) {
            rigid.position = new Vector3(startPos.x, rigid.position.y, rigid.position.z);
        }

        if (yPosition) {
            rigid.position = new Vector3(rigid.position.x, startPos.y, rigid.position.z);        
        }
        
        if (zPosition) {
            rigid.position = new Vector3(rigid.position.x, rigid.position.y, startPos.z);
        }        

        // Axes are stripped in order x, y, z, each on the previous result; x zeroes the
        // quaternion's x component directly, while y and z rebuild it from Euler angles with that
        // angle set to 0.
        deltaRotation = rigid.rotation;
        if (xRotation) {
            deltaRotation = new Quaternion(0, deltaRotation.y, deltaRotation.z, deltaRotation.w);            
        }

        if (yRotation) {
            deltaRotation = Quaternion.Euler(deltaRotation.eulerAngles.x, 0, deltaRotation.eulerAngles.z);            
        }

        if (zRotation) {
            deltaRotation = Quaternion.Euler(deltaRotation.eulerAngles.x, deltaRotation.eulerAngles.y, 0);            
        }

        rigid.rotation = deltaRotation;
    }

    public void SetYRotation(float angle) {
        addRotation = new Vector3(addRotation.x, angle, addRotation.z);

        foreach (Transform child in rotateChildren) {
            child.localRotation = Quaternion.Euler(addRotation);
        }
    }

    public float RotateY() {
        // A turn still in progress is cut short and the children snapped to its target, so each
        // call starts from a whole step.
        if (rotateYCoroutine != null) {
            StopCoroutine(rotateYCoroutine);
            addRotation = new Vector3(addRotation.x, lastYAngle, addRotation.z);
            
            foreach (Transform child in rotateChildren) {
                child.rotation = Quaternion.Euler(addRotation);
            }

        }

		if (addRotation.y >= 360) {
            addRotation.y = 0;
        }

        // Example: with y at 270 the target and returned value is 360; the next call snaps to 360,
        // wraps it to 0 and targets 90.
        lastYAngle = addRotation.y + 90;
        rotateYCoroutine = SmoothRotateY(0.5f);
        StartCoroutine(rotateYCoroutine);


        return lastYAngle;
    }

    private IEnumerator SmoothRotateY(float rotTime) {
		float StartTime = Time.time;
		float EndTime = StartTime + rotTime;
        Vector3 target = new Vector3(addRotation.x, lastYAngle, addRotation.z);
        while (Time.time < EndTime) {
	        float timeProgressed = (Time.time - StartTime) / (rotTime);
            // Slerps from the current value, not the start, by the elapsed fraction, so the turn
            // eases out and may stop just short of target when the loop exits.
            addRotation = Vector3.Slerp(addRotation, target, timeProgressed);

            foreach (Transform child in rotateChildren) {
                child.localRotation = Quaternion.Euler(addRotation);
            }
            
            yield return null; 
        }

		if (addRotation.y >= 360) {
            addRotation.y = 0;
        }
    }
}
