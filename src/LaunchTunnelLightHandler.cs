/*
 * Colors each launch tunnel light's Left and Right children from a bitmask on the world. Process
 * does nothing, so UpdateLights must be called directly.
 */
using UnityEngine;

public class LaunchTunnelLightHandler : Handler
{
	public LaunchTunnelLightHandler(WorldScript world)
		: base(world)
	{
	}

	protected override void Init()
	{
	}

	protected override void Process()
	{
	}

	public void UpdateLights()
	{
		for(int i = 0; i < World.LaunchTunnelLights.Length; i++)
		{
			// Bit i drives light i, so a state of 5 turns lights 0 and 2 green.
			var status = ((World.LaunchTunnelLightState & (1 << i)) != 0);
			World.LaunchTunnelLights[i].transform.Find("Left").transform.GetComponent<Light>().color = status ? Color.green : Color.black;
			World.LaunchTunnelLights[i].transform.Find("Right").transform.GetComponent<Light>().color = status ? Color.green : Color.black;
		}
	}
}
