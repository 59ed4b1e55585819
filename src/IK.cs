/*
 * Poses a two-bone chain every frame by setting bone rotations directly. Root and Mid are solved
 * so End reaches EndIK, with MidIK as the elbow pole, using the same cosine-based angles as
 * ConfigurableJointIK, and End then copies EndIK's world rotation. Start stores End's starting
 * local rotation, which ResetEndRotation puts back.
 */
using UnityEngine;

public class IK : MonoBehaviour 
{
	//--------------------------------------------------------------
	public Transform 		Root;
	public Transform 		Mid;
	public Transform 		End;

	Quaternion 				rootRotation;
	Quaternion 				midRotation;
	public Transform 		MidIK;
	public Transform 		EndIK;

	public bool 			armOrLeg;

    private float fixAngle;
    private Vector3 rootFix;
    private Vector3 twistFix;
    private int switchSide;

    /// <summary>
    /// End's local rotation at Start, restored by ResetEndRotation.
    /// </summary>
    private Quaternion endStartRot;

    void Start ()
    {
        endStartRot = this.End.localRotation;
		if(armOrLeg)
        {
            fixAngle = -90;
			twistFix = new Vector3(-90,0,0);
			switchSide = -1;

		}
		else
        {
            fixAngle = 90;
			twistFix = new Vector3(-270,0,0);
			switchSide = 1;
		}
		// Fixed root offsets: Y is used in all three cases, and X and Z only when the target is
		// within reach.
		rootFix = new Vector3(0,-270,-90);
	}
	//--------------------------------------------------------------
    void LateUpdate ()
	{
		// LateUpdate runs after Update and animation each frame, so this pose replaces any
		// rotation set on these bones earlier in the frame.
		float length1 =  Vector3.Distance(Root.position, Mid.position);
		float length2 =  Vector3.Distance(Mid.position, End.position);
		float length3 =  Vector3.Distance(EndIK.position, Root.position);
		Quaternion root2pole = Quaternion.identity;
		Quaternion pole2target = Quaternion.identity;

		pole2target.SetLookRotation(EndIK.position - Root.position, MidIK.position - Root.position);

		// If too close - fix mid repeat axis
		if(Mathf.Abs(length1-length2) > length3)
		{
			Vector3 fixedLocalEulerAngles = new Vector3(Mid.localEulerAngles.x,180,Mid.localEulerAngles.z);
			this.midRotation = Quaternion.Euler(fixedLocalEulerAngles);
			root2pole.eulerAngles = new Vector3(0, rootFix.y, 0);
		}
		// If too far - fix mid repeat axis
		else if(Mathf.Abs(length1+length2) < length3)
		{
			Vector3 fixedLocalEulerAngles = new Vector3(Mid.localEulerAngles.x,0,Mid.localEulerAngles.z);
			this.midRotation = Quaternion.Euler(fixedLocalEulerAngles);
			root2pole.eulerAngles = new Vector3(0, rootFix.y, 0);
		}
		else
		{
			// Reached only when EndIK lies between the bones' length difference and their sum from
			// Root, so both Asin ratios stay within -1..1.
			Quaternion q = Quaternion.AngleAxis(switchSide * (Mathf.Asin((length1*length1 + length2 * length2 - length3 * length3) / (2*length1*length2))) * Mathf.Rad2Deg + fixAngle , Vector3.up);
			this.midRotation = q;
			root2pole.eulerAngles = new Vector3(rootFix.x,rootFix.y,(Mathf.Asin((length3*length3 + length1 * length1 - length2 * length2) / (2*length3*length1))) * Mathf.Rad2Deg + rootFix.z);
		}
		
		this.rootRotation = pole2target * root2pole;
		this.rootRotation *= Quaternion.AngleAxis(twistFix.x,Vector3.right);

		// Parent-relative, because the result is written to localRotation.
		if(this.Root.parent)
			this.rootRotation = Quaternion.Inverse(this.Root.parent.rotation) * this.rootRotation ;

		this.Root.localRotation = this.rootRotation;
		this.Mid.localRotation = this.midRotation;
		// End takes EndIK's world rotation outright, whatever the solved chain gives.
		this.End.rotation = this.EndIK.rotation;
	}
	//--------------------------------------------------------------
    public void ResetEndRotation()
    {
        End.localRotation = endStartRot;
    }
    //--------------------------------------------------------------
}
