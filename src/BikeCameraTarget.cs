/*
 * Each LateUpdate, moves this object between bikeFrame (0) and character (1) by frameToChar.
 */
using UnityEngine;

public class BikeCameraTarget : MonoBehaviour {
	
	public Transform bikeFrame;
	public Transform character;
	[Range(0f, 1f)]
	public float frameToChar = 0.5f;
	
	void LateUpdate() {
		transform.position = Vector3.Lerp(bikeFrame.position,character.position,frameToChar);  
	}
}
