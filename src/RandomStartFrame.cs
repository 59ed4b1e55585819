/*
 * On state entry, sets the float parameter to a random value between 0 and 1.
 */
using UnityEngine;

public class RandomStartFrame : StateMachineBehaviour {

	public string paremeter;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex) {
		animator.SetFloat(paremeter,Random.Range(0f, 1f));
	}
}
