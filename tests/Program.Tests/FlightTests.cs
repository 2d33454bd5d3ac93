using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A new game, the launch, flight, weapons, the crash and the cockpit readouts. One test launches
/// for real (its terrain comes from the worker thread); the others continue a saved game in the
/// hangar and put the terrain and level in place through the debug console (`seed`), which is
/// faster and gives the same ground every time.
/// </summary>
public class FlightTests : Play
{
    [Fact]
    public void NewGamePanelPicksTheStartingLevelAndStartsTheGame()
    {
        PlayerPrefs.SetInt("HighScores_LastScore", 1234);
        PlayerPrefs.SetInt("HighScores_BestHighScore", 5678);
        Restart();
        BootToTitle();
        string panel = Run("enter", "screen");
        Assert.Contains("Switching to mode 'NewGameMode'", panel);
        Assert.Contains("NewGameStartingLevelText: 4", panel);
        Assert.Contains("NewGameLastScoreText: 1234", panel);
        Assert.Contains("NewGameHighScoreText: 5678", panel);
        Assert.Equal("", World.NewGameRankingLevelText.text);

        Assert.Contains("NewGameStartingLevelText: 5", Run("upArrow"));
        Assert.Contains("NewGameStartingLevelText: 6", Run("rightArrow"));
        Assert.Contains("NewGameStartingLevelText: 5", Run("downArrow"));
        Run("hold upArrow 3");
        Assert.Equal(Common.FormatMonospace("{0}", 16), World.NewGameStartingLevelText.text);
        Run("hold leftArrow 3");
        Assert.Equal(Common.FormatMonospace("{0}", 1), World.NewGameStartingLevelText.text);

        Assert.Contains("Switching to mode 'TitleMode'", Run("escape"));
        Assert.False(World.NewGamePanel.activeSelf);
        Assert.Equal("", PlayerPrefs.GetString("GameState"));

        // The panel starts again from the saved starting level; Enter starts the game there.
        Assert.Contains("NewGameStartingLevelText: 4", Run("enter"));
        string start = Run("upArrow", "upArrow", "enter");
        Assert.Contains("Switching to mode 'DockExitMode'", start);
        Assert.StartsWith("gip=1||s=0||cl=6||sl=6||minl=6||maxl=6||", PlayerPrefs.GetString("GameState"));
        Assert.True(World.GameState.GameInProgress);
    }

    [Fact]
    public void LaunchGeneratesTheTerrainPreparesTheLevelAndDescends()
    {
        BootToTitle();
        Assert.Contains("CockpitTextGoodMessage: Stand by...", Run("enter", "enter"));
        Assert.IsType<DockExitMode>(World.ActiveMode);
        Assert.Equal(0, World.ShipEnergy);
        Run("wait 3");
        Assert.Equal(World.ShipMaxEnergy, World.ShipEnergy);
        Run("wait 2.5");
        Assert.Equal(1.5f, World.LaunchDoorUpper.transform.localPosition.y, 1);
        Assert.Equal(-1.5f, World.LaunchDoorLower.transform.localPosition.y, 1);

        // Short steps, so that the descent is seen from its start.
        for (float t = 0; t < 300 && World.ActiveMode is DockExitMode; t += 0.1f)
            Run("wait 0.1");
        Assert.IsType<LevelEntryMode>(World.ActiveMode);
        Assert.InRange(World.PlayerPosition.y, 150f, 160f);

        // The generated terrain is on every tile, and the ground heights follow it.
        var data = World.TerrainMain.terrainData;
        Assert.NotNull(data);
        foreach (var tile in World.TerrainAll)
        {
            Assert.Same(data, tile.GetComponent<Terrain>().terrainData);
            Assert.Same(data, tile.GetComponent<TerrainCollider>().terrainData);
        }
        var heights = Enumerable.Range(0, 20).Select(i => World.TerrainMain.SampleHeight(new Vector3(i * 10 - 100, 0, i * 7 - 70))).ToList();
        Assert.True(heights.Max() - heights.Min() > 5, string.Join(", ", heights));
        Assert.All(heights, h => Assert.InRange(h, 0f, 30f));

        int seed = World.TerrainGen.Seed;
        Assert.Equal($"{(seed >> 16) & 0xFFFF:x4}-{seed & 0xFFFF:x4}", World.CockpitTextSector.text);
        var turrets = World.GetEntityScripts<EntityTurretScript>();
        var ships = World.GetEntityScripts<EntityCrashedShipScript>();
        Assert.Equal((int)(64 * Common.TerrainCellTurretChance[4]), turrets.Length);
        Assert.Equal(8, ships.Count(s => s.Populated == PilotType.Pilot));
        Assert.Equal(4, ships.Count(s => s.Populated == PilotType.None));
        Assert.All(turrets, t => Assert.Equal(World.TerrainMain.SampleHeight(t.Entity.Position), t.Entity.Position.y, 3));

        string descent = RunUntil("Switching to mode 'ManualMode'", 20);
        Assert.Contains("CockpitTextGoodMessage: Welcome to ", descent);
        Assert.True(World.PlayerPosition.y < 28);
    }

