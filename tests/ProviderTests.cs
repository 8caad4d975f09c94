/*
 * Drives each tracking provider by sending OSC floats to its port on localhost, then checks what
 * lands in the shared Tracking data. Babble starts by itself on port 8888; Steam Link is picked
 * from the Switch Tracking Provider menu and listens on 9015. The last test switches providers,
 * then restarts in the same folder to check that the choice was kept.
 */
using System.Net;
using System.Net.Sockets;
using BoneLib.BoneMenu;
using EyeTracking.OSC;
using UnityEngine;
using Xunit;

namespace EyeTracking.Tests;

public class ProviderTests
{
    [Fact]
    public void Babble_writes_each_address_into_the_tracking_data_as_it_maps_it()
    {
        using var session = new ModSession();
        using var sender = new OSCSender("127.0.0.1", 8888);

        // Some addresses fan out: LeftEyeLower sets two brow values, mouthFunnel sets all four
        // funnel values, and mouthRollUpper sets only the two upper suck values.
        sender.Send("/RightEyeX", 0.3f);
        sender.Send("/LeftEyeLid", 0.4f);
        sender.Send("/LeftEyeLower", 0.6f);
        sender.Send("/mouthFunnel", 0.5f);
        sender.Send("/mouthRollUpper", 0.7f);
        sender.Send("/mouthSmileLeft", 0.9f);
        sender.Send("/jawOpen", 0.8f);

        var eye = Tracking.EyeData;
        var face = Tracking.FaceData;
        // jawOpen is sent last, so once it shows up the earlier six are taken as applied.
        ModSession.WaitFor(() => face.JawOpen == 0.8f);
        Assert.Equal(0.3f, eye.Right.GazeX);
        Assert.Equal(0.4f, eye.Left.Openness);
        Assert.Equal((0.6f, 0.6f), (face.BrowLowererLeft, face.BrowPinchLeft));
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.5f }, new[] { face.LipFunnelUpperLeft, face.LipFunnelUpperRight, face.LipFunnelLowerLeft, face.LipFunnelLowerRight });
        Assert.Equal((0.7f, 0.7f, 0f), (face.LipSuckUpperLeft, face.LipSuckUpperRight, face.LipSuckLowerLeft));
        Assert.Equal(0.9f, face.MouthCornerPullLeft);
    }

    [Fact]
    public void Steam_Link_negates_Y_and_inverts_the_lid_and_never_touches_the_face()
    {
        using var session = new ModSession();
        ModSession.Element<FunctionElement>(ModSession.Page("Eye Tracking", "Tracking Provider", "Switch Tracking Provider"), "Steam Link").Press();
        using var sender = new OSCSender("127.0.0.1", 9015);

        sender.Send("/avatar/parameters/LeftEyeX", 0.2f);
        sender.Send("/avatar/parameters/RightEyeY", 0.3f);
        sender.Send("/avatar/parameters/jawOpen", 0.8f);
        // The lid is sent last and waited for: a lid of 0.25 reads as openness 0.75, and RightEyeY
        // 0.3 becomes -0.3.
        sender.Send("/avatar/parameters/RightEyeLid", 0.25f);

        ModSession.WaitFor(() => Tracking.EyeData.Right.Openness == 0.75f);
        Assert.Equal(0.2f, Tracking.EyeData.Left.GazeX);
        Assert.Equal(-0.3f, Tracking.EyeData.Right.GazeY);
        // jawOpen is ignored, and face tracking reports off for this provider.
        Assert.Equal(0f, Tracking.FaceData.JawOpen);
        Assert.False(Tracking.FaceEnabled);
    }

    [Fact]
    public void Switching_in_the_menu_stops_the_old_provider_starts_the_new_one_and_is_saved()
    {
        string folder;
        using (var session = new ModSession())
        {
            folder = session.Folder;
            var list = ModSession.Page("Eye Tracking", "Tracking Provider", "Switch Tracking Provider");
            Tracking.EyeData.Right.GazeX = 0.5f;

            ModSession.Element<FunctionElement>(list, "Steam Link").Press();

            // Babble's socket is closed, so its port can be bound again, and the data is reset.
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                socket.Bind(new IPEndPoint(IPAddress.Any, 8888));
            // The switch also clears the tracking data, so the gaze set before it reads 0.
            Assert.Equal(0f, Tracking.EyeData.Right.GazeX);
            // Green marks the current provider in the list, white the others.
            Assert.Equal(Color.green, ModSession.Element<FunctionElement>(list, "Steam Link").ElementColor);
            Assert.Equal(Color.white, ModSession.Element<FunctionElement>(list, "Babble").ElementColor);
            var info = ModSession.Page("Eye Tracking", "Tracking Provider");
            // The info page is opened before its labels are read; they then name the current
            // provider and its face support.
            Menu.OpenPage(info);
            Assert.Equal("Current: Steam Link", ModSession.Element<FunctionElement>(info, "Current").ElementName);
            Assert.Equal("Supports Face: False", ModSession.Element<FunctionElement>(info, "Supports Face").ElementName);

            // Pressing the current provider leaves it running.
            ModSession.Element<FunctionElement>(list, "Steam Link").Press();
            Assert.True(session.Core.TrackingProviderManager.CurrentProvider.IsLoaded);
            Assert.DoesNotContain("Stopped Steam Link", session.Log);
        }

        // Reusing the folder makes the new session start the saved Steam Link instead of Babble.
        using (var restarted = new ModSession(folder))
            Assert.Contains("Started Steam Link", restarted.Log);
    }
}
