/*
 * Base class for tracking sources. Subclasses supply a name, capability flags, load state and
 * OnStart, while the internal Start and Stop wrap those hooks with logging and error recovery.
 */
using BoneLib.BoneMenu;

namespace EyeTracking.TrackingProvider;

public abstract class TrackingProvider
{
	public abstract string Name { get; }
	public abstract bool SupportsEye { get; }
	public abstract bool SupportsFace { get; }
	public abstract bool IsLoaded { get; }
	
	public abstract void OnStart();
	public virtual void OnStop() { }
	
	// Called on a separate tracking thread. Must not access Unity APIs.
	public virtual void Tick() { }
	// Called on the main thread. Should access Unity APIs.
	public virtual void MainThreadTick() { }
	
	public virtual void CreateMenu(Page page) { }

	internal void Start()
	{
		// Start does nothing on a provider that is already loaded, so the manager can call it on
		// every selection.
		if (this.IsLoaded)
			return;
		
		try
		{
			this.OnStart();
			Core.Instance.LoggerInstance.Msg("Started " + this.Name);
		}
		catch (Exception exception)
		{
			Core.Instance.LoggerInstance.Error($"Failed to start {this.Name}: {exception}");
			// A failed start is rolled back through Stop, which also resets the shared tracking
			// data.
			this.Stop();
		}
	}

	internal void Stop()
	{
		try
		{
			this.OnStop();
			Core.Instance.LoggerInstance.Msg("Stopped " + this.Name);
			EyeTracking.Tracking.Reset();
		}
		catch (Exception exception)
		{
			Core.Instance.LoggerInstance.Error($"Failed to stop {this.Name}: {exception}");
		}
	}
}