    [Fact]
    public void ArrowsSteerKeysSetTheSpeedAndTheGroundAndCeilingHold()
    {
        FlyFrom(5, 0, 34, 0);
        Command("despawn turret");
        var ship = World.PlayerContainer.transform;
        Assert.InRange(World.ShipVelocity, World.ShipMinSpeed - 0.05f, World.ShipMinSpeed);

        // The flight score counts a point a second, and flying costs a little energy.
        int score = World.GameState.Score;
        float energy = World.ShipEnergy;
        Run("wait 2");
        Assert.InRange(World.GameState.Score - score, 1, 3);
        float flying = energy - World.ShipEnergy;
        Assert.InRange(flying, 1f, 20f);

        // Nose down onto the flat ground by a crashed ship: scraping along it costs far more.
        Run("hold downArrow 1");
        var wreck = World.GetEntityScripts<EntityCrashedShipScript>()[0].Entity.Position;
        Command($"tp {wreck.x} {wreck.y} {wreck.z}");
        energy = World.ShipEnergy;
        Run("wait 2");
        Assert.True(energy - World.ShipEnergy > 5 * flying, $"{energy - World.ShipEnergy} against {flying}");
        Assert.True(World.PlayerPosition.y >= World.TerrainMain.SampleHeight(World.PlayerPosition));

        // Left turns the nose left (yaw falls), up lifts it.
        Command("tp 0 30 0");
        float yaw = ship.eulerAngles.y, climb = ship.forward.y;
        Run("hold leftArrow 1");
        Assert.InRange(Common.ClampAnglePosNeg(ship.eulerAngles.y - yaw), -60f, -20f);
        Run("hold upArrow 1");
        Assert.True(ship.forward.y > climb + 0.3f, $"{climb} to {ship.forward.y}");

        // W speeds up at 1.6 a second up to the level's top speed; S slows down.
        Run("hold w 2");
        Assert.InRange(World.ShipVelocity, World.ShipMinSpeed + 2.5f, World.ShipMinSpeed + 3.5f);
        Run("hold w 4");
        Assert.InRange(World.ShipVelocity, World.ShipMaxSpeed - 0.05f, World.ShipMaxSpeed);
        Run("hold s 1");
        Assert.InRange(World.ShipVelocity, World.ShipMaxSpeed - 2f, World.ShipMaxSpeed - 1.2f);

        // Climbing, the ship stops at the ceiling.
        Command("sshotat 0 33 0 1 0.5 0 232");
        float top = 0;
        for (int i = 0; i < 10; i++)
        {
            Run("wait 0.1");
            top = Mathf.Max(top, World.PlayerPosition.y);
        }
        Assert.InRange(top, Common.ManualModeMaximumAltitude - 0.01f, Common.ManualModeMaximumAltitude + 0.2f);
    }

