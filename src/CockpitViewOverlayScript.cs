/*
 * While Enabled, tints the world's external cockpit view overlay every frame, using either the
 * inspector Color or the world's sky color. Opacity becomes the alpha after clamping to 0..1.
 */
using UnityEngine;

public class CockpitViewOverlayScript : MonoBehaviour {
    public WorldScript World;

    public bool Enabled;
    public Color Color = new Color(0, 0, 0);
    public float Opacity;

    public bool OverrideColor;

    void Start() {

    }

    // Update is called once per frame
    void Update() {
        if(Enabled) {
            if(OverrideColor) {
                // The alpha of Color is ignored and only its RGB is used. Opacity is clamped, so
                // 1.4 becomes 1 and -0.2 becomes 0.
                World.CockpitViewExternalOverlay.GetComponent<Renderer>().material.color = new Color(Color.r, Color.g, Color.b, Mathf.Clamp(Opacity, 0, 1));
            } else {
                World.CockpitViewExternalOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, Mathf.Clamp(Opacity, 0, 1));
            }
        }
    }
}
