/*
 * Lights one particle system from Lights at a time, stepping through Sequence. Each step stops and
 * clears every light, then pre-simulates and plays the light indexed by the current Sequence
 * entry.
 */
using UnityEngine;

public class ParticleLightSequencer : MonoBehaviour {
    public float StepDelay = 1;
    public float DutyCycle = 1;
    public int[] Sequence;
    public ParticleSystem[] Lights;

    /// <summary>
    /// A value of -1 forces the first step on the very first Update, whatever the timer holds.
    /// </summary>
    private int step = -1;
    private float timer;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        timer += Time.deltaTime;

        // When DutyCycle is shorter than StepDelay, all lights go dark for the rest of the step.
        // For example, StepDelay 1 with DutyCycle 0.5 gives half-second flashes.
        if(timer > DutyCycle) {
            foreach(ParticleSystem system in Lights) {
                system.Stop();
                system.Clear();
            }
        }
        if(timer > StepDelay || step == -1) {
            step++;
            timer = 0;

            // Wraps back to the first entry, so the sequence loops.
            if(step >= Sequence.Length) {
                step = 0;
            }

            foreach(ParticleSystem system in Lights) {
                system.Stop();
                system.Clear();
            }

            Lights[Sequence[step]].Simulate(1.0f);
            Lights[Sequence[step]].Play();
        }
    }
}
