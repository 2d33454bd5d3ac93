/*
 * Renders this camera with ambient light intensity at zero, then restores the scene value
 * afterwards, leaving other cameras unaffected.
 */
using UnityEngine;

public class ViewscreenRender : MonoBehaviour
{
    public GameObject Sun;

    bool lastSunActive = false;

    float lastAmbientIntensity = 0;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        
	}

    private void OnPreRender()
    {
        // Saved before zeroing so OnPostRender can put it back.
        lastAmbientIntensity = RenderSettings.ambientIntensity;

        lastSunActive = Sun.activeSelf;

        RenderSettings.ambientIntensity = 0;
    }

    private void OnPostRender()
    {
        RenderSettings.ambientIntensity = lastAmbientIntensity;
    }
}
