/*
 * Turns the object about one chosen axis after Awake sets its start pose and axis vector, either
 * spinning without end or swinging back and forth around startRotation.
 */
using UnityEngine;

public class ObjectRotate : MonoBehaviour
{
	public enum Rotation
	{
		Global,
		Local
	}

	public enum Axis
	{
		X,
		Y,
		Z
	}

	public enum RotationType
	{
		Normal,
		PingPong
	}

	public Vector3 startRotation = new Vector3(-30f, 70f, 0f);

	public float rotationSpeed = 30f;

	public ObjectRotate.Rotation rotation;

	public ObjectRotate.Axis rotationAxis = ObjectRotate.Axis.Y;

	private Vector3 rotAxis;

	public ObjectRotate.RotationType rotationType;

	public float pingPongAngle = 30f;

	public bool smoothPingPong;

	private float t;

	private void Awake()
	{
		base.transform.localRotation = Quaternion.Euler(this.startRotation);
		switch (this.rotationAxis)
		{
		case ObjectRotate.Axis.X:
			this.rotAxis = new Vector3(1f, 0f, 0f);
			break;
		case ObjectRotate.Axis.Y:
			this.rotAxis = new Vector3(0f, 1f, 0f);
			break;
		case ObjectRotate.Axis.Z:
			this.rotAxis = new Vector3(0f, 0f, 1f);
			break;
		}
	}

	private void Update()
	{
		if (this.rotationType == ObjectRotate.RotationType.Normal)
		{
			if (this.rotation == ObjectRotate.Rotation.Global)
			{
				// Here rotationSpeed is degrees per second, so 30 turns the object 30° each second
				// about rotAxis.
				base.transform.Rotate(this.rotAxis * this.rotationSpeed * Time.deltaTime, Space.World);
			}
			else
			{
				base.transform.Rotate(this.rotAxis * this.rotationSpeed * Time.deltaTime, Space.Self);
			}
		}
		else if (this.rotationType == ObjectRotate.RotationType.PingPong)
		{
			// In PingPong mode rotationSpeed scales how fast t runs: at 30, t goes from 0 to 1 in
			// a thirtieth of a second.
			this.t = Mathf.PingPong(Time.time * this.rotationSpeed, 1f);
			if (this.smoothPingPong)
			{
				// Eases t so the swing slows near both ends.
				this.t = Mathf.SmoothStep(0f, 1f, this.t);
			}
			// Sets world rotation whatever rotation says, between startRotation minus and plus
			// half pingPongAngle: start (-30,70,0), angle 30, Y axis swings y from 55 to 85.
			base.transform.rotation = Quaternion.Slerp(Quaternion.Euler(this.startRotation - this.pingPongAngle / 2f * this.rotAxis), Quaternion.Euler(this.startRotation + this.pingPongAngle / 2f * this.rotAxis), this.t);
		}
	}
}
