/*
 * Opens a text console over the game and pauses sky, entities, cooldowns, ship controls and sound
 * loops while it is open. Process sends each submitted line to World.Console. Pressing the console
 * key or cancel returns to the mode that was active before.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class ConsoleMode : TransientMode
{
    public ConsoleMode(WorldScript world, Mode priorMode) : base(world, priorMode)
    {
        // Nothing.
    }
    public override bool AllowPauseMenu => false;
    public override bool AllowConsole => false;
    public override bool AllowProcessCooldowns => false;
    public override bool AllowProcessSky => false;
    public override bool AllowProcessEntities => false;
    public override bool AllowProcessShipControls => false;
    public override bool AllowSoundLoops => false;
    public override void Enter()
    {
        base.Enter();
        Cursor.visible = true;
        World.ConsolePanel.SetActive(true);
        World.ConsoleInput.Select();
        World.ConsoleInput.ActivateInputField();
    }
    public override void Exit()
    {
        base.Exit();
        World.ConsoleInput.Select();
        World.ConsoleInput.ActivateInputField();
        // A lone "`" left in the field is cleared, so the key that toggles the console does not
        // stay behind as text.
        if(World.ConsoleInput.text == "`")
        {
            World.ConsoleInput.text = "";
        }
        World.ConsolePanel.SetActive(false);
        Cursor.visible = false;
    }
    protected override void Process()
    {
        if(World.Inputs.DebugConsole.PressedThisFrame ||
           World.Inputs.NavCancel.PressedThisFrame)
        {
            World.ConsoleInput.Select();
            World.ConsoleInput.ActivateInputField();
            if(World.ConsoleInput.text == "`")
            {
                World.ConsoleInput.text = "";
            }
            // Setting ActiveMode to the prior mode leads to Exit, which hides the panel and cursor
            // again.
            World.ActiveMode = PriorMode;
        }
        else if(World.Inputs.NavSubmit.PressedThisFrame)
        {
            // The command is read, then the field is cleared. It is echoed in yellow before it
            // runs, so its output appears below it. The field is then focused again so the next
            // command can be typed at once.
            string command = World.ConsoleInput.text;
            World.ConsoleInput.text = "";
            World.Console.PrintConsole("> <color=yellow>{0}</color>", command);
            World.Console.Execute(command);
            World.ConsoleInput.Select();
            World.ConsoleInput.ActivateInputField();
        }
    }
}
