/*
 * Receives face and eye values as OSC messages on port 8888 from any interface and writes them
 * into the shared Tracking.EyeData and Tracking.FaceData objects. OnStart builds the receiver,
 * registers one handler per address, starts it and only then reports loaded, while OnStop tears it
 * down. Each handler stores the message's first float as is, with no scaling or clamping, so
 * downstream ranges are whatever arrives. Some addresses feed several fields with the same value.
 */
using System.Net;
using EyeTracking.OSC;

namespace EyeTracking.TrackingProvider;

public class Babble : TrackingProvider
{
	public override string Name => "Babble";
	public override bool SupportsEye => true;
	public override bool SupportsFace => true;
	
	/// <summary>
	/// Backs IsLoaded and is set only after OnStart finishes, so a throw anywhere in OnStart leaves
	/// it false and the base Start then calls Stop to release the receiver.
	/// </summary>
	private bool isLoaded;
	public override bool IsLoaded => this.isLoaded;
	
	/// <summary>
	/// Prepended to every bound address, so the right eye gaze X is bound as "/RightEyeX".
	/// </summary>
	private const string ParameterPrefix = "/";
	private const int Port = 8888;
	
	/// <summary>
	/// Created in OnStart and set back to null in OnStop, so it is null whenever the provider is
	/// stopped.
	/// </summary>
	private OSCReceiver receiver;

	public override void OnStart()
	{
		this.receiver = new OSCReceiver(Port, IPAddress.Any);
		// Handlers are registered before Start, so they are already in place when the receiver
		// begins listening.
		this.BindAddresses();
		this.receiver.Start();
		
		this.isLoaded = true;
	}

	public override void OnStop()
	{
		// Cleared first so the manager's IsLoaded checks stop calling into this provider before
		// the receiver is disposed.
		this.isLoaded = false;
		// Null-conditional because Stop can run after an OnStart that threw before the receiver
		// existed, or can run twice.
		this.receiver?.Dispose();
		this.receiver = null;
	}

	private void BindAddresses()
	{
		this.BindEyeAddresses();
		this.BindFaceAddresses();
	}

	private void BindEyeAddresses()
	{
		// Captured once; every handler below writes into this same object rather than reading
		// Tracking.EyeData on each message.
		var eye = Tracking.EyeData;
		
		// GetFloat(0) reads the message's first argument, and gaze and lid values pass through
		// unchanged: 0.8 on RightEyeLid sets Right.Openness to 0.8.
		this.receiver.Bind($"{ParameterPrefix}RightEyeX", message => eye.Right.GazeX = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}RightEyeY", message => eye.Right.GazeY = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}RightEyeLid", message => eye.Right.Openness = message.GetFloat(0));
		
		this.receiver.Bind($"{ParameterPrefix}LeftEyeX", message => eye.Left.GazeX = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}LeftEyeY", message => eye.Left.GazeY = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}LeftEyeLid", message => eye.Left.Openness = message.GetFloat(0));
	}

	private void BindFaceAddresses()
	{
		var face = Tracking.FaceData;
		
		this.receiver.Bind($"{ParameterPrefix}LeftEyeWiden", message => face.EyeWideLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}RightEyeWiden", message => face.EyeWideRight = message.GetFloat(0));
		
		// One address drives two fields: the same value goes to both brow lowerer and brow pinch
		// on that side.
		this.receiver.Bind($"{ParameterPrefix}LeftEyeLower", message =>
		{
			face.BrowLowererLeft = message.GetFloat(0);
			face.BrowPinchLeft = message.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}RightEyeLower", message =>
		{
			face.BrowLowererRight = message.GetFloat(0);
			face.BrowPinchRight = message.GetFloat(0);
		});
		
		// Each address from here to tongueTwistRight feeds the one field whose name matches it
		// apart from the case of the first letter.
		this.receiver.Bind($"{ParameterPrefix}cheekPuffLeft", message => face.CheekPuffLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}cheekPuffRight", message => face.CheekPuffRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}cheekSuckLeft", message => face.CheekSuckLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}cheekSuckRight", message => face.CheekSuckRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawOpen", message => face.JawOpen = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawForward", message => face.JawForward = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawLeft", message => face.JawLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawRight", message => face.JawRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}noseSneerLeft", message => face.NoseSneerLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}noseSneerRight", message => face.NoseSneerRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthFrownLeft", message => face.MouthFrownLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthFrownRight", message => face.MouthFrownRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthDimpleLeft", message => face.MouthDimpleLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthDimpleRight", message => face.MouthDimpleRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthUpperUpLeft", message => face.MouthUpperUpLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthUpperUpRight", message => face.MouthUpperUpRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthLowerDownLeft", message => face.MouthLowerDownLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthLowerDownRight", message => face.MouthLowerDownRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthPressLeft", message => face.MouthPressLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthPressRight", message => face.MouthPressRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthStretchLeft", message => face.MouthStretchLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthStretchRight", message => face.MouthStretchRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueOut", message => face.TongueOut = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueUp", message => face.TongueUp = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueDown", message => face.TongueDown = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueLeft", message => face.TongueLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueRight", message => face.TongueRight = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueRoll", message => face.TongueRoll = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueBendDown", message => face.TongueBendDown = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueCurlUp", message => face.TongueCurlUp = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueSquish", message => face.TongueSquish = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueFlat", message => face.TongueFlat = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueTwistLeft", message => face.TongueTwistLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueTwistRight", message => face.TongueTwistRight = message.GetFloat(0));
		
		// mouthFunnel is written to all four lip funnel quadrants, and mouthPucker below is
		// handled the same way, so upper and lower lips always get equal values.
		this.receiver.Bind($"{ParameterPrefix}mouthFunnel", message =>
		{
			face.LipFunnelUpperLeft = message.GetFloat(0);
			face.LipFunnelUpperRight = message.GetFloat(0);
			face.LipFunnelLowerLeft = message.GetFloat(0);
			face.LipFunnelLowerRight = message.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}mouthPucker", message =>
		{
			face.LipPuckerUpperLeft = message.GetFloat(0);
			face.LipPuckerUpperRight = message.GetFloat(0);
			face.LipPuckerLowerLeft = message.GetFloat(0);
			face.LipPuckerLowerRight = message.GetFloat(0);
		});
		// A left or right mouth shift sets both the upper and lower fields on that side to one
		// value.
		this.receiver.Bind($"{ParameterPrefix}mouthLeft", message =>
		{
			face.MouthUpperLeft = message.GetFloat(0);
			face.MouthLowerLeft = message.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}mouthRight", message =>
		{
			face.MouthUpperRight = message.GetFloat(0);
			face.MouthLowerRight = message.GetFloat(0);
		});
		// Lip roll addresses map to the LipSuck fields and cover both sides of that lip.
		this.receiver.Bind($"{ParameterPrefix}mouthRollUpper", message =>
		{
			face.LipSuckUpperLeft = message.GetFloat(0);
			face.LipSuckUpperRight = message.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}mouthRollLower", message =>
		{
			face.LipSuckLowerLeft = message.GetFloat(0);
			face.LipSuckLowerRight = message.GetFloat(0);
		});
		// The remaining addresses go to fields with different names: shrug to MouthRaiser, close
		// to MouthClosed and smile to MouthCornerPull.
		this.receiver.Bind($"{ParameterPrefix}mouthShrugUpper", message => face.MouthRaiserUpper = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthShrugLower", message => face.MouthRaiserLower = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthClose", message => face.MouthClosed = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthSmileLeft", message => face.MouthCornerPullLeft = message.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthSmileRight", message => face.MouthCornerPullRight = message.GetFloat(0));
	}
}
