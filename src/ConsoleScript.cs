/*
 * Parses one typed debug command line into a lowercase command word and its arguments, then runs
 * the matching case against the WorldScript passed to the constructor. The cases read or set
 * world, terrain, ship and game-state values, spawn or remove entities, or swap the active mode.
 * Some cases run others by calling Execute again with a built string, so 'seed', 'trand' and
 * 'level' feed into 'tregen'. Every printed reply goes through PrintConsole, which appends to
 * World.ConsoleOutput and trims it to a bounded size. Any exception thrown while parsing or
 * running a command is caught and shown as a red error line instead of escaping.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class ConsoleScript
{
    /// <summary>
    /// Every command and PrintConsole dereference World, so the world given here has to stay valid
    /// for as long as the console is used.
    /// </summary>
    public ConsoleScript(WorldScript world)
    {
        this.World = world;
    }

    public WorldScript World { get; }

    /// <summary>
    /// Runs a single command line and never rethrows; a bad argument stops the command where it
    /// fails, and changes made before that point stay in place.
    /// </summary>
    public void Execute(string command)
    {
        try
        {
            // Splitting only on spaces with empty entries removed turns "TP  10 5  -3" into
            // command "tp" and args ["10","5","-3"]. An empty or all-space line leaves no entries,
            // so reading index 0 throws and the catch prints the error.
            string[] commandSplit = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Only the command word is lowercased. Arguments keep their case, so the on/off cases
            // compare against exactly "on", and "debug ON" hides the panel.
            command = commandSplit[0].ToLower();

            // The copy leaves out the command word, so args.Length is the argument count that each
            // case checks.
            string[] args = new string[commandSplit.Length - 1];
            for (int i = 1; i < commandSplit.Length; i++)
            {
                args[i - 1] = commandSplit[i];
            }
            
            switch (command)
            {
                case "version":
                    PrintConsole("** Fractalus version <color=lime>" + Common.Version + "</color>");
                    PrintConsole("Original by Lucasfilm Games © 1984");
                    PrintConsole("Fan remake by Sample Games 2010-2020 www.samplegames.example");
                    PrintConsole("---");
                    break;

                case "help":
                    // With no argument page 1 is shown. Text that is not an integer throws in
                    // int.Parse and reaches the catch, while a number outside 1-4 reaches the
                    // default message.
                    int helpPageNumber = args.Length == 0 ? 1 : int.Parse(args[0]);
                    // Printed as the page total, so it has to match the numbered cases below.
                    int helpPageCount = 4;

                    PrintConsole("Help <{0}/{1}>", helpPageNumber, helpPageCount);
                    switch (helpPageNumber)
                    {
                        case 1:
                            PrintConsole("  loc");
                            PrintConsole("  tp (x) (y) (z)");
                            PrintConsole("  spawn (entitytype) [count] OR [x] [y] [z]");
                            PrintConsole("  despawn (entitytype)");
                            PrintConsole("  energy (amount)");
                            PrintConsole("  damage (amount)");
                            PrintConsole("  time (time)");
                            PrintConsole("  mode (newmode)");
                            break;
                        case 2:
                            PrintConsole("  debug (on/off)");
                            PrintConsole("  tpe (terrainpixelerror)");
                            PrintConsole("  tbmd (terrainbasemapdistance)");
                            PrintConsole("  edge (on/off)");
                            PrintConsole("  altfade (on/off)");
                            PrintConsole("  tcol (on/off)");
                            PrintConsole("  rmap (on/off)");
                            PrintConsole("  trmap (on/off)");
                            break;
                        case 3:
                            PrintConsole("  fog (on/off)");
                            PrintConsole("  spdlimit (on/off)");
                            PrintConsole("  level (levelnum)");
                            PrintConsole("  maxlevel (levelnum)");
                            PrintConsole("  minlevel (levelnum)");
                            PrintConsole("  droid (on/off)");
                            PrintConsole("  seed (seed)");
                            PrintConsole("  trand (level)");
                            break;
                        case 4:
                            PrintConsole("  tregen");
                            PrintConsole("  lat (latitude)");
                            PrintConsole("  sshot");
                            PrintConsole("  sshotat (x) (y) (z) (fwx) (fwy) (fwz) (time)");
                            PrintConsole("  alien");
                            PrintConsole("  newhighscore (level) (score)");
                            break;
                        default:
                            PrintConsole("Invalid help page");
                            break;
                    }
                    break;

                case "loc":
                    PrintConsole("Location: {0}", World.PlayerContainer.transform.position);
                    break;

                case "tp":
                    if (args.Length != 3)
                    {
                        PrintConsole("<color=red>Usage:</color> tp (x) (y) (z)");
                        break;
                    }

                    // All three values are parsed before the assignment, so one bad coordinate
                    // throws and the player does not move.
                    World.PlayerContainer.transform.position = new Vector3(float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2]));
                    break;

                case "spawn":
                    // Accepted forms are the type alone (one spawn at a random spot), the type
                    // plus a count, or the type plus x, y and z.
                    if (args.Length != 1 && args.Length != 2 && args.Length != 4)
                    {
                        PrintConsole("<color=red>Usage:</color> spawn (entitytype) [count] OR [x] [y] [z]");
                        break;
                    }

                    // The count is read only in the two-argument form. A count of zero or less
                    // runs the loop no times and prints nothing.
                    int amt = 1;
                    if (args.Length == 2) amt = int.Parse(args[1]);
                    
                    for (int n = 0; n < amt; n++)
                    {
                        // Picks a random point in a 200-by-200 square around the origin at an
                        // altitude from 0 to 40. The altitude is redrawn until it is strictly
                        // above the terrain height at that x/z.
                        float spawnX = UnityEngine.Random.Range(-100f, 100f);
                        float spawnAlt = UnityEngine.Random.Range(0f, 40f);
                        float spawnZ = UnityEngine.Random.Range(-100f, 100f);
                        while (spawnAlt <= World.TerrainMain.SampleHeight(new Vector3(spawnX, 0, spawnZ)))
                        {
                            spawnAlt = UnityEngine.Random.Range(0f, 40f);
                        }
                        // Explicit coordinates replace the random point, but the random draw above
                        // still runs first. A requested altitude below ground is lifted to half a
                        // unit over the terrain: y 2 over ground at height 5 becomes 5.5.
                        if (args.Length == 4)
                        {
                            spawnX = float.Parse(args[1]);
                            spawnAlt = float.Parse(args[2]);
                            spawnZ = float.Parse(args[3]);
                            if (spawnAlt < World.TerrainMain.SampleHeight(new Vector3(spawnX, 0, spawnZ)))
                            {
                                spawnAlt = World.TerrainMain.SampleHeight(new Vector3(spawnX, 0, spawnZ)) + 0.5f;
                            }
                        }
                        Vector3 spawnPos = new Vector3(spawnX, spawnAlt, spawnZ);

                        // Only the saucer is created at spawnPos. Turrets and crashed ships are
                        // placed by World methods that take no position, and spawnPos is
                        // overwritten with the position they return, so the message shows where
                        // they went. An unknown type prints its message once per loop pass.
                        switch (args[0])
                        {
                            case "turret":
                                spawnPos = World.PlaceNewTurret(true);
                                PrintConsole("Spawned turret at <color=lime>{0}</color>", spawnPos);
                                break;
                            case "saucer":
                                World.CreateSaucer(spawnPos);
                                PrintConsole("Spawned saucer at <color=lime>{0}</color>", spawnPos);
                                break;
                            case "ship":
                                spawnPos = World.PlaceNewCrashedShip(true, PilotType.None);
                                PrintConsole("Spawned crashed ship (empty) at <color=lime>{0}</color>", spawnPos);
                                break;
                            case "pilot":
                                spawnPos = World.PlaceNewCrashedShip(true, PilotType.Pilot);
                                PrintConsole("Spawned crashed ship (pilot) at <color=lime>{0}</color>", spawnPos);
                                break;
                            case "alien":
                                spawnPos = World.PlaceNewCrashedShip(true, PilotType.Alien);
                                PrintConsole("Spawned crashed ship (alien) at <color=lime>{0}</color>", spawnPos);
                                break;
                            case "ace":
                                spawnPos = World.PlaceNewCrashedShip(true, PilotType.Ace);
                                PrintConsole("Spawned crashed ship (ace) at <color=lime>{0}</color>", spawnPos);
                                break;
                            default:
                                PrintConsole("Unknown entity type '{0}'", args[0]);
                                break;
                        }
                    }
                    break;

                case "despawn":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> despawn (entitytype)");
                        break;
                    }
                    // The names here differ from spawn: 'ship' removes every crashed ship whatever
                    // it holds, and there are no 'pilot', 'alien' or 'ace' entries.
                    switch (args[0])
                    {
                        case "saucer":
                            int saucers = 0;
                            // Loops over a copied array, so the loop does not enumerate
                            // World.Entities itself while Destroy runs on its members. An entity
                            // is counted only when its Behaviour has the matching type.
                            foreach (WorldEntity worldEntity in World.Entities.ToArray())
                            {
                                if (worldEntity.Behaviour is EntitySaucerScript)
                                {
                                    worldEntity.Destroy();
                                    saucers++;
                                }
                            }
                            PrintConsole("Removed {0} saucers", saucers);
                            break;
                        case "ship":
                            int ships = 0;
                            foreach (WorldEntity worldEntity in World.Entities.ToArray())
                            {
                                if (worldEntity.Behaviour is EntityCrashedShipScript)
                                {
                                    worldEntity.Destroy();
                                    ships++;
                                }
                            }
                            PrintConsole("Removed {0} crashed ships", ships);
                            break;
                        case "turret":
                            int turrets = 0;
                            foreach (WorldEntity worldEntity in World.Entities.ToArray())
                            {
                                if (worldEntity.Behaviour is EntityTurretScript)
                                {
                                    worldEntity.Destroy();
                                    turrets++;
                                }
                            }
                            PrintConsole("Removed {0} turrets", turrets);
                            break;
                        default:
                            PrintConsole("Unknown entity '{0}'", args[0]);
                            break;
                    }
                    break;

                case "energy":
                    // With exactly one argument that value is stored as given. With none, or with
                    // two or more, energy is refilled to ShipMaxEnergy, and the result is printed
                    // either way.
                    if (args.Length == 1)
                    {
                        World.ShipEnergy = float.Parse(args[0]);
                    }
                    else
                    {
                        World.ShipEnergy = World.ShipMaxEnergy;
                    }
                    PrintConsole("Energy = <color=green>" + World.ShipEnergy + "</color>");
                    break;

                case "time":
                    // Without an argument this only prints the current time and the time recorded
                    // at level start.
                    if (args.Length == 1)
                    {
                        World.TimeOfDay = float.Parse(args[0]);
                    }
                    PrintConsole("Time = <color=green>" + World.TimeOfDay + "</color> (Start: <color=green>" + World.TimeOfDayAtLevelStart + "</color>)");
                    break;
                
                case "completelevel":
                    // Sets the rescued-pilot count equal to the number the level needs and raises
                    // the mothership-arriving flag; nothing is printed.
                    World.StatPilotsRescued = World.WorldPilotsNeededCount;
                    World.WorldMothershipArriving = true;
                    break;

                case "mode":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> mode (modename)");
                        break;
                    }
                    // Each name builds a new mode object for World. An unrecognised name falls to
                    // the empty default and leaves the active mode unchanged without a message.
                    switch (args[0])
                    {
                        case "intro":
                            World.ActiveMode = new IntroMovieMode(World);
                            break;
                        case "title":
                            World.ActiveMode = new TitleMode(World);
                            break;
                        case "docked":
                            World.ActiveMode = new DockedMode(World);
                            break;
                        case "dockexit":
                            World.ActiveMode = new DockExitMode(World);
                            break;
                        case "dockentry":
                            World.ActiveMode = new DockEntryMode(World);
                            break;
                        case "levelentry":
                            World.ActiveMode = new LevelEntryMode(World);
                            break;
                        case "levelexit":
                            World.ActiveMode = new LevelExitMode(World);
                            break;
                        case "landing":
                            World.ActiveMode = new LandingMode(World);
                            break;
                        case "landed":
                            World.ActiveMode = new LandedMode(World);
                            break;
                        case "launching":
                            World.ActiveMode = new LaunchingMode(World);
                            break;
                        case "manual":
                            World.ActiveMode = new ManualMode(World);
                            break;
                        case "loading":
                            World.ActiveMode = new LoadingMode(World);
                            break;
                        case "paused":
                            // The right side is evaluated before the assignment, so paused,
                            // options, help and highscores receive the mode that was active when
                            // the command ran, which may be a ConsoleMode.
                            World.ActiveMode = new PausedMode(World, World.ActiveMode);
                            break;
                        case "options":
                            World.ActiveMode = new OptionsMode(World, World.ActiveMode);
                            break;
                        case "help":
                            World.ActiveMode = new HelpMode(World, World.ActiveMode);
                            break;
                        case "newgame":
                            World.ActiveMode = new NewGameMode(World);
                            break;
                        case "highscores":
                            World.ActiveMode = new HighScoresMode(World, World.ActiveMode);
                            break;
                        case "shipcrashed":
                            World.ActiveMode = new ShipCrashedMode(World);
                            break;
                        case "gameover":
                            World.ActiveMode = new GameOverMode(World);
                            break;
                        case "gamecomplete":
                            World.ActiveMode = new GameCompleteMode(World);
                            break;
                            default:
                            break;
                    }
                    break;

                case "damage":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> damage (amount)");
                        break;
                    }

                    World.DamageShip(float.Parse(args[0]), false);
                    break;

                case "debug":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> debug (on/off)");
                        break;
                    }

                    // The panel is shown only for exactly "on"; any other word hides it.
                    World.DebugPanel.gameObject.SetActive(args[0] == "on");
                    break;

                case "edge":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> edge (on/off)");
                        break;
                    }

                    World.DebugWorldEdge.gameObject.SetActive(args[0] == "on");
                    break;

                case "trmap":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> trmap (on/off)");
                        break;
                    }

                    bool tm = args[0] == "on";
                    // Debug textures are generated only when the map is switched on; switching it
                    // off only hides the group.
                    World.DebugTerrainTextureGroup.gameObject.SetActive(tm);
                    if (tm)
                    {
                        World.TerrainGen.GenerateDebugTextures();
                    }
                    break;

                case "rmap":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> rmap (on/off)");
                        break;
                    }

                    World.DebugRadarMapFullGroup.gameObject.SetActive(args[0] == "on");
                    break;

                case "altfade":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> altfade (on/off)");
                        break;
                    }

                    World.EnableAltitudeFade = args[0] == "on";
                    break;

                case "fog":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> fog (on/off)");
                        break;
                    }

                    World.EnableFog = args[0] == "on";
                    break;

                case "spdlimit":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> spdlimit (on/off)");
                        break;
                    }

                    World.EnableShipSpeedLimits = args[0] == "on";
                    break;

                case "tcol":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> tcol (on/off)");
                        break;
                    }

                    World.EnableTerrainCollision = args[0] == "on";
                    break;

                case "tpe":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> tpe (value)");
                        break;
                    }

                    // The value is parsed inside the loop, once per terrain, so text that is not
                    // an integer throws on the first terrain before any terrain changes. The int
                    // is converted to the float terrain property.
                    GameObject[] terrains = World.TerrainAll;
                    for (int i = 0; i < terrains.Length; i++)
                    {
                        terrains[i].GetComponent<Terrain>().heightmapPixelError = int.Parse(args[0]);
                    }
                    break;

                case "tbmd":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> tbmd (value)");
                        break;
                    }

                    // Same pattern as 'tpe', applied to each terrain's basemap distance.
                    GameObject[] terrains2 = World.TerrainAll;
                    for (int i = 0; i < terrains2.Length; i++)
                    {
                        terrains2[i].GetComponent<Terrain>().basemapDistance = int.Parse(args[0]);
                    }
                    break;

                case "level":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> level (levelnum)");
                        break;
                    }

                    // The level number is stored before PrepareLevel runs, so PrepareLevel works
                    // with the new level.
                    World.GameState.CurrentLevel = int.Parse(args[0]);
                    World.PrepareLevel();
                    break;

                case "maxlevel":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> maxlevel (levelnum)");
                        break;
                    }

                    // Only stores the value; no level is prepared here, and the same holds for
                    // 'minlevel'.
                    World.GameState.MaxLevel = int.Parse(args[0]);
                    break;

                case "minlevel":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> minlevel (levelnum)");
                        break;
                    }

                    World.GameState.MinLevel = int.Parse(args[0]);
                    break;

                case "droid":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> droid (on/off)");
                        break;
                    }
                    // The name is regenerated whether droid mode is turned on or off. Integer
                    // Random.Range excludes its upper bound, so the name is
                    // letter-digit-letter-digit: 0-25 plus 65 gives 'A'-'Z', and 0-9 gives one
                    // digit, as in "K3P7".
                    World.GameState.DroidMode = args[0] == "on";
                    World.GameState.DroidName = string.Format(
                        "{0}{1}{2}{3}",
                        (char)(UnityEngine.Random.Range(0, 26) + 65),
                        UnityEngine.Random.Range(0, 10),
                        (char)(UnityEngine.Random.Range(0, 26) + 65),
                        UnityEngine.Random.Range(0, 10)
                    );
                    break;

                case "seed":
                    if (args.Length != 1)
                    {
                        PrintConsole("<color=red>Usage:</color> seed (value)");
                        break;
                    }

                    int seedNum;
                    // Numeric text is used directly. Any other text is turned into an int with
                    // string.GetHashCode, so a word can also serve as a seed.
                    if (!int.TryParse(args[0], out seedNum))
                    {
                        seedNum = args[0].GetHashCode();
                    }

                    // The seed is assigned after Reset. 'tregen' then carries that seed across its
                    // own Reset and rebuilds the terrain with it.
                    World.TerrainGen.Reset();
                    World.TerrainGen.Seed = seedNum;
                    Execute("tregen");
                    break;

                case "trand":
                    // An optional level number is applied first through 'level', which prepares
                    // that level before the terrain is rebuilt.
                    if (args.Length == 1)
                    {
                        Execute("level " + args[0]);
                    }
                    // No seed is assigned after this Reset, so 'tregen' regenerates with whatever
                    // Seed the generator holds after Reset.
                    World.TerrainGen.Reset();
                    Execute("tregen");
                    break;

                case "tregen":
                    // The seed is saved before Reset and written back after it, so regeneration
                    // uses the current seed even if Reset changes it.
                    int oldSeedNum = World.TerrainGen.Seed;
                    World.TerrainGen.Reset();
                    World.TerrainGen.Seed = oldSeedNum;
                    // Generate runs first so that the latitude copied and the heights applied to
                    // every terrain come from this generation. PrepareLevel then runs on the
                    // rebuilt terrain.
                    World.TerrainGen.Generate();
                    World.Latitude = World.TerrainGen.Latitude;
                    World.TerrainGen.ApplyTerrain(World.TerrainAll);
                    World.PrepareLevel();
                    // The seed is reported in the Unity log and as an on-screen message, not on
                    // the console.
                    Debug.Log("Seed " + World.TerrainGen.Seed);
                    World.ShowGoodMessage("Seed " + World.TerrainGen.Seed);
                    break;

                case "lat":
                    if (args.Length == 1)
                    {
                        // A latitude set here stays only until the next 'tregen', which copies the
                        // latitude from the generator again.
                        World.Latitude = float.Parse(args[0]);
                    }
                    PrintConsole("lat=<color=green>" + World.Latitude + "</color>");
                    break;

                case "sshot":
                    // The screenshot is only requested through a flag. If the console mode is
                    // active, the mode it was opened over is restored.
                    World.TakeScreenshot = true;
                    if (World.ActiveMode is ConsoleMode)
                    {
                        World.ActiveMode = ((ConsoleMode)World.ActiveMode).PriorMode;
                    }
                    break;

                case "sshotat":
                    if (args.Length != 7)
                    {
                        PrintConsole("<color=red>Usage:</color> sshotat (x) (y) (z) (fwx) (fwy) (fwz) (time)");
                        break;
                    }
                    // The seven values are parsed and assigned in order, so a bad value in a later
                    // argument throws after the position or facing has already changed. Time of
                    // day is set before the screenshot flag.
                    World.PlayerContainer.transform.position = new Vector3(float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2]));
                    World.PlayerContainer.transform.forward = new Vector3(float.Parse(args[3]), float.Parse(args[4]), float.Parse(args[5]));
                    World.TimeOfDay = float.Parse(args[6]);
                    World.TakeScreenshot = true;
                    if (World.ActiveMode is ConsoleMode)
                    {
                        World.ActiveMode = ((ConsoleMode)World.ActiveMode).PriorMode;
                    }
                    break;

                case "alien":
                    // Places an alien pilot marker one unit below the player's position.
                    World.CreatePilotMarker(World.PlayerPosition + new Vector3(0, -1, 0), PilotType.Alien);
                    break;

                case "newhighscore":
                    if (args.Length != 2)
                    {
                        PrintConsole("<color=red>Usage:</color> newhighscore (level) (score)");
                        break;
                    }

                    // Only a score that IsHighScore accepts opens the high-score mode with the
                    // given level and score; otherwise nothing happens and nothing is printed.
                    if (World.GameHighScores.IsHighScore(int.Parse(args[1])))
                    {
                        World.ActiveMode = new HighScoresMode(World, int.Parse(args[0]), int.Parse(args[1]));
                    }
                    break;

                default:
                    // Reports the lowercased command word, not the text as typed.
                    PrintConsole("<color=red>Unknown command '{0}'</color>", command);
                    break;
            }
        }
        catch (Exception e)
        {
            // Any exception from parsing or from the World calls ends here, and only its Message
            // is shown.
            PrintConsole("<color=red>ERROR:</color> {0}", e.Message);

        }
    }

    /// <summary>
    /// Appends one formatted message to the console text and keeps the result within 1024
    /// characters and 25 line breaks.
    /// </summary>
    public void PrintConsole(string message, params object[] args)
    {
        // Each message is prefixed with a newline, so every call adds at least one line break. The
        // message always goes through string.Format, so braces in it are read as placeholders.
        string toPrint = "\n" + string.Format(message, args);
        string consoleText = World.ConsoleOutput.text + toPrint;
        // Past 1024 characters, the newest 1024 are kept and everything up to and including their
        // first newline is dropped, so no partial line remains at the top. If that tail holds no
        // newline, IndexOf gives -1 and the whole tail is kept.
        if (consoleText.Length > 1024)
        {
            consoleText = consoleText.Substring(consoleText.Length - 1024);
            consoleText = consoleText.Substring(consoleText.IndexOf('\n') + 1);
        }

        int lineBreakCount = 0;
        // Counts newlines from the end and cuts everything up to the 26th one found, leaving 25
        // line breaks. After 30 one-line messages, the last 26 remain.
        for (int i = consoleText.Length - 1; i > -1; i--)
        {
            if (consoleText[i] == '\n')
            {
                lineBreakCount++;
                if (lineBreakCount > 25)
                {
                    consoleText = consoleText.Substring(i + 1);
                    break;
                }
            }
        }
        World.ConsoleOutput.text = consoleText;
    }
}
