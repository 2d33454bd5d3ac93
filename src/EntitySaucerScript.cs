/*
 * Flies a saucer along a curved path toward the player's ship and past it, ramming the ship if it
 * comes within one unit. Each frame DistanceToPlayer shrinks at DistanceCloseRate, and
 * BuildWaypoints rebuilds a 32-point path from the smoothed player target out to StartDistance
 * ahead. GetWaypointPair picks the segment for the current distance, and the position is
 * interpolated along it with its height smoothed separately. The world's spawn cooldown is set
 * whenever the saucer ends, and it is doubled when the saucer flies past or is shot.
 */
using UnityEngine;

public class EntitySaucerScript: EntityDamageable
{
    public float StartDistance = 100f;
    /// <summary>
    /// Remaining path distance; zero at the target, then negative as the saucer overshoots, ending
    /// at -10.
    /// </summary>
    public float DistanceToPlayer;
    public float DistanceCloseRate = 20f;
    /// <summary>
    /// Sideways offset at the far end of the path, shrinking linearly to zero at the target.
    /// </summary>
    public float ApproachSideOffset;
    /// <summary>
    /// Phase, frequency and amplitude of a sine weave added across the path.
    /// </summary>
    public float ApproachSinePhase;
    public float ApproachSineFrequency = 10f;
    public float ApproachSineAmplitude = 5f;

    /// <summary>
    /// Position chosen this frame, before terrain and world clamping.
    /// </summary>
    public UnityEngine.Vector3 LastPosition;

    /// <summary>
    /// Player position and axes, eased toward their live values each frame so the path lags the
    /// player's turns.
    /// </summary>
    public UnityEngine.Vector3 TargetPosition;
    public UnityEngine.Vector3 TargetForward;
    public UnityEngine.Vector3 TargetRight;

    /// <summary>
    /// Path points: index 0 lies at the target and higher indices lie further ahead. A zero vector
    /// marks an unset point, which takes its position directly instead of easing toward it.
    /// </summary>
    private UnityEngine.Vector3[] waypoints = new UnityEngine.Vector3[32];
    /// <summary>
    /// Smoothed height and vertical speed, so the saucer's height lags the path's.
    /// </summary>
    public float LastY;
    public float MotionY;

    protected override void EntityStart()
    {
        Health = 1000;

        this.DistanceToPlayer = this.StartDistance;

        this.TargetPosition = World.PlayerContainer.transform.position;
        this.TargetForward = World.PlayerContainer.transform.forward;
        this.TargetRight = World.PlayerContainer.transform.right;

        this.ApproachSideOffset = UnityEngine.Random.Range(-30f, 30f);

        this.ApproachSinePhase = UnityEngine.Random.Range(0f, UnityEngine.Mathf.PI * 16f);

        this.ApproachSineFrequency = UnityEngine.Random.Range(5f, 9f);
        this.ApproachSineAmplitude = UnityEngine.Random.Range(2f, 5f);

        // Starts StartDistance ahead of the player and offset sideways, at height 35, the ceiling
        // used by the climb loops in BuildWaypoints.
        this.LastPosition = this.TargetPosition + this.TargetForward * DistanceToPlayer + this.TargetRight * ApproachSideOffset;
        this.LastPosition.y = 35f;

        this.LastY = 35f;
        this.MotionY = 0f;

        // Marks every waypoint unset, so the first BuildWaypoints takes its positions directly.
        for(int waypointIndex = 0; waypointIndex < waypoints.Length; ++waypointIndex)
        {
            this.waypoints[waypointIndex] = UnityEngine.Vector3.zero;
        }

        Entity.ObjectC.transform.position = this.LastPosition;
    }

