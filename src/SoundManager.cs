using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sounds by clip name, each through an AudioSource on its own child object
/// (2D sounds under this object, positioned ones at a point or following a parent). A sound of
/// one name reuses its source, so it restarts rather than doubles, unless overlap is allowed.
/// Sound and music on/off are kept in PlayerPrefs ("SfxOn", "MusicOn") as the mixer's exposed
/// volumes "SfxVolume" and "MusicVolume".
/// </summary>
public class SoundManager : MonoBehaviour
{
	public static SoundManager Instance;
	public AudioClip[] clips;
	public AudioSource musicSource;
	public AudioMixer mixer;
	public AudioMixerGroup sfxGroup;

	List<AudioSource> sources = new List<AudioSource> ();

	void Awake ()
	{
		Instance = this;
		DontDestroyOnLoad (gameObject);
	}

	void Start ()
	{
		ApplyVolume ("Sfx");
		ApplyVolume ("Music");
	}

	AudioClip GetClip (string name)
	{
		foreach (AudioClip clip in clips)
			if (clip.name == name)
				return clip;
		Debug.Log ("SoundManager: no clip " + name);
		return null;
	}

	/// <summary>
	/// The source for this clip: the one already playing it unless overlap is allowed, then any
	/// idle one that played it, else a new one.
	/// </summary>
	AudioSource GetSource (AudioClip clip, bool allowOverlap)
	{
		sources.RemoveAll (s => !s);
		foreach (AudioSource s in sources)
			if (s.clip == clip && (!allowOverlap || !s.isPlaying))
				return s;
		// Not named after the clip: GameObject.Find ("Finish") must find the level's finish.
		AudioSource source = new GameObject ("Sfx " + clip.name).AddComponent<AudioSource> ();
		source.clip = clip;
		source.playOnAwake = false;
		source.outputAudioMixerGroup = sfxGroup;
		sources.Add (source);
		return source;
	}

	void Play (AudioSource source, float volume, float pitch, float delay, bool loop, float spatialBlend)
	{
		source.Stop ();
		source.volume = volume;
		source.pitch = pitch;
		source.loop = loop;
		source.spatialBlend = spatialBlend;
		if (delay > 0f)
			source.PlayDelayed (delay);
		else
			source.Play ();
	}

	public void PlaySfx (string name, float volume = 1f, float pitch = 1f, float delay = 0f, bool loop = false)
	{
		AudioClip clip = GetClip (name);
		if (clip == null)
			return;
		AudioSource source = GetSource (clip, false);
		source.transform.SetParent (transform, false);
		source.transform.localPosition = Vector3.zero;
		Play (source, volume, pitch, delay, loop, 0f);
	}

	/// <summary>
	/// With a parent the position is local to it; followParent keeps the sound under the parent,
	/// otherwise it stays where the parent was.
	/// </summary>
	public void PlaySfxAtPosition (string name, Vector3 position, Transform parent = null, bool followParent = false, float volume = 1f, bool loop = false, float delay = 0f, float pitch = 1f, bool allowOverlap = false, float spatialBlend = 1f)
	{
		AudioClip clip = GetClip (name);
		if (clip == null)
			return;
		AudioSource source = GetSource (clip, allowOverlap);
		if (parent != null && followParent)
		{
			source.transform.SetParent (parent, false);
			source.transform.localPosition = position;
		} else
		{
			source.transform.SetParent (transform, false);
			source.transform.position = parent != null ? parent.TransformPoint (position) : position;
		}
		Play (source, volume, pitch, delay, loop, spatialBlend);
	}

	public void VolumeSfx (string name, float volume)
	{
		foreach (AudioSource s in sources)
			if (s && s.clip.name == name)
				s.volume = volume;
	}

	public void StopSfx (string name)
	{
		foreach (AudioSource s in sources)
			if (s && s.clip.name == name)
				s.Stop ();
	}

	public void ChangeSnapshot (string snapshotName, float time)
	{
		mixer.FindSnapshot (snapshotName).TransitionTo (time);
	}

	public void SetSongTime (float time)
	{
		musicSource.time = time;
	}

	public void ToggleSfxVolume ()
	{
		Toggle ("Sfx");
	}

	public void ToggleMusicVolume ()
	{
		Toggle ("Music");
	}

	// Flips what the mixer plays now, so a reset of PlayerPrefs does not invert the switch.
	void Toggle (string sound)
	{
		float volume;
		mixer.GetFloat (sound + "Volume", out volume);
		PlayerPrefs.SetInt (sound + "On", volume < 0f ? 1 : 0);
		ApplyVolume (sound);
	}

	void ApplyVolume (string sound)
	{
		mixer.SetFloat (sound + "Volume", PlayerPrefs.GetInt (sound + "On", 1) == 1 ? 0f : -80f);
	}
}
