/*
 * Runs the loading screen that warms up assets before the intro movie. Enter hides the cockpit and
 * menu panels, shows the loading panel, parks the player container and collects the children of
 * the preload container; Process then takes one step per frame through two stages. Stage 0 calls
 * Resources.Load on each entry of assetList in turn and drives the first half of the progress bar,
 * and stage 1 activates each preload child on its own for one frame and drives the second half.
 * When both lists are done, Process sets World.ActiveMode to an IntroMovieMode, and Exit hides the
 * loading panel and the preload group. The fields stage and currentIndex carry progress from one
 * frame to the next, and currentIndex goes back to -1 when stage 0 hands over to stage 1.
 */
using UnityEngine;

/// <summary>
/// A world mode that does all of its work from Process, one small step per frame, so the loading
/// panel can redraw between steps instead of the whole preload running inside one frame.
/// </summary>
public class LoadingMode : NonAtmosphereMode 
{
	/// <summary>
	/// Always false for this mode, whatever the base class would return, so loading is never
	/// reported as pausable.
	/// </summary>
	public override bool AllowPauseMenu
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Always false for this mode, whatever the base class would return.
	/// </summary>
	public override bool AllowConsole
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Only forwards the world to the base class; the loading state comes from the field
	/// initializers (stage 0, currentIndex -1) and from Enter.
	/// </summary>
	public LoadingMode(WorldScript world) : base(world)
	{

	}

	/// <summary>
	/// Adds nothing to the base initialisation; kept as an override so the mode's setup still
	/// passes through base.Init.
	/// </summary>
	protected override void Init()
	{
		// Do not require init
		base.Init();
	}

	/// <summary>
	/// Sets up the screen for loading and builds preloadItemList, which stage 1 of Process indexes,
	/// so Enter has to run before Process reaches stage 1. It does not reset stage or currentIndex;
	/// those start at 0 and -1 only when the object is constructed.
	/// </summary>
	public override void Enter()
	{
		base.Enter();
		// Shows the system cursor while the loading panel is up.
		Cursor.visible = true;
        // Hides the cockpit objects, the title panel and the options panel, so the loading panel,
        // switched on last, is the only one of these panels left visible.
        World.Cockpit.SetActive(false);
        World.CockpitCanvas.gameObject.SetActive(false);
        World.TitlePanel.gameObject.SetActive(false);
        World.OptionsPanel.gameObject.SetActive(false);
		World.LoadingPanel.gameObject.SetActive(true);
		// Moves the player container to a fixed point and sets its rotation to zero on every axis,
		// which is the identity rotation, so each loading run begins from the same pose whatever
		// pose a previous mode left.
		World.PlayerContainer.transform.position = (new Vector3(-100.0f, -50.0f, -2.0f));
        World.PlayerContainer.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
		// Empties Unity's download cache for asset bundles before the preload begins.
		Caching.ClearCache();

		// Get references to all of the items to be preloaded
		preloadItemList = new Transform[World.PreloadItemsContainer.transform.childCount];
		// The array is sized from childCount and filled in child order, so stage 1 prepares the
		// objects in the order they appear under PreloadItemsContainer. If the container has no
		// children the array is empty, and stage 1 goes on to the intro movie on its first frame.
		for (var i = 0; i < World.PreloadItemsContainer.transform.childCount; i++) {
			preloadItemList[i] = World.PreloadItemsContainer.transform.GetChild(i);
		}
	}

	/// <summary>
	/// Undoes the visible parts of loading: the loading panel and the preload group that stage 0
	/// turned on.
	/// </summary>
	public override void Exit()
	{
		base.Exit();

		// Turn off transition screen
		World.LoadingPanel.gameObject.SetActive(false);
        // Stage 0 sets PreloadGroup active on each of its frames; it is only switched off here, so
        // it stays on from the first loading frame until the mode is left.
        World.PreloadGroup.SetActive(false);
	}

