/*
 * Holds a singleton with two AudioSources on the same object, the first for music and the second
 * for effects. At Awake it reads the mixer's music, effects and master levels into fields on a 0
 * to 1 scale, and each setter stores the value and writes it back to the mixer in dB. PlayOneShot
 * looks up a clip index in Config.soundEffects by name.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundController : MonoBehaviour
{
    public static SoundController instance;
    public AudioMixer mixer;
    public AudioClip[] audio;
    AudioSource musicAudio;
    AudioSource sfxAudio;
    public float sfxVolume;
    public float musicVolume;
    public float masterVolume;

    private void Awake(){
        if (instance == null)
            instance = this;
        else if (instance != this){
            Destroy(gameObject);
            // Returning keeps a duplicate from reading the mixer or grabbing AudioSources.
            return;
        } 

        // The object needs at least two AudioSource components.
        musicAudio = GetComponents<AudioSource>()[0];
        sfxAudio = GetComponents<AudioSource>()[1];

        mixer.GetFloat("Music_Vol", out musicVolume);
        // Maps the mixer range of -40 to 0 dB onto 0 to 1, as the setters below map it back.
        musicVolume = musicVolume.Remap(-40, 0, 0, 1);
        mixer.GetFloat("SFX_Vol", out sfxVolume);
        sfxVolume = sfxVolume.Remap(-40, 0, 0, 1);
        mixer.GetFloat("Master_Vol", out masterVolume);
        masterVolume = masterVolume.Remap(-40, 0, 0, 1);

    }

    public void SetMusicVolume(float val) {
        musicVolume = val;
        mixer.SetFloat("Music_Vol", musicVolume.Remap(0, 1, -40, 0));
    }

    public void SetSFXVolume(float val) {
        sfxVolume = val;
        mixer.SetFloat("SFX_Vol", sfxVolume.Remap(0, 1, -40, 0));
    }

    public void SetMasterVolume(float val) {
        masterVolume = val;
        mixer.SetFloat("Master_Vol", masterVolume.Remap(0, 1, -40, 0));
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void PlayOneShot(string clipName) {
        // clipName must be a key of Config.soundEffects whose value is a valid index into audio.
        sfxAudio.PlayOneShot(audio[Config.soundEffects[clipName]]);
    }
}
