/// <summary>
/// Base for world-bound updaters. The constructor stores the world and then calls the subclass's
/// Init before any subclass constructor body runs; Update just forwards to Process.
/// </summary>
public abstract class Handler
{
	protected abstract void Init();
	protected abstract void Process();

	public Handler(WorldScript world)
	{
		World = world;
		Init();
	}

	public WorldScript World { get; private set; }

	public void Update()
	{
		Process();
	}
}