	/// <summary>
	/// Selects the branch in Process: 0 loads assetList, 1 activates the preload objects. No code
	/// here sets any other value, and any other value would make Process do nothing beyond
	/// base.Process and the input flag.
	/// </summary>
	private int stage = 0;
	/// <summary>
	/// Each entry is passed to Resources.Load without its extension, one per frame in stage 0. Its
	/// length sets how long the first half of the progress bar takes.
	/// </summary>
	private string[] assetList = new string[]
	{
		"Audio/airlockclose.wav",
		"Audio/airlockopen.wav",
		"Audio/alienbreakglass.wav",
		"Audio/alienglasshit.wav",
		"Audio/alienjump.wav",
		"Audio/alienkilled.wav",
		"Audio/ambient.wav",
		"Audio/bonuspoints.wav",
		"Audio/dockliftmotor-old1.wav",
		"Audio/dockliftmotor.wav",
		"Audio/energyalarm.wav",
		"Audio/engineloop.wav",
		"Audio/engineloophum.wav",
		"Audio/enginestart.wav",
		"Audio/enginestop.wav",
		"Audio/explosion.wav",
		"Audio/landingimpact.wav",
		"Audio/landinglaunch.wav",
		"Audio/laser_enemy_turret.wav",
		"Audio/laser_heavy.wav",
		"Audio/laser_small.wav",
		"Audio/launchdoorsopen.wav",
		"Audio/menubad.wav",
		"Audio/menudown.wav",
		"Audio/menumove.wav",
		"Audio/menuup.wav",
		"Audio/message.wav",
		"Audio/messageerror.wav",
		"Audio/mothership_hum.wav",
		"Audio/music_gameover.ogg",
		"Audio/music_intro.ogg",
		"Audio/music_levelcomplete.ogg",
		"Audio/music_theme.ogg",
		"Audio/pilotairlockstep.wav",
		"Audio/pilotknock.wav",
		"Audio/pilotrangelong.wav",
		"Audio/pilotrangeshort.wav",
		"Audio/playerweaponfire.wav",
		"Audio/saucer.wav",
		"Audio/sauceralarm.wav",
		"Audio/saucerengine.wav",
		"Audio/shipdamage.wav",
		"Audio/shiphitbylaser.wav",
		"Audio/stepstone_1.wav",
		"Audio/stepstone_2.wav",
		"Audio/stepstone_3.wav",
		"Audio/stepstone_4.wav",
		"Audio/stepstone_5.wav",
		"Audio/stepstone_6.wav",
		"Audio/targetlock.wav",
		"Audio/targetlockcomplete.wav",
		"Audio/turretweaponfire.wav",
		"Audio/valkyrie_boost.wav",
		"Audio/valkyrie_engine.wav",
		"Audio/valkyrie_systems.wav",
		"Audio/valkyrie_turbine.wav",
		"Audio/warp_arrive.wav",
		"Materials/AMB Bubble.mat",
		"Materials/AMB Flare.mat",
		"Materials/AMB Trail.mat",
		"Materials/Artificial Horizon Colors.mat",
		"Materials/Artificial Horizon Panel Front.mat",
		"Materials/Atmosphere.mat",
		"Materials/AtmosphereDockEntry.mat",
		"Materials/AtmosphereSolid.mat",
		"Materials/BlackVoid.mat",
		"Materials/Cockpit External Overlay.mat",
		"Materials/Cockpit Instrument Diagram Planet.mat",
		"Materials/Cockpit Instrument Diagram Valkyrie.mat",
		"Materials/Cockpit Internal Overlay.mat",
		"Materials/Cockpit Solid.mat",
		"Materials/Cockpit.mat",
		"Materials/Compass Needle.mat",
		"Materials/Compass.mat",
		"Materials/CrashedShip.mat",
		"Materials/DEBUG Terrain Detail A.mat",
		"Materials/DEBUG Terrain Detail B.mat",
		"Materials/DEBUG Terrain Detail C.mat",
		"Materials/DEBUG Terrain Gen.mat",
		"Materials/DEBUG Terrain Ratio.mat",
		"Materials/DEBUG Terrain Splat A.mat",
		"Materials/DEBUG Terrain Splat B.mat",
		"Materials/DEBUG Terrain Splat C.mat",
		"Materials/DEBUG Terrain Splat D.mat",
		"Materials/Dust.mat",
		"Materials/Flip Normals Transparent.mat",
		"Materials/Flip Normals.mat",
		"Materials/Fractalus Logo Material.mat",
		"Materials/Fractalus Planet.mat",
		"Materials/Fractalus Skybox.mat",
		"Materials/Gauge Marks Altitude.mat",
		"Materials/Gauge Marks Energy.mat",
		"Materials/Gauge Vertical Back.mat",
		"Materials/Gauge Vertical Front.mat",
		"Materials/HUD Dot BG.mat",
		"Materials/HUD Dot Off.mat",
		"Materials/HUD Dot White.mat",
		"Materials/HUD Dot Yellow.mat",
		"Materials/HUD Fade.mat",
		"Materials/Laser Beam.mat",
		"Materials/Laser Dot.mat",
		"Materials/LaunchDoor_Lower.mat",
		"Materials/LaunchDoor_Upper.mat",
		"Materials/LaunchTunnelWalls.mat",
		"Materials/Loading Screen Background.mat",
		"Materials/Logo.mat",
		"Materials/Mothership Light.mat",
		"Materials/Mothership Thruster.mat",
		"Materials/Overlay Multiply.mat",
		"Materials/Particles Additive.mat",
		"Materials/Pilot Marker.mat",
		"Materials/Pilot Texture.mat",
		"Materials/Preload Render Material.mat",
		"Materials/Radar Cover.mat",
		"Materials/Radar Map Grid.mat",
		"Materials/Radar Marker Pilot.mat",
		"Materials/Radar Marker Player.mat",
		"Materials/Radar Marker Saucer.mat",
		"Materials/Radar Marker Turret.mat",
		"Materials/Refraction.mat",
		"Materials/Render Artificial Horizon.mat",
		"Materials/Render Cockpit Panel Altitude.mat",
		"Materials/Render Cockpit Panel Artificial Horizon.mat",
		"Materials/Render Cockpit Panel Compass.mat",
		"Materials/Render Cockpit Panel Left.mat",
		"Materials/Render Cockpit Panel LockOn.mat",
		"Materials/Render Cockpit Panel Radar.mat",
		"Materials/Render Cockpit Panel Right.mat",
		"Materials/Render Cockpit Panel Shields.mat",
		"Materials/Render Cockpit Panel Viewscreen.mat",
		"Materials/Render Cockpit Panel Wing Clearance.mat",
		"Materials/Render Cockpit Transparent Altitude.mat",
		"Materials/Render Cockpit Transparent Artificial Horizon.mat",
		"Materials/Render Cockpit Transparent Compass.mat",
		"Materials/Render Cockpit Transparent Far Left.mat",
		"Materials/Render Cockpit Transparent Far Right.mat",
		"Materials/Render Cockpit Transparent Left.mat",
		"Materials/Render Cockpit Transparent LockOn.mat",
		"Materials/Render Cockpit Transparent Radar.mat",
		"Materials/Render Cockpit Transparent Right.mat",
		"Materials/Render Cockpit Transparent Shields.mat",
		"Materials/Render Cockpit Transparent Stick.mat",
		"Materials/Render Cockpit Transparent Viewscreen.mat",
		"Materials/Render Cockpit Transparent Wing Clearance.mat",
		"Materials/Render Radar Map Full.mat",
		"Materials/Render Radar Map.mat",
		"Materials/Render Viewscreen.mat",
		"Materials/Render VR UI Cockpit.mat",
		"Materials/Render VR UI Menu.mat",
		"Materials/Reticle Viewscreen.mat",
		"Materials/Reticle.mat",
		"Materials/RoughRock019.mat",
		"Materials/Saucer Metal 1.mat",
		"Materials/Saucer Metal 2.mat",
		"Materials/SaucerBody.mat",
		"Materials/Sky.mat",
		"Materials/Skybox.mat",
		"Materials/Skysphere Fade.mat",
		"Materials/Skysphere Sun Glow.mat",
		"Materials/Stars.mat",
		"Materials/Terrain Title.mat",
		"Materials/Terrain.mat",
		"Materials/TerrainGenerated.mat",
		"Materials/TerrainHeight.mat",
		"Materials/TerrainViewscreen.mat",
		"Materials/Text Material.mat",
		"Materials/Title Planet Atmosphere.mat",
		"Materials/Title Skybox.mat",
		"Materials/TunnelHangar.mat",
		"Materials/TunnelSegment.mat",
		"Materials/Turret Terrain Blend.mat",
		"Materials/Turret.mat",
		"Materials/Viewscreen Panel Front.mat",
		"Materials/World Edge Grid.mat",
		"Materials/ZTestSpaceAgeFont.mat",
		"Materials/Mothership/Mothership Bays Front Core Lights.mat",
		"Materials/Mothership/Mothership Bays Front Core Surface.mat",
		"Materials/Mothership/Mothership Bays Rear Core Lights.mat",
		"Materials/Mothership/Mothership Bays Rear Core Surface.mat",
		"Materials/Mothership/Mothership Rings Core Lights.mat",
		"Materials/Mothership/Mothership Rings Core Platform.mat",
		"Materials/Mothership/Mothership Rings Core Surface.mat",
		"Materials/Mothership/Mothership Sides Building Walls.mat",
		"Materials/Mothership/Mothership Sides Building Window.mat",
		"Materials/Mothership/Mothership Sides Engine Emission.mat",
		"Materials/Mothership/Mothership Sides L Base Outer.mat",
		"Materials/Mothership/Mothership Sides L Base Platform.mat",
		"Materials/Mothership/Mothership Sides Tower Dark.mat",
		"Materials/Mothership/Mothership Sides Tower Inset A.mat",
		"Materials/Mothership/Mothership Sides Tower Inset B.mat",
		"Materials/Mothership/Mothership Sides Tower Surface.mat",
		"Materials/Mothership/Mothership Struts Strut Body.mat",
		"Materials/Mothership/Mothership Struts Strut Lights.mat",
		"Materials/Pilot/Pilot Body Fabric.mat",
		"Materials/Pilot/Pilot Boots Rubber.mat",
		"Materials/Pilot/Pilot Boots.mat",
		"Materials/Pilot/Pilot Gloves.mat",
		"Materials/Pilot/Pilot Harness.mat",
		"Materials/Pilot/Pilot Helmet.mat",
		"Materials/Pilot/Pilot Upper Harness.mat",
		"Materials/Pilot/Pilot UVTex.mat",
		"Materials/Pilot/Pilot Visor.mat",
		"Models/crashedship.obj",
		"Models/crashedship.png",
		"Models/FractalusLogo.fbx",
		"Models/launchdoor_lower.obj",
		"Models/launchdoor_upper.obj",
		"Models/mothership.fbx",
		"Models/Pilot.fbx",
		"Models/PilotTexture.png",
		"Models/PilotTextureN.png",
		"Models/rocks.fbx",
		"Models/saucer.fbx",
		"Models/sphere.fbx",
		"Models/tunnel_hangar.obj",
		"Models/tunnel_segment.obj",
		"Models/turret.obj",
		"Models/turret.png",
		"Models/turret_norm.png",
		"Models/turret_terrainblend.obj",
		"Models/turret_terrainblend.png",
		"Models/turret_terrainblend_norm.png",
		"Models/UNUSED cockpit.obj",
		"Models/valkyrie.fbx",
		"Models/Alien/Alien Eye Edge.mat",
		"Models/Alien/Alien Eyes Placeholder.mat",
		"Models/Alien/Alien Internal.mat",
		"Models/Alien/Alien Lips.mat",
		"Models/Alien/Alien Nails.mat",
		"Models/Alien/Alien Skin.mat",
		"Models/Alien/Alien Teeth.mat",
		"Models/Alien/Alien.controller",
		"Models/Alien/Alien.fbx",
		"Models/Alien/AlienEye.png",
		"Models/Alien/alien_body_diffuse.png",
		"Models/Alien/alien_body_metallic.png",
		"Models/Alien/alien_body_normal.png",
		"Models/Alien/alien_body_roughness.png",
		"Models/Alien/alien_skin_diffuse.png",
		"Models/Alien/alien_skin_metallic.png",
		"Models/Alien/alien_skin_normal.png",
		"Models/Alien/alien_skin_roughness.png",
		"Models/Alien/Body Fabric.mat",
		"Models/Alien/Boots Rubber.mat",
		"Models/Alien/Boots.mat",
		"Models/Alien/Harness.mat",
		"Models/Alien/Upper Harness.mat",
		"Models/Cockpit/Bake_Cockpit6.mat",
		"Models/Cockpit/Bake_Cockpit6.png",
		"Models/Cockpit/Cockpit Instrument Altitude.mat",
		"Models/Cockpit/Cockpit Instrument Artificial Horizon.mat",
		"Models/Cockpit/Cockpit Instrument Compass.mat",
		"Models/Cockpit/Cockpit Instrument Energy.mat",
		"Models/Cockpit/Cockpit Instrument Far Left Screen.mat",
		"Models/Cockpit/Cockpit Instrument Far Right Screen.mat",
		"Models/Cockpit/Cockpit Instrument Left Screen.mat",
		"Models/Cockpit/Cockpit Instrument Radar.mat",
		"Models/Cockpit/Cockpit Instrument Right Screen.mat",
		"Models/Cockpit/Cockpit Instrument Stick Screen.mat",
		"Models/Cockpit/Cockpit Instrument Targetting.mat",
		"Models/Cockpit/Cockpit Instrument Viewscreen.mat",
		"Models/Cockpit/Cockpit Instrument Wing Clearance.mat",
		"Models/Cockpit/Cockpit Seat.mat",
		"Models/Cockpit/Cockpit Windshield.mat",
		"Models/Cockpit/cockpit-solid.obj",
		"Models/Cockpit/cockpit.obj",
		"Models/Cockpit/cockpit6.fbx",
		"Models/Cockpit/Cockpit6_Decorations.mat",
		"Models/Cockpit/Cockpit6_Decorations.png",
		"Models/Cockpit/Cockpit6_Decorations_Normal.png",
		"Models/Cockpit/Cockpit6_External.mat",
		"Models/Cockpit/Cockpit6_External.png",
		"Models/Cockpit/Cockpit6_External_Normal.png",
		"Models/Cockpit/cockpit6_frameless.fbx",
		"Models/Cockpit/Cockpit6_Internal.mat",
		"Models/Cockpit/Cockpit6_Internal.png",
		"Models/Cockpit/Cockpit6_Internal_Normal.png",
		"Models/Cockpit/Cockpit6_Panels.mat",
		"Models/Cockpit/Cockpit6_Panels.png",
		"Models/Cockpit/Cockpit6_Panels_Normal.png",
		"Models/Cockpit/cockpit6_seat.fbx",
		"Models/Cockpit/Cockpit6_Seat.png",
		"Models/Cockpit/Cockpit6_Seat_Normal.png",
		"Models/Cockpit/cockpit6_windshield.fbx",
		"Models/Cockpit/Cockpit6_Windshield.png",
		"Models/Cockpit/cockpit_panel_altitude.obj",
		"Models/Cockpit/cockpit_panel_artificialhorizon.obj",
		"Models/Cockpit/cockpit_panel_compass.obj",
		"Models/Cockpit/cockpit_panel_left.obj",
		"Models/Cockpit/cockpit_panel_lockon.obj",
		"Models/Cockpit/cockpit_panel_radar.obj",
		"Models/Cockpit/cockpit_panel_right.obj",
		"Models/Cockpit/cockpit_panel_shields.obj",
		"Models/Cockpit/cockpit_panel_viewscreen.obj",
		"Models/Cockpit/cockpit_panel_wingclearance.obj",
		"Models/Dock/Door/Dock Door Lower.mat",
		"Models/Dock/Door/Dock Door Upper.mat",
		"Models/Dock/Door/dock_door_diffuse.png",
		"Models/Dock/Door/dock_door_lower.fbx",
		"Models/Dock/Door/dock_door_normal.png",
		"Models/Dock/Door/dock_door_upper.fbx",
		"Models/Dock/Hangar/Dock Caution.mat",
		"Models/Dock/Hangar/Dock Ceiling Lights.mat",
		"Models/Dock/Hangar/Dock Elevator Rail Inner.mat",
		"Models/Dock/Hangar/Dock Elevator Rails.mat",
		"Models/Dock/Hangar/Dock Hangar Walls.mat",
		"Models/Dock/Hangar/Dock Panel.mat",
		"Models/Dock/Hangar/dock_hangar.fbx",
		"Models/Dock/Hangar/dock_hangar_diffuse.png",
		"Models/Dock/Hangar/dock_hangar_normal.png",
		"Models/Dock/Hangar/dock_hangar_panels_diffuse.png",
		"Models/Dock/Hangar/dock_hangar_panels_normal.png",
		"Models/Dock/Platform/Dock Platform.mat",
		"Models/Dock/Platform/dock_platform.fbx",
		"Models/Dock/Platform/dock_platform_diffuse.png",
		"Models/Dock/Platform/dock_platform_normal.png",
		"Models/Dock/Tunnel/Dock Tunnel Ceiling Lights.mat",
		"Models/Dock/Tunnel/Dock Tunnel Panel Lights.mat",
		"Models/Dock/Tunnel/Dock Tunnel Panels.mat",
		"Models/Dock/Tunnel/Dock Tunnel Walls.mat",
		"Models/Dock/Tunnel/dock_tunnel.fbx",
		"Models/Dock/Tunnel/dock_tunnel_diffuse.png",
		"Models/Dock/Tunnel/dock_tunnel_normal.png",
		"Models/Dock/Tunnel/dock_tunnel_panels_diffuse.png",
		"Models/Dock/Tunnel/dock_tunnel_panels_normal.png",
		"Models/Pilot/Pilot Ace Gloves.mat",
		"Models/Pilot/Pilot Ace Helmet.mat",
		"Models/Pilot/Pilot Alien Gloves.mat",
		"Models/Pilot/Pilot Alien Helmet.mat",
		"Models/Pilot/Pilot Body Fabric.mat",
		"Models/Pilot/Pilot Boots Rubber.mat",
		"Models/Pilot/Pilot Boots.mat",
		"Models/Pilot/Pilot Gloves Wrist Inset.mat",
		"Models/Pilot/Pilot Gloves Wrist.mat",
		"Models/Pilot/Pilot Gloves.mat",
		"Models/Pilot/Pilot Harness.mat",
		"Models/Pilot/Pilot Helmet.mat",
		"Models/Pilot/Pilot Upper Harness.mat",
		"Models/Pilot/Pilot Visor.mat",
		"Models/Pilot/Pilot.controller",
		"Models/Pilot/Pilot.fbx",
		"Models/Pilot/pilot_body_diffuse.png",
		"Models/Pilot/pilot_body_normal.png",
		"Models/Pilot/pilot_body_roughness.png",
		"Models/Pilot/pilot_body_smoothness.png",
		"Models/Pilot/pilot_head_diffuse.png",
		"Models/Pilot/pilot_head_normal.png",
		"Models/Pilot/pilot_head_roughness.png",
		"Models/Pilot/pilot_head_smoothness.png",
		"Prefabs/AMBBolt.prefab",
		"Prefabs/CubeDetailMesh.prefab",
		"Prefabs/DebugMarker.prefab",
		"Prefabs/Explosion.prefab",
		"Prefabs/LaserBeam.prefab",
		"Prefabs/LaserBolt.prefab",
		"Prefabs/LaserStrike.prefab",
		"Prefabs/MenuItemPrefab.prefab",
		"Prefabs/Pilot.prefab",
		"Prefabs/PilotCrashedShip.prefab",
		"Prefabs/Radar Crashed Ship Marker.prefab",
		"Prefabs/Radar Pilot Marker.prefab",
		"Prefabs/Radar Saucer Marker.prefab",
		"Prefabs/Radar Turret Marker.prefab",
		"Prefabs/Saucer.prefab",
		"Prefabs/Turret.prefab",
		"Prefabs/TurretSmokeEmitter.prefab",
		"Prefabs/ViewscreenCrashedShip.prefab",
		"Prefabs/ViewscreenPilot.prefab",
		"Prefabs/ViewscreenSaucer.prefab",
		"Prefabs/ViewscreenTurret.prefab",
		"Shaders/Additive Tint.shader",
		"Shaders/ClassicNoise3D.cginc",
		"Shaders/Dissolve3D.shader",
		"Shaders/Flip Norm Transparent.shader",
		"Shaders/Flip Norm.shader",
		"Shaders/Fractalus Skybox.shader",
		"Shaders/Laser Beam Flared Quad.shader",
		"Shaders/Laser Beam.shader",
		"Shaders/Transparent Tint.shader",
		"Shaders/Unlit Tint Transparent 1.shader",
		"Shaders/Unlit Tint Transparent Flip Norm.shader",
		"Shaders/Unlit Tint Transparent No Emission.shader",
		"Shaders/Unlit Tint.shader",
		"Shaders/VR UI Element.shader",
		"Shaders/ZTest3DText.shader",
		"Textures/ahorz.tga",
		"Textures/ahorzfg.tga",
		"Textures/ambbubble.png",
		"Textures/Atmosphere.png",
		"Textures/cockpit.tga",
		"Textures/cockpit_baked.png",
		"Textures/Compass.png",
		"Textures/CompassNeedle.png",
		"Textures/ConfigBanner.png",
		"Textures/dust.tga",
		"Textures/fontnormal.tga",
		"Textures/fontspace.tga",
		"Textures/FractalusLogoBake.png",
		"Textures/huddot.tga",
		"Textures/huddotbg.tga",
		"Textures/hudfade.tga",
		"Textures/hudgaugebg.tga",
		"Textures/hudgaugefg.tga",
		"Textures/hudvisualfg.tga",
		"Textures/Icon512.png",
		"Textures/InstrumentsAltitude.png",
		"Textures/InstrumentsArtificialHorizon.png",
		"Textures/InstrumentsArtificialHorizonBackground.png",
		"Textures/InstrumentsEnergy.png",
		"Textures/InstrumentsPlanetDiagram.png",
		"Textures/InstrumentsRadar.png",
		"Textures/InstrumentsValkyrieDiagram.png",
		"Textures/KeyboardInputLayout.png",
		"Textures/laserbeam.tga",
		"Textures/LaserPoint.png",
		"Textures/LaunchDoor_LowerDoor_Diffuse.png",
		"Textures/LaunchDoor_LowerDoor_Normal.png",
		"Textures/LaunchDoor_UpperDoor_Diffuse.png",
		"Textures/LaunchDoor_UpperDoor_Normal.png",
		"Textures/Logo V2 256px.png",
		"Textures/lsd.tga",
		"Textures/map.bmp",
		"Textures/mapsymbolcross.tga",
		"Textures/Metal_scratched_001_COLOR.jpg",
		"Textures/Metal_scratched_001_DISP.jpg",
		"Textures/Metal_scratched_001_NRM.jpg",
		"Textures/Metal_scratched_001_SPEC.jpg",
		"Textures/Metal_scratched_003_COLOR.jpg",
		"Textures/Metal_scratched_003_DISP.jpg",
		"Textures/Metal_scratched_003_NRM.jpg",
		"Textures/Metal_scratched_003_SPEC.jpg",
		"Textures/pilotsymbol.tga",
		"Textures/pilotsymbolsolid.tga",
		"Textures/pointflare.bmp",
		"Textures/RadarMarkerEnemy.png",
		"Textures/RadarMarkerPilot.png",
		"Textures/RadarMarkerPlayer.png",
		"Textures/render_artificial_horizon.renderTexture",
		"Textures/render_cockpit_panel_altitude.renderTexture",
		"Textures/render_cockpit_panel_artificialhorizon.renderTexture",
		"Textures/render_cockpit_panel_compass.renderTexture",
		"Textures/render_cockpit_panel_farleft.renderTexture",
		"Textures/render_cockpit_panel_farright.renderTexture",
		"Textures/render_cockpit_panel_left.renderTexture",
		"Textures/render_cockpit_panel_lockon.renderTexture",
		"Textures/render_cockpit_panel_radar.renderTexture",
		"Textures/render_cockpit_panel_right.renderTexture",
		"Textures/render_cockpit_panel_shields.renderTexture",
		"Textures/render_cockpit_panel_stick.renderTexture",
		"Textures/render_cockpit_panel_viewscreen.renderTexture",
		"Textures/render_cockpit_panel_wingclearance.renderTexture",
		"Textures/render_preload.renderTexture",
		"Textures/render_radar_map.renderTexture",
		"Textures/render_radar_map_full.renderTexture",
		"Textures/render_viewscreen.renderTexture",
		"Textures/render_vr_ui_cockpit.renderTexture",
		"Textures/render_vr_ui_menu.renderTexture",
		"Textures/Reticle.png",
		"Textures/saucer.tga",
		"Textures/scannerfg.tga",
		"Textures/SkysphereFade.png",
		"Textures/SkysphereSunGlow.png",
		"Textures/Square.png",
		"Textures/stars.tga",
		"Textures/stars_sprite.tga",
		"Textures/terrain.tga",
		"Textures/terraindetail.tga",
		"Textures/terraindetailnormal.tga",
		"Textures/terrainheight.tga",
		"Textures/title.tga",
		"Textures/TunnelHangar_Diffuse.png",
		"Textures/TunnelSegment_Diffuse.png",
		"Textures/ViewscreenCrashedShip.png",
		"Textures/ViewscreenPilot.png",
		"Textures/ViewscreenSaucer.png",
		"Textures/ViewscreenTurret.png",
		"Textures/XboxControllerLayout.png",
		"Textures/Mothership/MothershipCoreFront.png",
		"Textures/Mothership/MothershipCoreFrontNormal.png",
		"Textures/Mothership/MothershipCoreRear.png",
		"Textures/Mothership/MothershipCoreRearNormal.png",
		"Textures/Mothership/MothershipCoreRings.png",
		"Textures/Mothership/MothershipCoreRingsNormal.png",
		"Textures/Mothership/MothershipSides.png",
		"Textures/Mothership/MothershipSidesNormal.png",
		"Textures/Mothership/MothershipStruts.png",
		"Textures/Mothership/MothershipStrutsNormal.png",
		"Textures/Terrain/Rough_rock_004_COLOR.png",
		"Textures/Terrain/Rough_rock_004_NRM.png",
		"Textures/Terrain/Rough_rock_017_COLOR.jpg",
		"Textures/Terrain/Rough_rock_017_NRM.jpg",
		"Textures/Terrain/Rough_rock_018_COLOR.jpg",
		"Textures/Terrain/Rough_rock_018_NRM.jpg",
		"Textures/Terrain/Rough_rock_019_COLOR.jpg",
		"Textures/Terrain/Rough_rock_019_NRM.jpg",
	};
	/// <summary>
	/// Index of the item handled on the current frame. It starts at -1 because each stage
	/// increments it before use, so the first frame of a stage works on index 0. When it reaches
	/// the length of the current list, that frame changes stage or mode instead of loading.
	/// </summary>
	private int currentIndex = -1;
	/// <summary>
	/// Filled by Enter from the children of PreloadItemsContainer and read only in stage 1.
	/// </summary>
	private Transform[] preloadItemList;

