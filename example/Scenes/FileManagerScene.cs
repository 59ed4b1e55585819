using UnityEngine;
using UnityEngine.Audio;

namespace Example
{
    /// <summary>
    /// Scene 0 "(Additional)FileManager": the objects that survive scene loads. LevelFileManager
    /// registers or logs in and loads the MainMenu, AdsController reads the ad settings,
    /// SoundManager plays the named clips and the music through the mixer.
    /// </summary>
    public static class FileManagerScene
    {
        static readonly string[] clipNames =
        {
            "UI Click", "UI Click Back", "UI Click Toggle", "UI Purchase", "UI CantPurchase", "BuyBike", "BuyBicycle",
            "BuyHelmet", "BuyParts", "BuyCloth", "Skid", "Boost", "Star", "Checkpoint", "Finish", "Hit1", "Hit2", "Hit3",
            "BigSplash", "Splash", "Engine"
        };

        public static void Build()
        {
            Example.Build.Add<LevelFileManager>("LevelFileManager");
            Example.Build.Add<AdsController>("AdsController");

            SoundManager sound = Example.Build.Add<SoundManager>("SoundManager");
            sound.mixer = new AudioMixer("Default", "SoundOff", "MusicLowpass", "MusicLowpass2") { name = "Mixer" };
            sound.sfxGroup = new AudioMixerGroup("SFX");
            sound.clips = new AudioClip[clipNames.Length];
            for (int i = 0; i < clipNames.Length; i++) sound.clips[i] = new AudioClip(clipNames[i]);

            AudioSource music = Example.Build.Add<AudioSource>("Music", sound.transform);
            music.clip = new AudioClip("Music", 120f);
            music.loop = true;
            music.outputAudioMixerGroup = new AudioMixerGroup("Music");
            sound.musicSource = music;
            music.Play(); // playOnAwake: the engine starts it with the scene
        }
    }
}
