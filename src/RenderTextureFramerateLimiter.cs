/*
 * Enables this object's camera only on frames after enough fixed time has passed.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class RenderTextureFramerateLimiter : MonoBehaviour
{
    public float FrameRate = 0;

    private float lastTime = 0;

	// Use this for initialization
	private void Start ()
    {
        lastTime = 0;
	}
	
	// Update is called once per frame
	private void Update ()
    {
	    float now = Time.fixedTime;

        // At FrameRate 10 the interval is 0.1 s; at 0 it is infinite, so the camera stays
        // disabled.
        if (now - lastTime > 1 / FrameRate)
        {
            gameObject.GetComponent<Camera>().enabled = true;

            lastTime = now;
        }
        else
        {
            gameObject.GetComponent<Camera>().enabled = false;
        }
	}
}
