/*
 * On start, stops the headset from automatically driving the attached Camera's pose.
 */
using UnityEngine;

public class DisableCameraHmdTracking : MonoBehaviour {
    void Start() {
        UnityEngine.XR.XRDevice.DisableAutoXRCameraTracking(GetComponent<Camera>(), true);
    }

    void Update() {

    }
}
