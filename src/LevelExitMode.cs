/*
 * Flies the ship out of the atmosphere after a level. Enter turns ship systems on and shows an
 * optional message. Each Process call reads the ship's attitude from the world-space y of its up,
 * right and forward axes. It rolls the ship level before pitching its nose up, boosting, jittering
 * and fading the overlay toward the sky colour. It moves to DockEntryMode above the exit altitude
 * or after 20 seconds of mode time. ProcessAudio raises the boost sound over the first four
 * seconds.
 */
using UnityEngine;

public class LevelExitMode : AtmosphereMode
{
    /// <summary>
    /// Passes a null message, so Enter shows nothing.
    /// </summary>
    public LevelExitMode(WorldScript world) : this(world, null)
    {
    }

    public LevelExitMode(WorldScript world, string messageOnEnter) : base(world)
    {
        MessageOnEnter = messageOnEnter;
    }


    public string MessageOnEnter { get; set; }


    public override void Enter()
    {
        base.Enter();

        World.InputVelocityEnabled = true;
        World.ShipSystemsOn = true;

        if (MessageOnEnter != null)
            World.ShowGoodMessage(MessageOnEnter);
    }

    protected override void Process()
    {
        base.Process();

        Vector3 tUp = World.PlayerContainer.transform.position + World.PlayerContainer.transform.up;
        Vector3 tForward = World.PlayerContainer.transform.position + World.PlayerContainer.transform.forward;

        // The up axis pointing below the position means the ship is inverted.
        bool upsideDown = tUp.y < World.PlayerContainer.transform.position.y;

        // This is the y component of the right axis. Values within ±0.05 count as level sideways.
        float tSideSlope = (World.PlayerContainer.transform.position + World.PlayerContainer.transform.right).y - World.PlayerContainer.transform.position.y;
        float tForwardSlope = tForward.y - World.PlayerContainer.transform.position.y;


        // By default the current speed is held; only the level-flight branch raises it.
        World.InputVelocity = World.ShipVelocity;
        // There is no return here, so the steering below still runs on the frame the mode changes.
        if (ModeTime > 20f)
            World.ActiveMode = new DockEntryMode(World);

        // When inverted and already level sideways, the ship still rolls at 1.5 so that it flips
        // upright.
        if (upsideDown)
        {
            if (tSideSlope > 0.05f)
                World.InputRoll = -1.5f;
            else
                if (tSideSlope < -0.05f)
                World.InputRoll = 1.5f;
            else
                World.InputRoll = 1.5f;
        }
        else
        {
            if (tSideSlope > 0.05f)
                World.InputRoll = -1.5f;
            else
                if (tSideSlope < -0.05f)
                World.InputRoll = 1.5f;
            else
            {
                // This pitches up until the forward axis's y component reaches 0.85, so the nose
                // points steeply upward.
                if (tForwardSlope < 0.85f)
                    World.InputPitch = -1f;

                World.InputVelocity = World.ShipMaxSpeed * 2;
                World.ShipVelocity += 1f * Time.deltaTime;

                World.JitterShip(0.25f);

                // Overlay alpha rises with height. At y = 25: (25 − 15) / 20 = 0.5; it reaches 1
                // at y = 35.
                if (World.PlayerContainer.transform.position.y > 15)
                    World.CockpitViewExternalOverlay.GetComponent<Renderer>().material.color = new Color(World.SkyColor.r, World.SkyColor.g, World.SkyColor.b, Mathf.Clamp((World.PlayerContainer.transform.position.y - 15) / 20f, 0f, 1f));

                if (World.PlayerContainer.transform.position.y > Common.LevelExitAtmosphereAltitude)
                    World.ActiveMode = new DockEntryMode(World);
            }
        }
    }

    protected override void ProcessAudio()
    {
        base.ProcessAudio();

        // The second argument ramps from 0 to 1 over the first four seconds of mode time; ModeTime
        // 2 gives 0.5.
        World.ValkyrieAudio.SetBoost(1f, Mathf.Clamp(ModeTime / 4f, 0f, 1f));
    }
}
