/*
 * Runs a single-scene flying game each frame. It holds every scene reference and the shared world
 * state, runs the day cycle, ship flight, energy, collisions and cockpit instruments, and places
 * entities. Game-phase logic is handed to a swappable Mode object. Update first runs the cooldown,
 * sky, HUD, world and entity passes, then stops early if a pause or console mode was just entered.
 * Otherwise it clears the Input fields, lets the active mode fill them, applies them to the ship,
 * jitters the view and refreshes the meters. Modes and entity scripts are given this object, and
 * PrepareLevel builds each level by clearing state and placing turrets and crashed ships on
 * suitable terrain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Linq;

public class WorldScript : MonoBehaviour
{
    /// <summary>
    /// The Header attributes only group public fields in the Unity inspector; values saved in the
    /// scene for serialized fields replace the initialisers written in this class, so defaults such
    /// as DayLength or ShipMaxEnergy may differ at run time.
    /// </summary>
    [Header("Input")] public InputManagerScript Inputs;

    [Header("UI")] public Canvas UICanvas;
    public Canvas CockpitCanvas;

    public GameObject VRUIGroup;
    public Camera VRUIMenuCamera;
    public GameObject VRUIMenuSurface;
    public GameObject VRUIMenuCockpitSurface;
    public Camera VRUICockpitCamera;
    public GameObject VRUICockpitSurface;
    public GameObject VRCockpitPanelFarLeftContents;
    public GameObject VRCockpitPanelFarRightContents;

    public GameObject TitlePanel;
    public GameObject OptionsPanel;
    public GameObject PausedPanel;
    public GameObject HelpPanel;
    public GameObject LoadingPanel;
    public GameObject NewGamePanel;
    public GameObject HighScoresPanel;
    public GameObject GameOverPanel;
    public GameObject VRCalibrationPanel;
    public GameObject AbandonGamePanel;
    public GameObject GameCompletePanel;
    public GameObject CreditsPanel;
    public GameObject DebugPanel;
    public GameObject ConsolePanel;
    public InputField ConsoleInput;
    public Text ConsoleOutput;
    public GameObject ControlRebindPanel;
    public TextMeshProUGUI ControlRebindName;
    public TextMeshProUGUI ControlRebindCancel;
    public GameObject ControlRebindBindingPanel;
    public GameObject ControlRebindMultiplePanel;
    public GameObject ControlRebindMultipleMenuContainer;

    public GameObject TitleMenuContainer;
    public GameObject OptionsMenuContainer;
    public GameObject PausedMenuContainer;
    public GameObject AbandonGameMenuContainer;

    public GameObject HudFlatPanel;
    public GameObject HudWidePanel;
    public GameObject HudMinimalPanel;
    public GameObject HudCommonPanel;

    public TextMeshProUGUI LoadingItemText;
    public GameObject LoadingProgress;
    public GameObject PreloadGroup;
    public GameObject PreloadItemsContainer;

    public GameObject TitleStarBackground;
    public TextMeshProUGUI TitleVersionText;
    public GameObject TitleLogo;

    public TextMeshProUGUI NewGameStartingLevelText;
    public TextMeshProUGUI NewGameRankingLevelText;
    public TextMeshProUGUI NewGameLastScoreText;
    public TextMeshProUGUI NewGameHighScoreText;

    public TextMeshProUGUI GameOverStartingLevelText;
    public TextMeshProUGUI GameOverRankingLevelText;
    public TextMeshProUGUI GameOverLastScoreText;
    public TextMeshProUGUI GameOverHighScoreText;

    public TextMeshProUGUI[] HighScoreTextName;
    public TextMeshProUGUI[] HighScoreTextLevel;
    public TextMeshProUGUI[] HighScoreTextScore;
    public Color HighScoreColorName;
    public Color HighScoreColorLevel;
    public Color HighScoreColorScore;

    [Header("World Cameras")] public GameObject PlayerContainer;
    public GameObject PlayerCameraContainer;
    public Camera PlayerCamera;
    public GameObject CockpitCameraContainer;
    public Camera CockpitCamera;
    public Camera SkyboxCamera;

    [Header("Screen Cameras")] public Camera ViewscreenCamera;
    public Camera ArtificialHorizonCamera;
    public Camera RadarCamera;

    [Header("World")] public Light SunLight;
    public GameObject TerrainGroup;
    public GameObject SkyContainer;
    public GameObject Skybox;
    public GameObject SkySphere;
    public GameObject SkySphereSunGlow;
    public GameObject Starbox;
    public Terrain TerrainMain;
    public GameObject[] TerrainAll;
    public GameObject[] DustAll;
    public GameObject[] CloudsAll;
    public GameObject WorldEntityGroup;
    public GameObject WorldEntityCenterContainer;
    public GameObject WorldEntityDistantContainer;
    public GameObject WorldEntityViewscreenGroup;

    // World State
    public float TimeOfDayAtLevelStart = 232.2f; // Increase this number to make dawn occur earlier
    /// <summary>
    /// TimeOfDay counts seconds within the current day, from 0 up to DayLength, and only ProcessSky
    /// advances it, when the active mode allows; ResetTime puts it back to TimeOfDayAtLevelStart,
    /// so with the defaults a level begins at a day fraction of about 0.43.
    /// </summary>
    public float TimeOfDay;
    /// <summary>
    /// The cockpit clock always shows nine hours of 60 minutes per day, so with DayLength 540 one
    /// real second reads as one clock minute.
    /// </summary>
    public float DayLength = 540.0f;
    /// <summary>
    /// ProcessSky overwrites this on every frame it runs: 20 while the debug time key is held in
    /// debug mode, else 1.
    /// </summary>
    public float TimeSpeedMultiplier = 1;

    public float Latitude = 23;

    public bool EnableTerrainCollision = true;
    public bool EnableAltitudeFade = true;
    public bool EnableFog = true;
    public bool EnableShipSpeedLimits = true;

    /// <summary>
    /// StarAlpha, SkyColor, SunColor and SunVector are outputs of ProcessSky, recomputed on each
    /// frame the sky is processed, so values written here do not last.
    /// </summary>
    public float StarAlpha;
    public Color SkyColor;
    public Color SunColor;
    public Vector3 SunVector;


    // Cockpit
    public GameObject Cockpit;
    public GameObject CockpitMesh;
    public GameObject CockpitMeshFrame;
    public GameObject CockpitMeshFrameless;
    public GameObject CockpitWindshield;

    // Alien
    public GameObject AlienGroup;
    public GameObject AlienModel;
    public Material[] AlienSkinMaterials;
    public Material[] PilotHelmetMaterials;

    // Take-off
    public GameObject DockPlatform;
    public GameObject LaunchDoorUpper;
    public GameObject LaunchDoorLower;
    public TextMeshPro LaunchDoorTextBottom;
    public TextMeshPro LaunchDoorUpperTextBottom;
    public TextMeshPro LaunchDoorLowerTextBottom;
    public TextMeshPro LaunchDoorTextTop;
    public TextMeshPro LaunchDoorUpperTextTop;
    public TextMeshPro LaunchDoorLowerTextTop;
    public GameObject[] LaunchTunnelLights;
    /// <summary>
    /// Created in Start inside a try block; if the TerrainGenerator constructor throws, the error
    /// is logged and TerrainGen stays null.
    /// </summary>
    private TerrainGenerator terrainGenerator;
    public TerrainGenerator TerrainGen => terrainGenerator;

    public PlayableDirector IntroAnimation;
    public PlayableDirector GameCompleteAnimation;
    public PlayableDirector AlienJumpAnimation;
    public PlayableDirector DockEntryAnimation;
    public PlayableDirector DockExitAnimation;
    public GameObject CreditsContainer;
    public GameObject GameCompleteContainer;

    public GameObject LandingDustParticles;

    [Header("Terrain")] public Material TerrainMaterial;
    public Texture2D[] TerrainTextureColor;
    public Texture2D[] TerrainTextureNorm;
    public GameObject[] TerrainDetailMeshes;

    // Engine
    [Header("Prefab")] public Transform PrefabLaserBolt;
    public Transform PrefabLaserStrike;
    public Transform PrefabLaserBeam;
    public Transform PrefabAMBBolt;
    public Transform PrefabTurret;
    public Transform PrefabSaucer;
    public Transform PrefabExplosion;
    public Transform PrefabTurretSmoke;
    public Transform PrefabPilot;
    public Transform PrefabPilotCrashedShip;
    public Transform PrefabRadarMarkerCrashedShip;
    public Transform PrefabRadarMarkerPilot;
    public Transform PrefabRadarMarkerTurret;
    public Transform PrefabRadarMarkerSaucer;
    public Transform PrefabViewscreenCrashedShip;
    public Transform PrefabViewscreenPilot;
    public Transform PrefabViewscreenTurret;
    public Transform PrefabViewscreenSaucer;
    public Transform PrefabMenuItem;
    public Transform PrefabDebugMarker;

    // Audio
    [Header("Audio")] public AudioSource AudioMusicTheme;
    public AudioSource AudioMusicIntro;
    public AudioSource AudioMusicGameover;
    public AudioSource AudioMusicLevelCompleted;
    public ValkyrieAudioController ValkyrieAudio;
    public AudioSource AudioAmbientThumps;
    public AudioSource AudioAmbientWind;
    public AudioSource AudioAmbientAcidic;
    public AudioSource AudioShipWeapon;
    public AudioSource AudioShipDamage;
    public AudioSource AudioShipHitByLaser;
    public AudioSource AudioShipAirlockOpen;
    public AudioSource AudioShipAirlockClosed;
    public AudioSource AudioShipSystemsOn;
    public AudioSource AudioShipSystemsOff;
    public AudioSource AudioShipMessage;
    public AudioSource AudioShipMessageError;
    public AudioSource AudioShipStartupTone;
    public AudioSource AudioValkyrieHiss;
    public AudioSource AudioValkyrieEngine;
    public AudioSource AudioValkyrieSystems;
    public AudioSource AudioValkyrieBoost;
    public AudioSource AudioValkyrieTurbine;
    public AudioSource AudioValkyrieTurbine2;
    public AudioSource[] AudioPilotWorldStep;
    public AudioSource AudioPilotAirlockStep;
    public AudioSource AudioPilotKnock;
    public AudioSource AudioPilotRangeLong;
    public AudioSource AudioPilotRangeShort;
    public AudioSource AudioEnergyAlarm;
    public AudioSource AudioExplosion;
    public AudioSource AudioLaunchDoorsOpen;
    public AudioSource AudioMenuMove;
    public AudioSource AudioMenuUp;
    public AudioSource AudioMenuDown;
    public AudioSource AudioMenuBad;
    public AudioSource AudioTurretLock;
    public AudioSource AudioTurretLockComplete;
    public AudioSource AudioBonusPoints;
    public AudioSource AudioDockLiftMotor;
    public AudioSource AudioLandingImpact;
    public AudioSource AudioLandingLaunch;
    public AudioSource AudioAlienKilled;
    public AudioSource AudioAlienBreakGlass;
    public AudioSource AudioAlienJump;
    public AudioSource AudioAlienGlassHit;
    public AudioSource AudioAlienSnarl;
    public AudioSource AudioAlienMuttering;

    // Debug
    [Header("Debug")] public TextMeshProUGUI DebugTextLeft;

    public TextMeshProUGUI DebugTextRight;
    public TextMeshProUGUI DebugTextBottom;
    public Image DebugRTexTerrainGen;
    public Image DebugRTexTerrainRatio;
    public Image DebugRTexTerrainSplatA;
    public Image DebugRTexTerrainSplatB;
    public Image DebugRTexTerrainSplatC;
    public Image DebugRTexTerrainSplatD;
    public Image DebugRTexTerrainDetailA;
    public Image DebugRTexTerrainDetailB;
    public Image DebugRTexTerrainDetailC;
    public GameObject DebugTerrainTextureGroup;
    public GameObject DebugRadarMapFullGroup;
    public GameObject DebugWorldEdge;

    [Header("Materials")] public Material MaterialHudDotOff;
    public Material MaterialHudDotOnYellow;
    public Material MaterialHudDotOnWhite;
    public Material MaterialPilotAceHelmet;
    public Material MaterialPilotAceGloves;
    public Material MaterialPilotAlienHelmet;
    public Material MaterialPilotAlienGloves;

    [Header("Cockpit")] public Light CockpitInternalLight;
    public Color CockpitOverlayColorNoDamage;
    public Color CockpitOverlayColorDamage;
    public Color CockpitOverlayColorWarning;
    public Color CockpitLightColorNoDamage;
    public Color CockpitLightColorDamage;
    public Color CockpitLightColorWarning;
    public float CockpitLightIntensityNoDamage;
    public float CockpitLightIntensityDamage;
    public float CockpitLightIntensityWarning;

    public TextMeshProUGUI CockpitTextLevel;
    public TextMeshProUGUI CockpitTextTime;
    public TextMeshProUGUI CockpitTextLevelRPanel;
    public TextMeshProUGUI CockpitTextTimeRPanel;
    public TextMeshProUGUI CockpitTextPilotRange;
    public TextMeshProUGUI CockpitTextEnemiesDestroyed;
    public TextMeshProUGUI CockpitTextPilotsRescued;
    public TextMeshProUGUI CockpitTextScore;

    public GameObject[] CockpitMeterDangerousAltitude;
    public GameObject[] CockpitMeterThrust;
    public GameObject[] CockpitLockDots;

    public GameObject CockpitMeterShields;
    public GameObject CockpitMeterAltitudeGround;
    public GameObject CockpitMeterAltitudeHeight;
    public GameObject CockpitMeterWingClearanceLeft;
    public GameObject CockpitMeterWingClearanceRight;
    public GameObject CockpitCompass;
    public GameObject CockpitInstrumentsOverlay;
    public GameObject CockpitInstrumentsShieldsOverlay;
    public GameObject CockpitViewExternalOverlay;
    public GameObject CockpitViewInternalOverlay;
    public GameObject CockpitRadarMapCanvas;
    public GameObject CockpitReticle;
    public GameObject CockpitVRReticle;

    public Color CockpitLightGoodOn;
    public Color CockpitLightGoodOff;
    public Color CockpitLightBadOn;
    public Color CockpitLightBadOff;

    public GameObject CockpitLightSystem;
    public GameObject CockpitLightLanded;
    public GameObject CockpitLightAirlock;
    public GameObject CockpitLightTurret;
    public GameObject CockpitLightSaucer;
    public GameObject CockpitLightPilot;
    public GameObject CockpitLightWeapon;
    public GameObject CockpitLightMothership;
    public TextMeshProUGUI CockpitTextDemoDroid;

    public TextMeshProUGUI CockpitTextGoodMessage;
    public TextMeshProUGUI CockpitTextBadMessage;
    public Color CockpitTextGoodMessageColor;
    public Color CockpitTextBadMessageColor;

    public Color CockpitMeterAltitudeHeightExceededBlinkOnColor;
    public Color CockpitMeterAltitudeHeightExceededBlinkOffColor;
    public Color CockpitMeterAltitudeHeightNormalColor;
    public Color CockpitMeterAltitudeGroundColor;
    public Color CockpitMeterShieldsGoodColor;
    public Color CockpitMeterShieldsWarningColor;
    public Color CockpitMeterShieldsBadBlinkOnColor;
    public Color CockpitMeterShieldsBadBlinkOffColor;

    public Color CockpitTextColorDisabled;
    public Color CockpitTextColorBad;
    public Color CockpitTextColorMedium;
    public Color CockpitTextColorGood;
    public Color CockpitTextColorFlash;

    public Color CockpitTextScoreColorNormal;
    public Color CockpitTextScoreColorHighlight;
    public float CockpitTextScoreHighlightDuration;

    public GameObject RadarMapPlayerMarker;

    // Status
    public TextMeshProUGUI CockpitTextSector;
    public TextMeshProUGUI CockpitTextStatusEnergy;
    public TextMeshProUGUI CockpitTextStatusCockpit;
    public TextMeshProUGUI CockpitTextStatusForeShield;
    public TextMeshProUGUI CockpitTextStatusWings;
    public TextMeshProUGUI CockpitTextStatusThrusters;
    public TextMeshProUGUI CockpitTextStatusAirlock;

    #region Gameplay Settings
    // Gameplay
    [Header("Gameplay")] public float ShipMinSpeed = 1.0f;
    public float ShipMaxSpeed = 10.0f;
    public float ShipMinimumAltitude = 0.15f;
    /// <summary>
    /// The meters, the 10%, 25% and 50% warning thresholds and the per-second drain in
    /// ProcessShipControls are all fractions of ShipMaxEnergy.
    /// </summary>
    public float ShipMaxEnergy = 5000.0f;
    #endregion

    #region Sky Settings
    // Sky Settings
    [Header("Sky Settings")] public float SkyNightDawnOffset = 0.111f;
    public float SkyDawnOffset = 0.3f;
    public float SkyDawnDayOffset = 0.43f;
    public float SkyDayDuskOffset = 0.70f;
    public float SkyDuskOffset = 0.795f;
    public float SkyNightDuskOffset = 0.99f;
    public float StarAlphaDay = 0.0f;
    public float StarAlphaDawn = 0.5f;
    public float StarAlphaDusk = 0.5f;
    public float StarAlphaNight = 1.0f;

    public Color SkyDayColor = new Color(1, 0.5f, 0, 1);
    public Color SkyDawnColor = new Color(0.5f, 0.3f, 0.4f, 1);
    public Color SkyDuskColor = new Color(1.0f, 0.25f, 0f, 1);
    public Color SkyNightColor = new Color(0, 0, 0, 1);

    /// <summary>
    /// Sun offsets work like the sky ones on a narrower window. With these defaults the sunlight is
    /// already black from 0.749 of the day, while the sky is still blending from day toward dusk
    /// and reaches night only at 0.99.
    /// </summary>
    public float SunNightDawnOffset = 0.25f;
    public float SunDawnOffset = 0.333f;
    public float SunDawnDayOffset = 0.36f;
    public float SunDayDuskOffset = 0.694f;
    public float SunDuskOffset = 0.715f;
    public float SunNightDuskOffset = 0.749f;

    public Color SunDayColor = new Color(1, 1, 1);
    public Color SunDawnColor = new Color(0.5f, 0.1f, 0.4f);
    public Color SunDuskColor = new Color(1, 0.56f, 0.16f);
    public Color SunNightColor = new Color(0, 0, 0);
    #endregion

    // State
    [Header("State")] public GameState GameState = new GameState();
    public GameHighScores GameHighScores = new GameHighScores();
    /// <summary>
    /// Counts down only while WorldMothershipArriving is true. When it expires, ProcessCooldowns
    /// turns Arriving off and Available on, and ReturnToMothership requires Available.
    /// </summary>
    public float WorldMothershipArriveCooldown = 0.0f;
    public bool WorldMothershipArriving = false;
    public bool WorldMothershipAvailable = false;
    /// <summary>
    /// PrepareLevel resets both keep counts and uses them as the number of turrets and
    /// pilot-carrying crashed ships it places.
    /// </summary>
    public int WorldTurretKeepCount = 32;
    public int WorldPilotKeepCount = 16;
    /// <summary>
    /// The rescue target, shown as rescued/needed in the cockpit and used by AllowNewPilotSpawns.
    /// </summary>
    public int WorldPilotsNeededCount = 3;
    public int StatPilotsRescued = 0;
    public int StatEnemiesDestroyed = 0;
    /// <summary>
    /// Forward speed in world units per second. It moves toward InputVelocity by 1.6 units per
    /// second every second and is forced to 0 while InputVelocityEnabled is false.
    /// </summary>
    public float ShipVelocity = 2.0f;
    public float ShipFlightScoreCooldown = 0;
    public float ShipWeaponCooldown = 0;
    public float ShipLockDotsRandomCooldown = 0;
    public float ShipDamageCooldown = 0;
    /// <summary>
    /// ClearLevel restores this to 80 seconds, and PrepareLevel then sets it to twice the level's
    /// saucer delay for the first spawn.
    /// </summary>
    public float SaucerSpawnCooldown = 80.0f;
    public float TerrainCollideDamageCooldown = 0;
    public float CockpitTextGoodMessageCooldown = 0;
    public float CockpitTextBadMessageCooldown = 0;
    public float CockpitTextGoodMessageFlashCooldown = 0;
    public float CockpitTextBadMessageFlashCooldown = 0;
    public float LaunchDoorLevelChangeCooldown = 0;
    public float TurretFireSharedCooldown = 0;
    public float AlienCreateCooldown = 0;
    public float AlienInShipDamageCooldown = 0;
    public float ScoreHighlightCooldown = 0;
    public bool ShipAirlockOpen = false;
    public bool ShipAlienInside = false;
    public bool ShipDestroyed = false;
    public bool ShipCrashed = false;
    public bool ShipSystemsOn = true;
    /// <summary>
    /// Shake strength shared by the view shake, the cockpit mesh and controller rumble. JitterShip
    /// raises it up to a cap of 15, and ProcessCooldowns decays it.
    /// </summary>
    public float ShipJitter = 0.0f;
    public float ShipJitterFalloff = 0;
    /// <summary>
    /// Holds the ship rotation saved just before the random jitter is applied, so that
    /// ProcessInputs can restore it on the next frame; a zero vector means there is nothing to
    /// restore.
    /// </summary>
    public Vector3 ShipOriginalCameraAngle = new Vector3(0, 0, 0);
    public float ShipWeaponHeat = 0;
    public float ShipActiveYaw = 0;
    public float ShipActivePitch = 0;
    public float ShipActiveRoll = 0;
    public float ShipActiveVerticalThrust = 0;
    public float ShipActiveLateralThrust = 0;
    public float ShipEnergy = 5000.0f;
    /// <summary>
    /// ProcessInputs clears the Input fields at the start of each processed frame. The active
    /// mode's Update must refill them before ProcessShipControls smooths the ShipActive values
    /// toward them.
    /// </summary>
    public float InputYaw = 0.0f;
    public float InputRoll = 0.0f;
    public float InputPitch = 0.0f;
    public float InputVerticalThrust = 0.0f;
    public float InputLateralThrust = 0.0f;
    public float InputVelocity = 0.0f;
    public bool InputVelocityEnabled = true;
    /// <summary>
    /// Rebuilt each frame in ProcessVariables as the highest LockLevel of any turret. It drives the
    /// lock dots and, at 6, the turret warning light.
    /// </summary>
    public int TurretLockStage = 0;
    public int LaunchTunnelLightState = 1;
    /// <summary>
    /// Both ranges are float.MaxValue when nothing qualifies; the cockpit code checks for that
    /// value to blank the pilot range text and silence the range beeps.
    /// </summary>
    public float NearestPopulatedShipRange = 0;
    public float NearestSaucerRange = 0;
    public EntityCrashedShipScript NearestPopulatedShip;
    public EntitySaucerScript NearestSaucer;

    /// <summary>
    /// Set in ProcessCockpitMeters. GroundHeight already includes ShipMinimumAltitude, so
    /// RelativeCameraHeight is 0 when the ship sits at the lowest height that collision allows.
    /// </summary>
    public float CameraHeight = 0;
    public float GroundHeight = 0;
    public float GroundDistance = 0;
    public float WingClearanceLeft = 0;
    public float WingClearanceRight = 0;

    public float RelativeCameraHeight = 0;
    /// <summary>
    /// In VR this is negated, scaled by each container's x scale, and written as the local position
    /// of the player and cockpit camera containers every frame.
    /// </summary>
    public Vector3 VRCameraOffset = Vector3.zero;
    public Vector3 JitterRotation = Vector3.zero;

    public float LaunchTunnelLightChangeCooldown = 0;
    public bool TakeScreenshot = false;
    /// <summary>
    /// Every live world object made by the Create methods. ProcessEntities walks the list backward
    /// and drops destroyed entries, and ClearEntities destroys and empties it.
    /// </summary>
    public List<WorldEntity> Entities = new List<WorldEntity>();
    public List<WorldEntity> EntitiesPending = new List<WorldEntity>();
    public List<Handler> Handlers = new List<Handler>();
    public ConsoleScript Console;
    public LaunchTunnelLightHandler LaunchTunnelLightsHandler;

    private int fpsFrameCount = 0;
    private float fpsFrameTime = 0;
    private float fpsCurrent = 0;

    /// <summary>
    /// The setter runs a fixed sequence: Exit on the old mode, a one-time PerformInit on the new
    /// mode if needed, assignment, then Enter. Exceptions from Exit or Enter are logged and
    /// swallowed, so the new mode stays active even when its Enter fails. Callers such as
    /// ProcessMenus build the new mode from the current one before assigning, so the old mode has
    /// already been passed along when its Exit runs.
    /// </summary>
    public Mode ActiveMode
    {
        get => activeMode;
        set
        {
            Debug.Log($"Switching to mode '{value.GetType().Name}'");
            if (activeMode != null)
                try
                {
                    activeMode.Exit();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error while exiting mode '{activeMode.GetType().Name}': {e}");
                }

            if (!value.IsInitialised)
                value.PerformInit();

            activeMode = value;
            try
            {
                activeMode.Enter();
            }
            catch (Exception e)
            {
                Debug.LogError($"Error while entering mode '{value.GetType().Name}': {e}");
            }
        }
    }
    /// <summary>
    /// Assigning this field directly would skip Exit, PerformInit and Enter; the property setter
    /// runs all three.
    /// </summary>
    private Mode activeMode;

    /// <summary>
    /// Builds the console first because the version command runs through it. Saved game state and
    /// high scores load before the first mode is chosen. Each fragile step has its own try block,
    /// so one failure is logged and startup continues.
    /// </summary>
    void Start()
    {
        Console = new ConsoleScript(this);
        try
        {
            terrainGenerator = new TerrainGenerator(this);
        }
        catch (Exception e)
        {
            Debug.LogError("Start: Terrain Generator: Error: " + e.Message);
        }

        try
        {
            TitleVersionText.text = "Version " + Common.Version;
            Console.Execute("version");
        }
        catch (Exception e)
        {
            Debug.LogError("Start: Console Version: Error: " + e.Message);
        }

        try
        {
            // The -debug argument turns on Common.DebugMode, which enables the time-acceleration,
            // turbo, slow and console debug keys used elsewhere in this class.
            foreach (string arg in Environment.GetCommandLineArgs())
                if (arg == "-debug")
                    Common.DebugMode = true;
        }
        catch (Exception e)
        {
            Debug.LogError("Start: Command Line Args: Error: " + e.Message);
        }

        GameState.Load();
        GameHighScores.Load();
        // In VR the cockpit camera is raised 2.6 units and the side cockpit panels and VR surfaces
        // are shown. Both canvases render through dedicated cameras at 100 units with
        // centimetre-based physical scaling. The flat reticle gives way to the VR reticle, panel
        // backgrounds become fully transparent and the cockpit text is resized.
        if (Common.IsVREnabled)
        {
            CockpitCameraContainer.transform.localPosition = new Vector3(0, 2.6f, 0);
            VRCockpitPanelFarLeftContents.SetActive(true);
            VRCockpitPanelFarRightContents.SetActive(true);
            VRUIGroup.SetActive(true);
            VRUIMenuSurface.SetActive(true);
            VRUIMenuCockpitSurface.SetActive(true);
            VRUICockpitSurface.SetActive(true);
            UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
            UICanvas.worldCamera = VRUIMenuCamera;
            UICanvas.planeDistance = 100;
            UICanvas.referencePixelsPerUnit = 100;
            var uiCanvasScaler = UICanvas.GetComponent<CanvasScaler>();
            uiCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPhysicalSize;
            uiCanvasScaler.physicalUnit = CanvasScaler.Unit.Centimeters;
            uiCanvasScaler.referencePixelsPerUnit = 100;
            uiCanvasScaler.defaultSpriteDPI = 96;
            uiCanvasScaler.fallbackScreenDPI = 96;
            CockpitCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            CockpitCanvas.worldCamera = VRUICockpitCamera;
            CockpitCanvas.planeDistance = 100;
            CockpitCanvas.referencePixelsPerUnit = 100;
            var cockpitCanvasScaler = CockpitCanvas.GetComponent<CanvasScaler>();
            cockpitCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPhysicalSize;
            cockpitCanvasScaler.physicalUnit = CanvasScaler.Unit.Centimeters;
            cockpitCanvasScaler.referencePixelsPerUnit = 100;
            cockpitCanvasScaler.defaultSpriteDPI = 96;
            cockpitCanvasScaler.fallbackScreenDPI = 96;
            CockpitReticle.SetActive(false);
            CockpitVRReticle.SetActive(true);
            TitlePanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            OptionsPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            PausedPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            HelpPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            LoadingPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            NewGamePanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            HighScoresPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            GameOverPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            VRCalibrationPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            ControlRebindPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            AbandonGamePanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            DebugPanel.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            CockpitTextGoodMessage.fontSize = 25.0f;
            CockpitTextBadMessage.fontSize = 25.0f;
            CockpitTextLevel.fontSize = 20.0f;
            CockpitTextTime.fontSize = 20.0f;
            CockpitTextScore.fontSize = 42.0f;
        }
        else
        {
            CockpitCameraContainer.transform.localPosition = new Vector3(0, 0, 0);
            VRCockpitPanelFarLeftContents.SetActive(false);
            VRCockpitPanelFarRightContents.SetActive(false);
            VRUICockpitSurface.SetActive(false);
            VRUIMenuSurface.SetActive(false);
            VRUIMenuCockpitSurface.SetActive(false);
        }

        // In VR, a calibration mode runs first and is handed the loading mode to continue with;
        // otherwise loading starts directly. The setter runs PerformInit and Enter on the chosen
        // mode.
        if (Common.IsVREnabled)
            ActiveMode = new VRCalibrationMode(this, new LoadingMode(this));
        else
            ActiveMode = new LoadingMode(this);

        // The assignment inside Add stores the same handler both in Handlers and in
        // LaunchTunnelLightsHandler.
        Handlers.Add(LaunchTunnelLightsHandler = new LaunchTunnelLightHandler(this));
    }

    void Update()
    {
        // A screenshot requested by the debug key is taken on the next frame. It is named with the
        // local time in a culture-independent format and saved under the persistent data path.
        if (TakeScreenshot)
        {
            TakeScreenshot = false;
            ScreenCapture.CaptureScreenshot(Path.Combine(Application.persistentDataPath,
                "screenshot-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture) + ".png"));
        }

        // Frames are counted in windows of about one second. Once at least 1 s of deltaTime has
        // built up, the count becomes fpsCurrent and both counters restart, so at 60 fps it reads
        // about 60 and changes once a second.
        fpsFrameTime += Time.deltaTime;
        fpsFrameCount++;
        if (fpsFrameTime >= 1.0f)
        {
            fpsCurrent = fpsFrameCount;
            fpsFrameCount = 0;
            fpsFrameTime = 0;
        }

        if (Common.IsVREnabled)
        {
            // Offset the camera based on the tracked headset position
            PlayerCameraContainer.transform.localPosition =
                -VRCameraOffset * PlayerCameraContainer.transform.localScale.x;
            CockpitCameraContainer.transform.localPosition = -VRCameraOffset *
                CockpitCameraContainer.transform.localScale.x + new Vector3(0, 0, 1f);
        }

        // The far clip plane follows the active mode every frame, so a mode can change the view
        // distance without touching the camera.
        PlayerCamera.farClipPlane = ActiveMode.PrimaryCameraClipFar;

        // Controller rumble equals ShipJitter, except in transient modes or droid mode, where it
        // is 0.
        Inputs.Rumble = ActiveMode.IsTransient || GameState.DroidMode ? 0 : ShipJitter;

        // ProcessCooldowns, ProcessSky and ProcessEntities each return early when the active mode
        // disallows them; the HUD and world passes always run.
        ProcessCooldowns();
        ProcessSky();
        ProcessHud();
        ProcessWorld();
        ProcessEntities();

        // When ProcessMenus enters pause or the console, the rest of the frame is skipped. The
        // saved angle is zeroed so the next ProcessInputs does not snap the ship back to a
        // rotation saved before the menu opened.
        if (ProcessMenus())
        {
            ShipOriginalCameraAngle = new Vector3(0, 0, 0);
            return;
        }

        // ProcessInputs must run before ActiveMode.Update because it clears the Input fields that
        // the mode then fills. ProcessShipControls consumes them, and ProcessShipJitter must come
        // after it so the angle it saves is the post-movement rotation.
        ProcessInputs();
        ActiveMode.Update();
        ProcessShipControls();
        ProcessShipJitter();
        ActiveMode.UpdateAudio();

        // Master volume goes through the global AudioListener, while these music sources receive
        // the music setting directly every frame.
        AudioListener.volume = WorldSettings.Audio.MasterVolume;
        AudioMusicTheme.volume = WorldSettings.Audio.MusicVolume;
        AudioMusicLevelCompleted.volume = WorldSettings.Audio.MusicVolume;
        AudioMusicGameover.volume = WorldSettings.Audio.MusicVolume;

        // In VR the menu is drawn on the cockpit-mounted surface whenever the cockpit object is
        // active, and on the free-standing menu surface otherwise.
        if (Common.IsVREnabled)
        {
            if (Cockpit.activeSelf)
            {
                VRUIMenuSurface.SetActive(false);
                VRUIMenuCockpitSurface.SetActive(true);
            }
            else
            {
                VRUIMenuSurface.SetActive(true);
                VRUIMenuCockpitSurface.SetActive(false);
            }
        }

        // ProcessVariables runs late in the frame. The JitterRotation it rolls is applied in the
        // next frame's ProcessShipJitter, and the meters read positions produced by this frame's
        // movement.
        ProcessVariables();
        ProcessCockpitMeters();
        
        UpdateDebugText();
    }

    /// <summary>
    /// Recomputes per-frame derived values: the highest turret lock level, and the next jitter
    /// rotation, with pitch and yaw each up to ±half the jitter (jitter 4 gives up to ±2 degrees).
    /// It also finds the height above the terrain sampled under the player.
    /// </summary>
    void ProcessVariables()
    {
        TurretLockStage = 0;
        foreach (WorldEntity entity in Entities)
            if (entity.Behaviour is EntityTurretScript)
                TurretLockStage = Mathf.Max(TurretLockStage,
                    ((EntityTurretScript)entity.Behaviour).LockLevel);

        JitterRotation = new Vector3(Random.Range(-0.5f, 0.5f) * ShipJitter,
            Random.Range(-0.5f, 0.5f) * ShipJitter, 0);
        GroundDistance = PlayerContainer.transform.position.y - TerrainMain.SampleHeight(PlayerContainer.transform.position);
    }

    /// <summary>
    /// Returns star opacity for a day fraction. It tests the full-night and full-day ranges first,
    /// then the four transitions, and passes the progress through a transition to Common.Blend as a
    /// 0–1 fraction. For example, 0.2 lies in the night-to-dawn span 0.111–0.3, giving (0.2 −
    /// 0.111) / 0.189 ≈ 0.47 between StarAlphaNight and StarAlphaDawn.
    /// </summary>
    private float BlendStarAlpha(float dayProgress)
    {
        if (dayProgress <= SkyNightDawnOffset || dayProgress >= SkyNightDuskOffset)
            return StarAlphaNight;
        if (dayProgress > SkyDawnDayOffset && dayProgress < SkyDayDuskOffset)
            return StarAlphaDay;
        if (dayProgress <= SkyDawnOffset)
            return Common.Blend(StarAlphaNight, StarAlphaDawn,
                (dayProgress - SkyNightDawnOffset) / (SkyDawnOffset - SkyNightDawnOffset));
        if (dayProgress <= SkyDawnDayOffset)
            return Common.Blend(StarAlphaDawn, StarAlphaDay,
                (dayProgress - SkyDawnOffset) / (SkyDawnDayOffset - SkyDawnOffset));
        if (dayProgress >= SkyDuskOffset)
            return Common.Blend(StarAlphaDusk, StarAlphaNight,
                (dayProgress - SkyDuskOffset) / (SkyNightDuskOffset - SkyDuskOffset));
        if (dayProgress >= SkyDayDuskOffset)
            return Common.Blend(StarAlphaDay, StarAlphaDusk,
                (dayProgress - SkyDayDuskOffset) / (SkyDuskOffset - SkyDayDuskOffset));
        return (int) dayProgress % 2 == 0 ? 1 : 0;
    }

    /// <summary>
    /// Uses the same boundary sequence as BlendStarAlpha, with colours and Common.BlendColors. At
    /// the level-start fraction of about 0.43 the dawn-to-day fraction reaches 1, so the sky is at
    /// SkyDayColor.
    /// </summary>
    private Color BlendSkyColors(float dayProgress)
    {
        if (dayProgress <= SkyNightDawnOffset || dayProgress >= SkyNightDuskOffset)
            return SkyNightColor;
        if (dayProgress > SkyDawnDayOffset && dayProgress < SkyDayDuskOffset)
            return SkyDayColor;
        if (dayProgress <= SkyDawnOffset)
            return Common.BlendColors(SkyNightColor, SkyDawnColor,
                (dayProgress - SkyNightDawnOffset) / (SkyDawnOffset - SkyNightDawnOffset));
        if (dayProgress <= SkyDawnDayOffset)
            return Common.BlendColors(SkyDawnColor, SkyDayColor,
                (dayProgress - SkyDawnOffset) / (SkyDawnDayOffset - SkyDawnOffset));
        if (dayProgress >= SkyDuskOffset)
            return Common.BlendColors(SkyDuskColor, SkyNightColor,
                (dayProgress - SkyDuskOffset) / (SkyNightDuskOffset - SkyDuskOffset));
        if (dayProgress >= SkyDayDuskOffset)
            return Common.BlendColors(SkyDayColor, SkyDuskColor,
                (dayProgress - SkyDayDuskOffset) / (SkyDuskOffset - SkyDayDuskOffset));
        return new Color(0, (int) dayProgress % 2 == 0 ? 1 : 0, 0);
    }

    /// <summary>
    /// Same structure as the sky blend, using the Sun offsets. With the defaults, 0.3 falls in
    /// 0.25–0.333 and gives a fraction of about 0.6 from SunNightColor toward SunDawnColor, while
    /// 0.5 returns SunDayColor outright.
    /// </summary>
    private Color BlendSunColors(float dayProgress)
    {
        if (dayProgress <= SunNightDawnOffset || dayProgress >= SunNightDuskOffset)
            return SunNightColor;
        if (dayProgress > SunDawnDayOffset && dayProgress < SunDayDuskOffset)
            return SunDayColor;
        if (dayProgress <= SunDawnOffset)
            return Common.BlendColors(SunNightColor, SunDawnColor,
                (dayProgress - SunNightDawnOffset) / (SunDawnOffset - SunNightDawnOffset));
        if (dayProgress <= SunDawnDayOffset)
            return Common.BlendColors(SunDawnColor, SunDayColor,
                (dayProgress - SunDawnOffset) / (SunDawnDayOffset - SunDawnOffset));
        if (dayProgress >= SunDuskOffset)
            return Common.BlendColors(SunDuskColor, SunNightColor,
                (dayProgress - SunDuskOffset) / (SunNightDuskOffset - SunDuskOffset));
        if (dayProgress >= SunDayDuskOffset)
            return Common.BlendColors(SunDayColor, SunDuskColor,
                (dayProgress - SunDayDuskOffset) / (SunDuskOffset - SunDayDuskOffset));
        return new Color(0, (int) dayProgress % 2 == 0 ? 1 : 0, 0);
    }

    Vector3 FindMatchingPosition(int tries, Func<Vector3> posGenFunc, Func<Vector3, bool> posMatchFunc)
    {
        Vector3 pos = posGenFunc();

        while (--tries > 0)
        {
            // repeat until match found or out of tries
            pos = posGenFunc();
            if (posMatchFunc(pos))
                break;
        }

        return pos;
    }

    /// <summary>
    /// Wraps x and z into the 200-unit square from −100 to 100 by adding or subtracting 200 once,
    /// leaving y unchanged. For example, x = 104 becomes −96 and z = −101 becomes 99, so leaving
    /// one edge re-enters at the opposite edge.
    /// </summary>
    public Vector3 ClampVectorToWorld(Vector3 input)
    {
        return new Vector3(
            input.x < -100 ? input.x + 200 : input.x > 100 ? input.x - 200 : input.x,
            input.y,
            input.z < -100 ? input.z + 200 : input.z > 100 ? input.z - 200 : input.z
        );
    }

    /// <summary>
    /// Raises a point below ground to the main terrain's sampled surface height; points above the
    /// surface pass through unchanged.
    /// </summary>
    public Vector3 ClampVectorToTerrainHeight(Vector3 input)
    {
        return new Vector3(
            input.x,
            Mathf.Max(input.y, TerrainMain.SampleHeight(input)),
            input.z
        );
    }

    /// <summary>
    /// Any zero or negative value counts as expired, which matches the zero floor that Cooldown
    /// writes.
    /// </summary>
    public bool IsCool(float cooldown) => cooldown <= 0.0f;

    /// <summary>
    /// Subtracts this frame's deltaTime and reports expiry by clamping to 0 and returning true. An
    /// already-zero timer goes negative again on the next subtraction, so this returns true on
    /// every frame until the caller sets a new value. Repeating timers such as the saucer and alien
    /// ones are therefore reassigned inside their if blocks.
    /// </summary>
    public bool Cooldown(ref float cooldown)
    {
        cooldown -= Time.deltaTime;
        if (cooldown < 0)
        {
            cooldown = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Awards above 10 points also start the score highlight, which ProcessHud fades from the
    /// highlight colour back to normal over CockpitTextScoreHighlightDuration.
    /// </summary>
    public void AddScore(int points)
    {
        GameState.Score += points;
        if (points > 10)
            ScoreHighlightCooldown = CockpitTextScoreHighlightDuration;
    }

    /// <summary>
    /// Subtracts energy with no floor; ProcessShipControls later catches a negative value and marks
    /// the ship destroyed. The 0.25 s damage timer switches the cockpit light and overlay to damage
    /// colours in ProcessCooldowns, and enemy hits play a second sound.
    /// </summary>
    public void DamageShip(float amount, bool enemy)
    {
        ShipEnergy -= amount;
        ShipDamageCooldown = 0.25f;
        Common.PlaySound(AudioShipDamage);
        if (enemy)
            Common.PlaySound(AudioShipHitByLaser);
    }

    public void StopAllMusic()
    {
        AudioMusicTheme.Stop();
        AudioMusicGameover.Stop();
        AudioMusicLevelCompleted.Stop();
        AudioMusicIntro.Stop();
    }

    /// <summary>
    /// Logs the text to the console in blue and shows it in the cockpit for 4 seconds. A 1-second
    /// flash runs during which ProcessCooldowns blends its colour from white to the message colour.
    /// A second message replaces the first and restarts both timers.
    /// </summary>
    public void ShowGoodMessage(string message)
    {
        Console.PrintConsole("<color=blue>{0}</color>", message);
        CockpitTextGoodMessage.text = message;
        CockpitTextGoodMessage.gameObject.SetActive(true);
        CockpitTextGoodMessageFlashCooldown = 1.0f;
        CockpitTextGoodMessageCooldown = 4.0f;
        Common.PlaySound(AudioShipMessage);
    }

    /// <summary>
    /// Works like ShowGoodMessage but writes in red to a separate text with the error sound, so a
    /// good and a bad message can show at the same time.
    /// </summary>
    public void ShowBadMessage(string message)
    {
        Console.PrintConsole("<color=red>{0}</color>", message);
        CockpitTextBadMessage.text = message;
        CockpitTextBadMessage.gameObject.SetActive(true);
        CockpitTextBadMessageFlashCooldown = 1.0f;
        CockpitTextBadMessageCooldown = 4.0f;
        Common.PlaySound(AudioShipMessageError);
    }

    /// <summary>
    /// Ticks the gameplay timers and runs the time-driven events tied to them: message fading,
    /// jitter decay, damage and low-energy cockpit lighting, saucer spawns, alien takeover of empty
    /// wrecks, alien knocks and mothership arrival. Nothing here ticks while the active mode
    /// disallows it, so time spent in such modes does not run these timers down.
    /// </summary>
    void ProcessCooldowns()
    {
        if (!ActiveMode.AllowProcessCooldowns)
            return;

        Cooldown(ref ShipWeaponCooldown);
        Cooldown(ref ShipWeaponHeat);
        Cooldown(ref ShipLockDotsRandomCooldown);
        Cooldown(ref TerrainCollideDamageCooldown);
        Cooldown(ref LaunchDoorLevelChangeCooldown);
        Cooldown(ref TurretFireSharedCooldown);

        Cooldown(ref CockpitTextGoodMessageCooldown);
        Cooldown(ref CockpitTextGoodMessageFlashCooldown);
        CockpitTextGoodMessage.color =
            Common.BlendColors(Color.white, CockpitTextGoodMessageColor, 1.0f - CockpitTextGoodMessageFlashCooldown);
        if (CockpitTextGoodMessageCooldown <= 0.0f)
            CockpitTextGoodMessage.gameObject.SetActive(false);

        Cooldown(ref CockpitTextBadMessageCooldown);
        Cooldown(ref CockpitTextBadMessageFlashCooldown);
        CockpitTextBadMessage.color =
            Common.BlendColors(Color.white, CockpitTextBadMessageColor, 1.0f - CockpitTextBadMessageFlashCooldown);
        if (CockpitTextBadMessageCooldown <= 0.0f)
            CockpitTextBadMessage.gameObject.SetActive(false);

        // Jitter decays by ×0.9 every 0.025 s, about 40 steps a second, and is floored at 0.0001
        // rather than 0. From the cap of 15 it reaches the floor after roughly 113 steps, just
        // under 3 seconds.
        Cooldown(ref ShipJitterFalloff);
        if (IsCool(ShipJitterFalloff))
        {
            ShipJitter *= 0.9f;
            if (ShipJitter <= 0.0001f)
                ShipJitter = 0.0001f;
            ShipJitterFalloff = 0.025f;
        }

        // While the 0.25 s damage timer runs, the cockpit shows damage colours. Otherwise, below
        // 10% energy (500 of 5000) and in atmosphere, it blinks the warning colours at 2 Hz with
        // 40% duty, which is 0.2 s on in every 0.5 s.
        Cooldown(ref ShipDamageCooldown);
        if (ShipDamageCooldown > 0)
        {
            CockpitInternalLight.color = CockpitLightColorDamage;
            CockpitInternalLight.intensity = CockpitLightIntensityDamage;
            CockpitInstrumentsOverlay.GetComponent<Image>().color = CockpitOverlayColorDamage;
            CockpitInstrumentsShieldsOverlay.GetComponent<Image>().color = CockpitOverlayColorNoDamage;
        }
        else
        {
            ShipDamageCooldown = 0;
            if ((ShipEnergy / ShipMaxEnergy) < 0.1f)
            {
                var blink = IsBlink(2, 0.4f);
                if (IsInAtmosphere() && blink)
                {
                    CockpitInternalLight.color = CockpitLightColorWarning;
                    CockpitInternalLight.intensity = CockpitLightIntensityWarning;
                    CockpitInstrumentsOverlay.GetComponent<Image>().color =
                        CockpitOverlayColorWarning;
                    CockpitInstrumentsShieldsOverlay.GetComponent<Image>().color =
                        CockpitOverlayColorWarning;
                }
                else
                {
                    CockpitInternalLight.color = CockpitLightColorNoDamage;
                    CockpitInternalLight.intensity = CockpitLightIntensityNoDamage;
                    CockpitInstrumentsOverlay.GetComponent<Image>().color =
                        CockpitOverlayColorNoDamage;
                    CockpitInstrumentsShieldsOverlay.GetComponent<Image>().color =
                        CockpitOverlayColorNoDamage;
                }
            }
            else
            {
                CockpitInternalLight.color = CockpitLightColorNoDamage;
                CockpitInternalLight.intensity = CockpitLightIntensityNoDamage;
                CockpitInstrumentsOverlay.GetComponent<Image>().color = CockpitOverlayColorNoDamage;
                CockpitInstrumentsShieldsOverlay.GetComponent<Image>().color = CockpitOverlayColorNoDamage;
            }
        }

        // When the saucer timer expires, a saucer spawns only from level 4 upward, with systems
        // on, the ship intact and no saucer already present. The timer is reset from the level
        // table whether or not one spawned.
        if (Cooldown(ref SaucerSpawnCooldown))
        {
            if (ShipSystemsOn && !ShipDestroyed)
            {
                if (Entities.Count(e => e.Behaviour is EntitySaucerScript) == 0 && GameState.CurrentLevel >= 4)
                {
                    // Positions at height 80 are drawn anywhere in the 200-unit square until one
                    // lies at least 100 units from the player; the float.MinValue start forces at
                    // least one draw.
                    var saucerX = float.MinValue;
                    var saucerY = float.MinValue;
                    var saucerZ = float.MinValue;
                    while (saucerX == float.MinValue ||
                           Mathf.Abs((new Vector3(saucerX, saucerY, saucerZ) - PlayerContainer.transform.position).magnitude) < 100f)
                    {
                        saucerX = Random.Range(-100.0f, 100.0f);
                        saucerY = 80f;
                        saucerZ = Random.Range(-100.0f, 100.0f);
                    }

                    CreateSaucer(new Vector3(saucerX, saucerY, saucerZ));
                }
            }

            SaucerSpawnCooldown = Common.ByLevel(GameState.CurrentLevel, Common.SaucerSpawnDelay);
        }

        // Once a second, an empty crashed ship more than 25 units away may be taken over by an
        // alien, with chance (level − 5) × 6 / 256. Level 10 gives about 0.117, and level 5 or
        // below gives no chance.
        if (Cooldown(ref AlienCreateCooldown))
        {
            if (ShipSystemsOn && Random.Range(0.0f, 1.0f) < ((GameState.CurrentLevel - 5) / 256.0f * 6.0f))
            {
                var emptyShips = GetEntityScripts<EntityCrashedShipScript>(cs =>
                    cs.Populated == PilotType.None && cs.Entity.RelativePlayerDistance2D > 25);
                if (emptyShips.Length > 0)
                    emptyShips[Random.Range(0, emptyShips.Length)].Populated = PilotType.Alien;
            }

            AlienCreateCooldown = 1.0f;
        }

        // The && stops before Cooldown unless an alien is aboard and the ship has not crashed, so
        // only then does this timer tick. Each knock deals 100 to 499 damage as an enemy hit, then
        // waits 0.2 to 1.5 s before the next.
        if (ShipAlienInside && !ShipCrashed && Cooldown(ref AlienInShipDamageCooldown))
        {
            // Random knocks of varying intervals, even level change if alien is there!
            AlienInShipDamageCooldown = Random.Range(0.2f, 1.5f);
            Common.PlaySound(AudioPilotKnock);
            DamageShip(Random.Range(100, 500), true);
            // Outside LandedMode with systems on, a knock also kicks pitch, roll and yaw by up to
            // ±2, and the two thrust axes too in ManualMode. These kicks then decay through the
            // smoothing in ProcessShipControls.
            if (ShipSystemsOn && ActiveMode.GetType() != typeof(LandedMode))
            {
                ShipActivePitch += Random.Range(-2.0f, 2.0f);
                ShipActiveRoll += Random.Range(-2.0f, 2.0f);
                ShipActiveYaw += Random.Range(-2.0f, 2.0f);
                if (ActiveMode.GetType() == typeof(ManualMode))
                {
                    ShipActiveLateralThrust += Random.Range(-2.0f, 2.0f);
                    ShipActiveVerticalThrust += Random.Range(-2.0f, 2.0f);
                }
            }
        }

        if (WorldMothershipArriving && Cooldown(ref WorldMothershipArriveCooldown))
        {
            WorldMothershipAvailable = true;
            WorldMothershipArriving = false;
            WorldMothershipArriveCooldown = 0;
            ShowGoodMessage("Mother Ship!");
        }
    }

    /// <summary>
    /// Maps the HUD style setting to its index in Common.HudStyles, treating an unknown style as 0.
    /// Index 0 shows the framed cockpit mesh, 1 the frameless one, 2 the flat panel and 3 the wide
    /// panel; 5 hides the common panel that every other index shows.
    /// </summary>
    void ProcessHud()
    {
        var hudStyle = WorldSettings.Graphics.HudStyle;
        var styleIndex = Common.HudStyles.IndexOf(hudStyle);
        if (styleIndex == -1)
            styleIndex = 0;

        CockpitMesh.SetActive(styleIndex == 0 || styleIndex == 1);
        CockpitMeshFrame.SetActive(styleIndex == 0);
        CockpitMeshFrameless.SetActive(styleIndex == 1);
        HudFlatPanel.SetActive(styleIndex == 2);
        HudWidePanel.SetActive(styleIndex == 3);
        HudCommonPanel.SetActive(styleIndex != 5);

        // Once the highlight timer runs out the score uses the normal colour. Before that, the
        // colour moves from highlight toward normal as the remaining fraction drops, so half the
        // duration left gives an even mix.
        if (Cooldown(ref ScoreHighlightCooldown))
            CockpitTextScore.color = CockpitTextScoreColorNormal;
        else
            CockpitTextScore.color = Color.Lerp(CockpitTextScoreColorNormal, CockpitTextScoreColorHighlight,
                ScoreHighlightCooldown / CockpitTextScoreHighlightDuration);
    }

    /// <summary>
    /// Dust objects follow the graphics setting every frame, so changing the option takes effect at
    /// once.
    /// </summary>
    void ProcessWorld()
    {
        foreach (var o in DustAll)
            o.SetActive(WorldSettings.Graphics.Dust);
    }

    /// <summary>
    /// Advances the clock when the mode allows and wraps it to 0 at DayLength. It converts the
    /// clock to a 0–1 day fraction and derives star alpha and the sky and sun colours from it.
    /// Outside the atmosphere the sunlight is white. It then fades the external view overlay toward
    /// the sky colour with altitude.
    /// </summary>
    void ProcessSky()
    {
        if (!ActiveMode.AllowProcessSky)
            return;

        TimeSpeedMultiplier = Common.DebugMode && Inputs.DebugTimeAccel.Pressed ? 20.0f : 1.0f;

        if (ActiveMode.AllowAdvanceTime)
        {
            TimeOfDay += Time.deltaTime * TimeSpeedMultiplier;
            if (TimeOfDay >= DayLength)
                TimeOfDay = 0.0f;
        }

        var dayProgress = TimeOfDay / DayLength;

        SunVector = SunLight.transform.eulerAngles;
        StarAlpha = BlendStarAlpha(dayProgress);
        SkyColor = BlendSkyColors(dayProgress);
        SunColor = BlendSunColors(dayProgress);

        if (IsInAtmosphere())
            SunLight.color = SunColor;
        else
            SunLight.color = Color.white;

        // With altitude fade on, the overlay alpha is (height − 15) / 20, clamped to 0–1: height
        // 25 gives 0.5, and from 35 up the view is fully covered in sky colour. In atmosphere the
        // overlay is written only above 15. With altitude fade off it is made fully transparent.
        if (activeMode.AllowAutoViewOverlayColor)
            if (EnableAltitudeFade)
            {
                if (IsInAtmosphere())
                {
                    if (PlayerPosition.y > 15)
                        CockpitViewExternalOverlay.GetComponent<Renderer>().material.color =
                            new Color(SkyColor.r, SkyColor.g, SkyColor.b, Mathf.Clamp((PlayerPosition.y - 15f) / 20f, 0f, 1f));
                }
                else
                    CockpitViewExternalOverlay.GetComponent<Renderer>().material.color =
                        new Color(SkyColor.r, SkyColor.g, SkyColor.b, Mathf.Clamp((PlayerPosition.y - 15f) / 20f, 0f, 1f));
            }
            else
                CockpitViewExternalOverlay.GetComponent<Renderer>().material.color =
                    new Color(SkyColor.r, SkyColor.g, SkyColor.b, 0f);
    }

    /// <summary>
    /// Sets the time scale (×5 turbo or ×0.1 slow in debug, else 1) and latches a screenshot
    /// request. It undoes last frame's jitter by restoring the saved rotation, then zeroes every
    /// Input field so the mode starts each frame from no input.
    /// </summary>
    void ProcessInputs()
    {
        if (Common.DebugMode)
            Time.timeScale = Inputs.DebugGameTurbo.Pressed ? 5 :
                Inputs.DebugGameSlow.Pressed ? 0.10f : 1;
        else
            Time.timeScale = 1;

        if (Inputs.DebugScreenshot.PressedThisFrame)
            TakeScreenshot = true;

        if (ShipOriginalCameraAngle.x != 0 ||
            ShipOriginalCameraAngle.y != 0 ||
            ShipOriginalCameraAngle.z != 0)
            PlayerContainer.transform.rotation = Quaternion.Euler(ShipOriginalCameraAngle);

        InputYaw = 0;
        InputRoll = 0;
        InputPitch = 0;
        InputVerticalThrust = 0;
        InputLateralThrust = 0;
        InputVelocity = 0;
    }

    /// <summary>
    /// Applies the smoothed inputs to the ship transform and places the viewscreen, horizon and
    /// radar cameras. In atmosphere it then handles terrain contact, energy drain, depletion and
    /// world wrapping. The whole pass is skipped when the mode disallows ship controls.
    /// </summary>
    void ProcessShipControls()
    {
        if (!ActiveMode.AllowProcessShipControls)
            return;

        // A destroyed ship in atmosphere flies itself until it meets the ground. Pitch and roll
        // inputs are about ±0.2 plus up to ±0.2 of noise, signed by whether the forward+up and
        // right vectors point above the horizontal. Yaw and lateral thrust are random, vertical
        // thrust is downward only, and velocity is held.
        if (IsInAtmosphere() && ShipDestroyed)
        {
            var upDirection = (PlayerContainer.transform.position +
                             PlayerContainer.transform.forward + PlayerContainer.transform.up).y -
                            PlayerContainer.transform.position.y;
            var rightDirection = (PlayerContainer.transform.position +
                                PlayerContainer.transform.right).y - PlayerContainer.transform.position.y;

            if (upDirection > 0.0f)
                InputPitch = 0.2f + Random.Range(-0.2f, 0.2f);
            else if (upDirection < 0.0f)
                InputPitch = -0.2f + Random.Range(-0.2f, 0.2f);

            if (rightDirection > 0.0f)
                InputRoll = -0.2f + Random.Range(-0.2f, 0.2f);
            else if (rightDirection < 0.0f)
                InputRoll = 0.2f + Random.Range(-0.2f, 0.2f);

            InputYaw = Random.Range(-0.5f, 0.5f);
            InputVerticalThrust = Random.Range(-0.5f, 0.0f);
            InputLateralThrust = Random.Range(-0.5f, 0.5f);

            InputVelocity = ShipVelocity;
        }

        // Once crashed, the ship stops moving. Each Lerp moves an active axis toward its input by
        // a fraction ControlStep × deltaTime of the remaining gap every frame.
        if (!ShipCrashed)
        {
            ShipActiveRoll = Mathf.Lerp(ShipActiveRoll, InputRoll, Common.ControlStep * Time.deltaTime);
            ShipActiveYaw = Mathf.Lerp(ShipActiveYaw, InputYaw, Common.ControlStep * Time.deltaTime);
            ShipActivePitch = Mathf.Lerp(ShipActivePitch, InputPitch, Common.ControlStep * Time.deltaTime);
            ShipActiveVerticalThrust =
                Mathf.Lerp(ShipActiveVerticalThrust, InputVerticalThrust, Common.ControlStep * Time.deltaTime);
            ShipActiveLateralThrust =
                Mathf.Lerp(ShipActiveLateralThrust, InputLateralThrust, Common.ControlStep * Time.deltaTime);

            if (InputVelocityEnabled)
            {
                if (InputVelocity > ShipVelocity)
                    ShipVelocity += 1.6f * Time.deltaTime;
                else if (InputVelocity < ShipVelocity)
                    ShipVelocity -= 1.6f * Time.deltaTime;
            }
            else
                ShipVelocity = 0;

            // Active rates are scaled by 25 into degrees per second, so a full input of 1 turns 25
            // degrees a second. Translation uses world-space axes taken from the ship's current
            // orientation.
            PlayerContainer.transform.Rotate(
                new Vector3(
                    ShipActivePitch * 25 * Time.deltaTime,
                    ShipActiveYaw * 25 * Time.deltaTime,
                    ShipActiveRoll * 25 * Time.deltaTime));

            PlayerContainer.transform.Translate(
                (PlayerContainer.transform.forward * ShipVelocity +
                 PlayerContainer.transform.up * ShipActiveVerticalThrust +
                 PlayerContainer.transform.right * ShipActiveLateralThrust) * Time.deltaTime, Space.World);

            ViewscreenCamera.transform.position = PlayerContainer.transform.position;
            ViewscreenCamera.transform.rotation = PlayerContainer.transform.rotation;
            ArtificialHorizonCamera.transform.rotation = PlayerContainer.transform.rotation;
            Cockpit.transform.rotation = PlayerContainer.transform.rotation;

            if (IsInAtmosphere())
            {
                // The radar camera maps world ±100 to ±8 radar units and turns by the negated
                // heading. It is then shifted along its own up axis by 90% of its orthographic
                // size, which places the player below the view centre. Outside the atmosphere it
                // parks at a fixed point.
                RadarCamera.transform.localPosition = new Vector3(PlayerContainer.transform.position.x / 100f * 8f,
                    PlayerContainer.transform.position.z / 100f * 8f, -10);
                RadarCamera.transform.rotation =
                    Quaternion.Euler(new Vector3(0, 0, -PlayerContainer.transform.rotation.eulerAngles.y));
                RadarCamera.transform.localPosition += RadarCamera.transform.up * (RadarCamera.orthographicSize * 0.9f);
            }
            else
            {
                RadarCamera.transform.localPosition = new Vector3(0, -32, -10);
                RadarCamera.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            }

            // The full radar map uses a larger scale, with world ±100 becoming ±80, and rotates
            // the marker by the negated heading.
            RadarMapPlayerMarker.transform.localPosition =
                new Vector3(PlayerPosition.x / 100f * 80f, PlayerPosition.z / 100f * 80f, -1);
            RadarMapPlayerMarker.transform.localRotation =
                Quaternion.Euler(new Vector3(0, 0, -PlayerContainer.transform.rotation.eulerAngles.y));
        }

        if (IsInAtmosphere())
        {
            // Collision clamps the ship to terrain height plus ShipMinimumAltitude. A destroyed
            // ship crashes once: a message, an explosion just ahead, zero velocity, maximum jitter
            // and ShipCrashedMode. ShipCrashed stops this from repeating on later frames.
            if (EnableTerrainCollision && PlayerContainer.transform.position.y <
                TerrainMain.SampleHeight(PlayerContainer.transform.position) + ShipMinimumAltitude)
            {
                if (ShipDestroyed)
                {
                    PlayerContainer.transform.position = new Vector3(PlayerContainer.transform.position.x,
                        TerrainMain.SampleHeight(PlayerContainer.transform.position) + ShipMinimumAltitude,
                        PlayerContainer.transform.position.z);
                    if (!ShipCrashed)
                    {
                        ShowBadMessage("Ship Crashed");
                        ShipCrashed = true;
                        CreateExplosion(PlayerContainer.transform.position + PlayerContainer.transform.forward * 0.05f,
                            Quaternion.identity);
                        ShipVelocity = 0;
                        JitterShip(15);
                        ActiveMode = new ShipCrashedMode(this);
                    }
                }
                else
                {
                    PlayerContainer.transform.position = new Vector3(PlayerContainer.transform.position.x,
                        TerrainMain.SampleHeight(PlayerContainer.transform.position) + ShipMinimumAltitude,
                        PlayerContainer.transform.position.z);
                    // A live ship scraping the ground takes damage every 0.1–0.15 s, scaled by
                    // speed: at velocity 5 with ShipMaxSpeed 10, each scrape costs 25 energy. The
                    // mode can turn this damage off through AllowTerrainCollision.
                    if (IsCool(TerrainCollideDamageCooldown) && ActiveMode.AllowTerrainCollision)
                    {
                        TerrainCollideDamageCooldown = 0.1f + Random.Range(0.0f, 0.05f);
                        DamageShip(50 * (ShipVelocity / ShipMaxSpeed), false);
                        JitterShip(5);
                    }
                }
            }

            if (ShipSystemsOn)
            {
                // A landed ship drains 0.0006837 of max energy per second (about 3.42 with 5000)
                // and stops draining at 5%. In flight the rate runs with speed from 0.0005129 to
                // 0.002563 of max per second, so a full tank lasts about 1950 s at minimum speed
                // and about 390 s at maximum. Mathf.Lerp clamps speeds outside the range.
                if (activeMode.GetType() == typeof(LandedMode))
                {
                    var drain = 0.0006837f * ShipMaxEnergy;
                    var min = ShipMaxEnergy * 0.05f;
                    if (ShipEnergy > min)
                        ShipEnergy -= drain * Time.deltaTime;
                }
                else
                    ShipEnergy -= Mathf.Lerp(0.0005129f, 0.002563f,
                                      (ShipVelocity - ShipMinSpeed) / (ShipMaxSpeed - ShipMinSpeed)) * ShipMaxEnergy *
                                  Time.deltaTime;
            }

            // Dropping below zero clamps energy to 0 and marks the ship destroyed once, which
            // starts the self-flying fall above. ShipDestroyed stays set until ClearLevel.
            if (ShipEnergy < 0 && !ShipDestroyed)
            {
                ShipEnergy = 0;
                ShipDestroyed = true;
                ShowBadMessage("Ship Energy Depleted");
            }

            // Wrapping runs after collision, so the clamped height is kept, and it happens only in
            // atmosphere.
            PlayerContainer.transform.position = ClampVectorToWorld(PlayerContainer.transform.position);
        }
    }

    /// <summary>
    /// Raises jitter to the requested amount but never lowers it and never goes above 15, so a weak
    /// hit during a strong shake has no effect.
    /// </summary>
    public void JitterShip(float amount)
    {
        ShipJitter = Mathf.Min(15, Mathf.Max(ShipJitter, amount));
    }

    /// <summary>
    /// When the mode allows jitter, the ship rotation is saved and then turned by JitterRotation,
    /// to be undone in the next ProcessInputs. The cockpit mesh gets the same jitter, and with
    /// cockpit motion on it also tilts by the active roll, yaw and pitch in degrees and slides
    /// 0.125 per unit around its rest pose at (0, −2.95, 6.35). When jitter is disallowed, the
    /// jitter rotation is cleared and only the motion tilt applies.
    /// </summary>
    void ProcessShipJitter()
    {
        if (!ActiveMode.AllowShipJitter)
        {
            JitterRotation = Vector3.zero;
            if (WorldSettings.Graphics.CockpitMotion)
            {
                CockpitMesh.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0) +
                                                                       new Vector3(ShipActiveRoll * 1,
                                                                           ShipActiveYaw * 1, ShipActivePitch * 1));
                CockpitMesh.transform.localPosition = new Vector3(0 + (ShipActiveYaw * 0.125f), -2.95f + (ShipActivePitch * 0.125f),
                    6.35f);
            }
            else
            {
                CockpitMesh.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
                CockpitMesh.transform.localPosition = new Vector3(0, -2.95f, 6.35f);
            }

            return;
        }

        ShipOriginalCameraAngle = PlayerContainer.transform.rotation.eulerAngles;
        PlayerContainer.transform.Rotate(JitterRotation);

        if (WorldSettings.Graphics.CockpitMotion)
        {
            CockpitMesh.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0) + JitterRotation +
                                                                   new Vector3(ShipActiveRoll * 1, ShipActiveYaw * 1,
                                                                       ShipActivePitch * 1));
            CockpitMesh.transform.localPosition = new Vector3(0 + (ShipActiveYaw * 0.125f), -2.95f + (ShipActivePitch * 0.125f), 6.35f);
        }
        else
        {
            CockpitMesh.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0) + JitterRotation);
            CockpitMesh.transform.localPosition = new Vector3(0, -2.95f, 6.35f);
        }
    }

    /// <summary>
    /// The atmosphere flag belongs to the mode, so flight physics, collision, drain and many meters
    /// depend on which mode is active.
    /// </summary>
    public bool IsInAtmosphere()
    {
        return ActiveMode.IsInAtmosphere;
    }

    /// <summary>
    /// Multiplies the requested level by the ambience and sound-effect settings and clamps to 0–1;
    /// for example, 0.8 × 0.5 × 1 gives 0.4 for all three ambient loops.
    /// </summary>
    public void SetAudioAmbientVolume(float volume)
    {
        var newVolume = Mathf.Clamp(volume * WorldSettings.Audio.AmbienceVolume *
                                    WorldSettings.Audio.SoundEffectsVolume, 0f, 1f);
        AudioAmbientThumps.volume = newVolume;
        AudioAmbientWind.volume = newVolume;
        AudioAmbientAcidic.volume = newVolume;
    }

    /// <summary>
    /// The pause key wins over the console key when both are pressed in the same frame, and the
    /// console also needs debug mode. The new mode receives the current one to return to, and a
    /// true result tells Update to skip the rest of the frame.
    /// </summary>
    bool ProcessMenus()
    {
        if (ActiveMode.AllowPauseMenu == true && Inputs.Menu.PressedThisFrame)
        {
            ActiveMode = new PausedMode(this, ActiveMode);
            return true;
        }
        else if (Common.DebugMode == true && ActiveMode.AllowConsole == true && Inputs.DebugConsole.PressedThisFrame)
        {
            ActiveMode = new ConsoleMode(this, ActiveMode);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The debug text is built only while the debug panel is visible; the right column repeats the
    /// cockpit clock conversion.
    /// </summary>
    void UpdateDebugText()
    {
        if (DebugPanel.activeSelf)
        {
            if (DebugTextLeft != null)
                DebugTextLeft.text = string.Format("FPS {0}\n", fpsCurrent) +
                             string.Format("CAM {0}\n", PlayerContainer.transform.position) +
                             string.Format("CAM FWD {0}\n", PlayerContainer.transform.forward) +
                             string.Format("CAM UP {0}\n", PlayerContainer.transform.up) +
                             string.Format("CAM RIGHT {0}\n", PlayerContainer.transform.right) +
                             "MODE " + ActiveMode.GetType().Name + "\n" +
                             string.Format("VELOCITY {0:n2} in:{1:n2} (inv:{2})\n", ShipVelocity, InputVelocity,
                                 InputVelocityEnabled) +
                             string.Format("PITCH {0:n2} in:{1:n2}\n", ShipActivePitch, InputPitch) +
                             string.Format("YAW {0:n2} in:{1:n2}\n", ShipActiveYaw, InputYaw) +
                             string.Format("ROLL {0:n2} in:{1:n2}\n", ShipActiveRoll, InputRoll) +
                             string.Format("VERT {0:n2} in:{1:n2}\n", ShipActiveVerticalThrust, InputVerticalThrust) +
                             string.Format("LATERAL {0:n2} in:{1:n2}\n", ShipActiveLateralThrust, InputLateralThrust);

            if (DebugTextRight != null)
            {
                var dayProgress = TimeOfDay / DayLength;
                int hours = (int) (dayProgress * 9.0f);
                int minutes = (int) (dayProgress * 540) % 60;
                DebugTextRight.text = string.Format("ENERGY {0:n2}\n", ShipEnergy) +
                              string.Format("WEAP.COOLDOWN {0:n2}\n", ShipWeaponCooldown) +
                              "SYSTEMS " + (ShipSystemsOn ? "ON" : "OFF") + "\n" +
                              "AIRLOCK " + (ShipAirlockOpen ? "OPEN" : "CLOSED") + "\n" +
                              "DESTROYED " + (ShipDestroyed ? "YES" : "NO") + "\n" +
                              string.Format("HEAT {0:n2}\n", ShipWeaponHeat) +
                              string.Format("JITTER {0:n2}\n", ShipJitter) +
                              string.Format("TIME {0:n0}/{1:n0} ({2:d2}:{3:d2})\n", TimeOfDay, DayLength, hours,
                                  minutes) +
                              string.Format("LAT {0:n2}'", Latitude);
            }
        }
    }

    /// <summary>
    /// One world unit is 250 metres. The 2000 m pilot range is 8 units, 5000 m is 20 and 8999 m is
    /// about 36, so the 200-unit world square spans 50 km.
    /// </summary>
    public float ToMetres(float worldUnits) => worldUnits * 250f;

    public float ToWorldUnits(float metres) => metres / 250f;

    public Vector3 PlayerPosition => PlayerContainer.transform.position;

    /// <summary>
    /// Measures the distance to the player copy chosen by RelativePlayerPosition, so a distance
    /// across the wrap seam can be shorter than the straight difference.
    /// </summary>
    public float RelativePlayerDistance(Vector3 relativeTo) =>
        Vector3.Distance(relativeTo, RelativePlayerPosition(relativeTo));

    /// <summary>
    /// Tries relativeTo and eight copies of it shifted by the Common world offsets, finds which
    /// copy lies nearest the player in 2D, and returns the player shifted by the opposite offset.
    /// For example, if the north-shifted copy is nearest, the player shifted south is returned, in
    /// the same frame of reference as relativeTo. Ties keep the earlier index, which favours no
    /// shift.
    /// </summary>
    public Vector3 RelativePlayerPosition(Vector3 relativeTo)
    {
        Vector3[] positions =
        {
            relativeTo,
            relativeTo + Common.WorldOffsetNW,
            relativeTo + Common.WorldOffsetN,
            relativeTo + Common.WorldOffsetNE,
            relativeTo + Common.WorldOffsetW,
            relativeTo + Common.WorldOffsetE,
            relativeTo + Common.WorldOffsetSW,
            relativeTo + Common.WorldOffsetS,
            relativeTo + Common.WorldOffsetSE
        };

        int index = -1;
        float nearest = float.MaxValue;
        for (int i = 0; i < positions.Length; i++)
        {
            float distance = Common.Distance2D(positions[i], PlayerPosition);
            if (distance < nearest)
            {
                nearest = distance;
                index = i;
            }
        }

        return index switch
        {
            0 => PlayerPosition,
            1 => PlayerPosition + Common.WorldOffsetSE,
            2 => PlayerPosition + Common.WorldOffsetS,
            3 => PlayerPosition + Common.WorldOffsetSW,
            4 => PlayerPosition + Common.WorldOffsetE,
            5 => PlayerPosition + Common.WorldOffsetW,
            6 => PlayerPosition + Common.WorldOffsetNE,
            7 => PlayerPosition + Common.WorldOffsetN,
            8 => PlayerPosition + Common.WorldOffsetNW,
            _ => Vector3.zero
        };
    }

    /// <summary>
    /// Toggles every 0.5 s of fixed time: true for 0–0.5 s, false for 0.5–1 s, and so on.
    /// </summary>
    public bool Blink => (int) (Time.fixedTime * 2) % 2 == 0;

    /// <summary>
    /// Defaults to a 50% duty, so IsBlink(4) is on for 0.125 s of every 0.25 s.
    /// </summary>
    public bool IsBlink(float frequency) => IsBlink(frequency, 0.5f);

    // Eg 1x 0.5 duty is 50% of the time on and 50% off, 1x 0.75 duty would be 75% on and 25% off
    public bool IsBlink(float frequency, float duty) => IsBlink(0, frequency, duty);

    // Eg 1x 0.5 duty is 50% of the time on and 50% off, 1x 0.75 duty would be 75% on and 25% off
    public bool IsBlink(float offset, float frequency, float duty)
    {
        // The blink is on while the time within each period of 1/frequency is below duty × period;
        // the offset shifts the phase. With frequency 2 and duty 0.4, the period is 0.5 s and the
        // blink is on for the first 0.2 s.
        float wavelength = 1.0f / frequency;
        float overall_offset = Time.fixedTime + offset;
        return overall_offset % wavelength < wavelength * duty;
    }

    /// <summary>
    /// Refreshes every cockpit display from current state: altitude, shield, thrust and clearance
    /// meters, lock dots, status lights and texts, pilot range and its beeps, counters, and launch
    /// door labels. It also rebuilds the nearest pilot-ship and saucer fields from the entity list,
    /// so they hold this frame's values only after it runs.
    /// </summary>
    void ProcessCockpitMeters()
    {
        GroundHeight = TerrainMain.SampleHeight(PlayerContainer.transform.position) + ShipMinimumAltitude;
        CameraHeight = PlayerContainer.transform.position.y;

        if (IsInAtmosphere())
        {
            // Both altitude bars share a 30-unit scale. In atmosphere the height bar blinks once
            // the ship is above 30. Outside the atmosphere it is pinned full (31 clamps to 30) and
            // always blinks.
            SetVerticalMeter(CockpitMeterAltitudeGround, GroundHeight, 30);
            SetVerticalMeter(CockpitMeterAltitudeHeight, CameraHeight, 30);

            CockpitMeterAltitudeGround.GetComponent<Image>().color = CockpitMeterAltitudeGroundColor;
            CockpitMeterAltitudeHeight.GetComponent<Image>().color = CockpitMeterAltitudeHeightNormalColor;
            CockpitMeterAltitudeHeight.GetComponent<Image>().color = PlayerContainer.transform.position.y <= 30
                ? CockpitMeterAltitudeHeightNormalColor
                : Blink
                    ? CockpitMeterAltitudeHeightExceededBlinkOnColor
                    : CockpitMeterAltitudeHeightExceededBlinkOffColor;
        }
        else
        {
            SetVerticalMeter(CockpitMeterAltitudeGround, 0, 30);
            SetVerticalMeter(CockpitMeterAltitudeHeight, 31, 30);

            CockpitMeterAltitudeGround.GetComponent<Image>().color = CockpitMeterAltitudeGroundColor;
            CockpitMeterAltitudeHeight.GetComponent<Image>().color = CockpitMeterAltitudeHeightNormalColor;
            CockpitMeterAltitudeHeight.GetComponent<Image>().color = Blink
                ? CockpitMeterAltitudeHeightExceededBlinkOnColor
                : CockpitMeterAltitudeHeightExceededBlinkOffColor;
        }

        // Shields blink below 25% energy and turn to the warning colour below 50%. The alarm loops
        // below 25% only in atmosphere, in modes that allow sound loops, and before destruction.
        SetVerticalMeter(CockpitMeterShields, ShipEnergy, ShipMaxEnergy);

        if (ShipEnergy < ShipMaxEnergy * 0.25f)
            CockpitMeterShields.GetComponent<Image>().color = Blink
                ? CockpitMeterShieldsBadBlinkOnColor
                : CockpitMeterShieldsBadBlinkOffColor;
        else if (ShipEnergy < ShipMaxEnergy * 0.5f)
            CockpitMeterShields.GetComponent<Image>().color = CockpitMeterShieldsWarningColor;
        else
            CockpitMeterShields.GetComponent<Image>().color = CockpitMeterShieldsGoodColor;

        if (IsInAtmosphere() && activeMode.AllowSoundLoops == true &&
            ShipEnergy < ShipMaxEnergy * 0.25f && ShipDestroyed == false)
        {
            if (!AudioEnergyAlarm.isPlaying)
                Common.PlaySound(AudioEnergyAlarm);
        }
        else
            AudioEnergyAlarm.Stop();

        // The compass texture scrolls with heading: 0° gives offset −0.5 and 180° gives 0. The
        // half-width scale keeps half of the strip visible at once.
        var angle = PlayerContainer.transform.rotation.eulerAngles.y;
        CockpitCompass.GetComponent<Image>().material.mainTextureOffset = new Vector2(angle / 360.0f - 0.5f, 0);
        CockpitCompass.GetComponent<Image>().material.mainTextureScale = new Vector2(0.5f, 1);

        // Thrust dot n lights once velocity reaches n tenths of ShipMaxSpeed; with a maximum of 10
        // and velocity 4.5, the first four dots are lit.
        HudDot(CockpitMeterThrust[0],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 1 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[1],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 2 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[2],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 3 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[3],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 4 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[4],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 5 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[5],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 6 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[6],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 7 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[7],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 8 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[8],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 9 ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterThrust[9],
            ShipVelocity >= ShipMaxSpeed / 10.0f * 10 ? MaterialHudDotOnYellow : MaterialHudDotOff);

        // Danger dots light in order as height above the collision floor shrinks, one per 0.1 unit
        // below 1.0; at 0.35 the first seven are on.
        RelativeCameraHeight = CameraHeight - GroundHeight;
        HudDot(CockpitMeterDangerousAltitude[0],
            RelativeCameraHeight <= 1.000f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[1],
            RelativeCameraHeight <= 0.900f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[2],
            RelativeCameraHeight <= 0.800f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[3],
            RelativeCameraHeight <= 0.700f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[4],
            RelativeCameraHeight <= 0.600f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[5],
            RelativeCameraHeight <= 0.500f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[6],
            RelativeCameraHeight <= 0.400f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[7],
            RelativeCameraHeight <= 0.300f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[8],
            RelativeCameraHeight <= 0.200f ? MaterialHudDotOnYellow : MaterialHudDotOff);
        HudDot(CockpitMeterDangerousAltitude[9],
            RelativeCameraHeight <= 0.100f ? MaterialHudDotOnYellow : MaterialHudDotOff);

        // While a turret is locking, the dots below the lock stage light, so stage 3 lights dots
        // 0–2. With no lock the dots flicker at random, redrawn every 0.25 s.
        if (TurretLockStage > 0)
        {
            for (var i = 0; i < CockpitLockDots.Length; i++)
                HudDot(CockpitLockDots[i], TurretLockStage <= i ? MaterialHudDotOff : MaterialHudDotOnYellow);
        }
        else if (ShipLockDotsRandomCooldown <= 0.0f)
        {
            for (var i = 0; i < CockpitLockDots.Length; i++)
            {
                switch (Random.Range(0, 2))
                {
                    case 0:
                        HudDot(CockpitLockDots[i], MaterialHudDotOff);
                        break;
                    case 1:
                        HudDot(CockpitLockDots[i], MaterialHudDotOnYellow);
                        break;
                }
            }

            ShipLockDotsRandomCooldown = 0.25f;
        }

        // Wing clearance casts 15-unit rays left and right. No hit gives 1 and a hit at 7.5 gives
        // 0.5. Bars are 70 wide at 1 and grow outward from ±8; the left bar passes a negated value
        // and max to mirror the growth.
        var left = 1.0f;
        var right = 1.0f;
        if (Physics.Raycast(new Ray(PlayerContainer.transform.position, PlayerContainer.transform.right * -1),
                out var hit, 15.0f))
            left = hit.distance / 15.0f;
        if (Physics.Raycast(new Ray(PlayerContainer.transform.position, PlayerContainer.transform.right), out hit,
                15.0f))
            right = hit.distance / 15.0f;

        SetHorizontalMeter(CockpitMeterWingClearanceLeft, -left, -1, -8, 70);
        SetHorizontalMeter(CockpitMeterWingClearanceRight, right, 1, 8, 70);
        WingClearanceLeft = left;
        WingClearanceRight = right;

        UpdateGoodLight(CockpitLightSystem, ShipSystemsOn);

        // The landed light is steady in LandedMode and blinks at 2 Hz while landing or launching.
        UpdateGoodLight(CockpitLightLanded, ActiveMode.GetType() == typeof(LandedMode) ||
                                            (ActiveMode.GetType() == typeof(LandingMode) ||
                                             ActiveMode.GetType() == typeof(LaunchingMode)
                                                ? IsBlink(2)
                                                : false)
        );
        UpdateGoodLight(CockpitLightAirlock, ShipAirlockOpen);
        // In atmosphere, the turret light blinks at 4 Hz at lock stage 6 and the saucer light
        // within 100 units. The pilot light blinks at 2 Hz within 8 units, which is 2000 m.
        UpdateBadLight(CockpitLightTurret, IsInAtmosphere() && TurretLockStage == 6 ? IsBlink(4) : false);
        UpdateBadLight(CockpitLightSaucer, IsInAtmosphere() && NearestSaucerRange < 100 ? IsBlink(4) : false);
        UpdateGoodLight(CockpitLightPilot,
            IsInAtmosphere() && NearestPopulatedShipRange <= ToWorldUnits(2000) ? IsBlink(2) : false);
        UpdateGoodLight(CockpitLightWeapon, ShipWeaponCooldown > 0);
        UpdateGoodLight(CockpitLightMothership, WorldMothershipAvailable);

        if (ActiveMode != null && ActiveMode.GetType() == typeof(ShipGlassBrokenMode))
        {
            CockpitTextStatusCockpit.text = "BREACHED";
            CockpitTextStatusCockpit.color = Color.red;
        }
        else
        {
            CockpitTextStatusCockpit.text = "OK";
            CockpitTextStatusCockpit.color = Color.green;
        }

        if (ShipSystemsOn && !ShipDestroyed)
        {
            CockpitTextStatusThrusters.text = "ONLINE";
            CockpitTextStatusThrusters.color = Color.green;
        }
        else
        {
            CockpitTextStatusThrusters.text = "OFFLINE";
            CockpitTextStatusThrusters.color = Color.red;
        }

        if (!ShipAirlockOpen)
        {
            CockpitTextStatusAirlock.text = "SEALED";
            CockpitTextStatusAirlock.color = Color.green;
        }
        else
        {
            CockpitTextStatusAirlock.text = "OPEN";
            CockpitTextStatusAirlock.color = Color.red;
        }

        if (!ShipDestroyed)
        {
            CockpitTextStatusWings.text = "OK";
            CockpitTextStatusWings.color = Color.green;
        }
        else
        {
            CockpitTextStatusWings.text = "DAMAGED";
            CockpitTextStatusWings.color = Color.red;
        }

        // The energy percentage turns red below 20% and yellow below 50%; for example, 1200 of
        // 5000 shows 24% in yellow.
        var perc = ShipEnergy / ShipMaxEnergy;
        if (perc < 0.2f)
            CockpitTextStatusEnergy.color = Color.red;
        else if (perc < 0.5f)
            CockpitTextStatusEnergy.color = Color.yellow;
        else
            CockpitTextStatusEnergy.color = Color.green;
        CockpitTextStatusEnergy.text = $"{perc * 100f:n0}%";

        if (GameState.DroidMode)
            CockpitTextLevel.text = Common.FormatMonospace("<line-height=60%>DROID " + GameState.DroidName);
        else
            CockpitTextLevel.text = Common.FormatMonospace("{0:d2}", GameState.CurrentLevel);
        CockpitTextLevelRPanel.text = CockpitTextLevel.text;

        // The clock shows nine hours per day. A fraction of 0.43 gives hour 3, and with DayLength
        // 540 a TimeOfDay of 232.2 gives minute 52, so it reads 03:52.
        if (IsInAtmosphere())
        {
            float dayProgress = TimeOfDay / DayLength;
            int hours = (int) (dayProgress * 9.0f);
            int minutes = (int) (dayProgress * 540) % 60;
            CockpitTextTime.text = Common.FormatMonospace("{0:d2}", hours) + ":" + Common.FormatMonospace("{0:d2}", minutes);
        }
        else
        {
            CockpitTextTime.text = Common.FormatMonospace("--") + ":" + Common.FormatMonospace("--");
        }

        CockpitTextTimeRPanel.text = CockpitTextTime.text;

        // Process all world entities
        NearestPopulatedShipRange = float.MaxValue;
        // Only live crashed ships that hold any occupant, lie within about 36 units and have an
        // absolute relative angle below 45 compete for nearest. Every wreck's nearest flag is
        // cleared along the way.
        NearestSaucerRange = float.MaxValue;
        NearestSaucer = null;
        NearestPopulatedShip = null;
        foreach (WorldEntity entity in Entities)
            if (entity.Behaviour is EntityCrashedShipScript)
            {
                if (!entity.IsDestroyed())
                {
                    var crashedShip = ((EntityCrashedShipScript) entity.Behaviour);
                    crashedShip.NearestPopulatedShipToPlayer = false;
                    if (crashedShip.Populated != PilotType.None)
                    {
                        var dist = entity.RelativePlayerDistance2D;
                        var entityAngle = Mathf.Abs(entity.RelativePlayerToEntityAngle2D);
                        if (dist <= ToWorldUnits(8999) && entityAngle < 45 && dist < NearestPopulatedShipRange)
                        {
                            NearestPopulatedShipRange = dist;
                            NearestPopulatedShip = crashedShip;
                        }
                    }
                }
            }
            else if (entity.Behaviour is EntitySaucerScript)
            {
                if (!entity.IsDestroyed())
                {
                    if (NearestSaucer == null)
                        NearestSaucer = (EntitySaucerScript) entity.Behaviour;
                    var saucerRange = ((EntitySaucerScript) entity.Behaviour).DistanceToPlayer;
                    if (saucerRange < NearestSaucerRange)
                        NearestSaucerRange = saucerRange;
                }
            }

        // After the loop, at most one ship, the chosen nearest, has its
        // NearestPopulatedShipToPlayer flag set.
        if (NearestPopulatedShip != null)
            NearestPopulatedShip.NearestPopulatedShipToPlayer = true;

        // Range is shown in whole kilometres rounded up: 10 units is 2500 m and shows 3 km in the
        // medium colour, and 2 km or less flashes.
        var nearestPilotShipKm = Mathf.CeilToInt(ToMetres(NearestPopulatedShipRange) / 1000);
        if (!IsInAtmosphere() || NearestPopulatedShipRange == float.MaxValue)
        {
            CockpitTextPilotRange.text = Common.FormatMonospace("-") + " --";
            CockpitTextPilotRange.color = CockpitTextColorDisabled;
        }
        else
        {
            CockpitTextPilotRange.text = Common.FormatMonospace("{0:d1}", nearestPilotShipKm) + " km";
            if (nearestPilotShipKm > 5)
                CockpitTextPilotRange.color = CockpitTextColorBad;
            else if (nearestPilotShipKm > 2)
                CockpitTextPilotRange.color = CockpitTextColorMedium;
            else
                CockpitTextPilotRange.color = IsBlink(4) ? CockpitTextColorFlash : CockpitTextColorGood;
        }

        // Range beeps play only in ManualMode while the ship is intact: the short beep within 2000
        // m, the long one within 5000 m. Starting either one stops the other.
        if (NearestPopulatedShipRange == float.MaxValue || ActiveMode.GetType() != typeof(ManualMode) ||
            ShipDestroyed)
        {
            AudioPilotRangeLong.Stop();
            AudioPilotRangeShort.Stop();
        }
        else
        {
            if (NearestPopulatedShipRange <= ToWorldUnits(2000))
            {
                if (!AudioPilotRangeShort.isPlaying)
                {
                    AudioPilotRangeLong.Stop();
                    Common.PlaySound(AudioPilotRangeShort);
                }
            }
            else if (NearestPopulatedShipRange <= ToWorldUnits(5000))
            {
                if (!AudioPilotRangeLong.isPlaying)
                {
                    Common.PlaySound(AudioPilotRangeLong);
                    AudioPilotRangeShort.Stop();
                }
            }
            else
            {
                AudioPilotRangeLong.Stop();
                AudioPilotRangeShort.Stop();
            }
        }

        CockpitTextEnemiesDestroyed.text = Common.FormatMonospace("{0}", StatEnemiesDestroyed);
        CockpitTextPilotsRescued.text = Common.FormatMonospace("{0}/{1}", StatPilotsRescued, WorldPilotsNeededCount);
        // The rescue count flashes once the target is met. Above half the target, using integer
        // division, it is medium, so with a target of 3, two rescued is medium and one is bad. Any
        // lower nonzero count is bad, and 0 uses the disabled colour.
        CockpitTextPilotsRescued.color = StatPilotsRescued >= WorldPilotsNeededCount
            ? IsBlink(2) ? CockpitTextColorFlash : CockpitTextColorGood
            : StatPilotsRescued > WorldPilotsNeededCount / 2
                ? CockpitTextColorMedium
                : StatPilotsRescued > 0
                    ? CockpitTextColorBad
                    : CockpitTextColorDisabled;

        CockpitTextScore.text = Common.FormatMonospace("{0}", GameState.Score);

        // The launch door shows the droid name or the two-digit level, and the doors either side
        // of it show the previous and next level numbers.
        if (GameState.DroidMode == true)
        {
            LaunchDoorTextTop.text = "DROID";
            LaunchDoorTextBottom.text = GameState.DroidName;
            CockpitTextDemoDroid.gameObject.SetActive(IsBlink(1));
        }
        else
        {
            LaunchDoorTextTop.text = "LEVEL";
            LaunchDoorTextBottom.text = Common.FormatMonospace(GameState.CurrentLevel.ToString("d2"));
            CockpitTextDemoDroid.gameObject.SetActive(false);
        }

        LaunchDoorLowerTextBottom.text = Common.FormatMonospace((GameState.CurrentLevel - 1).ToString("d2"));
        LaunchDoorUpperTextBottom.text = Common.FormatMonospace((GameState.CurrentLevel + 1).ToString("d2"));
    }

    void UpdateGoodLight(GameObject light, bool status)
    {
        light.GetComponent<Image>().color = status ? CockpitLightGoodOn : CockpitLightGoodOff;
    }

    void UpdateBadLight(GameObject light, bool status)
    {
        light.GetComponent<Image>().color = status ? CockpitLightBadOn : CockpitLightBadOff;
    }

    void HudDot(GameObject dot, Material mat)
    {
        dot.GetComponent<Image>().material = mat;
    }

    /// <summary>
    /// Clamps value to 0–max and draws it on the default vertical scale, where bars start at y −40
    /// and are 120 tall when full. For example, 2500 of 5000 gives height 60 centred at y −10.
    /// </summary>
    public void SetVerticalMeter(GameObject meter, float value, float max)
    {
        SetVerticalMeter(meter, Mathf.Clamp(value, 0, max), max, -40, 120);
    }

    /// <summary>
    /// Sets the bar height to the filled fraction of maxSize and centres the bar half that height
    /// above basePosition, so it grows from the base. A negative max flips the growth direction,
    /// and width and x are left unchanged.
    /// </summary>
    public void SetVerticalMeter(GameObject meter, float value, float max, float basePosition, float maxSize)
    {
        var rect = meter.GetComponent<RectTransform>();
        var height = Mathf.Clamp(value / max, 0, 1) * maxSize;

        if (max < 0)
            height = -height;

        rect.localPosition = new Vector3(rect.localPosition.x,
            +basePosition + (height / 2.0f), rect.localPosition.z);
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.Abs(height));
    }

    public void SetHorizontalMeter(GameObject meter, float value, float max)
    {
        SetHorizontalMeter(meter, value, max, -80, 160);
    }

    /// <summary>
    /// Horizontal version with no clamp. Width is value/max × maxSize, centred half that distance
    /// from basePosition, and a negative max flips it; the left wing meter uses this to grow
    /// leftward.
    /// </summary>
    public void SetHorizontalMeter(GameObject meter, float value, float max, float basePosition, float maxSize)
    {
        var rect = meter.GetComponent<RectTransform>();
        var height = (value / max) * maxSize;

        if (max < 0)
            height = -height;

        rect.localPosition = new Vector3(0 + basePosition + (height / 2.0f), rect.localPosition.y,
            rect.localPosition.z);
        rect.sizeDelta = new Vector2(Mathf.Abs(height), rect.sizeDelta.y);
    }

    /// <summary>
    /// Zeroes all motion state, including the saved camera angle, so ProcessInputs will not restore
    /// an old rotation.
    /// </summary>
    public void ClearShipMovement()
    {
        ShipJitter = 0;
        ShipOriginalCameraAngle = Vector3.zero;
        InputPitch = 0;
        InputRoll = 0;
        InputYaw = 0;
        InputLateralThrust = 0;
        InputVerticalThrust = 0;
        InputVelocity = 0;
        ShipActivePitch = 0;
        ShipActiveRoll = 0;
        ShipActiveYaw = 0;
        ShipActiveLateralThrust = 0;
        ShipActiveVerticalThrust = 0;
        ShipVelocity = 0;
    }

    /// <summary>
    /// Resets per-level flags and mothership state and hides the alien. It sets the rescue count
    /// from the level table and the saucer timer to 80, then destroys every entity. PrepareLevel
    /// calls it first.
    /// </summary>
    public void ClearLevel()
    {
        Debug.Log("Clearing level");
        WorldMothershipArriveCooldown = 0;
        WorldMothershipArriving = false;
        WorldMothershipAvailable = false;
        ShipCrashed = false;
        ShipDestroyed = false;
        ShipSystemsOn = true;
        ShipAlienInside = false;
        ShipAirlockOpen = false;
        ShipJitter = 0;
        AlienGroup.SetActive(false);
        StatEnemiesDestroyed = 0;
        StatPilotsRescued = Common.ByLevel(GameState.CurrentLevel, GameState.PilotsRescuedByLevel);
        SaucerSpawnCooldown = 80;

        ClearEntities();
    }

    public void ResetTime()
    {
        TimeOfDay = TimeOfDayAtLevelStart;
    }

    /// <summary>
    /// Accepts a turret spot on ground higher than 15, more than 10 units from other turrets, and
    /// on a local peak whose centre is on average more than 1 above its neighbours 1 unit away.
    /// When requested, the spot must also be more than 90 units from the player across the wrap.
    /// Writing the sampled height into y keeps the caller's position on the surface.
    /// </summary>
    bool CheckNewTurretPos(bool spawnDistantFromPlayer, Vector3 pos, ref float y, float nearestTurretDistance) => (y = TerrainMain.SampleHeight(pos)) > 15.0f &&
                                                                        nearestTurretDistance > 10 &&
                                                                        TerrainPeakness(pos.x, pos.z, 1) > 1 &&
                                                                        (!spawnDistantFromPlayer ||
                                                                         RelativePlayerDistance(pos) > 90);

    /// <summary>
    /// Places a turret on the terrain surface at the given coordinates, without any spacing or
    /// terrain checks.
    /// </summary>
    public Vector3 PlaceTurret(float x, float z)
    {
        var pos = new Vector3(
            x,
            TerrainMain.SampleHeight(new Vector3(x, 0, z)),
            z);

        CreateTurret(pos);
        return pos;
    }

    /// <summary>
    /// Draws from a 16×16 grid of 12.5-unit steps (x and z from −100 to 87.5) until a spot passes
    /// the checks or 400 failed tries are used up; then it returns Vector3.zero without spawning.
    /// float.NaN.Equals(float.NaN) is true, which forces the first draw.
    /// </summary>
    public Vector3 PlaceNewTurret(bool spawnDistantFromPlayer)
    {
        const int blocksPerAxis = 16;
        int maxTries = 400;

        var nearestTurretDistance = 0.0f;
        var x = float.NaN;
        var z = float.NaN;
        var y = 0.0f;
        while (x.Equals(float.NaN) || (
            !CheckNewTurretPos(spawnDistantFromPlayer, new Vector3(x, y, z), ref y, nearestTurretDistance) &&
            maxTries-- > 0
        ))
        {
            // Spawn a turret
            x = ((float) Random.Range(0, blocksPerAxis) / blocksPerAxis) * 200.0f - 100.0f;
            z = ((float) Random.Range(0, blocksPerAxis) / blocksPerAxis) * 200.0f - 100.0f;
            y = TerrainMain.SampleHeight(new Vector3(x, 0, z));

            // Also check for minimum distance from other turrets
            nearestTurretDistance = float.MaxValue;
            // The distance to the nearest existing turret is recomputed for each candidate; with
            // no turrets it stays float.MaxValue and passes the spacing test.
            foreach (WorldEntity entity in Entities)
                if (entity.Behaviour is EntityTurretScript)
                {
                    var distance = Mathf.Abs(Vector3.Distance(entity.Position, new Vector3(x, y, z)));
                    if (distance < nearestTurretDistance)
                        nearestTurretDistance = distance;
                }
        }

        var pos = new Vector3(x, y, z);

        if (maxTries <= 0)
        {
            Debug.Log(string.Format("Couldn't spawn turret far enough away from other turrets at {0}", pos));
            return Vector3.zero;
        }

        CreateTurret(pos);
        return pos;
    }

    /// <summary>
    /// Accepts a wreck spot below height 15 and more than 20 units (5000 m) from other wrecks. The
    /// ground must be flat: no neighbour 2 units away may differ by 1.5 or more, and none 4 units
    /// away by 3 or more. When requested, the spot must also be more than 90 units from the player.
    /// </summary>
    private bool CheckNewCrashedShipPos(bool spawnDistantFromPlayer, Vector3 pos, ref float y, float nearestCrashedShipDistance) => (y = TerrainMain.SampleHeight(pos)) < 15.0f &&
                                                                               nearestCrashedShipDistance >
                                                                               ToWorldUnits(5000) &&
                                                                               TerrainContrast(pos.x, pos.z, 2) < 1.5f &&
                                                                               TerrainContrast(pos.x, pos.z, 4) < 3.0f &&
                                                                               (!spawnDistantFromPlayer ||
                                                                                RelativePlayerDistance(pos) >
                                                                                90);

    /// <summary>
    /// Counts wrecks that hold a pilot plus pilots already rescued, and compares the total with the
    /// target plus 2 or 3, rolled again on each read. With a target of 3, one rescued and four
    /// pilot wrecks, the total of 5 passes only when the roll is 3.
    /// </summary>
    public bool AllowNewPilotSpawns
    {
        get
        {
            var spawnedPilotCount = 0;
            AllEntities<EntityCrashedShipScript>((entity, crashedShip) =>
            {
                if (crashedShip.Populated == PilotType.Pilot)
                    ++spawnedPilotCount;
            });

            var willPilotsBeRescuedCount = StatPilotsRescued + spawnedPilotCount;
            var pilotsRescueThreshold = WorldPilotsNeededCount + Random.Range(2, 4);

            return willPilotsBeRescuedCount < pilotsRescueThreshold;
        }
    }

    public Vector3 PlaceCrashedShip(float x, float z)
    {
        var pos = new Vector3(
            x,
            TerrainMain.SampleHeight(new Vector3(x, 0, z)),
            z);

        CreateCrashedShip(pos, PilotType.Pilot);
        return pos;
    }

    /// <summary>
    /// Draws free positions across the world until one passes the checks or 1000 failures are used
    /// up. Unlike turret placement, it still creates the wreck at the last candidate and only logs
    /// the miss, so it always returns a placed position.
    /// </summary>
    public Vector3 PlaceNewCrashedShip(bool spawnDistantFromPlayer, PilotType populateWith)
    {
        int maxTries = 1000;

        var nearestCrashedShipDistance = 0.0f;
        var x = float.NaN;
        var z = float.NaN;
        var y = 0.0f;
        while (x.Equals(float.NaN) || (
            !CheckNewCrashedShipPos(spawnDistantFromPlayer, new Vector3(x, y, z), ref y,
                nearestCrashedShipDistance) &&
            maxTries-- > 0
        ))
        {
            // Spawn a crashed ship
            x = Random.Range(-100.0f, 100.0f);
            z = Random.Range(-100.0f, 100.0f);

            // Also check for minimum distance from other crashed ships
            nearestCrashedShipDistance = float.MaxValue;
            foreach (WorldEntity entity in Entities)
                if (entity.Behaviour is EntityCrashedShipScript)
                {
                    var distance = Mathf.Abs(Vector3.Distance(entity.Position, new Vector3(x, y, z)));
                    if (distance < nearestCrashedShipDistance)
                        nearestCrashedShipDistance = distance;
                }
        }

        var pos = new Vector3(x, y, z);
        if (maxTries <= 0)
        {
            Debug.Log(string.Format("Couldn't spawn crashed ship in ideal conditions {0}", pos));
        }

        CreateCrashedShip(pos, populateWith);
        return pos;
    }


    /// <summary>
    /// Builds a level from the current level number. It clears the old level and scales ship
    /// speeds: level 8 gives 1.1 minimum and 11.25 maximum, and level 16 and above reach 1.5 and
    /// 15. It then sets counts and places turrets, eight pilot wrecks and four empty ones. The
    /// first saucer waits twice the level delay.
    /// </summary>
    public void PrepareLevel()
    {
        ClearLevel();

        Debug.Log(string.Format("Preparing level {0}", GameState.CurrentLevel));

        ShipMinSpeed = Mathf.Lerp(0.7f, 1.5f, GameState.CurrentLevel / 16.0f);
        ShipMaxSpeed = Mathf.Lerp(7.5f, 15.0f, GameState.CurrentLevel / 16.0f);

        // The turret count is 64 times the level's per-cell chance, truncated, so a chance of 0.25
        // would give 16.
        WorldTurretKeepCount = (int) (64 * Common.ByLevel(GameState.CurrentLevel, Common.TerrainCellTurretChance));
        WorldPilotKeepCount = 8;
        PreparePilotStats();

        WorldMothershipArriveCooldown = 0;
        WorldMothershipArriving = false;
        WorldMothershipAvailable = false;

        Debug.Log("Spawning turrets");
        // Turrets are placed first, then pilot wrecks, then empty wrecks, so each spacing check
        // sees all earlier placements. A turret that fails placement is simply skipped.
        for (var i = 0; i < WorldTurretKeepCount; i++)
            PlaceNewTurret(false);

        Debug.Log("Spawning populated crashed ships");
        for (var i = 0; i < WorldPilotKeepCount; i++)
            PlaceNewCrashedShip(false, PilotType.Pilot);

        Debug.Log("Spawning empty crashed ships");
        for (var i = 0; i < WorldPilotKeepCount / 2; i++)
            PlaceNewCrashedShip(false, PilotType.None);

        SaucerSpawnCooldown = Common.ByLevel(GameState.CurrentLevel, Common.SaucerSpawnDelay) * 2;

        Debug.Log("Prepared level");
    }

    /// <summary>
    /// Only a level that indexes inside PilotsRescuedByLevel replaces the rescue count and target;
    /// other levels keep the values ClearLevel and earlier calls set.
    /// </summary>
    public void PreparePilotStats()
    {
        if (GameState.CurrentLevel >= 0 && GameState.CurrentLevel < GameState.PilotsRescuedByLevel.Length)
        {
            StatPilotsRescued = GameState.PilotsRescuedByLevel[GameState.CurrentLevel];
            WorldPilotsNeededCount = Common.ByLevel(GameState.CurrentLevel, Common.PilotsNeeded);
        }
    }

    /// <summary>
    /// Returns the largest absolute height difference between a point and its eight neighbours,
    /// range units away on x and z; flat ground gives 0.
    /// </summary>
    float TerrainContrast(float x, float z, float range)
    {
        var center = TerrainMain.SampleHeight(new Vector3(x, 0, z));
        var aboveLeft = TerrainMain.SampleHeight(new Vector3(x - range, 0, z - range));
        var aboveCenter = TerrainMain.SampleHeight(new Vector3(x, 0, z - range));
        var aboveRight = TerrainMain.SampleHeight(new Vector3(x + range, 0, z - range));
        var left = TerrainMain.SampleHeight(new Vector3(x - range, 0, z));
        var right = TerrainMain.SampleHeight(new Vector3(x + range, 0, z));
        var belowLeft = TerrainMain.SampleHeight(new Vector3(x - range, 0, z + range));
        var belowCenter = TerrainMain.SampleHeight(new Vector3(x, 0, z + range));
        var belowRight =
            TerrainMain.SampleHeight(new Vector3(x + range, 0, z + range));

        return Mathf.Max(new float[]
        {
            Mathf.Abs(center - aboveLeft),
            Mathf.Abs(center - aboveCenter),
            Mathf.Abs(center - aboveRight),
            Mathf.Abs(center - left),
            Mathf.Abs(center - right),
            Mathf.Abs(center - belowLeft),
            Mathf.Abs(center - belowCenter),
            Mathf.Abs(center - belowRight),
        });
    }

    /// <summary>
    /// Returns the mean signed difference between a point and its eight neighbours: positive on a
    /// summit, negative in a hollow. A centre of 20 with every neighbour at 18 gives 2.
    /// </summary>
    float TerrainPeakness(float x, float z, float range)
    {
        var center = TerrainMain.SampleHeight(new Vector3(x, 0, z));
        var aboveLeft = TerrainMain.SampleHeight(new Vector3(x - range, 0, z - range));
        var aboveCenter = TerrainMain.SampleHeight(new Vector3(x, 0, z - range));
        var aboveRight = TerrainMain.SampleHeight(new Vector3(x + range, 0, z - range));
        var left = TerrainMain.SampleHeight(new Vector3(x - range, 0, z));
        var right = TerrainMain.SampleHeight(new Vector3(x + range, 0, z));
        var belowLeft = TerrainMain.SampleHeight(new Vector3(x - range, 0, z + range));
        var belowCenter = TerrainMain.SampleHeight(new Vector3(x, 0, z + range));
        var belowRight =
            TerrainMain.SampleHeight(new Vector3(x + range, 0, z + range));

        return (
                   (center - aboveLeft) +
                   (center - aboveCenter) +
                   (center - aboveRight) +
                   (center - left) +
                   (center - right) +
                   (center - belowLeft) +
                   (center - belowCenter) +
                   (center - belowRight)
               ) / 8.0f;
    }

    /// <summary>
    /// Destroys each entity and then empties the list; EntitiesPending is left untouched.
    /// </summary>
    public void ClearEntities()
    {
        Debug.Log("Clearing level entities");
        foreach (WorldEntity entity in Entities) entity.Destroy();
        Entities.Clear();
    }

    /// <summary>
    /// Runs the action on each entity whose behaviour is exactly T or derives from it. It iterates
    /// a copy, so the action may add or remove entities without breaking the loop.
    /// </summary>
    public void AllEntities<T>(Action<WorldEntity, T> action) where T : WorldEntityBehaviour
    {
        foreach (var entity in Entities.ToArray())
        {
            var type = entity.Behaviour.GetType();
            if (type == typeof(T) || type.IsSubclassOf(typeof(T)))
                action(entity, entity.Behaviour as T);
        }
    }

    public T[] GetEntityScripts<T>() where T : WorldEntityBehaviour =>
        GetEntityScripts<T>(o => true);

    /// <summary>
    /// Walks the list backward, so matches come back in reverse list order.
    /// </summary>
    public T[] GetEntityScripts<T>(Predicate<T> condition) where T : WorldEntityBehaviour
    {
        var matches = new List<T>();
        for (int i = Entities.Count - 1; i > -1; i--)
            if (Entities[i].Behaviour is T && condition((T) Entities[i].Behaviour))
                matches.Add((T) Entities[i].Behaviour);

        return matches.ToArray();
    }

    /// <summary>
    /// Whenever the shared turret timer is cool, every turret loses permission and one turret that
    /// reports ready is picked at random. No turret gets permission while the ship is destroyed or
    /// in LevelExitMode.
    /// </summary>
    void PermitRandomTurretToFire()
    {
        if (IsCool(TurretFireSharedCooldown))
        {
            var turrets = GetEntityScripts<EntityTurretScript>();
            var eligible = new List<EntityTurretScript>();
            foreach (EntityTurretScript turret in turrets)
            {
                turret.PermittedToFire = false;
                if (turret.ReadyToFireAtPlayer)
                    eligible.Add(turret);
            }

            if (ActiveMode.GetType() != typeof(LevelExitMode) && eligible.Count > 0 && !ShipDestroyed)
                eligible[Random.Range(0, eligible.Count)].PermittedToFire = true;
        }
    }

    /// <summary>
    /// Runs PostUpdate and a position update on each entity from last to first. Removing a
    /// destroyed entry with RemoveAt then does not shift entries still to be visited, and entities
    /// added during the pass wait until the next frame.
    /// </summary>
    void ProcessEntities()
    {
        if (!ActiveMode.AllowProcessEntities)
            return;

        PermitRandomTurretToFire();
        for (int i = Entities.Count - 1; i > -1; i--)
        {
            Entities[i].Behaviour.PostUpdate();
            Entities[i].UpdatePositions();
            if (Entities[i].IsDestroyed())
                Entities.RemoveAt(i);
        }
    }

    /// <summary>
    /// Fires only when the 0.85 s cooldown has run out and heat is below 5. It launches a bolt 0.2
    /// units below the ship centre along the ship's heading.
    /// </summary>
    public void ShipFireWeapon()
    {
        if (ShipWeaponCooldown <= 0 && ShipWeaponHeat < 5)
        {
            var laserOrigin = PlayerContainer.transform.position +
                              PlayerContainer.transform.up * -0.2f;
            CreateAMBBolt(laserOrigin, PlayerContainer.transform.rotation, 60f);
            ShipWeaponCooldown = 0.85f;
            Common.PlaySound(AudioShipWeapon, WorldSettings.Audio.PlayerWeaponVolume);
        }
    }

    /// <summary>
    /// Switches to the exit mode and returns true when the mothership is available; otherwise it
    /// shows a warning and leaves the mode unchanged.
    /// </summary>
    public bool ReturnToMothership()
    {
        if (WorldMothershipAvailable == true)
        {
            ActiveMode = new LevelExitMode(this, "Fire Boosters");
            return true;
        }

        ShowBadMessage("No Mother Ship!");

        return false;
    }

    /// <summary>
    /// Damage falls off linearly to zero at range, so damage 100 and range 10 deal 60 at distance
    /// 4. It skips the source, destroyed entities and any without EntityDamageable. Iterating a
    /// copy lets Damage destroy or spawn entities mid-loop.
    /// </summary>
    public void SplashDamage(WorldEntity source, Vector3 position, float damage, float range)
    {
        foreach (WorldEntity entity in Entities.ToArray())
        {
            if (entity != source && !entity.IsDestroyed())
            {
                var damageable = entity.ObjectC.GetComponent<EntityDamageable>();
                if (damageable != null)
                {
                    var dist = Vector3.Distance(position, damageable.Entity.ObjectC.transform.position);

                    if (dist < range)
                    {
                        var actualDamage = damage * (1.0f - (dist / range));
                        damageable.Damage(source, actualDamage);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each Create method follows the same steps. It builds a WorldEntity from the main prefab with
    /// optional radar and viewscreen prefabs, adds it to Entities, and then gives the behaviour
    /// component its Entity and World links. Laser bolts fly at 60 plus the ship's velocity.
    /// </summary>
    public WorldEntity CreateLaserBolt(Vector3 pos, Quaternion rot, float speed)
    {
        var entity = new WorldEntity(this, PrefabLaserBolt, null, null, pos, rot);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityLaserBoltScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityLaserBoltScript>().World = this;
        entity.ObjectC.gameObject.GetComponent<EntityLaserBoltScript>().Speed = 60f + ShipVelocity;
        return entity;
    }

    /// <summary>
    /// Player bolts fly at 40 plus the ship's current velocity.
    /// </summary>
    public WorldEntity CreateAMBBolt(Vector3 pos, Quaternion rot, float speed)
    {
        var entity = new WorldEntity(this, PrefabAMBBolt, null, null, pos, rot);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityAMBBoltScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityAMBBoltScript>().World = this;
        entity.ObjectC.gameObject.GetComponent<EntityAMBBoltScript>().Speed = 40f + ShipVelocity;
        return entity;
    }

    public WorldEntity CreateLaserStrike(Vector3 pos, Quaternion rot)
    {
        var entity = new WorldEntity(this, PrefabLaserStrike, null, null, pos, rot);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityLaserStrikeScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityLaserStrikeScript>().World = this;
        return entity;
    }

    /// <summary>
    /// Transient effects pass null for the radar and viewscreen prefabs. The explosion sound skips
    /// into its clip by distance: at 25 units playback starts 0.5 s in, capped at 1 s from 50 units
    /// away.
    /// </summary>
    public WorldEntity CreateExplosion(Vector3 pos, Quaternion rot)
    {
        var explosion = new WorldEntity(this, PrefabExplosion, null, null, pos, rot);
        Entities.Add(explosion);
        explosion.ObjectC.gameObject.GetComponent<EntityExplosionScript>().Entity = explosion;
        explosion.ObjectC.gameObject.GetComponent<EntityExplosionScript>().World = this;
        explosion.Behaviour.All(t =>
        {
            // Explosion delayed in presentation by distance to player
            t.gameObject.GetComponent<EntityExplosionScript>().AudioExplosion.time =
                Mathf.Min(1.0f, explosion.RelativePlayerDistance3D / 50f);
            Common.PlaySound(t.gameObject.GetComponent<EntityExplosionScript>().AudioExplosion,
                WorldSettings.Audio.ExplosionVolume);
        });
        return explosion;
    }

    public WorldEntity CreateTurretSmoke(Vector3 pos, Quaternion rot)
    {
        var entity = new WorldEntity(this, PrefabTurretSmoke, null, null, pos, rot);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityTurretSmokeScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityTurretSmokeScript>().World = this;
        return entity;
    }

    /// <summary>
    /// The beam faces from origin toward target and starts with zero depth scale; target must
    /// differ from origin for a direction to exist.
    /// </summary>
    public WorldEntity CreateLaserBeam(Vector3 origin, Vector3 target)
    {
        var rot = Quaternion.LookRotation(Vector3.Normalize(target - origin));
        var entity = new WorldEntity(this, PrefabLaserBeam, null, null, origin, rot);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().World = this;
        entity.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().Origin = origin;
        entity.ObjectC.gameObject.GetComponent<EntityLaserBeamScript>().Target = target;
        entity.ObjectC.localScale = new Vector3(1.0f, 1.0f, 0.0f);
        entity.Behaviour.All(t =>
        {
            Common.PlaySound(
                t.gameObject.GetComponent<EntityLaserBeamScript>().AudioLaserBeam,
                WorldSettings.Audio.TurretWeaponVolume);
        });
        return entity;
    }

    /// <summary>
    /// Turrets, saucers and crashed ships are the entity kinds here that get radar and viewscreen
    /// markers.
    /// </summary>
    public WorldEntity CreateTurret(Vector3 position)
    {
        var entity =
            new WorldEntity(this, PrefabTurret, PrefabRadarMarkerTurret, PrefabViewscreenTurret,
                position, Quaternion.identity);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityTurretScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityTurretScript>().World = this;
        return entity;
    }

    public WorldEntity CreateSaucer(Vector3 position)
    {
        var entity =
            new WorldEntity(this, PrefabSaucer, PrefabRadarMarkerSaucer, PrefabViewscreenSaucer,
                position, Quaternion.identity);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntitySaucerScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntitySaucerScript>().World = this;
        return entity;
    }

    /// <summary>
    /// Each pilot marker records its pilot kind after the links are set.
    /// </summary>
    public WorldEntity CreatePilotMarker(Vector3 position, PilotType pilotType)
    {
        var entity = new WorldEntity(this, PrefabPilot, null, null, position, Quaternion.identity);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityPilotScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityPilotScript>().World = this;
        entity.ObjectC.gameObject.GetComponent<EntityPilotScript>().PilotType = pilotType;
        return entity;
    }

    /// <summary>
    /// The wreck's occupant is set here; PilotType.None makes an empty wreck that the alien
    /// takeover in ProcessCooldowns can later fill.
    /// </summary>
    public WorldEntity CreateCrashedShip(Vector3 position, PilotType populateWith)
    {
        var entity = new WorldEntity(this, PrefabPilotCrashedShip, PrefabRadarMarkerCrashedShip,
            PrefabViewscreenCrashedShip, position, Quaternion.identity);
        Entities.Add(entity);
        entity.ObjectC.gameObject.GetComponent<EntityCrashedShipScript>().Entity = entity;
        entity.ObjectC.gameObject.GetComponent<EntityCrashedShipScript>().World = this;
        entity.ObjectC.gameObject.GetComponent<EntityCrashedShipScript>().Populated = populateWith;
        return entity;
    }
}
