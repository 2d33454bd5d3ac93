/*
 * Each frame rotates this object to match the assigned camera's facing and up directions.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class BillboardScript : MonoBehaviour
{
    public Camera Camera;
    
	private void Update ()
    {
        transform.LookAt(transform.position + Camera.transform.rotation * Vector3.forward, Camera.transform.rotation * Vector3.up);
    }
}
