// Stand-in of the Unity engine's audio (AudioClip, AudioSource, AudioMixer, AudioMixerSnapshot, AudioMixerGroup), written from the game's calls.
// Nothing is heard: a source keeps its clip, settings and play state, its time computed when read
// from the real (unscaled) time that passed, as the engine's audio ignores Time.timeScale; a
// mixer keeps its exposed parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        readonly float clipLength;

        /// <summary>Stand-in for a clip asset (there are no asset files): its name and length in seconds.</summary>
        public AudioClip(string name, float length = 1f)
        {
            this.name = name;
            clipLength = length;
        }

        public float length => clipLength;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        /// <summary>Kept only: the engine plays such a source when it wakes; this stand-in
        /// plays only on Play.</summary>
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        float sourceVolume = 1f, sourcePitch = 1f, blend;

        // Play state, not copied by Instantiate (a copy starts silent, as in the engine).
        [NonSerialized] bool playing;
        [NonSerialized] float position;   // clip time at `since`
        [NonSerialized] float since;      // unscaled time playback (re)started from `position`

        public float volume
        {
            get => sourceVolume;
            set => sourceVolume = Mathf.Clamp01(value);
        }

        /// <summary>Clip time advances at this rate; a change counts from now on.</summary>
        public float pitch
        {
            get => sourcePitch;
            set
            {
                Rebase();
                sourcePitch = Mathf.Clamp(value, -3f, 3f);
            }
        }

        public float spatialBlend
        {
            get => blend;
            set => blend = Mathf.Clamp01(value);
        }

        /// <summary>The playing position in the clip, in seconds: wraps when looping; a source
        /// that does not loop stops once the clip's length has been played.</summary>
        public float time
        {
            get
            {
                Rebase();
                return position;
            }
            set
            {
                Rebase();
                float length = clip != null ? clip.length : 0f;
                position = Mathf.Clamp(value, 0f, length);
            }
        }

        /// <summary>True while playing, including the wait of PlayDelayed.</summary>
        public bool isPlaying
        {
            get
            {
                Rebase();
                return playing;
            }
        }

        /// <summary>Brings position up to now and makes now the new reference point.</summary>
        void Rebase()
        {
            float now = Time.unscaledTime;
            if (!playing || clip == null || now <= since) return;
            float length = clip.length;
            float played = position + (now - since) * sourcePitch;
            since = now;
            if (loop) position = length > 0f ? Mathf.Repeat(played, length) : 0f;
            else if (played >= length || played < 0f)
            {
                playing = false;
                position = 0f;
            }
            else position = played;
        }

        /// <summary>Starts the clip: from the start when it was already playing, from <c>time</c>
        /// when stopped.</summary>
        public void Play()
        {
            Rebase();
            if (clip == null) return;
            if (playing) position = 0f;
            playing = true;
            since = Time.unscaledTime;
        }

        public void PlayDelayed(float delay)
        {
            Play();
            if (playing) since = Time.unscaledTime + Mathf.Max(0f, delay);
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>Stand-in for a mixer asset with these snapshots.</summary>
        public AudioMixer(params string[] snapshotNames)
        {
            foreach (string n in snapshotNames)
                snapshots.Add(new AudioMixerSnapshot { name = n });
        }

        public AudioMixerSnapshot FindSnapshot(string name) => snapshots.FirstOrDefault(s => s.name == name);

        /// <summary>Sets an exposed parameter; every name is taken here.</summary>
        public bool SetFloat(string name, float value)
        {
            exposed[name] = value;
            return true;
        }

        /// <summary>False for a name never set.</summary>
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>Nothing is heard, so a transition changes nothing.</summary>
        public void TransitionTo(float timeToReach) { }
    }

    public class AudioMixerGroup : Object
    {
        /// <summary>Stand-in for a group of a mixer asset.</summary>
        public AudioMixerGroup(string name) { this.name = name; }
    }
}
