// Part of the Player (the host that plays the engine's player): the game's scene, built in code
// with blank art. Every field of WorldScript and of the other scene scripts holds an object with
// the components, named children and array lengths that the game's code uses; the prefabs carry
// the scripts that the game fetches from their clones. Objects are named after their fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class GameScene
{
    /// <summary>
    /// The scene name that TitleScript.PlayClick loads, read from that method's code (the operand
    /// of its ldstr), so that the name stays written in src/ only.
    /// </summary>
    public static readonly string Name = LoadedSceneName();

    /// <summary>
    /// The game's actions file, copied next to the game's assembly.
    /// </summary>
    public static string ActionsFile => Path.Combine(AppContext.BaseDirectory, "Controls.inputactions");

    // The hierarchy, by field name: the first name of each row is the parent of the others.
    // Objects under a canvas are UI objects (RectTransform; a plain GameObject gets an Image).
    static readonly string[][] Tree =
    {
        new[] { "UICanvas", "TitleStarBackground", "TitleLogo", "TitlePanel", "VRCalibrationPanel",
            "LoadingPanel", "NewGamePanel", "HighScoresPanel", "GameOverPanel", "OptionsPanel",
            "PausedPanel", "AbandonGamePanel", "HelpPanel", "CreditsPanel", "GameCompletePanel",
            "ControlRebindPanel", "ConsolePanel", "DebugPanel", "DebugTerrainTextureGroup",
            "DebugRadarMapFullGroup" },
        new[] { "TitlePanel", "TitleMenuContainer", "TitleVersionText" },
        new[] { "LoadingPanel", "LoadingItemText", "LoadingProgress" },
        new[] { "NewGamePanel", "NewGameStartingLevelText", "NewGameRankingLevelText",
            "NewGameLastScoreText", "NewGameHighScoreText" },
        new[] { "GameOverPanel", "GameOverStartingLevelText", "GameOverRankingLevelText",
            "GameOverLastScoreText", "GameOverHighScoreText" },
        new[] { "OptionsPanel", "OptionsMenuContainer" },
        new[] { "PausedPanel", "PausedMenuContainer" },
        new[] { "AbandonGamePanel", "AbandonGameMenuContainer" },
        new[] { "CreditsPanel", "CreditsContainer" },
        new[] { "GameCompletePanel", "GameCompleteContainer" },
        new[] { "ControlRebindPanel", "ControlRebindName", "ControlRebindBindingPanel",
            "ControlRebindMultiplePanel" },
        new[] { "ControlRebindBindingPanel", "ControlRebindCancel" },
        new[] { "ControlRebindMultiplePanel", "ControlRebindMultipleMenuContainer" },
        new[] { "ConsolePanel", "ConsoleOutput", "ConsoleInput" },
        new[] { "DebugPanel", "DebugTextLeft", "DebugTextRight", "DebugTextBottom" },
        new[] { "DebugTerrainTextureGroup", "DebugRTexTerrainGen", "DebugRTexTerrainRatio",
            "DebugRTexTerrainSplatA", "DebugRTexTerrainSplatB", "DebugRTexTerrainSplatC",
            "DebugRTexTerrainSplatD", "DebugRTexTerrainDetailA", "DebugRTexTerrainDetailB",
            "DebugRTexTerrainDetailC" },
        new[] { "CockpitCanvas", "HudFlatPanel", "HudWidePanel", "HudMinimalPanel", "HudCommonPanel",
            "CockpitInstrumentsOverlay", "CockpitInstrumentsShieldsOverlay", "CockpitReticle",
            "CockpitVRReticle", "CockpitTextGoodMessage", "CockpitTextBadMessage",
            "CockpitTextDemoDroid" },
        new[] { "HudCommonPanel", "CockpitTextLevel", "CockpitTextTime", "CockpitTextLevelRPanel",
            "CockpitTextTimeRPanel", "CockpitTextSector", "CockpitTextScore",
            "CockpitTextEnemiesDestroyed", "CockpitTextPilotsRescued", "CockpitTextPilotRange",
            "CockpitTextStatusEnergy", "CockpitTextStatusCockpit", "CockpitTextStatusForeShield",
            "CockpitTextStatusWings", "CockpitTextStatusThrusters", "CockpitTextStatusAirlock",
            "CockpitMeterShields", "CockpitMeterAltitudeGround", "CockpitMeterAltitudeHeight",
            "CockpitMeterWingClearanceLeft", "CockpitMeterWingClearanceRight",
            "CockpitMeterDangerousAltitude", "CockpitMeterThrust", "CockpitLockDots", "CockpitCompass",
            "CockpitLightSystem", "CockpitLightLanded", "CockpitLightAirlock", "CockpitLightTurret",
            "CockpitLightSaucer", "CockpitLightPilot", "CockpitLightWeapon", "CockpitLightMothership",
            "CockpitRadarMapCanvas" },
        new[] { "CockpitRadarMapCanvas", "RadarMapPlayerMarker" },
        new[] { "PlayerContainer", "PlayerCameraContainer", "CockpitCameraContainer", "Cockpit",
            "DustAll", "LandingDustParticles", "AlienGroup" },
        new[] { "PlayerCameraContainer", "PlayerCamera" },
        new[] { "CockpitCameraContainer", "CockpitCamera" },
        new[] { "Cockpit", "CockpitMesh", "CockpitMeshFrame", "CockpitMeshFrameless", "CockpitWindshield",
            "CockpitViewExternalOverlay", "CockpitViewInternalOverlay", "CockpitInternalLight",
            "VRCockpitPanelFarLeftContents", "VRCockpitPanelFarRightContents" },
        new[] { "AlienGroup", "AlienModel" },
        new[] { "SkyContainer", "SunLight", "Skybox", "SkySphere", "SkySphereSunGlow", "Starbox",
            "CloudsAll" },
        new[] { "WorldEntityGroup", "WorldEntityCenterContainer", "WorldEntityDistantContainer" },
        new[] { "VRUIGroup", "VRUIMenuCamera", "VRUICockpitCamera", "VRUIMenuSurface",
            "VRUIMenuCockpitSurface", "VRUICockpitSurface" },
        new[] { "DockPlatform", "LaunchDoorTextTop", "LaunchDoorTextBottom" },
        new[] { "LaunchDoorUpper", "LaunchDoorUpperTextTop", "LaunchDoorUpperTextBottom" },
        new[] { "LaunchDoorLower", "LaunchDoorLowerTextTop", "LaunchDoorLowerTextBottom" },
        new[] { "PreloadGroup", "PreloadItemsContainer" },
        new[] { "TerrainGroup" },
    };

    // Lengths of array fields (others get 1).
    static readonly Dictionary<string, int> Lengths = new Dictionary<string, int>
    {
        ["HighScoreTextName"] = 8, ["HighScoreTextLevel"] = 8, ["HighScoreTextScore"] = 8,
        ["CockpitMeterDangerousAltitude"] = 10, ["CockpitMeterThrust"] = 10, ["CockpitLockDots"] = 6,
        ["TerrainAll"] = 9, ["LaunchTunnelLights"] = 6, ["DustAll"] = 2, ["CloudsAll"] = 2,
        ["TerrainTextureColor"] = 4, ["TerrainTextureNorm"] = 4, ["TerrainDetailMeshes"] = 3,
        ["AlienSkinMaterials"] = 2, ["PilotHelmetMaterials"] = 3, ["AudioPilotWorldStep"] = 3,
        ["Lights"] = 3,
    };

    // Components that objects of plain GameObject fields carry besides their Transform.
    static readonly Dictionary<string, Type[]> Extras = new Dictionary<string, Type[]>
    {
        ["AlienModel"] = new[] { typeof(Animator) },
        ["LandingDustParticles"] = new[] { typeof(ParticleSystem) },
        ["DustAll"] = new[] { typeof(ParticleSystem) },
        ["TerrainAll"] = new[] { typeof(Terrain), typeof(TerrainCollider) },
        ["Skybox"] = new[] { typeof(Renderer) },
        ["SkySphere"] = new[] { typeof(Renderer) },
        ["SkySphereSunGlow"] = new[] { typeof(Renderer) },
        ["Starbox"] = new[] { typeof(Renderer) },
        ["CockpitViewExternalOverlay"] = new[] { typeof(Renderer) },
        ["CockpitViewInternalOverlay"] = new[] { typeof(Renderer) },
        ["AudioPilotWorldStep"] = new[] { typeof(AudioLowPassFilter) },
    };

    // Objects that start hidden; the modes show them.
    static readonly string[] Hidden =
    {
        "TitleLogo", "TitlePanel", "VRCalibrationPanel", "LoadingPanel", "NewGamePanel", "HighScoresPanel",
        "GameOverPanel", "OptionsPanel", "PausedPanel", "AbandonGamePanel", "HelpPanel", "CreditsPanel",
        "GameCompletePanel", "ControlRebindPanel", "ConsolePanel", "DebugPanel", "DebugTerrainTextureGroup",
        "DebugRadarMapFullGroup", "DebugWorldEdge", "CockpitCanvas", "CockpitTextGoodMessage",
        "CockpitTextBadMessage", "CockpitWindshield", "AlienGroup", "PreloadGroup",
    };

    // Loops that play from the start; the game only sets their volume and pitch.
    static readonly string[] Loops =
    {
        "AudioAmbientThumps", "AudioAmbientWind", "AudioAmbientAcidic", "AudioValkyrieHiss",
        "AudioValkyrieEngine", "AudioValkyrieSystems", "AudioValkyrieBoost", "AudioValkyrieTurbine",
        "AudioValkyrieTurbine2",
    };

    static WorldScript world;

    /// <summary>
    /// Registers the scene, so that SceneManager.LoadScene(Name) builds it afresh.
    /// </summary>
    public static void Register() => Engine.Scenes[Name] = Build;

    static void Build()
    {
        world = new GameObject("World").AddComponent<WorldScript>();
        foreach (var row in Tree)
        {
            if (Field(world, row[0]).GetValue(world) == null)
                Place(world, null, row[0]);
            foreach (var child in row.Skip(1))
                Place(world, TransformOf(Field(world, row[0]).GetValue(world)), child);
        }
        Place(world, world.HighScoresPanel.transform, "HighScoreTextName", "HighScoreTextLevel", "HighScoreTextScore");
        Place(world, null, "TerrainAll");
        Place(world, null, "LaunchTunnelLights");
        Place(world, null, "IntroAnimation", "DockExitAnimation", "DockEntryAnimation", "GameCompleteAnimation",
            "AlienJumpAnimation", "ValkyrieAudio");
        BuildPrefabs();
        Fill(world, null);

        ((RectTransform)world.UICanvas.transform).sizeDelta = new Vector2(640, 360);
        ((RectTransform)world.CockpitCanvas.transform).sizeDelta = new Vector2(640, 360);
        world.CockpitTextScoreHighlightDuration = 1;
        world.ValkyrieAudio.World = world;
        BuildTerrain();
        foreach (var light in world.LaunchTunnelLights)
        {
            Make("Left", light.transform, typeof(Light));
            Make("Right", light.transform, typeof(Light));
        }
        Lines(world.CreditsContainer.transform, "Credits", "Design and programming", "Art", "Sound and music",
            "Thank you for playing");
        Lines(world.GameCompleteContainer.transform, "Congratulations!", "Every level is complete",
            "Thank you for playing");
        Lines(world.HelpPanel.transform, "Help");
        Lines(world.VRCalibrationPanel.transform, "VR calibration: press Submit");
        world.CockpitTextDemoDroid.text = "DEMO";
        foreach (var item in new[] { "Turret", "Saucer", "Crashed Ship", "Pilot" })
            Make(item, world.PreloadItemsContainer.transform).SetActive(false);
        foreach (var loop in Loops)
            ((AudioSource)Field(world, loop).GetValue(world)).Play();

        // Placeholder timelines of a few seconds; the dock entry one brings the ship in.
        world.IntroAnimation.duration = 3;
        world.DockExitAnimation.duration = 6;
        world.DockEntryAnimation.duration = 4;
        world.GameCompleteAnimation.duration = 5;
        world.AlienJumpAnimation.duration = 1;
        world.DockEntryAnimation.SetTrack(world.PlayerContainer.transform, new Vector3(10, -50, 0), new Vector3(-6, -50, 0));

        BuildScripts();
        BuildInputs();
        foreach (var name in Hidden)
            TransformOf(Field(world, name).GetValue(world)).gameObject.SetActive(false);
    }

    // Nine terrain tiles of 200 units, the centre one first, as the world wraps every 200 units.
    static void BuildTerrain()
    {
        var offsets = new[]
        {
            WorldEntity.OffsetC, WorldEntity.OffsetNW, WorldEntity.OffsetN, WorldEntity.OffsetNE,
            WorldEntity.OffsetW, WorldEntity.OffsetE, WorldEntity.OffsetSW, WorldEntity.OffsetS,
            WorldEntity.OffsetSE,
        };
        var tiles = new Terrain[9];
        for (int i = 0; i < 9; i++)
        {
            world.TerrainAll[i].transform.SetParent(world.TerrainGroup.transform, false);
            world.TerrainAll[i].transform.position = new Vector3(-100, 0, -100) + offsets[i];
            tiles[i] = world.TerrainAll[i].GetComponent<Terrain>();
        }
        world.TerrainMain = tiles[0];
        var stitcher = world.TerrainGroup.AddComponent<TerrainStitcher>();
        (stitcher.TerrainC, stitcher.TerrainNW, stitcher.TerrainN, stitcher.TerrainNE, stitcher.TerrainW) =
            (tiles[0], tiles[1], tiles[2], tiles[3], tiles[4]);
        (stitcher.TerrainE, stitcher.TerrainSW, stitcher.TerrainS, stitcher.TerrainSE) =
            (tiles[5], tiles[6], tiles[7], tiles[8]);
    }

    // The scripts that are not WorldScript's fields, on the objects their code implies.
    static void BuildScripts()
    {
        world.DockExitAnimation.gameObject.AddComponent<CockpitViewOverlayScript>().World = world;
        world.DockEntryAnimation.gameObject.AddComponent<JitterController>().World = world;
        var intro = world.IntroAnimation.gameObject.AddComponent<SoundPlayer>();
        (intro.Audio, intro.IsMusic) = (world.AudioMusicIntro, true);
        world.AudioMusicIntro.gameObject.AddComponent<SoundVolumeController>().IsMusic = true;
        world.Skybox.AddComponent<CopyRotationScript>().Source = world.SkyContainer;
        world.TitleStarBackground.AddComponent<RotateScript>().Rotation = new Vector3(0, 0, 5);
        world.TitleLogo.AddComponent<TitleScript>();
        world.PlayerCamera.gameObject.AddComponent<DisableCameraHmdTracking>();
        world.CockpitCamera.gameObject.AddComponent<DisableCameraHmdTracking>();
        world.ViewscreenCamera.gameObject.AddComponent<ViewscreenRender>().Sun = world.SunLight.gameObject;
        world.ViewscreenCamera.gameObject.AddComponent<RenderFogReplacer>();
        world.ArtificialHorizonCamera.gameObject.AddComponent<RenderTextureFramerateLimiter>().FrameRate = 30;
        Fill(world.RadarCamera.gameObject.AddComponent<CameraTerrainMaterialReplacerScript>(), world.RadarCamera.transform);
        var mothership = Make("Mothership", null, typeof(MothershipThrusterController));
        Fill(mothership.GetComponent<MothershipThrusterController>(), mothership.transform);
        mothership.GetComponent<MothershipThrusterController>().Thrust = 1;
        var beacons = Make("MothershipLights", mothership.transform, typeof(ParticleLightSequencer));
        beacons.GetComponent<ParticleLightSequencer>().Sequence = new[] { 0, 1, 2 };
        Fill(beacons.GetComponent<ParticleLightSequencer>(), beacons.transform);
    }

    // Prefabs: outside the scene, with the scripts and named children that clones are asked for.
    static void BuildPrefabs()
    {
        var turret = Prefab("PrefabTurret", typeof(EntityTurretScript));
        Make("turret", turret);
        Make("turret_terrainblend", turret);

        var saucer = Prefab("PrefabSaucer", typeof(EntitySaucerScript));
        var ring = Make("Light Ring", Make("Mesh Group", saucer).transform).transform;
        for (int i = 1; i <= 4; i++)
            Make("Light " + i, ring, typeof(Light));
        Make("AudioSaucer", saucer, typeof(AudioSource));
        Make("AudioSaucerEngine", saucer, typeof(AudioSource));

        var ship = Prefab("PrefabPilotCrashedShip", typeof(EntityCrashedShipScript));
        Make("Ship Model", ship);
        Make("Light", Make("Beacon Container", ship).transform, typeof(Light));

        var pilot = Make("Pilot Model", Prefab("PrefabPilot", typeof(EntityPilotScript))).transform;
        foreach (var model in new[] { "Pilot", "Alien", "Ace" })
            Make(model, pilot, typeof(Animator));

        Prefab("PrefabAMBBolt", typeof(EntityAMBBoltScript));
        Prefab("PrefabLaserBolt", typeof(EntityLaserBoltScript));
        var beam = Prefab("PrefabLaserBeam", typeof(EntityLaserBeamScript));
        Make("Beam", beam, typeof(Renderer));
        beam.GetComponent<EntityLaserBeamScript>().AudioLaserBeam = Make("AudioLaserBeam", beam, typeof(AudioSource)).GetComponent<AudioSource>();
        Effect(Prefab("PrefabLaserStrike", typeof(EntityLaserStrikeScript)));
        var explosion = Effect(Prefab("PrefabExplosion", typeof(EntityExplosionScript)));
        explosion.GetComponent<EntityExplosionScript>().AudioExplosion = Make("AudioExplosion", explosion, typeof(AudioSource)).GetComponent<AudioSource>();
        Effect(Prefab("PrefabTurretSmoke", typeof(EntityTurretSmokeScript)));

        foreach (var kind in new[] { "CrashedShip", "Pilot", "Turret", "Saucer" })
        {
            Prefab("PrefabRadarMarker" + kind, typeof(RectTransform), typeof(Image));
            Make("Billboard", Prefab("PrefabViewscreen" + kind), typeof(BillboardScript));
        }
        Prefab("PrefabMenuItem", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(MenuItemEvent));
        Prefab("PrefabDebugMarker");

        // Taken out of the scene once built, so their scripts never run.
        foreach (var field in typeof(WorldScript).GetFields().Where(f => f.Name.StartsWith("Prefab")))
            Engine.Prefab(((Transform)field.GetValue(world)).gameObject);
    }

    // The input manager; its player prefab carries the game's actions from the actions file.
    static void BuildInputs()
    {
        var actions = InputActionAsset.FromJson(File.ReadAllText(ActionsFile));
        var player = new GameObject("PlayerInput", typeof(PlayerInput), typeof(InputInstanceScript));
        player.GetComponent<PlayerInput>().actions = actions;
        var inputs = new GameObject("Inputs", typeof(InputManagerScript), typeof(PlayerInputManager), typeof(InputScript));
        inputs.GetComponent<PlayerInputManager>().playerPrefab = Engine.Prefab(player);
        world.Inputs = inputs.GetComponent<InputManagerScript>();
        world.Inputs.Actions = actions;
        world.Inputs.PlayerInputInstancePrefab = player.transform;
    }

    // A prefab root for a Prefab* field of WorldScript (taken out of the scene at the end).
    static Transform Prefab(string field, params Type[] types)
    {
        var root = Make(field, null, types).transform;
        Field(world, field).SetValue(world, root);
        return root;
    }

    // An effect's particles and light, which the effect scripts fetch from its children.
    static Transform Effect(Transform prefab)
    {
        Make("Particles", prefab, typeof(ParticleSystem));
        Make("Light", prefab, typeof(Light));
        return prefab;
    }

    // Text lines of a scrolling container; their rectangles set how far it scrolls.
    static void Lines(Transform container, params string[] lines)
    {
        for (int i = 0; i < lines.Length; i++)
        {
            var line = Make(container.name + "Line" + i, container, typeof(RectTransform), typeof(TextMeshProUGUI));
            var rect = (RectTransform)line.transform;
            rect.anchoredPosition = new Vector2(0, -40 * i);
            rect.sizeDelta = new Vector2(600, 30);
            line.GetComponent<TextMeshProUGUI>().text = lines[i];
        }
    }

    /// <summary>
    /// Gives each still-empty field of the script that holds an engine object a blank one, under
    /// parent: a new GameObject carrying the field's component type; arrays get their length.
    /// </summary>
    static void Fill(MonoBehaviour script, Transform parent)
    {
        foreach (var field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            bool engineObject = type == typeof(GameObject) || type == typeof(Material) || type == typeof(Texture2D) ||
                typeof(Component).IsAssignableFrom(type) && !typeof(MonoBehaviour).IsAssignableFrom(type);
            if (engineObject && field.GetValue(script) is null)
                Place(script, parent, field.Name);
        }
    }

    /// <summary>
    /// Creates the objects of the script's named fields under parent and sets the fields. Array
    /// fields are filled element by element across the named fields, so that they form rows.
    /// </summary>
    static void Place(object script, Transform parent, params string[] fields)
    {
        var infos = fields.Select(f => Field(script, f)).ToArray();
        var arrays = infos.Where(f => f.FieldType.IsArray).ToDictionary(f => f,
            f => Array.CreateInstance(f.FieldType.GetElementType(), Lengths.GetValueOrDefault(f.Name, 1)));
        int rows = arrays.Count == 0 ? 1 : arrays.Values.Max(a => a.Length);
        for (int i = 0; i < rows; i++)
        {
            foreach (var field in infos)
            {
                if (arrays.TryGetValue(field, out var array) && i < array.Length)
                    array.SetValue(Blank(field.FieldType.GetElementType(), field.Name, $"{field.Name}[{i}]", parent), i);
                else if (!field.FieldType.IsArray && i == 0)
                    field.SetValue(script, Blank(field.FieldType, field.Name, field.Name, parent));
            }
        }
        foreach (var pair in arrays)
            pair.Key.SetValue(script, pair.Value);
    }

    // A blank value of an engine type: an asset, or a new object carrying the component.
    static object Blank(Type type, string field, string name, Transform parent)
    {
        if (type == typeof(Material))
            return new Material();
        if (type == typeof(Texture2D))
            return new Texture2D(1, 1);
        var types = new List<Type>();
        if (type == typeof(Canvas))
            types.AddRange(new[] { typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler) });
        else if (type != typeof(GameObject) && type != typeof(Transform))
            types.Add(type);
        else if (parent is RectTransform)
            types.Add(typeof(Image));
        types.AddRange(Extras.GetValueOrDefault(field, Type.EmptyTypes));
        var go = Make(name, parent, types.ToArray());
        return type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : go.GetComponents(type)[0];
    }

    /// <summary>
    /// A new object under parent with the given components; under a canvas it is a UI object.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] types)
    {
        if (parent is RectTransform && !types.Contains(typeof(RectTransform)))
            types = types.Prepend(typeof(RectTransform)).ToArray();
        var go = new GameObject(name, types);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    static FieldInfo Field(object script, string name) =>
        script.GetType().GetField(name) ?? throw new ArgumentException("No field " + name);

    static Transform TransformOf(object value) => value is GameObject go ? go.transform : ((Component)value).transform;

    // The operand of the first ldstr (opcode 0x72) in TitleScript.PlayClick.
    static string LoadedSceneName()
    {
        var method = typeof(TitleScript).GetMethod("PlayClick");
        byte[] code = method.GetMethodBody().GetILAsByteArray();
        return method.Module.ResolveString(BitConverter.ToInt32(code, Array.IndexOf(code, (byte)0x72) + 1));
    }
}
