using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Landing, the rescue of pilots, the launch from the ground and aliens at the airlock, through
/// the Player's scene. The job tests launch once from the mothership, then land beside crashed
/// ships brought near with the debug console.
/// </summary>
public class RescueTests : Play
{
    public RescueTests()
    {
        Common.DebugMode = true;
    }

    [Fact]
    public void LandsOnlyNearTheGroundAndLaunchesAgainFromIt()
    {
        Launch();
        var ship = Spawn("pilot");
        string output = FlyTo(ship, 3, 16.5f) + Run("l");
        Assert.Contains("CockpitTextBadMessage: ** TOO HIGH **", output);
        Assert.IsType<ManualMode>(World.ActiveMode);

        output = FlyTo(ship, 14, 6) + Run("l");
        Assert.Contains("Switching to mode 'LandingMode'", output);
        Assert.Contains("CockpitTextGoodMessage: Now Landing...", output);
        output = Run("l");
        Assert.Contains("Switching to mode 'ManualMode'", output);
        Assert.Contains("CockpitTextGoodMessage: Landing Aborted", output);
        output = Land();
        Assert.Contains("CockpitTextGoodMessage: Systems On", output);
        Assert.True(World.ShipSystemsOn);

        // The ship ahead is beyond 2000 m: no pilot comes out.
        output = Run("e", "wait 2");
        Assert.Contains("CockpitTextBadMessage: Pilot Too Far", output);
        Assert.Contains("CockpitTextBadMessage: Systems are off", Run("l"));
        Assert.Contains("CockpitTextGoodMessage: Airlock Opened", Run("r"));
        Assert.Contains("CockpitTextBadMessage: Airlock is open", Run("l"));
        Assert.IsType<LandedMode>(World.ActiveMode);
        Assert.Contains("CockpitTextGoodMessage: Airlock Closed", Run("r"));
        Assert.Contains("CockpitTextGoodMessage: Systems ON", Run("e"));

        output = Run("w", "wait 2");
        Assert.Contains("CockpitTextGoodMessage: Launching", output);
        int launching = output.IndexOf("Switching to mode 'LaunchingMode'");
        Assert.True(launching >= 0 && launching < output.IndexOf("Switching to mode 'ManualMode'"));
        Assert.Contains("CockpitTextGoodMessage: Manual Control", output);
    }

    [Fact]
    public void RescuesAPilotThroughTheAirlockAndKillsOneLeftOutside()
    {
        Launch();
        FlyTo(Spawn("pilot"), 2.5f, 6);
        Land();
        Assert.Contains("CockpitTextBadMessage: Systems are ON", Run("r"));
        string output = Run("e") + RunUntil("CockpitTextGoodMessage: Pilot In Range", 3);
        Assert.Contains("CockpitTextGoodMessage: Systems OFF", output);
        Console("energy 1000");
        Assert.Contains("CockpitTextGoodMessage: Airlock Opened", Run("r"));
        Assert.Contains("CockpitTextBadMessage: Airlock is Open", Run("e"));

        int score = World.GameState.Score;
        output = RunUntil("CockpitTextGoodMessage: Pilot rescued!", 30);
        Assert.Contains("CockpitTextStatusAirlock: SEALED", output);
        Assert.Contains("CockpitTextPilotsRescued: 1/", output);
        Assert.False(World.ShipAirlockOpen);
        Assert.Equal(1, World.StatPilotsRescued);
        Assert.Equal(score + 200, World.GameState.Score);
        Assert.Equal(1500, World.ShipEnergy);

        // The emptied ship is the only one: nothing is on the scope.
        Assert.Contains("CockpitTextBadMessage: Ship Off Scope", Run("e", "e", "wait 2"));

        // Off again, beside a new ship: its pilot comes out and dies when the systems go on.
        Run("e", "l", "wait 2");
        FlyTo(Spawn("pilot"), 2.5f, 6);
        Land();
        Run("e");
        RunUntil("CockpitTextGoodMessage: Pilot In Range", 3);
        output = Run("e");
        Assert.Contains("CockpitTextBadMessage: Pilot Killed!", output);
        Assert.Contains("Switching to mode 'PilotKilledMode'", output);
        RunUntil("Switching to mode 'LandedMode'", 3);
        Assert.Equal(1, World.StatPilotsRescued);
    }

