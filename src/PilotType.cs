/// <summary>
/// Pilot kinds: none, pilot, ace and alien.
/// </summary>
public enum PilotType
{
    None,
    Pilot,
    Ace,
    Alien,
}
