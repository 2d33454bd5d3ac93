using UnityEngine;

/// <summary>
/// Spins the object by Rotation degrees per second on each axis, independent of frame rate.
/// </summary>
public class RotateScript : MonoBehaviour {
    public Vector3 Rotation;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        transform.Rotate(Rotation * Time.deltaTime);
    }
}
