/// <summary>
/// Names the two directions, up or down, that a dock level change can take.
/// </summary>
public enum DockLevelChangeDirection
{
    Up,
    Down
}
