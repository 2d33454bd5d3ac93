/*
 * Base class for the game's modes. It holds the WorldScript, tracks Active between Enter and Exit,
 * and accumulates ModeTime. Update, UpdateAudio and PerformInit wrap the overridable Process,
 * ProcessAudio and Init hooks, logging any exception with the mode's type name instead of letting
 * it propagate. The Allow* and Is* properties are defaults that subclasses override.
 */
using UnityEngine;

public abstract class Mode
{
    public Mode(WorldScript world)
    {
        World = world;
        IsInitialised = false;
    }

    public bool IsInitialised { get; private set; }

    public WorldScript World { get; private set; }

    public float ModeTime { get; set; }

    public bool Active { get; private set; }

    public virtual float PrimaryCameraClipFar => 100f;

    public virtual bool AllowTerrainCollision => false;

    public virtual bool AllowPauseMenu => true;

    public virtual bool AllowConsole => true;

    public virtual bool AllowProcessCooldowns => true;

    public virtual bool AllowProcessSky => true;

    public virtual bool AllowProcessEntities => true;

    public virtual bool AllowProcessShipControls => true;

    public virtual bool AllowSoundLoops => true;

    public virtual bool AllowAutoViewOverlayColor => true;

    public virtual bool AllowAdvanceTime => true;

    public virtual bool AllowShipJitter => false;

    public virtual bool IsInAtmosphere => false;

    public virtual bool IsInLevel => false;

    public virtual bool IsTransient => false;

    public virtual void Enter()
    {
        Active = true;
    }

    public virtual void Exit()
    {
        Active = false;
    }

    public void Update()
    {
        // ModeTime grows before Process runs, so Process sees a time that includes this frame.
        ModeTime += Time.deltaTime;
        try
        {
            Process();
        }
        catch (System.Exception error)
        {
            Debug.LogError(string.Format("Error in mode '{0}' Process: {1}", this.GetType().Name, error));
        }
    }

    public void UpdateAudio()
    {
        try
        {
            ProcessAudio();
        }
        catch (System.Exception error)
        {
            Debug.LogError(string.Format("Error in mode '{0}' ProcessAudio: {1}", this.GetType().Name, error));
        }
    }

    /// <summary>
    /// Init succeeds at most once; if it throws, IsInitialised stays false and the next PerformInit
    /// call tries again.
    /// </summary>
    public void PerformInit()
    {
        if (!IsInitialised)
        {
            try
            {
                Init();
                IsInitialised = true;
            }
            catch (System.Exception error)
            {
                Debug.LogError(string.Format("Error in mode '{0}' Init: {1}", this.GetType().Name, error));
            }
        }
    }

    protected virtual void Init()
    {
    }

    protected virtual void Process()
    {
    }

    /// <summary>
    /// The default audio is silence: ambient volume is set to zero and ValkyrieAudio is cleared.
    /// </summary>
    protected virtual void ProcessAudio()
    {
        World.SetAudioAmbientVolume(0);
        World.ValkyrieAudio.Clear();
    }
}
