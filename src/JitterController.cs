using UnityEngine;

/// <summary>
/// Shakes the ship by JitterAmount on every frame while JitterEnabled is on.
/// </summary>
public class JitterController : MonoBehaviour {
    public WorldScript World;

    public bool JitterEnabled;
    public float JitterAmount;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        if(JitterEnabled) {
            World.JitterShip(JitterAmount);
        }
    }
}
