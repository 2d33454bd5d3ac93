/*
 * Plays Audio once each time Play changes from false to true, routing it as music or as a sound
 * effect. Clearing Play arms it for the next time.
 */
using UnityEngine;

public class SoundPlayer : MonoBehaviour {
    public AudioSource Audio;
    public bool IsMusic;
    public bool Play;

    /// <summary>
    /// Records that the current Play request has already been served.
    /// </summary>
    private bool played;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        if(Play && !played) {
            if(IsMusic) {
                Common.PlayMusic(Audio);
            } else {
                Common.PlaySound(Audio);
            }
            played = true;
        } else if(!Play && played) {
            played = false;
        }
    }
}
