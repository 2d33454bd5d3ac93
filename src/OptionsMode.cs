/*
 * Runs the options screen as a transient mode: it builds nested menus for video, graphics, audio,
 * controls and, when VR is enabled, VR settings, and then drives them each frame. Init gathers the
 * display's resolutions and refresh rates into sorted arrays and seeds the selection indices from
 * the current screen state. It then wires each menu item to two callbacks: one that reacts to
 * left, right or select, and one that refreshes the shown value. Video picks only move index
 * fields until "Apply Changes"; entering the video menu snapshots them, and escape or "Discard
 * Changes" restores that snapshot. Opening a rebind or calibration mode records the active menu so
 * Process can reopen it, and Process returns to the prior mode once no menu is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class OptionsMode : TransientMode
{
  /// <summary>
  /// Owns every menu group below; Process forwards to it each frame, and a null ActiveMenu on it
  /// ends this mode.
  /// </summary>
  private MenuHandler menu;

  private MenuGroup optionsMenu;

  private MenuGroup optionsControlsMenu;

  private MenuGroup optionsVideoMenu;

  private MenuGroup optionsGraphicsMenu;

  private MenuGroup optionsAudioMenu;

  private MenuGroup optionsVRMenu;

  /// <summary>
  /// Pending video selections: indices into videoResolutions, videoRefreshRates,
  /// QualitySettings.names and VideoScreenModeMap. They stay -1 until Init sets them and touch the
  /// screen only when "Apply Changes" runs.
  /// </summary>
  private int videoResolutionIndex = -1;

  private int videoRefreshRateIndex = -1;

  private int videoQualityIndex = -1;

  private int videoScreenModeIndex = -1;

  /// <summary>
  /// Snapshot of the four pending indices, taken on entering the video menu and copied back on
  /// escape or "Discard Changes".
  /// </summary>
  private int lastVideoResolutionIndex = -1;

  private int lastVideoRefreshRateIndex = -1;

  private int lastVideoQualityIndex = -1;

  private int lastVideoScreenModeIndex = -1;

  /// <summary>
  /// Parallel to VideoScreenModeNames: the same index gives both the Unity mode and its label, so
  /// the two arrays must keep the same order and length.
  /// </summary>
  private readonly FullScreenMode[] VideoScreenModeMap = new FullScreenMode[]
  {
        FullScreenMode.ExclusiveFullScreen,
        FullScreenMode.FullScreenWindow,
        FullScreenMode.MaximizedWindow,
        FullScreenMode.Windowed
  };

  private readonly string[] VideoScreenModeNames = new string[]
  {
        "Fullscreen (Exclusive)",
        "Fullscreen (Windowed)",
        "Fullscreen (Maximized)",
        "Windowed"
  };

  /// <summary>
  /// Distinct width and height pairs, sorted; refresh rates are kept apart in videoRefreshRates, so
  /// any rate can be paired with any resolution.
  /// </summary>
  private OptionsVideoResolution[] videoResolutions;

  private int[] videoRefreshRates;

  /// <summary>
  /// The menu that was open when another mode was called; Process reopens it once and then clears
  /// this field.
  /// </summary>
  private MenuGroup priorActiveMenu;

  public OptionsMode(WorldScript world, Mode priorMode) : base(world, priorMode)
  {
  }

  /// <summary>
  /// This and the overrides below turn off the pause menu, console, cooldowns, sky, entities, ship
  /// controls and sound loops while options are open.
  /// </summary>
  public override bool AllowPauseMenu
  {
    get
    {
      return false;
    }
  }

  public override bool AllowConsole
  {
    get
    {
      return false;
    }
  }

  public override bool AllowProcessCooldowns
  {
    get
    {
      return false;
    }
  }

  public override bool AllowProcessSky
  {
    get
    {
      return false;
    }
  }

  public override bool AllowProcessEntities
  {
    get
    {
      return false;
    }
  }

  public override bool AllowProcessShipControls
  {
    get
    {
      return false;
    }
  }

  public override bool AllowSoundLoops
  {
    get
    {
      return false;
    }
  }

  protected override void Init()
  {
    base.Init();
    // Resets WorldSettings through WorldSettings.Defaults before any item below reads a setting.
    SetDefaultOptions();

    // Copied into a list so the current modes can be added to what the display reports.
    List<UnityEngine.Resolution> screenResolutions = new List<UnityEngine.Resolution>(Screen.resolutions);
    // Combines the window size with the display's refresh rate; in windowed mode the window can be
    // smaller than Screen.currentResolution.
    UnityEngine.Resolution activeRes = new UnityEngine.Resolution
    {
      width = Screen.width,
      height = Screen.height,
      refreshRate = Screen.currentResolution.refreshRate
    };

    // Ensure the current resolution and activeRes are captured
    screenResolutions.Add(Screen.currentResolution);
    screenResolutions.Add(activeRes);

    List<OptionsVideoResolution> videoResolutionList = new List<OptionsVideoResolution>();
    List<int> videoRefreshRateList = new List<int>();

    // Force the current resolution to be captured
    videoResolutionList.Add(new OptionsVideoResolution(activeRes.width, activeRes.height));
    // Example: a 1280x720 window on a 1920x1080 desktop adds 1280x720 first and 1920x1080 second;
    // when the two sizes match only one entry is added.
    if (Screen.currentResolution.width != activeRes.width || Screen.currentResolution.height != activeRes.height)
    {
      videoResolutionList.Add(new OptionsVideoResolution(Screen.currentResolution.width, Screen.currentResolution.height));
    }

    // 60 Hz is always offered, whatever rates the display reports.
    videoRefreshRateList.Add(60);

    foreach (UnityEngine.Resolution res in screenResolutions)
    {
      // Duplicates are judged by width and height only, so modes that differ just in refresh rate
      // collapse to one entry; List.Find returns null here because OptionsVideoResolution is a
      // class.
      if (videoResolutionList.Find((OptionsVideoResolution ovr) => { return ovr.Width == res.width && ovr.Height == res.height; }) == null)
      {
        videoResolutionList.Add(new OptionsVideoResolution(res.width, res.height));
      }
      if (!videoRefreshRateList.Contains(res.refreshRate))
      {
        videoRefreshRateList.Add(res.refreshRate);
      }
    }

    // Orders by width, then height: 1280x1024, 1920x1080, 1920x1200.
    videoResolutionList.Sort((a, b) =>
    {
      int widthComparison = a.Width.CompareTo(b.Width);
      return widthComparison != 0 ? widthComparison : a.Height.CompareTo(b.Height);
    });

    videoRefreshRateList.Sort((a, b) =>
    {
      return a.CompareTo(b);
    });

    this.videoResolutions = videoResolutionList.ToArray();
    this.videoRefreshRates = videoRefreshRateList.ToArray();

    // If the current mode gives -1 from the map lookup, the selector starts on the first entry,
    // exclusive fullscreen.
    this.videoScreenModeIndex = this.VideoScreenModeMap.IndexOf(Screen.fullScreenMode);
    if (this.videoScreenModeIndex == -1)
    {
      this.videoScreenModeIndex = 0;
    }

    // activeRes was added to the list first, so a match by width and height is present here.
    this.videoResolutionIndex = this.videoResolutions.IndexOf((OptionsVideoResolution ovr) =>
    {
      return ovr.Width == activeRes.width && ovr.Height == activeRes.height;
    });

    // activeRes.refreshRate went into screenResolutions, so the loop above put it in the rate
    // list.
    this.videoRefreshRateIndex = this.videoRefreshRates.IndexOf(activeRes.refreshRate);

    // Unity quality levels run from 0 to QualitySettings.names.Length - 1, and the selector below
    // uses that range.
    this.videoQualityIndex = QualitySettings.GetQualityLevel();

    this.menu = new MenuHandler(World, this, World.OptionsMenuContainer, 120);
    this.optionsMenu = new MenuGroup(this.menu, null);
    this.optionsControlsMenu = new MenuGroup(this.menu, this.optionsMenu);
    this.optionsGraphicsMenu = new MenuGroup(this.menu, this.optionsMenu);
    this.optionsVideoMenu = new MenuGroup(this.menu, this.optionsMenu);
    this.optionsAudioMenu = new MenuGroup(this.menu, this.optionsMenu);

    if (Common.IsVREnabled)
    {
      this.optionsVRMenu = new MenuGroup(this.menu, this.optionsMenu);
    }

    // Selecting Video snapshots the pending indices, so escape or Discard can return to the values
    // shown at entry.
    this.optionsMenu.CreateMenuNavItem("Video", "optionsVideo", this.optionsVideoMenu, (item) =>
    {
      RememberLastVideoSettings();
    });

    this.optionsMenu.CreateMenuNavItem("Graphics", "optionsGraphics", this.optionsGraphicsMenu);
    this.optionsMenu.CreateMenuNavItem("Audio", "optionsAudio", this.optionsAudioMenu);
    this.optionsMenu.CreateMenuNavItem("Controls", "optionsControls", this.optionsControlsMenu);

    if (Common.IsVREnabled)
    {
      this.optionsMenu.CreateMenuNavItem("VR Settings", "optionsVR", this.optionsVRMenu);
    }

    this.optionsMenu.CreateItem("Back to Previous Screen", "optionsExit", (item, action) =>
    {
      World.ActiveMode = PriorMode;
    });

    // Adds one controls entry for each input instance that has a device, judged only by its first
    // device and skipped when that device's layout is listed in Common.ForbiddenInputDevices.
    foreach (InputInstanceScript inputInstance in World.Inputs.InputInstances)
    {
      if (inputInstance.Input.devices.Count > 0)
      {
        InputDevice device = inputInstance.Input.devices[0];
        if (!Common.ForbiddenInputDevices.Contains(device.layout))
        {
          // The device submenu is rebuilt each time this item is chosen, so it follows the
          // instance's current control scheme; the lambdas capture this iteration's inputInstance
          // and device.
          optionsControlsMenu.CreateItem(device.displayName, "optionsControlsDevice" + inputInstance.name, (deviceitem, deviceitemaction) =>
          {
            // Allow rebinding of devices associated with a control scheme
            MenuGroup deviceMenuGroup = new MenuGroup(menu, optionsControlsMenu);
            // Index 0 is the disabled device-name item created next, so selection starts on the
            // first item after it.
            deviceMenuGroup.SelectedIndex = 1;

            deviceMenuGroup.CreateDisabledItem(inputInstance.DeviceName, "optionsControlsDeviceName");

            // Keyboard schemes get no enable toggle, flight rebind or throttle-axis options;
            // Gamepad adds Rumble; any other scheme gets the throttle-axis group.
            if (inputInstance.Input.currentControlScheme != "Keyboard")
            {
              // Each toggle here flips one flag and saves the instance's settings at once, so no
              // separate apply step exists for controls.
              deviceMenuGroup.CreateValueItem("Controller Enabled", "optionsControlEnabled", (item, action) =>
                          {
                inputInstance.EnableController = !inputInstance.EnableController;
                inputInstance.SaveSettings();
                          }, (item) =>
                          {
                            item.Value = OptionsDisplayValueYesNo(inputInstance.EnableController);
                          });
            }

            deviceMenuGroup.CreateValueItem("Invert Y", "optionsControlInvertY", (item, action) =>
            {
              inputInstance.InvertY = !inputInstance.InvertY;
              inputInstance.SaveSettings();
            }, (item) =>
              {
                item.Value = OptionsDisplayValueYesNo(inputInstance.InvertY);
                // The item is disabled while the controller is switched off; the rebind items
                // below follow the same rule.
                item.Enabled = inputInstance.EnableController;
              });

            if (inputInstance.Input.currentControlScheme == "Gamepad")
            {
              deviceMenuGroup.CreateValueItem("Rumble", "optionsControlsRumble", (item, action) =>
            {
              inputInstance.EnableRumble = !inputInstance.EnableRumble;
              inputInstance.SaveSettings();
            }, (item) =>
              {
                item.Value = OptionsDisplayValueYesNo(inputInstance.EnableRumble);
                item.Enabled = inputInstance.EnableController;
              });
            }

            // Helper that adds one rebind item: choosing it opens ControlRebindMode for the action
            // with the device layout, and its value lists the bound controls. The optional
            // updateCallback runs last, so it can override Enabled.
            Action<string, InputAction, Action<MenuGroupItem>> addRebindButton = (name, rebindAction, updateCallback) =>
            {
              deviceMenuGroup.CreateItem(name, "optionsControlsRebind" + name.Replace(" ", ""), (item, action) =>
              {
                CallTransientMode(new ControlRebindMode(World, rebindAction, device.layout, name, this));
              }, (item) =>
              {
                item.Value = ConvertInputActionBindingToString(rebindAction);
                item.Enabled = inputInstance.EnableController;
                updateCallback?.Invoke(item);
              });
            };

            if (inputInstance.Input.currentControlScheme != "Keyboard")
            {
              addRebindButton("Flight", inputInstance.InputActions.InputFlightControl, null);
            }

            if (inputInstance.Input.currentControlScheme != "Keyboard" && inputInstance.Input.currentControlScheme != "Gamepad")
            {
              deviceMenuGroup.CreateValueItem("Use Throttle Axis", "optionsControlsUseThrottleAxis", (item, action) =>
              {
                inputInstance.UseThrottleAxis = !inputInstance.UseThrottleAxis;
                inputInstance.SaveSettings();
              }, (item) =>
              {
                item.Value = OptionsDisplayValueYesNo(inputInstance.UseThrottleAxis);
                item.Enabled = inputInstance.EnableController;
              });

              deviceMenuGroup.CreateValueItem("Invert Throttle Axis", "optionsControlsInvertThrottleAxis", (item, action) =>
              {
                inputInstance.InvertThrottleAxis = !inputInstance.InvertThrottleAxis;
                inputInstance.SaveSettings();
              }, (item) =>
              {
                item.Value = OptionsDisplayValueYesNo(inputInstance.InvertThrottleAxis);
                // Only usable when the controller is on and the throttle axis is in use.
                item.Enabled = inputInstance.EnableController && inputInstance.UseThrottleAxis;
              });

              addRebindButton("Throttle Axis", inputInstance.InputActions.InputThrottleAxis, (item) =>
              {
                item.Enabled = inputInstance.EnableController && inputInstance.UseThrottleAxis;
              });
            }

            // Throttle Up and Down are the reverse of the axis items: usable only while the
            // throttle axis is off.
            addRebindButton("Throttle Up", inputInstance.InputActions.InputThrottleUp, (item) =>
            {
              item.Enabled = inputInstance.EnableController && !inputInstance.UseThrottleAxis;
            });

            addRebindButton("Throttle Down", inputInstance.InputActions.InputThrottleDown, (item) =>
            {
              item.Enabled = inputInstance.EnableController && !inputInstance.UseThrottleAxis;
            });

            addRebindButton("Fire", inputInstance.InputActions.InputFire, null);
            addRebindButton("Systems", inputInstance.InputActions.InputSystems, null);
            addRebindButton("Airlock", inputInstance.InputActions.InputAirlock, null);
            addRebindButton("Land/Launch", inputInstance.InputActions.InputLand, null);
            addRebindButton("Boost", inputInstance.InputActions.InputReturnToMothership, null);

            // Clears every binding override on the instance's current action map, then saves
            // settings through World.Inputs.
            deviceMenuGroup.CreateItem("Reset to Defaults", "optionsControlsResetToDefaults", (item, action) =>
            {
              inputInstance.Input.currentActionMap.RemoveAllBindingOverrides();

              World.Inputs.SaveSettings();
            });

            deviceMenuGroup.CreateMenuNavItem("Back to Controls", "optionsControlsRebindBackToControls", optionsControlsMenu);
            menu.SetActiveMenu(deviceMenuGroup);
          });
        }
      }
    }

    // Added after the loop, so it is always the last controls item.
    optionsControlsMenu.CreateMenuNavItem("Back to Options", "optionsControlsBackToOptions", optionsMenu);

    if (Common.IsVREnabled)
    {
      this.optionsVRMenu.CreateItem("Calibrate VR", "optionsVRCalibrate", (item, action) =>
      {
        CallTransientMode(new VRCalibrationMode(World, this));
      });
      this.optionsVRMenu.CreateMenuNavItem("Back to Options", "optionsVRBackToOptions", optionsMenu);
    }

    this.optionsGraphicsMenu.CreateValueItem("Dust", "optionsGraphicsDust", (item, action) =>
    {
      WorldSettings.Graphics.Dust = !WorldSettings.Graphics.Dust;
    }, (item) =>
    {
      item.Value = OptionsDisplayValueOnOff(WorldSettings.Graphics.Dust);
    });

    this.optionsGraphicsMenu.CreateValueItem("Cockpit Motion", "optionsGraphicsCockpitMotion", (item, action) =>
    {
      WorldSettings.Graphics.CockpitMotion = !WorldSettings.Graphics.CockpitMotion;
    }, (item) =>
    {
      item.Value = OptionsDisplayValueOnOff(WorldSettings.Graphics.CockpitMotion);
    });

    this.optionsGraphicsMenu.CreateSelectorItem("HUD Style", "optionsGraphicsCockpitHudStyle", (item, action) =>
    {
      // A left press passes true to Common.RotateMappedSetting, which steps HudStyle through
      // Common.HudStyles in the matching direction.
      WorldSettings.Graphics.HudStyle = Common.RotateMappedSetting(Common.HudStyles, WorldSettings.Graphics.HudStyle, action == MenuGroupItemAction.Left);
    }, (item) =>
    {
      item.Value = WorldSettings.Graphics.HudStyle;
    });

    this.optionsGraphicsMenu.CreateMenuNavItem("Back to Options", "optionsGraphicsBackToOptions", optionsMenu);

    // Leaving the video menu by escape throws away pending picks, the same way "Discard Changes"
    // does.
    this.optionsVideoMenu.OnEscape = () =>
    {
      RestoreLastVideoSettings();
    };
    // Left and right wrap around the four modes: left from 0 gives 3, right from 3 gives 0; other
    // actions change nothing.
    this.optionsVideoMenu.CreateSelectorItem("Screen Mode", "optionsVideoScreenMode", (item, action) =>
    {
      if (action == MenuGroupItemAction.Left)
      {
        this.videoScreenModeIndex--;
        if (this.videoScreenModeIndex < 0)
        {
          this.videoScreenModeIndex = this.VideoScreenModeMap.Length - 1;
        }
      }
      else if (action == MenuGroupItemAction.Right)
      {
        this.videoScreenModeIndex++;
        if (this.videoScreenModeIndex >= this.VideoScreenModeMap.Length)
        {
          this.videoScreenModeIndex = 0;
        }
      }
    }, (item) =>
    {
      // An index outside the array, such as the initial -1, shows "Unknown" rather than throwing.
      if (this.VideoScreenModeNames.IndexInArray(this.videoScreenModeIndex))
      {
        item.Value = this.VideoScreenModeNames[this.videoScreenModeIndex];
      }
      else
      {
        item.Value = "Unknown";
      }
    });
    // Same wrap-around stepping, over the sorted resolution list.
    this.optionsVideoMenu.CreateSelectorItem("Resolution", "optionsVideoResolution", (item, action) =>
    {
      if (action == MenuGroupItemAction.Left)
      {
        this.videoResolutionIndex--;
        if (this.videoResolutionIndex < 0)
        {
          this.videoResolutionIndex = this.videoResolutions.Length - 1;
        }
      }
      else if (action == MenuGroupItemAction.Right)
      {
        this.videoResolutionIndex++;
        if (this.videoResolutionIndex >= this.videoResolutions.Length)
        {
          this.videoResolutionIndex = 0;
        }
      }
    }, (item) =>
    {
      if (this.videoResolutions.IndexInArray(this.videoResolutionIndex))
      {
        item.Value = string.Format("{0}x{1}", this.videoResolutions[this.videoResolutionIndex].Width, this.videoResolutions[this.videoResolutionIndex].Height);
      }
      else
      {
        item.Value = "Unknown";
      }
    });
    // Stepped on its own, with no check that the display supports this rate at the chosen
    // resolution.
    this.optionsVideoMenu.CreateSelectorItem("Refresh Rate", "optionsVideoRefreshRate", (item, action) =>
    {
      if (action == MenuGroupItemAction.Left)
      {
        this.videoRefreshRateIndex--;
        if (this.videoRefreshRateIndex < 0)
        {
          this.videoRefreshRateIndex = this.videoRefreshRates.Length - 1;
        }
      }
      else if (action == MenuGroupItemAction.Right)
      {
        this.videoRefreshRateIndex++;
        if (this.videoRefreshRateIndex >= this.videoRefreshRates.Length)
        {
          this.videoRefreshRateIndex = 0;
        }
      }
    }, (item) =>
    {
      if (this.videoRefreshRates.IndexInArray(this.videoRefreshRateIndex))
      {
        item.Value = string.Format("{0} Hz", this.videoRefreshRates[this.videoRefreshRateIndex]);
      }
      else
      {
        item.Value = "Unknown";
      }
    });
    // Wraps over Unity's quality level names; the level itself is set only on apply.
    this.optionsVideoMenu.CreateSelectorItem("Quality", "optionsVideoQuality", (item, action) =>
    {
      if (action == MenuGroupItemAction.Left)
      {
        this.videoQualityIndex--;
        if (this.videoQualityIndex < 0)
        {
          this.videoQualityIndex = QualitySettings.names.Length - 1;
        }
      }
      else if (action == MenuGroupItemAction.Right)
      {
        this.videoQualityIndex++;
        if (this.videoQualityIndex >= QualitySettings.names.Length)
        {
          this.videoQualityIndex = 0;
        }
      }
    }, (item) =>
    {
      if (QualitySettings.names.IndexInArray(this.videoQualityIndex))
      {
        item.Value = QualitySettings.names[this.videoQualityIndex];
      }
      else
      {
        item.Value = "Unknown";
      }
    });
    // The quality level is set only when it differs, with expensive changes applied at once.
    // Screen.SetResolution runs only when mode, resolution or rate differs from the live screen.
    // Example: live 1920x1080 at 60 Hz and 2560x1440 picked, so the resolution index differs and
    // the display is switched.
    this.optionsVideoMenu.CreateMenuNavItem("Apply Changes", "optionsVideoApplyChanges", optionsMenu, (item) =>
    {
      if (this.videoQualityIndex != QualitySettings.GetQualityLevel())
      {
        QualitySettings.SetQualityLevel(this.videoQualityIndex, true);
      }

      // The comparison is made against Screen.currentResolution, not the window size that seeded
      // the indices.
      if (this.videoScreenModeIndex != this.VideoScreenModeMap.IndexOf(Screen.fullScreenMode)
      || (this.videoResolutionIndex != this.videoResolutions.IndexOf((OptionsVideoResolution ovr) => { return ovr.Width == Screen.currentResolution.width && ovr.Height == Screen.currentResolution.height; })
      || this.videoRefreshRateIndex != this.videoRefreshRates.IndexOf(Screen.currentResolution.refreshRate)))
      {
        Screen.SetResolution(this.videoResolutions[this.videoResolutionIndex].Width, this.videoResolutions[this.videoResolutionIndex].Height, this.VideoScreenModeMap[this.videoScreenModeIndex], this.videoRefreshRates[this.videoRefreshRateIndex]);
      }
    });
    this.optionsVideoMenu.CreateMenuNavItem("Discard Changes", "optionsVideoDiscardChanges", optionsMenu, (item) =>
    {
      RestoreLastVideoSettings();
    });

    // Helper for one volume item: left and right move the value by 0.05, clamped to 0..1, so 0.98
    // up gives 1. It displays the value as a whole percent, so 0.35 shows "35%", and its item id
    // is the name without spaces, such as "optionsAudioMasterVolume".
    Action<string, Func<float>, Action<float>> buildAudioSetting = (name, getValue, setValue) =>
    {
      this.optionsAudioMenu.CreateValueItem(name, "optionsAudio" + name.Replace(" ", ""), (item, action) =>
      {
        switch (action)
        {
          case MenuGroupItemAction.Left:
            setValue(Mathf.Clamp(getValue() - 0.05f, 0, 1));
            break;

          case MenuGroupItemAction.Right:
            setValue(Mathf.Clamp(getValue() + 0.05f, 0, 1));
            break;

          default:
            break;
        }
      }, (item) =>
      {
        item.Value = string.Format("{0:n0}%", getValue() * 100);
      });
    };

    buildAudioSetting("Master Volume", (() => WorldSettings.Audio.MasterVolume), (v) => WorldSettings.Audio.MasterVolume = v);
    buildAudioSetting("Music Volume", (() => WorldSettings.Audio.MusicVolume), (v) => WorldSettings.Audio.MusicVolume = v);
    buildAudioSetting("Sound Effects Volume", (() => WorldSettings.Audio.SoundEffectsVolume), (v) => WorldSettings.Audio.SoundEffectsVolume = v);
    // A disabled heading that separates the three overall volumes from the per-sound ones below.
    this.optionsAudioMenu.CreateDisabledItem("Individual Sound Volumes", "optionsAudioIndividual");
    buildAudioSetting("Ambience", (() => WorldSettings.Audio.AmbienceVolume), (v) => WorldSettings.Audio.AmbienceVolume = v);
    buildAudioSetting("Explosions", (() => WorldSettings.Audio.ExplosionVolume), (v) => WorldSettings.Audio.ExplosionVolume = v);
    buildAudioSetting("Engine Turbine", (() => WorldSettings.Audio.EngineTurbineVolume), (v) => WorldSettings.Audio.EngineTurbineVolume = v);
    buildAudioSetting("Engine Hiss", (() => WorldSettings.Audio.EngineHissVolume), (v) => WorldSettings.Audio.EngineHissVolume = v);
    buildAudioSetting("Engine Rumble", (() => WorldSettings.Audio.EngineRumbleVolume), (v) => WorldSettings.Audio.EngineRumbleVolume = v);
    buildAudioSetting("Player Weapon", (() => WorldSettings.Audio.PlayerWeaponVolume), (v) => WorldSettings.Audio.PlayerWeaponVolume = v);
    buildAudioSetting("Turret Weapon", (() => WorldSettings.Audio.TurretWeaponVolume), (v) => WorldSettings.Audio.TurretWeaponVolume = v);
    buildAudioSetting("Saucer Engine", (() => WorldSettings.Audio.SaucerEngineVolume), (v) => WorldSettings.Audio.SaucerEngineVolume = v);

    this.optionsAudioMenu.CreateMenuNavItem("Back to Options", "optionsAudioBackToOptions", optionsMenu);

    // The root options menu is the first one shown.
    this.menu.SetActiveMenu(this.optionsMenu);
  }

  /// <summary>
  /// Joins the display names of the action's bound controls with " / ", e.g. "A" and "B" give "A /
  /// B"; a name whose text already appears in the result is skipped, and an action with no controls
  /// gives "".
  /// </summary>
  private string ConvertInputActionBindingToString(InputAction action)
  {
    string result = "";
    foreach (InputControl control in action.controls)
    {
      if (!result.Contains(control.displayName))
      {
        result = result + control.displayName + " / ";
      }
    }

    // Trimming spaces and slashes removes the trailing separator.
    return result.Trim(new char[] { ' ', '/' });
  }

  private void SetDefaultOptions()
  {
    WorldSettings.Defaults();
  }

  /// <summary>
  /// Turns off input velocity, shows the cursor and swaps the title panel and logo for the options
  /// panel.
  /// </summary>
  public override void Enter()
  {
    base.Enter();

    World.InputVelocityEnabled = false;

    Cursor.visible = true;

    World.TitlePanel.gameObject.SetActive(false);
    World.TitleLogo.SetActive(false);
    World.OptionsPanel.gameObject.SetActive(true);
  }

  /// <summary>
  /// Hides the cursor, brings back the title logo, hides the options panel and clears the active
  /// menu.
  /// </summary>
  public override void Exit()
  {
    base.Exit();

    Cursor.visible = false;

    World.TitleLogo.SetActive(true);
    World.OptionsPanel.gameObject.SetActive(false);
    this.menu.SetActiveMenu(null);
  }

  /// <summary>
  /// The ON and OFF labels are used by the graphics toggles, and the YES and NO labels below by the
  /// control toggles.
  /// </summary>
  private string OptionsDisplayValueOnOff(bool value)
  {
    if (value)
    {
      return "ON";
    }
    else
    {
      return "OFF";
    }
  }

  private string OptionsDisplayValueYesNo(bool value)
  {
    if (value)
    {
      return "YES";
    }
    else
    {
      return "NO";
    }
  }

  /// <summary>
  /// Records the open menu before switching modes, because Exit sets the active menu to null;
  /// Process puts it back afterwards.
  /// </summary>
  private void CallTransientMode(Mode mode)
  {
    this.priorActiveMenu = menu.ActiveMenu;
    World.ActiveMode = mode;
  }

  /// <summary>
  /// The saved menu is restored before the null check below, or the null active menu left after a
  /// called mode would close options right away.
  /// </summary>
  protected override void Process()
  {
    base.Process();

    if (this.priorActiveMenu != null)
    {
      this.menu.SetActiveMenu(this.priorActiveMenu);
      this.priorActiveMenu = null;
    }

    this.menu.Process();

    // Ends options once no menu is open, for example when a menu group has no parent to return to.
    if (Active && this.menu.ActiveMenu == null)
    {
      World.ActiveMode = PriorMode;
    }
  }

  /// <summary>
  /// Copies only the four indices, so taking or restoring this snapshot never changes the screen
  /// itself.
  /// </summary>
  private void RememberLastVideoSettings()
  {
    lastVideoResolutionIndex = videoResolutionIndex;
    lastVideoRefreshRateIndex = videoRefreshRateIndex;
    lastVideoQualityIndex = videoQualityIndex;
    lastVideoScreenModeIndex = videoScreenModeIndex;
  }

  private void RestoreLastVideoSettings()
  {
    videoResolutionIndex = lastVideoResolutionIndex;
    videoRefreshRateIndex = lastVideoRefreshRateIndex;
    videoQualityIndex = lastVideoQualityIndex;
    videoScreenModeIndex = lastVideoScreenModeIndex;
  }

  /// <summary>
  /// Kept as a class so the List.Find check in Init can test for null.
  /// </summary>
  private class OptionsVideoResolution
  {
    public int Width;

    public int Height;

    internal OptionsVideoResolution(int width, int height)
    {
      this.Width = width;
      this.Height = height;
    }
  }
}