    /// <summary>
    /// Recomputes each point from the forward axis, the side offset and the weave, lifts it above
    /// terrain and line-of-sight blockers, and eases it toward the stored point. It then raises the
    /// neighbours of points still near the ground, so the path bulges over obstacles.
    /// </summary>
    private void BuildWaypoints()
    {
        var adjust = new float[this.waypoints.Length];

        for(int waypointIndex = 0; waypointIndex < this.waypoints.Length; ++waypointIndex)
        {
            var waypointProgression = (float)waypointIndex / this.waypoints.Length;

            var position = TargetPosition + TargetForward * (waypointProgression * StartDistance) + TargetRight * (ApproachSideOffset * waypointProgression) + TargetRight * UnityEngine.Mathf.Sin(waypointProgression * ApproachSineFrequency + ApproachSinePhase) * ApproachSineAmplitude;
            // With ship systems off or in LevelExitMode, points are pushed along TargetRight by 32
            // at index 0, falling to 1 at index 31.
            if( !World.ShipSystemsOn || World.ActiveMode is LevelExitMode)
                position += TargetRight * (waypoints.Length - waypointIndex);

            var terrainHeight = World.TerrainMain.SampleHeight(World.ClampVectorToWorld(position));

            // Height blends from the target's height at index 0 toward 4 to 8 above the terrain
            // further out, never below the target's height. At progression 0.5 it sits halfway
            // between the target's height and max(target height, terrain + 6).
            position.y = UnityEngine.Mathf.Lerp(TargetPosition.y, UnityEngine.Mathf.Max(TargetPosition.y, terrainHeight + 4f + 4f * waypointProgression), waypointProgression);

            // Climbs in steps of 2 while the point is under the terrain clearance or a physics
            // linecast to the target is blocked, stopping at 35.
            while(position.y < 35f && (position.y < terrainHeight + 2 || UnityEngine.Physics.Linecast(position, TargetPosition)))
            {
                position.y += 2;
            }

            // Unset points take the new position; set points ease toward it by deltaTime,
            // smoothing the path as the target moves.
            if(waypoints[waypointIndex] == UnityEngine.Vector3.zero)
            {
                waypoints[waypointIndex] = position;
            }
            else
            {
                waypoints[waypointIndex] = UnityEngine.Vector3.Lerp(waypoints[waypointIndex], position, UnityEngine.Time.deltaTime);
            }

            terrainHeight = World.TerrainMain.SampleHeight(World.ClampVectorToWorld(waypoints[waypointIndex]));

            // An eased point within 3 of the terrain climbs in steps of 3. Each step adds 2.2, 1.6
            // and 1 to the neighbours one, two and three places away. These extras are applied
            // after the loop, and index 0 and the last index never receive them.
            while (waypoints[waypointIndex].y < 35f && waypoints[waypointIndex].y < terrainHeight + 3)
            {
                if (waypointIndex - 1 > 0)
                    adjust[waypointIndex - 1] += 2.2f;
                if (waypointIndex + 1 < adjust.Length - 1)
                    adjust[waypointIndex + 1] += 2.2f;

                if (waypointIndex - 2 > 0)
                    adjust[waypointIndex - 2] += 1.6f;
                if (waypointIndex + 2 < adjust.Length - 1)
                    adjust[waypointIndex + 2] += 1.6f;

                if (waypointIndex - 3 > 0)
                    adjust[waypointIndex - 3] += 1f;
                if (waypointIndex + 3 < adjust.Length - 1)
                    adjust[waypointIndex + 3] += 1f;

                waypoints[waypointIndex].y += 3;
            }
        }

        for(int index = 0; index < adjust.Length; index++)
        {
            waypoints[index].y += adjust[index];
        }
    }

    /// <summary>
    /// A non-negative index returns that point and the one nearer the target. Index 0 pairs with
    /// LerpNoClamp(point 1 toward point 0) at factor 2. A negative index uses factors 1 - index and
    /// 2 - index, so index -1 uses 2 and 3.
    /// </summary>
    private void GetWaypointPair(float distance, out UnityEngine.Vector3 current, out UnityEngine.Vector3 next)
    {
        var waypointIndex = GetWaypointIndexByDistance(distance);

        if (waypointIndex > -1)
        {
            current = waypointIndex > -1 && waypointIndex < waypoints.Length ? waypoints[waypointIndex] : waypoints[0];
            next = waypointIndex > 0 && waypointIndex < waypoints.Length ? waypoints[waypointIndex - 1] : waypoints[1].LerpNoClamp(waypoints[0], 2);
            return;
        }
       
        current = waypoints[1].LerpNoClamp(waypoints[0], 1 + -waypointIndex);
        next = waypoints[1].LerpNoClamp(waypoints[0], 1 + (-waypointIndex + 1));
    }

    /// <summary>
    /// Maps distance to an index by its fraction of StartDistance: 50 of 100 gives 16. Negative
    /// distances shift down one more, so -1 gives (int)(-0.32) - 1 = -1, and -4 gives -2.
    /// </summary>
    private int GetWaypointIndexByDistance(float distance)
    {
        if(distance >= 0)
            return (int)(distance / StartDistance * this.waypoints.Length);
        else
            return (int)(distance / StartDistance * this.waypoints.Length) - 1;
    }

