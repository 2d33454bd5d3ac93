/*
 * Every frame, this object's world rotation is set to match Source's rotation.
 */
using UnityEngine;

public class CopyRotationScript : MonoBehaviour {
    public GameObject Source;

    void Update() {
        transform.rotation = Source.transform.rotation;
    }
}
