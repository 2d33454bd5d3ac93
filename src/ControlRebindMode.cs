/*
 * Rebinds one input action to a control the player presses, using the Input System's interactive
 * rebinding. Enter starts the operation, which ignores the mouse and waits one second after a
 * match in case a second control also matches. Process watches for a ten-second timeout, cancel
 * input or completion. When exactly one control was detected it is applied and saved. When several
 * were, a menu lists them and the player's choice overrides the action's bindings. Every exit path
 * returns to PriorMode, and Exit disposes the operation and the candidate list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using TMPro;
using System.Diagnostics;
public class ControlRebindMode : TransientMode
{
    private InputActionRebindingExtensions.RebindingOperation rebindingOperation;
    private bool multipleMatches;
    private MenuHandler multipleMatchesMenu;
    private MenuGroup multipleMatchesMenuGroup;
    private InputControlList<InputControl> detectedCandidates;
    /// <summary>
    /// Seconds left before the rebind gives up on its own. It counts down through World.Cooldown,
    /// and the same value feeds the on-screen countdown.
    /// </summary>
    private float CancelCooldown = 10.0f;
    public ControlRebindMode(WorldScript world, InputAction rebindAction, string rebindLayout, string actionName, Mode priorMode) : base(world, priorMode)
    {
        RebindAction = rebindAction;
        RebindLayout = rebindLayout;
        ActionName = actionName;
    }
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;
    public override bool AllowProcessCooldowns => false;
    public override bool AllowProcessSky => false;
    public override bool AllowProcessEntities => false;
    public override bool AllowProcessShipControls => false;
    public override bool AllowSoundLoops => false;
    public InputAction RebindAction
    {
        get;
        set;
    }
    public string RebindLayout
    {
        get;
        set;
    }
    public string ActionName
    {
        get;
        set;
    }
    protected override void Init()
    {
        base.Init();
    }
    public override void Enter()
    {
        base.Enter();
        UpdateCancelText();
        World.ControlRebindName.text = ActionName;
        World.ControlRebindPanel.SetActive(true);
        World.ControlRebindBindingPanel.SetActive(true);
        World.ControlRebindMultiplePanel.SetActive(false);
        World.TitleLogo.SetActive(false);


        // The action is disabled while the rebinding operation is built and started, because the
        // Input System does not allow interactive rebinding on an enabled action. It is enabled
        // again right after.
        RebindAction.Disable();
        // Only bindings that pass the action's binding mask are considered. Escape cancels, and a
        // control must move past half its range to count. Each time a potential match is found,
        // the full current candidate list is copied into detectedCandidates, which Process checks
        // after completion.
        rebindingOperation = RebindAction.PerformInteractiveRebinding()
            .WithBindingMask(RebindAction.bindingMask)
            .WithControlsExcluding("Mouse")
            .WithCancelingThrough("<Keyboard>/escape")
            .WithMagnitudeHavingToBeGreaterThan(0.5f)
            .OnMatchWaitForAnother(seconds: 1)
            .OnPotentialMatch(rebindOp =>
            {
                detectedCandidates.Clear();
                detectedCandidates.AddRange(rebindOp.candidates);
            })
            .Start();
        RebindAction.Enable();
    }
    public override void Exit()
    {
        base.Exit();
        World.TitleLogo.SetActive(true);
        World.ControlRebindPanel.SetActive(false);
        rebindingOperation.Dispose();
        detectedCandidates.Dispose();
        if(multipleMatchesMenu != null)
        {
            multipleMatchesMenu.SetActiveMenu(null);
        }
    }
    protected override void Process()
    {
        if(multipleMatches)
        {
            multipleMatchesMenu.Process();
            if(World.Inputs.NavCancel.PressedThisFrame)
            {
                World.ActiveMode = PriorMode;
            }
        }
        else
        {
            // This branch runs only while waiting for a key. Once the timer reports it has run
            // out, the operation is cancelled and the prior mode comes back. In the multiple-match
            // menu the timer no longer runs, and only cancel input leaves.
            if(World.Cooldown(ref this.CancelCooldown))
            {
                rebindingOperation.Cancel();
                World.ActiveMode = PriorMode;
            }
            else
            {
                UpdateCancelText();
                if(World.Inputs.NavCancel.PressedThisFrame)
                {
                    rebindingOperation.Cancel();
                    World.ActiveMode = PriorMode;
                }
                else if(rebindingOperation.completed)
                {
                    // Completion alone does not apply the binding. With one candidate, Complete
                    // applies it and the settings are saved. With none or several, the operation
                    // is cancelled and the player chooses from a list.
                    if(detectedCandidates.Count == 1)
                    {
                        UnityEngine.Debug.Log("Rebound control '" + RebindAction.name + "' in layout '" + RebindLayout + "' to '" + detectedCandidates[0].displayName + "'");
                        rebindingOperation.Complete();
                        World.Inputs.SaveSettings();
                        World.ActiveMode = PriorMode;
                    }
                    else
                    {
                        // The operation is cancelled so it does not apply its own choice, and the
                        // panel switches to a menu with one item per candidate. Each item's
                        // delegate captures its own candidate from the loop.
                        rebindingOperation.Cancel();
                        multipleMatches = true;
                        World.ControlRebindBindingPanel.SetActive(false);
                        World.ControlRebindMultiplePanel.SetActive(true);
                        multipleMatchesMenu = new MenuHandler(World, this, World.ControlRebindMultipleMenuContainer, -30.0f);
                        multipleMatchesMenuGroup = new MenuGroup(multipleMatchesMenu);
                        foreach(var candidate in detectedCandidates)
                        {
                            multipleMatchesMenuGroup.CreateItem(candidate.displayName, "-", delegate(MenuGroupItem item, MenuGroupItemAction action)
                            {
                                UnityEngine.Debug.Log("Applying from multiple " + candidate.displayName);
                                for(int counter = 0; counter < RebindAction.bindings.Count; ++counter)
                                {
                                    // The chosen path overrides only the bindings of the player's
                                    // control scheme, as a single match does.
                                    if (RebindAction.bindingMask?.Matches(RebindAction.bindings[counter]) ?? true)
                                        RebindAction.ApplyBindingOverride(counter, candidate.path);
                                }
                                World.Inputs.SaveSettings();
                                World.ActiveMode = PriorMode;
                            });
                        }
                        multipleMatchesMenu.SetActiveMenu(multipleMatchesMenuGroup);
                    }
                }
            }
        }
    }
    private void UpdateCancelText()
    {
        // The countdown rounds up, so 9.3 seconds left shows "Cancelling in 10...".
        World.ControlRebindCancel.text = string.Format("Cancelling in {0:n0}...", UnityEngine.Mathf.Ceil(CancelCooldown));
    }
}
