/*
 * Temporary screen for setting the VR camera offset. Enter saves the cockpit visibility, fog and
 * player pose, then overrides them and shows the calibration panel. Exit puts the saved values
 * back. When submit is pressed, the camera's local position becomes World.VRCameraOffset, and
 * control returns to PriorMode, or to a new LoadingMode when there is none.
 */
using UnityEngine;

public class VRCalibrationMode : TransientMode {
    private bool lastFogEnabled;
    private Color lastFogColor;
    private bool lastCockpitActive;
    private Vector3 lastPlayerPosition;
    private Quaternion lastPlayerRotation;

    public VRCalibrationMode(WorldScript world, Mode priorMode) : base(world, priorMode) {
    }
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;

    protected override void Init() {
        base.Init();
    }

    public override void Enter() {
        base.Enter();

        Cursor.visible = true;
        // Exit reactivates the cockpit only if it was active at this point, so a cockpit that was
        // already hidden stays hidden.
        lastCockpitActive = World.Cockpit.activeSelf;
        World.Cockpit.SetActive(false);

        lastFogEnabled = RenderSettings.fog;
        lastFogColor = RenderSettings.fogColor;
        RenderSettings.fog = false;
        RenderSettings.fogColor = Color.black;

        World.TitlePanel.gameObject.SetActive(false);
        World.VRCalibrationPanel.gameObject.SetActive(true);
        World.OptionsPanel.gameObject.SetActive(false);

        lastPlayerPosition = World.PlayerContainer.transform.position;
        lastPlayerRotation = World.PlayerContainer.transform.rotation;
        // Moves the player to a fixed spot away from the title screen position.
        World.PlayerContainer.transform.position = new Vector3(-150, -50, 0);
        World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
    }
    public override void Exit() {
        base.Exit();

        if(lastCockpitActive) {
            World.Cockpit.SetActive(true);
        }
        RenderSettings.fog = lastFogEnabled;
        RenderSettings.fogColor = lastFogColor;
        World.PlayerContainer.transform.position = lastPlayerPosition;
        World.PlayerContainer.transform.rotation = lastPlayerRotation;
        World.VRCalibrationPanel.gameObject.SetActive(false);
        Cursor.visible = false;
    }
    protected override void Process() {
        base.Process();

        World.InputVelocityEnabled = false;

        if(World.Inputs.NavSubmit.PressedThisFrame) {
            Debug.Log($"VR Calibrated to {World.PlayerCamera.transform.localPosition}");
            // The offset is the camera's position relative to the player container. Exit then
            // restores the saved player pose.
            World.VRCameraOffset = World.PlayerCamera.transform.localPosition;

            World.ActiveMode = PriorMode == null ? new LoadingMode(World) : PriorMode;
        }
    }
}
