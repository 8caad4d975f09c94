/*
 * Finds every TrackingProvider subclass in the loaded MelonLoader mods and keeps the one chosen in
 * preferences active. It runs that provider's Tick on a background thread every 10 ms, while
 * Update drives MainThreadTick. Switching providers stops the thread and the old provider before
 * starting the new one. Errors from both threads share one throttle.
 */
using System.Reflection;
using System.Threading;
using EyeTracking.Utilities;
using MelonLoader;

namespace EyeTracking.TrackingProvider;

// Everything in this class runs on the main thread except Tick.
internal class TrackingProviderManager
{
	private const int TickInterval = 10;
	private const int StopTimeout = 500;
	// Exception messages are omitted after a certain amount of time to prevent log spam.
	private const long TickErrorInterval = 5000;
	
	internal TrackingProvider CurrentProvider { get; private set; }
	internal List<TrackingProvider> Providers { get; } = [];
	
	private Thread thread;
	private CancellationTokenSource tickCancellation;
	private long tickErrorAt;

	internal TrackingProviderManager()
	{
		this.RegisterProviders();
		
		// Falls back to the preference's default when the saved name matches no registered
		// provider.
		if (!this.SelectProvider(Core.Instance.PreferencesManager.TrackingProvider.Value))
			this.SelectProvider(Core.Instance.PreferencesManager.TrackingProvider.DefaultValue);
	}

	private void RegisterProviders()
	{
		foreach (var melon in MelonBase.RegisteredMelons)
		{
			foreach (var type in AssemblyUtilities.GetTypes<TrackingProvider>(melon.MelonAssembly.Assembly))
			{
				try
				{
					// Types without a usable parameterless constructor throw here and are logged
					// and skipped, so one broken provider does not block the rest.
					if (Activator.CreateInstance(type) is not TrackingProvider provider)
						continue;
					
					this.Providers.Add(provider);
					Core.Instance.LoggerInstance.Msg("Registered " + provider.Name);
				}
				catch (Exception exception)
				{
					Core.Instance.LoggerInstance.Error($"Failed to register {type.Name}: {exception}");
				}
			}
		}
	}

	internal bool SelectProvider(string name)
	{
		// If two providers share a name, the first one registered wins.
		var provider = this.Providers.Find(provider => provider.Name == name);
		if (provider == null)
			return false;

		if (!ReferenceEquals(provider, this.CurrentProvider))
		{
			// The tick thread is cancelled and joined before the old provider is stopped, so its
			// Tick is normally not running during OnStop.
			this.StopTicking();
			this.CurrentProvider?.Stop();
			
			this.CurrentProvider = provider;
			Core.Instance.PreferencesManager.SetProvider(name);
		}
			
		this.CurrentProvider.Start();

		// Resume the tick thread if it was stopped.
		if (this.thread == null)
			this.StartTicking(this.CurrentProvider);
		
		return true;
	}

	private void StartTicking(TrackingProvider provider)
	{
		var cancellation = new CancellationTokenSource();

		this.tickCancellation = cancellation;
		// The thread captures the provider and its own token rather than the fields, so it keeps
		// ticking that provider even after the fields change.
		this.thread = new Thread(() => this.Tick(provider, cancellation.Token))
		{
			Name = "EyeTracking Thread (" + provider.Name + ")",
			IsBackground = true
		};
		
		this.thread.Start();
	}

	private void StopTicking()
	{
		if (this.thread == null)
			return;
		
		this.tickCancellation.Cancel();

		if (this.thread.Join(StopTimeout))
		{
			// On timeout the token source is left undisposed, because the still-running thread may
			// yet read its token.
			this.tickCancellation.Dispose();
		}
		else
		{
			// Provider somehow took too long. Abandon it to avoid blocking the main thread.
			Core.Instance.LoggerInstance.Warning(this.CurrentProvider?.Name + " took too long to finish ticking.");
		}

		this.tickCancellation = null;
		this.thread = null;
	}
	
	private void Tick(TrackingProvider provider, CancellationToken cancellation)
	{
		while (!cancellation.IsCancellationRequested)
		{
			if (provider.IsLoaded)
			{
				try
				{
					provider.Tick();
				}
				catch (Exception exception)
				{
					// Avoid spamming the console with exceptions.
					var tick = Environment.TickCount64;
					
					// For example, an error at tick 1000 sets tickErrorAt to 6000, so further
					// errors from either thread before 6000 ms are not logged.
					if (tick >= this.tickErrorAt)
					{
						this.tickErrorAt = tick + TickErrorInterval;
						Core.Instance.LoggerInstance.Error($"{provider.Name} failed to tick: {exception}");
					}
				}
			}

			// Waiting on the token's handle lets cancellation wake the loop at once instead of
			// after the full interval.
			cancellation.WaitHandle.WaitOne(TickInterval);
		}
	}

	internal void Update()
	{
		if (this.CurrentProvider?.IsLoaded == true)
		{
			try
			{
				this.CurrentProvider.MainThreadTick();
			}
			catch (Exception exception)
			{
				// Avoid spamming the console with exceptions.
				var tick = Environment.TickCount64;
				
				if (tick < this.tickErrorAt)
					return;

				this.tickErrorAt = tick + TickErrorInterval;
				Core.Instance.LoggerInstance.Error($"{this.CurrentProvider.Name} failed to tick: {exception}");
			}
		}
	}
}