    [Fact]
    public void AliensAreKilledJamTheAirlockOrBreakTheCanopy()
    {
        Launch();
        FlyTo(Spawn("alien"), 2.5f, 6);
        Land();
        Run("e");
        RunUntil("CockpitTextGoodMessage: Pilot In Range", 3);
        WaitForAlien();
        int score = World.GameState.Score;
        string output = Run("e");
        Assert.Contains("CockpitTextGoodMessage: Alien Killed", output);
        Assert.Contains("Switching to mode 'PilotKilledMode'", output);
        Assert.Equal(score + 100, World.GameState.Score);
        Assert.Equal(1, World.StatEnemiesDestroyed);
        RunUntil("Switching to mode 'LandedMode'", 3);

        // With the airlock open it gets in, knocks away energy and jams the airlock.
        Run("e", "r");
        Console("alien");
        float energy = World.ShipEnergy;
        output = RunUntil("CockpitTextBadMessage: Alien in Ship!", 5) + Run("wait 3");
        Assert.Contains("CockpitTextStatusAirlock: SEALED", output);
        Assert.True(World.ShipEnergy < energy);
        Assert.Contains("CockpitTextBadMessage: Airlock Jammed", Run("r"));

        // At the closed airlock the next one jumps at the canopy until it breaks.
        Console("energy", "alien");
        WaitForAlien();
        Console("energy");
        output = RunUntil("Switching to mode 'GameOverMode'", 15);
        Assert.Contains("Switching to mode 'ShipGlassBrokenMode'", output);
        Assert.Contains("CockpitTextStatusCockpit: BREACHED", output);
        Assert.False(World.GameState.GameInProgress);
    }

    [Fact]
    public void AnAceIsWorthMoreCallsTheMothershipAndTheHoldTakesTwentyPilots()
    {
        // The rules need no terrain: landed on the flat ground of the title scene, with a crashed
        // ship holding the ace just ahead.
        BootToTitle();
        World.ActiveMode = new LandedMode(World);
        (World.ShipSystemsOn, World.ShipEnergy, World.StatPilotsRescued, World.WorldPilotsNeededCount) = (true, 4500, 2, 4);
        int score = World.GameState.Score;
        SpawnAhead().Populated = PilotType.Ace;
        Run("e");
        RunUntil("CockpitTextGoodMessage: It's the Ace!", 3);
        Run("r");
        RunUntil("CockpitTextGoodMessage: Pilot rescued!", 30);
        Assert.Equal(World.ShipMaxEnergy, World.ShipEnergy);
        Assert.Equal(score + 2000, World.GameState.Score);
        Assert.Equal(3, World.StatPilotsRescued);
        Assert.True(World.WorldMothershipArriving);

        // With twenty rescued on this level, the next ship keeps its pilot.
        World.StatPilotsRescued = World.GameState.PilotsRescuedByLevel[World.GameState.CurrentLevel] + 20;
        var ship = SpawnAhead();
        string output = Run("e", "e") + RunUntil("CockpitTextBadMessage: Ship Hold Full", 3);
        Assert.DoesNotContain("Pilot In Range", output);
        Assert.Equal(PilotType.Pilot, ship.Populated);
    }

    // Spawns a crashed ship with a pilot through the console and moves it 2 units ahead.
    EntityCrashedShipScript SpawnAhead()
    {
        Console("spawn pilot");
        var ship = World.Entities.Last();
        ship.ObjectC.position = World.PlayerPosition + World.PlayerContainer.transform.forward * 2;
        ship.UpdatePositions();
        return (EntityCrashedShipScript)ship.Behaviour;
    }

    // A new game, launched from the mothership until the ship flies by hand; then the crashed
    // ships, turrets and saucers are taken away, so that only those spawned later are near, and
    // the ship slows down. The level's Ace counts as found, so that no pilot turns into it by chance.
    void Launch()
    {
        BootToTitle();
        Run("enter", "enter");
        RunUntilManualFlight();
        World.GameState.AceFoundByLevel[World.GameState.CurrentLevel] = true;
        Console("despawn ship", "despawn turret", "despawn saucer");
        Run("hold s 2");
    }

    // Spawns a crashed ship with the given occupant and returns its position.
    Vector3 Spawn(string occupant)
    {
        var match = Regex.Matches(Console("energy", "spawn " + occupant), @"Spawned crashed ship \(\w+\) at \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)").Last();
        float[] xyz = Enumerable.Range(1, 3).Select(i => float.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(xyz[0], xyz[1], xyz[2]);
    }

    // Puts the ship the distance west of the crashed ship, facing it, at the height above the
    // ground there (the console's sshotat sets the place and the heading).
    string FlyTo(Vector3 ship, float distance, float height)
    {
        var place = new Vector3(ship.x - distance, 0, ship.z);
        place.y = World.TerrainMain.SampleHeight(place) + height;
        return Console(string.Format(CultureInfo.InvariantCulture, "sshotat {0} {1} {2} 1 0 0 232", place.x, place.y, place.z));
    }

    string Land() => Run("l") + RunUntil("Switching to mode 'LandedMode'", 30);

    // Lets the alien at the airlock show itself at the canopy.
    void WaitForAlien()
    {
        for (int i = 0; i < 40 && !World.AlienGroup.activeSelf; i++)
            Run("wait 0.5");
        Assert.True(World.AlienGroup.activeSelf);
    }

    // Runs the commands in the debug console, then closes it unless a command did.
    string Console(params string[] commands)
    {
        string output = Run("backquote");
        foreach (var command in commands)
            output += Run("type " + command, "enter");
        return World.ActiveMode is ConsoleMode ? output + Run("backquote") : output;
    }
}
