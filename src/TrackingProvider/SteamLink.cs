/*
 * Listens for eye-only OSC messages on port 9015 under the "/avatar/parameters/" prefix and writes
 * gaze and openness into Tracking.EyeData. It uses the same start and stop lifecycle as Babble and
 * never touches face data.
 */
using System.Net;
using EyeTracking.OSC;

namespace EyeTracking.TrackingProvider;

public class SteamLink : TrackingProvider
{
	public override string Name => "Steam Link";
	public override bool SupportsEye => true;
	public override bool SupportsFace => false;

	private bool isLoaded;
	public override bool IsLoaded => this.isLoaded;
	
	// https://partner.steamgames.com/doc/steamvr/eyetracking#oscpaths
	private const string ParameterPrefix = "/avatar/parameters/";
	private const int Port = 9015;

	private OSCReceiver receiver;

	public override void OnStart()
	{
		this.receiver = new OSCReceiver(Port, IPAddress.Any);
		this.BindAddresses();
		this.receiver.Start();
		
		this.isLoaded = true;
	}

	public override void OnStop()
	{
		this.isLoaded = false;
		this.receiver?.Dispose();
		this.receiver = null;
	}

	private void BindAddresses()
	{
		this.BindEyeAddresses();
	}

	private void BindEyeAddresses()
	{
		var eye = Tracking.EyeData;
		
		this.receiver.Bind($"{ParameterPrefix}RightEyeX", message => eye.Right.GazeX = message.GetFloat(0));
		// Unlike Babble, values are converted: Y is negated and the lid value is inverted. For
		// example, RightEyeY 0.3 gives GazeY -0.3, and RightEyeLid 0.25 gives Openness 0.75.
		this.receiver.Bind($"{ParameterPrefix}RightEyeY", message => eye.Right.GazeY = -message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}RightEyeLid", message => eye.Right.Openness = 1f - message.GetFloat(0));
		
		this.receiver.Bind($"{ParameterPrefix}LeftEyeX", message => eye.Left.GazeX = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}LeftEyeY", message => eye.Left.GazeY = -message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}LeftEyeLid", message => eye.Left.Openness = 1f - message.GetFloat(0));
	}
}
