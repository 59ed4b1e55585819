/*
 * On state machine entry, sets the integer parameter to a random value from 0 to animationsCount -
 * 1.
 */
using UnityEngine;

public class RandomAnimation : StateMachineBehaviour {

	public string paremeter;
	public int animationsCount;
	
	override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		animator.SetInteger(paremeter, Random.Range(0, animationsCount));
	}
}
