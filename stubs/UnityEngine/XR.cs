// Part of the engine stand-in: the XR device, of which the game only turns off head tracking.
namespace UnityEngine.XR
{
    public static class XRDevice
    {
        public static void DisableAutoXRCameraTracking(Camera camera, bool disabled) { }
    }
}
