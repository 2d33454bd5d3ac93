/*
 * Swaps the global fog settings for this camera's own values just before it renders and puts the
 * previous values back right after, so other cameras keep the scene's fog. OnPreRender saves all
 * six settings into the old fields before overwriting them, and OnPostRender writes those fields
 * back, so the two calls must come as a pair in that order.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class RenderFogReplacer : MonoBehaviour
{
    public bool ReplaceFogEnabled = false;
    public FogMode ReplaceFogMode = FogMode.Linear;
    public Color ReplaceFogColor = Color.black;
    public float ReplaceFogStartDistance = 0;
    public float ReplaceFogEndDistance = 30;
    public float ReplaceFogDensity = 1;

    bool oldFogEnabled = false;
    FogMode oldFogMode = FogMode.Linear;
    Color oldFogColor = Color.black;
    float oldFogStartDistance = 0;
    float oldFogEndDistance = 30;
    float oldFogDensity = 1;

    private void OnPreRender()
    {
        // Saved first, since the writes below would otherwise lose the scene's values.
        oldFogEnabled = RenderSettings.fog;
        oldFogMode = RenderSettings.fogMode;
        oldFogColor = RenderSettings.fogColor;
        oldFogStartDistance = RenderSettings.fogStartDistance;
        oldFogEndDistance = RenderSettings.fogEndDistance;
        oldFogDensity = RenderSettings.fogDensity;

        RenderSettings.fog = ReplaceFogEnabled;
        RenderSettings.fogMode = ReplaceFogMode;
        RenderSettings.fogColor = ReplaceFogColor;
        RenderSettings.fogStartDistance = ReplaceFogStartDistance;
        RenderSettings.fogEndDistance = ReplaceFogEndDistance;
        RenderSettings.fogDensity = ReplaceFogDensity;


    }

    private void OnPostRender()
    {
        // Restores exactly what OnPreRender saved for this frame.
        RenderSettings.fog = oldFogEnabled;
        RenderSettings.fogMode = oldFogMode;
        RenderSettings.fogColor = oldFogColor;
        RenderSettings.fogStartDistance = oldFogStartDistance;
        RenderSettings.fogEndDistance = oldFogEndDistance;
        RenderSettings.fogDensity = oldFogDensity;
    }
}
