/*
 * Base for world entities that gates per-frame logic on the world's active mode and gives helpers
 * that act on the nine positioned copies of an entity.
 */
using UnityEngine;
using System;

public abstract class WorldEntityBehaviour : MonoBehaviour
{
	public WorldEntity Entity;
	public WorldScript World;

	protected abstract void EntityStart();

	protected abstract void EntityUpdate();

	void Start()
	{
		EntityStart();
	}

	public void Update()
	{
		// A missing World means the entity is orphaned, so the object removes itself.
		if (World == null)
		{
			Destroy(gameObject);
		}
		else if (!World.ActiveMode.AllowProcessEntities)
		{
			EntityPause();
		}
		else
		{
			EntityUpdate();
		}
	}

	/// <summary>
	/// PostUpdate is not a Unity message; it runs EntityPostUpdate under the same World and mode
	/// checks as Update, but nothing runs when processing is off.
	/// </summary>
	public void PostUpdate()
	{
		if (World == null)
		{
			Destroy(gameObject);
		}
		else if (World.ActiveMode.AllowProcessEntities)
		{
			EntityPostUpdate();
		}
	}

	protected virtual void EntityPause()
	{
	}

	protected virtual void EntityPostUpdate()
	{
	}

	/// <summary>
	/// Calls func on the centre copy and then on the eight neighbours in a fixed order, and does
	/// nothing when Entity is null.
	/// </summary>
	public void All(Action<Transform> func)
	{
		if (Entity != null)
		{
			func(Entity.ObjectC);
			func(Entity.ObjectNW);
			func(Entity.ObjectN);
			func(Entity.ObjectNE);
			func(Entity.ObjectW);
			func(Entity.ObjectE);
			func(Entity.ObjectSW);
			func(Entity.ObjectS);
			func(Entity.ObjectSE);
		}
	}

	/// <summary>
	/// Stops at the first false; a null Entity gives false.
	/// </summary>
	public bool IsAll(Func<Transform, bool> func)
	{
		if (Entity == null)
		{
			return false;
		}

		return func(Entity.ObjectC) &&
		       func(Entity.ObjectNW) &&
		       func(Entity.ObjectN) &&
		       func(Entity.ObjectNE) &&
		       func(Entity.ObjectW) &&
		       func(Entity.ObjectE) &&
		       func(Entity.ObjectSW) &&
		       func(Entity.ObjectS) &&
		       func(Entity.ObjectSE);
	}

	/// <summary>
	/// Stops at the first true; a null Entity also gives false.
	/// </summary>
	public bool IsAny(Func<Transform, bool> func)
	{
		if (Entity == null)
		{
			return false;
		}

		return func(Entity.ObjectC) ||
			func(Entity.ObjectNW) ||
			func(Entity.ObjectN) ||
			func(Entity.ObjectNE) ||
			func(Entity.ObjectW) ||
			func(Entity.ObjectE) ||
			func(Entity.ObjectSW) ||
			func(Entity.ObjectS) ||
			func(Entity.ObjectSE);
	}
}