	/// <summary>
	/// Called once per frame while this mode is active; each call handles at most one asset or one
	/// preload object, so the number of loading frames is about the length of assetList plus the
	/// number of preload children, plus one frame each for the two hand-overs.
	/// </summary>
	protected override void Process()
	{
		base.Process();

		// Set after base.Process on every frame, so it is false for every loading frame whatever
		// base.Process or other code did since the previous frame.
		World.InputVelocityEnabled = false;

		switch(stage)
		{
			// Loads one entry of assetList per frame. With a list of 4 entries: frame 1 has index
			// 0 and progress 1/4, so the bar gets 0.125; frame 4 has index 3 and progress 4/4, so
			// the bar gets 0.5; on frame 5 index 4 fails the bounds check and the stage changes.
			case 0:
				// Incremented before the bounds check, so index 0 is handled on the first frame
				// after currentIndex was -1.
				currentIndex++;
				World.LoadingItemText.text = "Loading Assets...";
				// The cast to float is needed; without it the integer division would give 0 until
				// the last entry. The value is the share of assetList done once this frame's entry
				// is loaded.
				var progress = (float)(currentIndex + 1) / assetList.Length;
                // Halving maps stage 0 onto the first half of the bar; stage 1 adds 0.5 and fills
                // the second half. Both stages pass the same three trailing arguments, so the bar
                // keeps the same settings throughout.
                World.SetHorizontalMeter(World.LoadingProgress, progress / 2.0f, 1.0f, -75.0f, 150.0f);
				// Turned on again on every stage 0 frame; Exit is the place that turns it off.
				World.PreloadGroup.SetActive(true);

				// Resources.Load expects a path relative to a Resources folder and without a file
				// extension, which is why each stored file name is stripped below.
				if (currentIndex < assetList.Length) {
					Debug.Log(string.Format("Preloading asset {0}", assetList[currentIndex]));
					// ChangeExtension with null removes the extension, so "Audio/ambient.wav"
					// becomes "Audio/ambient". The loaded object is discarded; the call only makes
					// the asset load during this screen.
					Resources.Load(System.IO.Path.ChangeExtension(assetList[currentIndex], null));
				} else {
					Debug.Log("Load Assets Completed!");
					// Both resets happen on the same frame, so stage 1 begins on the next frame at
					// index 0 of preloadItemList, just as stage 0 began at index 0 of assetList.
					// No asset is loaded on this hand-over frame.
					currentIndex = -1;
					stage = 1;
				}
				break;
			// Activates one preload object per frame, each alone. For 3 children: index 0 gives
			// 0.5 + 1/3 × 0.5 ≈ 0.667, index 1 gives ≈ 0.833 and index 2 gives 1.0; on the fourth
			// frame index 3 fails the bounds check and the mode changes.
			case 1:
				currentIndex++;
                World.LoadingItemText.text = "Preparing Assets...";
				// The second half of the bar: a base of 0.5 from stage 0 plus the share of preload
				// children done, scaled by 0.5.
				progress = (0.5f + ((float)(currentIndex + 1) / (float)preloadItemList.Length) * 0.5f);
                World.SetHorizontalMeter(World.LoadingProgress, progress, 1.0f, -75.0f, 150.0f);

				// While the index is in range this branch only switches objects on and off;
				// nothing is created or destroyed.
				if (currentIndex < preloadItemList.Length) {
					Debug.Log(string.Format("Preparing object {0}", preloadItemList[currentIndex].name));

					// Toggle off any from previous iteration
					for (var i = 0; i < preloadItemList.Length; i++)
						preloadItemList[i].gameObject.SetActive(false);

					// Only this frame's object stays active; the loop above also switches off
					// every object that is not the current one, so exactly one preload child is
					// active after this line.
					preloadItemList[currentIndex].gameObject.SetActive(true);
				} else {
					// This frame does not switch off the last activated child; the objects are
					// left as they are when the mode changes.
					Debug.Log("Prepare Assets Completed!");
					// Setting ActiveMode is the only way this mode ends; it hands control to the
					// intro movie, after both lists have been worked through in order.
					World.ActiveMode = new IntroMovieMode(World);
				}
				break;
		}		
	}
}
