/*
 * Gathers bones reported by BreakableBone, releases the matching ConfigurableJointIK parts and
 * plays a hit sound whose volume follows the collision speed. Only the first break since the last
 * reset sends InGameController its broken-bones message. FixBones restores every listed bone,
 * clears the IK release flags and resets that message guard.
 */
using UnityEngine;
using System.Collections.Generic;

public class BreakableBones : MonoBehaviour {

	public string sound;

	public List<string> hitSounds = new List<string>();
	public float hitMax = 20;
	public float hitMin = 3;

	public float volumeMax = 0.9f;
	public float volumeMin = 0.4f;
	public bool randomizeVolume = true;

	public float pitchMax = 1.2f;
	public float pitchMin = 0.8f;
	public bool randomizePitch = true;

	private ConfigurableJointIK[] configurableJointIKs;
	private bool broken = false;

	public List<BreakableBone> brokenBones = new List<BreakableBone>();

	void Start() {
		// Collected once, so IK components added later are neither released nor reset.
		configurableJointIKs = GetComponentsInChildren<ConfigurableJointIK>();
	}

	public void BreakBone(float force, Transform brokenObject, BreakableBone breakableBone) {

		brokenBones.Add(breakableBone);

		// Matching is by object name: "Head" releases both the root and the mid of every IK, while
		// any other name releases the first IK whose root, checked before its mid, has that name.
		if (brokenObject.name == "Head") {

			foreach (var c in configurableJointIKs) {
				c.ReleaseBone(true);
				c.ReleaseBone(false);
			}

		} else {

			foreach (var c in configurableJointIKs) {
				if (c.root.name == brokenObject.name) {
					c.ReleaseBone(true);
					break;
				} else if (c.mid.name == brokenObject.name) {
					c.ReleaseBone(false);
					break;
				}
			}
		}

		// Force, kept within hitMin..hitMax, over hitMax: 10 of 20 gives 0.5, then randomizing by
		// 0.4–0.9 gives 0.2–0.45.
		float volume = Mathf.Clamp(force, hitMin, hitMax) / hitMax;

		float pitch = 1;

		if (randomizeVolume) {
			volume *= Random.Range(volumeMin, volumeMax);
		}

		if (randomizePitch) {
			pitch = Random.Range(pitchMin, pitchMax);
		}

		// A random entry from hitSounds is used before the single sound, and with neither of them
		// no sound plays.
		if (hitSounds.Count > 0) {
			int soundIdx = Random.Range(0, hitSounds.Count);
			SoundManager.Instance.PlaySfxAtPosition(hitSounds[soundIdx], Vector3.zero, brokenObject, true, volume, false, 0, pitch, true, 1f);
		} else if (sound.Length > 0) {
			SoundManager.Instance.PlaySfxAtPosition(sound, Vector3.zero, brokenObject, true, volume, false, 0, pitch, true, 1f);
		}

		// Only the first break since the last FixBones raises the message.
		if (!broken) {
			broken = true;
			InGameController.Instance.BrokenBonesMessage();
		}
	}

	public void FixBones() {

		// Each bone restores its own joint, then the IK release flags are cleared directly and not
		// through ReleaseBone.
		foreach (BreakableBone boneToFix in brokenBones) {
			boneToFix.FixBone();
		}

		brokenBones.Clear();

		foreach (var c in configurableJointIKs) {
			c.releaseRoot = false;
			c.releaseMid = false;
		}

		broken = false;
	}

}
