/*
 * Runs a ground turret that builds a six-step lock on the player ship while it can see the ship
 * within 40 units, then fires lasers. EntityUpdate ticks the cooldowns, switches models by
 * distance, raises LockLevel and sets ReadyToFireAtPlayer. EntityPostUpdate fires only when
 * ReadyToFireAtPlayer and PermittedToFire are both set, and clears PermittedToFire on each shot. A
 * shot at full lock has zero aim offset and always hits, while lower locks scatter and mostly
 * miss.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;

public class EntityTurretScript : EntityDamageable
{
	private float laserCooldown;
	private float lockCooldown;
	private float lockStartCooldown;
	private float noticePlayerCooldown;
	private float lastPlayerYaw;

	public int LockLevel;
	public bool ReadyToFireAtPlayer;
	public bool PermittedToFire;

	protected override void EntityStart()
	{
		Health = 1000f;
		// Random starting cooldowns keep turrets that spawn together from noticing, locking and
		// firing in step.
		laserCooldown = UnityEngine.Random.Range(0f, 1f);
		lockCooldown = UnityEngine.Random.Range(0f, 3f);
		noticePlayerCooldown = UnityEngine.Random.Range(0f, 3f);
	}

	protected override void EntityUpdate()
	{
		if (World.ShipDestroyed)
		{
			LockLevel = 0;
			return;
		}

		// Within 15 units the full turret shows; between 15 and 40 only the terrain-blend model
		// does.
		var showTurretModel = Entity.RelativePlayerDistance2D < 15f;
		var showTurretBlendModel = Entity.RelativePlayerDistance2D < 40f;
		All(t =>
		{
			t.Find("turret").gameObject.SetActive(showTurretModel);
			t.Find("turret_terrainblend").gameObject.SetActive(showTurretBlendModel);
		});

		World.Cooldown(ref laserCooldown);
		World.Cooldown(ref lockCooldown);
		World.Cooldown(ref noticePlayerCooldown);

		var distance3D = Entity.RelativePlayerDistance3D;
		// The line of sight starts one unit above the turret's centre, and any collider on the way
		// to the player blocks it.
		var visible = World.ShipSystemsOn && World.ActiveMode.GetType() != typeof(LevelEntryMode) &&
			distance3D < 40f && !Physics.Linecast(
				Entity.ObjectC.position + Entity.ObjectC.transform.up, Entity.RelativePlayerPosition);
		if (visible)
		{
			if (World.IsCool(noticePlayerCooldown))
			{
				ReadyToFireAtPlayer = World.IsCool(laserCooldown);
				if (distance3D < 40f)
				{
					// lockStartCooldown is ticked first and on every call here, because &&
					// evaluates World.Cooldown before checking lockCooldown or LockLevel.
					if (World.Cooldown(ref lockStartCooldown) && (lockCooldown <= 0.0) && LockLevel < 6)
					{
						lockCooldown = Common.ByLevel(World.GameState.CurrentLevel, Common.TurretLockOnDelay);
						LockLevel += 1;
						// A complete lock resets laserCooldown to the full fire delay, so the
						// first locked shot waits one whole delay.
						if (LockLevel == 6)
						{
							laserCooldown = Common.ByLevel(World.GameState.CurrentLevel, Common.TurretFireDelay);
							Common.PlaySound(World.AudioTurretLockComplete);
						}
						else
						{
							Common.PlaySound(World.AudioTurretLock);
						}
					}
				}
				else
				{
					LockLevel = 0;
				}

				// A hard yaw reversal breaks the lock: lastPlayerYaw at 1 with input -1 matches,
				// and the lock restarts after the start delay.
				if (World.InputYaw < -0.5f && lastPlayerYaw > 0.5f || World.InputYaw > 0.5f && lastPlayerYaw < -0.5f)
				{
					LockLevel = 0;
					lockStartCooldown = Common.ByLevel(World.GameState.CurrentLevel, Common.TurretLockStartDelay);
				}

				// At 60 fps the blend factor is about 0.133, so lastPlayerYaw moves from 1 to
				// about 0.73 in one frame toward an input of -1.
				lastPlayerYaw = Mathf.Lerp(lastPlayerYaw, World.InputYaw, Time.deltaTime * 8f);
			}
			else
			{
				ReadyToFireAtPlayer = false;
			}
		}
		else
		{
			LockLevel = 0;
			noticePlayerCooldown = UnityEngine.Random.Range(1f, 3f);
			lockStartCooldown = Common.ByLevel(World.GameState.CurrentLevel, Common.TurretLockStartDelay);
			ReadyToFireAtPlayer = false;
		}
	}

	protected override void EntityPostUpdate()
	{
		if (!World.ShipDestroyed && ReadyToFireAtPlayer && PermittedToFire)
		{
			// Cleared so each permission gives exactly one shot.
			PermittedToFire = false;
			var offset = TargetLockOffset();
			// Only offsets shorter than 2 units count as hits; a full lock gives offset zero.
			if (offset.magnitude < 2f)
			{
				World.JitterShip(1f);
				World.DamageShip(350f, true);
				World.ShipActivePitch = UnityEngine.Random.Range(-4.0f, 4.0f);
				World.ShipActiveRoll = UnityEngine.Random.Range(-4.0f, 4.0f);
				World.ShipActiveYaw = UnityEngine.Random.Range(-4.0f, 4.0f);
				if (World.ActiveMode.GetType() == typeof(ManualMode))
				{
					World.ShipActiveLateralThrust = UnityEngine.Random.Range(-4.0f, 4.0f);
					World.ShipActiveVerticalThrust = UnityEngine.Random.Range(-4.0f, 4.0f);
				}
			}

			World.CreateLaserBeam(Entity.ObjectC.position,
				Entity.RelativePlayerPosition - World.PlayerContainer.transform.up + offset);
			laserCooldown = Common.ByLevel(World.GameState.CurrentLevel, Common.TurretFireDelay) * 1.25f * UnityEngine.Random.Range(0.9f, 1.1f);
			World.TurretFireSharedCooldown = Common.ByLevel(World.GameState.CurrentLevel, Common.TurretFireDelay) * UnityEngine.Random.Range(0.8f, 1.2f);
			if (LockLevel == 6)
			{
				// After a locked shot the cooldown becomes 1.25 × 2.5 = 3.125 times the fire
				// delay, give or take 10%.
				laserCooldown *= 2.5f;
			}
		}
	}

	private Vector3 TargetLockOffset()
	{
		// Below full lock each axis is drawn from [0, 6), so the offset can reach about 10.4
		// units.
		var factor = LockLevel == 6 ? 0f : 1f;
		return new Vector3(UnityEngine.Random.Range(0f, factor) * 6f, UnityEngine.Random.Range(0f, factor) * 6f, UnityEngine.Random.Range(0f, factor) * 6f);
	}

	protected override void EntityDestroyed()
	{
		base.EntityDestroyed();

		Debug.Log($"Player destroyed Turret at {Entity.ObjectC.transform.position}");
		World.ShowGoodMessage("Turret Destroyed");
		World.StatEnemiesDestroyed += 1;
		World.AddScore(100);
		World.CreateExplosion(Entity.ObjectC.transform.position, Quaternion.identity);
		// Shake falls linearly with distance: 25 units gives (1 − 0.5) × 15 = 7.5, and 50 or more
		// gives none.
		World.JitterShip((1f - Mathf.Min(1f, Entity.RelativePlayerDistance3D / 50f)) * 15f);
		Entity.Destroy();
	}
}