    [Fact]
    public void BoltsDestroyTurretsAndSaucersAndTurretsThatSeeTheShipFire()
    {
        // From level 4 a saucer comes by itself, after twice the level's delay. A bolt hit takes
        // 100 of its 1000, and a pass lasts 5 s with a bolt every 0.85 s, so its approach is made
        // straight and slower, for ten bolts fired ahead to meet it.
        FlyFrom(4, 0, 34, 0);
        float start = Time.time;
        Command("despawn turret");
        for (float t = 0; t < 30 && World.GetEntityScripts<EntitySaucerScript>().Length == 0; t += 0.5f)
            Run("wait 0.5");
        var saucer = World.GetEntityScripts<EntitySaucerScript>().Single();
        Assert.InRange(Time.time - start, 2 * Common.SaucerSpawnDelay[4], 2 * Common.SaucerSpawnDelay[4] + 2);
        saucer.ApproachSideOffset = saucer.ApproachSineAmplitude = 0;
        saucer.DistanceCloseRate = 5;
        int score = World.GameState.Score;
        string shot = "";
        for (float t = 0; t < 16 && !saucer.Entity.IsDestroyed(); t += 0.5f)
            shot += Run("hold space 0.5");
        Assert.Contains("CockpitTextGoodMessage: Saucer Destroyed", shot);
        Assert.InRange(World.GameState.Score - score, 250, 267);
        Assert.Equal(1, World.StatEnemiesDestroyed);

        // Below level 4 no saucer comes, though the check then runs every frame.
        Command("level 3");
        Run("wait 1");
        Assert.Empty(World.GetEntityScripts<EntitySaucerScript>());

        // A bolt flies from the ship and strikes the ground.
        Command("despawn turret", $"sshotat 0 {World.TerrainMain.SampleHeight(Vector3.zero) + 5} 0 0.01 -1 0 232");
        Run("hold space 0.05");
        var bolt = World.Entities.Single(e => e.Behaviour is EntityAMBBoltScript);
        var from = bolt.Position;
        Run("wait 0.05");
        Assert.InRange(Vector3.Distance(bolt.Position, from), 1.5f, 2.5f);
        Run("wait 0.3");
        Assert.True(bolt.IsDestroyed());
        var strike = World.GetEntityScripts<EntityLaserStrikeScript>().Single().Entity.Position;
        Assert.Equal(World.TerrainMain.SampleHeight(strike), strike.y, 0);

        // Bolts from above hit a turret; the tenth destroys it. (The ship is set a little inward:
        // a bolt that starts past the world's edge is wrapped to the far side.)
        Command("spawn turret");
        var turret = World.GetEntityScripts<EntityTurretScript>().Single().Entity;
        var at = turret.Position;
        score = World.GameState.Score;
        Command($"sshotat {at.x - Math.Sign(at.x) / 4f} {at.y + 9} {at.z - Math.Sign(at.z) / 4f} 0.01 -1 0 232");
        Run("hold space 7");
        Assert.False(turret.IsDestroyed());
        string hit = "";
        for (float t = 0; t < 10 && !turret.IsDestroyed(); t += 0.5f)
            hit += Run("hold space 0.5");
        Assert.Contains("CockpitTextGoodMessage: Turret Destroyed", hit);
        Assert.Contains("CockpitTextEnemiesDestroyed: 1", hit);
        Assert.Equal(1, World.StatEnemiesDestroyed);
        Assert.InRange(World.GameState.Score - score, 100, 112);
        Assert.Empty(World.GetEntityScripts<EntityTurretScript>());
        Assert.Single(World.GetEntityScripts<EntityExplosionScript>());

        // A turret that sees the ship within 40 units locks on step by step, as the dots show,
        // then its beams hit and cost energy.
        Command("spawn turret");
        turret = World.GetEntityScripts<EntityTurretScript>().Single().Entity;
        at = turret.Position;
        Command($"sshotat {at.x - 3} {Mathf.Min(at.y + 8, 34)} {at.z} 1 0 0 232", "energy");
        var seen = new HashSet<int>();
        for (float t = 0; t < 15 && World.TurretLockStage < 6; t += 0.2f)
        {
            Run("wait 0.2");
            int stage = World.TurretLockStage;
            seen.Add(stage);
            if (stage > 0)
            {
                for (int i = 0; i < 6; i++)
                    Assert.Same(i < stage ? World.MaterialHudDotOnYellow : World.MaterialHudDotOff, World.CockpitLockDots[i].GetComponent<Image>().material);
            }
        }
        Assert.Equal(6, World.TurretLockStage);
        Assert.True(seen.Count >= 5, string.Join(", ", seen));
        // A beam may miss (its aim is offset at random); one that hits costs 350.
        float hitCost = 0;
        bool fired = false;
        for (float t = 0; t < 20 && hitCost < 350; t += 0.1f)
        {
            float energy = World.ShipEnergy;
            Run("wait 0.1");
            hitCost = energy - World.ShipEnergy;
            fired |= World.GetEntityScripts<EntityLaserBeamScript>().Length > 0;
        }
        Assert.True(fired);
        Assert.InRange(hitCost, 350f, 400f);

        // Out of its range the lock drops.
        Command($"tp {(at.x > 0 ? at.x - 100 : at.x + 100)} 34 {(at.z > 0 ? at.z - 100 : at.z + 100)}");
        Run("wait 0.2");
        Assert.Equal(0, World.TurretLockStage);
    }

