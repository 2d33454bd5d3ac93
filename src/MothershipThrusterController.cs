/*
 * Every frame, scales the start size of five thruster particle systems by Thrust. The center jet
 * uses CenterSize, and the four corner jets share OuterSize.
 */
using UnityEngine;

public class MothershipThrusterController : MonoBehaviour {
    public float Thrust;
    public float CenterSize = 0.015f;
    public float OuterSize = 0.03f;
    public ParticleSystem ThrusterCenter;
    public ParticleSystem ThrusterTopLeft;
    public ParticleSystem ThrusterTopRight;
    public ParticleSystem ThrusterBottomLeft;
    public ParticleSystem ThrusterBottomRight;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // With the default sizes, a Thrust of 2 gives a center size of 0.03 and corner sizes of
        // 0.06. A Thrust of 0 gives zero-size particles.
        ThrusterCenter.startSize = CenterSize * Thrust;
        ThrusterTopLeft.startSize = OuterSize * Thrust;
        ThrusterTopRight.startSize = OuterSize * Thrust;
        ThrusterBottomLeft.startSize = OuterSize * Thrust;
        ThrusterBottomRight.startSize = OuterSize * Thrust;
    }
}