    protected override void EntityUpdate()
    {
        base.EntityUpdate();

        // The light colour cycles between two blues four times a second.
        var lightColor = UnityEngine.Color.Lerp(new UnityEngine.Color(0.125f, 0.25f, 1f), new UnityEngine.Color(0.25f, 0.85f, 1f), (UnityEngine.Mathf.Sin(UnityEngine.Time.time * 8 * UnityEngine.Mathf.PI) + 1) / 2);
        All(t =>
        {
            t.Find("Mesh Group").Find("Light Ring").Find("Light 1").GetComponent<Light>().color = lightColor;
            t.Find("Mesh Group").Find("Light Ring").Find("Light 2").GetComponent<Light>().color = lightColor;
            t.Find("Mesh Group").Find("Light Ring").Find("Light 3").GetComponent<Light>().color = lightColor;
            t.Find("Mesh Group").Find("Light Ring").Find("Light 4").GetComponent<Light>().color = lightColor;
            // Spins the mesh group 500 degrees per second.
            t.Find("Mesh Group").transform.Rotate(UnityEngine.Vector3.up, UnityEngine.Time.deltaTime * 500);

            var audioVolume = WorldSettings.Audio.SaucerEngineVolume * WorldSettings.Audio.SoundEffectsVolume;
            var audioPitch = 1f;
            // Below distance 10, the engine pitch drops by 0.25 per 20 units, so distance 5 gives
            // 0.9375. Volume fades to zero at distance -10.
            if (DistanceToPlayer < 10f)
            {
                audioPitch = 1f - ((UnityEngine.Mathf.Abs(DistanceToPlayer - 10f) / 20f) * 0.25f);
            }
            if (DistanceToPlayer < 0f)
            {
                audioVolume = UnityEngine.Mathf.Clamp(1f - (UnityEngine.Mathf.Abs(DistanceToPlayer) / 10f), 0f, 1f) * WorldSettings.Audio.SaucerEngineVolume * WorldSettings.Audio.SoundEffectsVolume;
            }
            // Above the manual mode ceiling, the sound fades linearly to silence at the atmosphere
            // exit altitude.
            if (World.PlayerPosition.y > Common.ManualModeMaximumAltitude)
            {
                audioVolume *= UnityEngine.Mathf.Clamp(1f - ((World.PlayerPosition.y - Common.ManualModeMaximumAltitude) / (Common.LevelExitAtmosphereAltitude - Common.ManualModeMaximumAltitude)), 0f, 1f);
            }

            t.Find("AudioSaucer").GetComponent<AudioSource>().volume = audioVolume;
            t.Find("AudioSaucerEngine").GetComponent<AudioSource>().volume = audioVolume;
            t.Find("AudioSaucerEngine").GetComponent<AudioSource>().pitch = audioPitch;
        });

        // With rate 20 and start 100, the saucer reaches the target after 5 seconds and is removed
        // at -10, half a second later.
        this.DistanceToPlayer -= UnityEngine.Time.deltaTime * this.DistanceCloseRate;
        if(this.DistanceToPlayer < -10f)
        {
            World.SaucerSpawnCooldown = Common.ByLevel<float>(World.GameState.CurrentLevel, Common.SaucerSpawnDelay) * 2;
            Entity.Destroy();
            return;
        }

        
        // Pop the position and targets around to the player's nearest side of the world
        if(this.TargetPosition.x < -50 && World.PlayerPosition.x > 50)
        {
            // LastPosition, the target and every waypoint shift by the same 200, so the path keeps
            // its shape while it moves next to the player.
            this.LastPosition.x += 200;
            this.TargetPosition.x += 200;
            for (int waypointIndex = 0; waypointIndex < this.waypoints.Length; ++waypointIndex)
                this.waypoints[waypointIndex].x += 200;
        }
        else if (World.PlayerPosition.x < -50 && this.TargetPosition.x > 50)
        {
            this.LastPosition.x -= 200;
            this.TargetPosition.x -= 200;
            for (int waypointIndex = 0; waypointIndex < this.waypoints.Length; ++waypointIndex)
                this.waypoints[waypointIndex].x -= 200;
        }

        if (this.TargetPosition.z < -50 && World.PlayerPosition.z > 50)
        {
            this.LastPosition.z += 200;
            this.TargetPosition.z += 200;
            for (int waypointIndex = 0; waypointIndex < this.waypoints.Length; ++waypointIndex)
                this.waypoints[waypointIndex].z += 200;
        }
        else if (World.PlayerPosition.z < -50 && this.TargetPosition.z > 50)
        {
            this.LastPosition.z -= 200;
            this.TargetPosition.z -= 200;
            for (int waypointIndex = 0; waypointIndex < this.waypoints.Length; ++waypointIndex)
                this.waypoints[waypointIndex].z -= 200;
        }        

        // Targets ease toward the player's current transform by deltaTime each frame.
        this.TargetPosition = UnityEngine.Vector3.Lerp(this.TargetPosition, World.PlayerContainer.transform.position, Time.deltaTime);
        this.TargetForward = UnityEngine.Vector3.Lerp(this.TargetForward, World.PlayerContainer.transform.forward, Time.deltaTime);
        this.TargetRight = UnityEngine.Vector3.Lerp(this.TargetRight, World.PlayerContainer.transform.right, Time.deltaTime);

        // Smooth the position. We don't issue our own integration, we just have
        // the object chase this.LastPosition across each frame.
        this.BuildWaypoints();

        UnityEngine.Vector3 current = UnityEngine.Vector3.zero;
        UnityEngine.Vector3 next = UnityEngine.Vector3.zero;
        this.GetWaypointPair(this.DistanceToPlayer, out current, out next);

        // The factor is one minus the fractional part of the index position. Distance 51.5625
        // gives 16.5, so the index is 16 and the factor 0.5, halfway between points 16 and 15.
        var lerp = this.DistanceToPlayer < 0 ? (1f - ((this.DistanceToPlayer / this.StartDistance * waypoints.Length) - this.GetWaypointIndexByDistance(this.DistanceToPlayer))) : (1f - ((this.DistanceToPlayer / this.StartDistance * waypoints.Length) - this.GetWaypointIndexByDistance(this.DistanceToPlayer)));
        this.LastPosition = UnityEngine.Vector3.Lerp(current, next, lerp);

        // Smooth the y motion as well. Don't directly
        // apply from the position curve, smooth it across
        // so it looks like it's pitching around changes in
        // the curve.
        if(this.LastPosition.y > this.LastY)
        {
            // Vertical speed accelerates at 40 per second squared toward the path height and is
            // capped at 15 per second.
            this.MotionY += 40f * Time.deltaTime;
        }
        else if(this.LastPosition.y < this.LastY)
        {
            this.MotionY -= 40f * Time.deltaTime;
        }
        this.MotionY = UnityEngine.Mathf.Clamp(this.MotionY, -15f, 15f);

        this.LastY += this.MotionY * Time.deltaTime;
        this.LastPosition.y = this.LastY;


        // The final position is clamped to the world and to the terrain height. The sway rotation
        // is separate from the path.
        Entity.ObjectC.transform.position = World.ClampVectorToTerrainHeight(World.ClampVectorToWorld(this.LastPosition));
        Entity.ObjectC.transform.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Mathf.Sin(UnityEngine.Time.time / 2f) * 30f, 0, UnityEngine.Mathf.Sin(UnityEngine.Time.time * 2f) * 30f);