    [Fact]
    public void WithTheEnergyGoneTheShipFallsCrashesAndTheGameIsOver()
    {
        FlyFrom(5, 0, 34, 0);
        var wreck = World.GetEntityScripts<EntityCrashedShipScript>()[0].Entity.Position;
        Command("despawn turret", $"tp {wreck.x} {wreck.y + 3} {wreck.z}", "energy 3");
        string depleted = RunUntil("Ship Energy Depleted", 5);
        Assert.Contains("CockpitTextBadMessage: Ship Energy Depleted", depleted);
        Assert.Contains("CockpitTextStatusThrusters: OFFLINE", depleted);
        Assert.Contains("CockpitTextStatusWings: DAMAGED", depleted);
        Assert.True(World.ShipDestroyed);
        Assert.IsType<ManualMode>(World.ActiveMode);
        float height = World.PlayerPosition.y;
        Run("wait 0.5");
        Assert.True(World.PlayerPosition.y < height);

        string crash = RunUntil("Switching to mode 'ShipCrashedMode'", 20);
        Assert.Contains("CockpitTextBadMessage: Ship Crashed", crash);
        Assert.Single(World.GetEntityScripts<EntityExplosionScript>());
        Assert.StartsWith("gip=0||", PlayerPrefs.GetString("GameState"));
        int score = World.GameState.Score;

        string over = RunUntil("Switching to mode 'GameOverMode'", 6);
        Assert.Contains($"GameOverLastScoreText: {score}", over);
        Assert.Contains("GameOverStartingLevelText: 5", over);
        Assert.True(World.GameOverPanel.activeSelf);
    }

