/*
 * Each frame, sets the attached AudioSource volume to Volume times the global music or sound
 * effects volume. For example, 0.5 times 0.8 gives 0.4.
 */
using UnityEngine;

public class SoundVolumeController : MonoBehaviour {
    public float Volume = 1;
    public bool IsMusic;

    void Update() {
        if(IsMusic) {
            GetComponent<AudioSource>().volume = Volume * WorldSettings.Audio.MusicVolume;
        } else {
            GetComponent<AudioSource>().volume = Volume * WorldSettings.Audio.SoundEffectsVolume;
        }
    }
}