        // Within one unit the saucer rams the ship. The ship takes 300 damage, is shaken, and gets
        // random control inputs of up to 8 on each axis. The spawn cooldown is set to the plain
        // level delay.
        if(UnityEngine.Mathf.Abs((World.PlayerContainer.transform.position - Entity.ObjectC.transform.position).magnitude) < 1f)
        {

            Health = -1;
            Entity.Destroy();

            World.CreateExplosion(Entity.ObjectC.transform.position, UnityEngine.Quaternion.identity);
           

            World.DamageShip(300, true);
            World.JitterShip(15f);

            World.ShipActivePitch = UnityEngine.Random.Range(-8f, 8f);
            World.ShipActiveRoll = UnityEngine.Random.Range(-8f, 8f);
            World.ShipActiveYaw = UnityEngine.Random.Range(-8f, 8f);
            World.ShipActiveLateralThrust = UnityEngine.Random.Range(-8f, 8f);
            World.ShipActiveVerticalThrust = UnityEngine.Random.Range(-8f, 8f);

            World.SaucerSpawnCooldown = Common.ByLevel<float>(World.GameState.CurrentLevel, Common.SaucerSpawnDelay);
        }
    }

    protected override void EntityPause()
    {
        base.EntityPause();

        // Silences both saucer audio sources while paused; EntityUpdate sets their volumes again
        // each frame.
        All(t =>
        {
            t.Find("AudioSaucer").GetComponent<AudioSource>().volume = 0f;
            t.Find("AudioSaucerEngine").GetComponent<AudioSource>().volume = 0f;
        });
    }

    protected override void EntityDestroyed()
    {
        base.EntityDestroyed();
        UnityEngine.Debug.Log($"Player destroyed Saucer at {Entity.ObjectC.transform.position}");

        World.ShowGoodMessage("Saucer Destroyed");
        World.StatEnemiesDestroyed += 1;
        World.AddScore(250);

        World.CreateExplosion(Entity.ObjectC.transform.position, UnityEngine.Quaternion.identity);
        // Shake is 15 at the player's position, fading linearly to none at 50 units.
        World.JitterShip((1f - UnityEngine.Mathf.Min(1f, Entity.RelativePlayerDistance3D / 50f)) * 15f);

        World.SaucerSpawnCooldown = Common.ByLevel<float>(World.GameState.CurrentLevel, Common.SaucerSpawnDelay) * 2;
        Entity.Destroy();
    }
}
