/*
 * Holds, for a camera, a replacement material and target objects assigned in the inspector.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class CameraTerrainMaterialReplacerScript : MonoBehaviour
{
    public Material ReplaceMaterial;
    public GameObject[] Targets;

	private void OnPreRender()
    {
	
	}

    private void OnPostRender()
    {
	}
}
