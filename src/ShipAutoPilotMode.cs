/// <summary>
/// Autopilot modes a ship can be in, covering landing, launching, level transitions and docking.
/// </summary>
public enum ShipAutoPilotMode
{
    Off,
    Landing,
    Landed,
    Launching,
    LevelEntry,
    LevelExit,
    DockExit,
    DockEntry,
    Docked
}