    [Fact]
    public void CockpitReadoutsFollowThePlay()
    {
        FlyFrom(5, 0, 20, 0);
        string shown = Command("despawn turret", "energy 2500") + Run("screen");
        Assert.Contains("CockpitTextLevel: 05", shown);
        Assert.Contains("CockpitTextStatusEnergy: 50%", shown);
        Assert.Contains("CockpitTextStatusCockpit: OK", shown);
        Assert.Contains("CockpitTextStatusWings: OK", shown);
        Assert.Contains("CockpitTextStatusThrusters: ONLINE", shown);
        Assert.Contains("CockpitTextStatusAirlock: SEALED", shown);
        Assert.Contains($"CockpitTextScore: {World.GameState.Score}", shown);

        // The clock shows the time of day, 9 hours of 60 minutes a day: a minute a second.
        string clock = World.CockpitTextTime.text;
        float day = World.TimeOfDay / World.DayLength;
        Assert.Equal(Common.FormatMonospace("{0:d2}", (int)(day * 9)) + ":" + Common.FormatMonospace("{0:d2}", (int)(day * 540) % 60), clock);
        Run("wait 2");
        Assert.NotEqual(clock, World.CockpitTextTime.text);
        Assert.Equal(World.CockpitTextTime.text, World.CockpitTextTimeRPanel.text);

        // Altitude: the height and the ground below, out of 30, on bars of 120.
        float ground = World.TerrainMain.SampleHeight(World.PlayerPosition) + World.ShipMinimumAltitude;
        Assert.Equal(World.PlayerPosition.y / 30 * 120, World.CockpitMeterAltitudeHeight.GetComponent<RectTransform>().sizeDelta.y, 0);
        Assert.Equal(ground / 30 * 120, World.CockpitMeterAltitudeGround.GetComponent<RectTransform>().sizeDelta.y, 0);

        // Thrust: a dot for each tenth of the top speed.
        Assert.Equal(0, Lit(World.CockpitMeterThrust));
        Run("hold w 3");
        Assert.Equal((int)(World.ShipVelocity / World.ShipMaxSpeed * 10), Lit(World.CockpitMeterThrust));
        Assert.InRange(Lit(World.CockpitMeterThrust), 4, 6);

        // Pilot range: the nearest crashed ship with a pilot ahead, in whole km (250 m a unit).
        var wreck = World.GetEntityScripts<EntityCrashedShipScript>().First(c => c.Populated == PilotType.Pilot).Entity.Position;
        Assert.Contains("CockpitTextPilotRange: 3 km", Command($"sshotat {wreck.x - 10} {wreck.y + 3} {wreck.z} 1 0 0 232"));
        Assert.Contains("CockpitTextPilotRange: - --", Command($"sshotat {wreck.x - 10} {wreck.y + 3} {wreck.z} -1 0 0 232"));

        // Lock: the dots show how far a turret that sees the ship has locked on.
        Command("spawn turret");
        var at = World.GetEntityScripts<EntityTurretScript>().Single().Entity.Position;
        Command($"sshotat {at.x - 3} {Mathf.Min(at.y + 8, 34)} {at.z} 1 0 0 232");
        for (float t = 0; t < 10 && World.TurretLockStage < 2; t += 0.2f)
            Run("wait 0.2");
        Assert.Equal(World.TurretLockStage, Lit(World.CockpitLockDots));
        Assert.InRange(World.TurretLockStage, 2, 3);
    }

    // The dots lit on a meter.
    int Lit(GameObject[] dots) =>
        dots.Count(d => d.GetComponent<Image>().material == World.MaterialHudDotOnYellow);

    /// <summary>
    /// Continues a saved game at the level in the hangar, puts the terrain (a fixed seed) and the
    /// level in place through the debug console, fills the energy and flies from the point, heading
    /// +x as the hangar leaves the ship.
    /// </summary>
    void FlyFrom(int level, float x, float y, float z)
    {
        Common.DebugMode = true;
        new GameState().StartNewGame(level);
        Restart();
        BootToTitle();
        Assert.Contains("Switching to mode 'DockedMode'", Run("enter"));
        Assert.Contains("Seed 42", Command("seed 42", "energy", $"tp {x} {y} {z}", "mode manual"));
        Assert.IsType<ManualMode>(World.ActiveMode);
    }

    /// <summary>
    /// Runs the commands in the debug console, then closes it if it is still open.
    /// </summary>
    string Command(params string[] commands)
    {
        string output = Run("backquote");
        foreach (var command in commands)
            output += Run("type " + command, "enter");
        if (World.ActiveMode is ConsoleMode)
            output += Run("backquote");
        return output;
    }
}
