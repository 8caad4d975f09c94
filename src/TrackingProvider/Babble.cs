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
		this.receiver.Bind($"{ParameterPrefix}RightEyeX", value => eye.Right.GazeX = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}RightEyeY", value => eye.Right.GazeY = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}RightEyeLid", value => eye.Right.Openness = value.GetFloat(0));
		
		this.receiver.Bind($"{ParameterPrefix}LeftEyeX", value => eye.Left.GazeX = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}LeftEyeY", value => eye.Left.GazeY = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}LeftEyeLid", value => eye.Left.Openness = value.GetFloat(0));
	}

	private void BindFaceAddresses()
	{
		var face = Tracking.FaceData;
		
		this.receiver.Bind($"{ParameterPrefix}LeftEyeWiden", value => face.EyeWideLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}RightEyeWiden", value => face.EyeWideRight = value.GetFloat(0));
		
		// One address drives two fields: the same value goes to both brow lowerer and brow pinch
		// on that side.
		this.receiver.Bind($"{ParameterPrefix}LeftEyeLower", value =>
		{
			face.BrowLowererLeft = value.GetFloat(0);
			face.BrowPinchLeft = value.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}RightEyeLower", value =>
		{
			face.BrowLowererRight = value.GetFloat(0);
			face.BrowPinchRight = value.GetFloat(0);
		});
		
		// Each address from here to tongueTwistRight feeds the one field whose name matches it
		// apart from the case of the first letter.
		this.receiver.Bind($"{ParameterPrefix}cheekPuffLeft", value => face.CheekPuffLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}cheekPuffRight", value => face.CheekPuffRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}cheekSuckLeft", value => face.CheekSuckLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}cheekSuckRight", value => face.CheekSuckRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawOpen", value => face.JawOpen = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawForward", value => face.JawForward = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawLeft", value => face.JawLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}jawRight", value => face.JawRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}noseSneerLeft", value => face.NoseSneerLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}noseSneerRight", value => face.NoseSneerRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthFrownLeft", value => face.MouthFrownLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthFrownRight", value => face.MouthFrownRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthDimpleLeft", value => face.MouthDimpleLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthDimpleRight", value => face.MouthDimpleRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthUpperUpLeft", value => face.MouthUpperUpLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthUpperUpRight", value => face.MouthUpperUpRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthLowerDownLeft", value => face.MouthLowerDownLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthLowerDownRight", value => face.MouthLowerDownRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthPressLeft", value => face.MouthPressLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthPressRight", value => face.MouthPressRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthStretchLeft", value => face.MouthStretchLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthStretchRight", value => face.MouthStretchRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueOut", value => face.TongueOut = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueUp", value => face.TongueUp = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueDown", value => face.TongueDown = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueLeft", value => face.TongueLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueRight", value => face.TongueRight = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueRoll", value => face.TongueRoll = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueBendDown", value => face.TongueBendDown = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueCurlUp", value => face.TongueCurlUp = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueSquish", value => face.TongueSquish = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueFlat", value => face.TongueFlat = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueTwistLeft", value => face.TongueTwistLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}tongueTwistRight", value => face.TongueTwistRight = value.GetFloat(0));
		
		// mouthFunnel is written to all four lip funnel quadrants, and mouthPucker below is
		// handled the same way, so upper and lower lips always get equal values.
		this.receiver.Bind($"{ParameterPrefix}mouthFunnel", value =>
		{
			face.LipFunnelUpperLeft = value.GetFloat(0);
			face.LipFunnelUpperRight = value.GetFloat(0);
			face.LipFunnelLowerLeft = value.GetFloat(0);
			face.LipFunnelLowerRight = value.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}mouthPucker", value =>
		{
			face.LipPuckerUpperLeft = value.GetFloat(0);
			face.LipPuckerUpperRight = value.GetFloat(0);
			face.LipPuckerLowerLeft = value.GetFloat(0);
			face.LipPuckerLowerRight = value.GetFloat(0);
		});
		// A left or right mouth shift sets both the upper and lower fields on that side to one
		// value.
		this.receiver.Bind($"{ParameterPrefix}mouthLeft", value =>
		{
			face.MouthUpperLeft = value.GetFloat(0);
			face.MouthLowerLeft = value.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}mouthRight", value =>
		{
			face.MouthUpperRight = value.GetFloat(0);
			face.MouthLowerRight = value.GetFloat(0);
		});
		// Lip roll addresses map to the LipSuck fields and cover both sides of that lip.
		this.receiver.Bind($"{ParameterPrefix}mouthRollUpper", value =>
		{
			face.LipSuckUpperLeft = value.GetFloat(0);
			face.LipSuckUpperRight = value.GetFloat(0);
		});
		this.receiver.Bind($"{ParameterPrefix}mouthRollLower", value =>
		{
			face.LipSuckLowerLeft = value.GetFloat(0);
			face.LipSuckLowerRight = value.GetFloat(0);
		});
		// The remaining addresses go to fields with different names: shrug to MouthRaiser, close
		// to MouthClosed and smile to MouthCornerPull.
		this.receiver.Bind($"{ParameterPrefix}mouthShrugUpper", value => face.MouthRaiserUpper = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthShrugLower", value => face.MouthRaiserLower = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthClose", value => face.MouthClosed = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthSmileLeft", value => face.MouthCornerPullLeft = value.GetFloat(0));
		this.receiver.Bind($"{ParameterPrefix}mouthSmileRight", value => face.MouthCornerPullRight = value.GetFloat(0));
	}
}
