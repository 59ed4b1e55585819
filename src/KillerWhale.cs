/*
 * Plays a splash particle effect and a sound at the whale's position when BigSplash or Splash is
 * called.
 */
using UnityEngine;

public class KillerWhale : MonoBehaviour {
	
	public string bigSplashSound;
	public string splashSound;
	
	public ParticleSystem bigSplashParticles;
	public ParticleSystem splashParticles;
	
	
	void Start () {
		// Replaces any inspector-assigned systems with the named child objects' particle systems.
		bigSplashParticles = transform.Find("BigSplashParticles").GetComponent<ParticleSystem>();
		splashParticles = transform.Find("SplashParticles").GetComponent<ParticleSystem>();
	}
	
	public void BigSplash() {
		// Stopping first lets a repeated call restart an effect that is still playing.
		if (bigSplashParticles.isPlaying)
			bigSplashParticles.Stop();
		bigSplashParticles.Play();
		SoundManager.Instance.PlaySfxAtPosition(bigSplashSound,transform.position);
	}
	
	public void Splash() {
		if (splashParticles.isPlaying)
			splashParticles.Stop();
		splashParticles.Play();
		SoundManager.Instance.PlaySfxAtPosition(splashSound,transform.position);
	}
}
