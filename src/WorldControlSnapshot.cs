/*
 * Captures seven input control values from a WorldScript at construction and writes the same
 * values back to that instance in Restore.
 */
using UnityEngine;

// Preserve world control state if need to restore after some other action
public class WorldControlSnapshot
{
	public WorldControlSnapshot(WorldScript world)
	{
		World = world;
		InputVelocityEnabled = World.InputVelocityEnabled;
		InputVelocity = World.InputVelocity;
		InputPitch = World.InputPitch;
		InputRoll = World.InputRoll;
		InputYaw = World.InputYaw;
		InputLateralThrust = World.InputLateralThrust;
		InputVerticalThrust = World.InputVerticalThrust;
	}

	public WorldScript World { get; private set; }
	public bool InputVelocityEnabled { get; private set; }
	public float InputVelocity { get; private set; }
	public float InputPitch { get; private set; }
	public float InputRoll { get; private set; }
	public float InputYaw { get; private set; }
	public float InputLateralThrust { get; private set; }
	public float InputVerticalThrust { get; private set; }

	/// <summary>
	/// The setters are private, so the snapshot never changes after construction; Restore can be
	/// called repeatedly and always writes the captured values, undoing any control changes made
	/// since.
	/// </summary>
	public void Restore()
	{
		World.InputVelocityEnabled = InputVelocityEnabled;
		World.InputVelocity = InputVelocity;
		World.InputPitch = InputPitch;
		World.InputRoll = InputRoll;
		World.InputYaw = InputYaw;
		World.InputLateralThrust = InputLateralThrust;
		World.InputVerticalThrust = InputVerticalThrust;
	}
}
