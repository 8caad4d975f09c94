/*
 * Exercises the OSC layer apart from the mod: sender to receiver over loopback UDP, bundles,
 * polling, dispatch for bound, unbound and throwing callbacks, argument conversion and rejection
 * of malformed datagrams. The helpers build datagrams by hand in the OSC layout, so parsing is
 * checked against bytes the sender did not write. Strings end in a NUL and are zero-padded to the
 * size OSCMessage.Pad4 gives, the tag string starts with a comma, arguments are big-endian, and
 * each bundle element carries a length prefix.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EyeTracking.OSC;
using Xunit;

namespace EyeTracking.Tests;

public class OSCTests
{
    /// <summary>
    /// The zeroed array supplies the NUL and the padding; text plus NUL sets the size, so "#bundle"
    /// takes 8 bytes.
    /// </summary>
    private static byte[] Padded(string text)
    {
        var bytes = new byte[OSCMessage.Pad4(text.Length + 1)];
        Encoding.ASCII.GetBytes(text).CopyTo(bytes, 0);
        return bytes;
    }

    /// <summary>
    /// A null tags leaves the tag string out entirely, giving a message with an address only.
    /// </summary>
    private static byte[] Message(string address, string tags, params byte[][] arguments)
        => Padded(address).Concat(tags == null ? Array.Empty<byte>() : Padded("," + tags)).Concat(arguments.SelectMany(argument => argument)).ToArray();

    private static byte[] Int(int value)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(bytes, value);
        return bytes;
    }

    /// <summary>
    /// After "#bundle" come 8 zero bytes for the time tag, then each element behind its big-endian
    /// length.
    /// </summary>
    private static byte[] Bundle(params byte[][] elements)
        => Padded("#bundle").Concat(new byte[8]).Concat(elements.SelectMany(element => Int(element.Length).Concat(element))).ToArray();

    private static OSCMessage Parse(byte[] bytes)
    {
        Assert.True(OSCMessage.TryParse(bytes, 0, bytes.Length, out var message));
        return message;
    }

    [Fact]
    public void What_the_sender_builds_the_receiver_parses_and_dispatches_to_its_address()
    {
        // Port 0 lets the system pick a free port, which receiver.Port then gives to the sender.
        using var receiver = new OSCReceiver(0);
        using var sender = new OSCSender(new IPEndPoint(IPAddress.Loopback, receiver.Port));
        var received = new List<string>();
        receiver.Bind("/all", message =>
        {
            received.Add($"{Encoding.ASCII.GetString(message.TypeTags)} {message.GetInt(0)} {message.GetFloat(1)} {message.GetDouble(2)} {message.GetLong(3)} "
                + $"{message.GetBool(4)} {message.GetBool(5)} {Encoding.ASCII.GetString(message.GetString(6))} {Convert.ToHexString(message.GetBlob(7))}");
        });
        receiver.Bind("/empty", message => received.Add("empty " + message.ArgumentCount));
        receiver.Bind("/floats", message => received.Add($"floats {message.GetFloat(0)} {message.GetFloat(1)}"));
        receiver.Start();

        // The bools become T and F tags with no data bytes, hence "ifdhTFsb". The single '?' in
        // "h?llo" shows é goes out as one byte, and 1L << 40 is 1099511627776.
        sender.Begin("/all").AddInt(-7).AddFloat(1.5f).AddDouble(2.25).AddLong(1L << 40).AddBool(true).AddBool(false)
            .AddString("héllo").AddBlob(new byte[] { 1, 2, 3, 4, 5 }).Send();
        sender.Send("/empty");
        sender.Send("/floats", new[] { 0.25f, 0.5f });

        // After Start, callbacks run on the receiver's own thread, so the test waits for all
        // three.
        ModSession.WaitFor(() => received.Count == 3);
        Assert.Equal(new[] { "ifdhTFsb -7 1.5 2.25 1099511627776 True False h?llo 0102030405", "empty 0", "floats 0.25 0.5" }, received);
    }

    [Fact]
    public void Bundles_are_unwrapped_to_the_depth_cap_and_Poll_dispatches_without_the_thread()
    {
        using var receiver = new OSCReceiver(0);
        using var client = new UdpClient();
        var values = new List<int>();
        receiver.Bind("/v", message => values.Add(message.GetInt()));
        var inner = Bundle(Message("/v", "i", Int(2)), Message("/v", "i", Int(3)));
        var tooDeep = Message("/v", "i", Int(9));
        // Nine bundles around one message put its 9 past the depth cap, so it is dropped. The
        // first datagram's two levels are unwrapped into 1, 2, 3.
        for (var depth = 0; depth < 9; depth++)
            tooDeep = Bundle(tooDeep);
        var endPoint = new IPEndPoint(IPAddress.Loopback, receiver.Port);

        client.Send(Bundle(Message("/v", "i", Int(1)), inner), endPoint);
        client.Send(tooDeep, endPoint);
        // Start is never called, so Poll runs the callbacks on the test thread. The sleep lets
        // both datagrams arrive, and Poll reports 2.
        Thread.Sleep(100);

        Assert.Equal(2, receiver.Poll());
        Assert.Equal(new[] { 1, 2, 3 }, values);
    }

    [Fact]
    public void Unbound_addresses_go_to_OnUnhandled_throwing_callbacks_to_OnError_and_Unbind_removes_callbacks()
    {
        using var receiver = new OSCReceiver(0);
        using var client = new UdpClient();
        var seen = new List<string>();
        Action<OSCMessage> first = _ => seen.Add("first");
        Action<OSCMessage> second = _ => seen.Add("second");
        receiver.Bind("/a", first);
        receiver.Bind("/a", second);
        receiver.Bind("/throws", _ => throw new InvalidOperationException("boom"));
        receiver.OnUnhandled = message => seen.Add("unhandled " + Encoding.ASCII.GetString(message.Address));
        receiver.OnError = exception => seen.Add("error " + exception.Message);
        var endPoint = new IPEndPoint(IPAddress.Loopback, receiver.Port);
        // Each send is polled before the next one, so seen records the results in send order.
        void Send(byte[] datagram)
        {
            client.Send(datagram, endPoint);
            Thread.Sleep(50);
            receiver.Poll();
        }

        Send(Message("/a", null));
        Send(Message("/b", null));
        Send(Message("/throws", null));
        // Three bytes is not a multiple of 4, so this datagram is rejected and adds nothing to
        // seen.
        Send(new byte[] { (byte)'/', (byte)'a', 0 });
        // Unbinding one callback leaves second on /a; unbinding the address alone removes the
        // rest, so /a then goes to OnUnhandled.
        receiver.Unbind("/a", first);
        Send(Message("/a", null));
        receiver.Unbind("/a");
        Send(Message("/a", null));

        Assert.Equal(new[] { "first", "second", "unhandled /b", "error boom", "second", "unhandled /a" }, seen);
    }

    [Fact]
    public void Arguments_convert_between_numeric_tags_and_mismatches_read_as_defaults()
    {
        var longValue = new byte[8];
        BinaryPrimitives.WriteInt64BigEndian(longValue, 4294967297L);
        var floatValue = new byte[4];
        BinaryPrimitives.WriteSingleBigEndian(floatValue, -2.9f);
        // 16777217 (2^24 + 1) has no exact float and reads as 16777216, and -2.9f truncates to -2.
        // 4294967297 (2^32 + 1) keeps only its low 32 bits, 1, as an int but reads whole as a
        // long.
        var message = Parse(Message("/x", "ifhTFs", Int(16777217), floatValue, longValue, Padded("s")));

        Assert.Equal(16777216f, message.GetFloat(0));
        Assert.Equal(-2, message.GetInt(1));
        Assert.Equal(1, message.GetInt(2));
        Assert.Equal(4294967297L, message.GetLong(2));
        // T reads as 1 and true, F as 0 and false.
        Assert.Equal((1f, 1, true), (message.GetFloat(3), message.GetInt(3), message.GetBool(3)));
        Assert.Equal((0f, false), (message.GetFloat(4), message.GetBool(4)));
        // A nonzero float reads as true. A string tag or an index past the six arguments fails the
        // Try reads, and a negative index gives tag '\0'.
        Assert.True(message.GetBool(1));
        Assert.False(message.TryGetFloat(5, out _));
        Assert.False(message.TryGetInt(6, out _));
        Assert.Equal('\0', message.GetTypeTag(-1));
        // The address must match in full; "/x" does not match "/xy" as a prefix.
        Assert.True(message.AddressEquals("/x"));
        Assert.False(message.AddressEquals("/xy"));
        Assert.Equal(0, Parse(Message("/only", null)).ArgumentCount);
    }

    [Theory]
    [InlineData(new byte[] { (byte)'/', (byte)'a', 0 })]                                   // not a multiple of 4
    [InlineData(new byte[] { (byte)'a', (byte)'b', (byte)'c', 0 })]                         // no leading '/'
    [InlineData(new byte[] { (byte)'/', (byte)'a', (byte)'b', (byte)'c' })]                 // address without NUL
    [InlineData(new byte[] { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'i', (byte)'i', (byte)'i' })] // tags without NUL
    [InlineData(new byte[] { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'i', 0, 0 })]     // int past the end
    [InlineData(new byte[] { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'x', 0, 0 })]     // unknown tag
    [InlineData(new byte[] { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'s', 0, 0, (byte)'a', (byte)'b', (byte)'c', (byte)'d' })] // string without NUL
    [InlineData(new byte[] { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'b', 0, 0, 0, 0, 0, 9, 1, 2, 3, 4 })] // blob longer than the datagram
    [InlineData(new byte[] { (byte)'/', (byte)'a', 0, 0, (byte)',', (byte)'b', 0, 0, 255, 255, 255, 255 })]     // negative blob length
    public void Malformed_datagrams_are_rejected(byte[] datagram)
    {
        // Each case must return false; throwing would also fail the test.
        Assert.False(OSCMessage.TryParse(datagram, 0, datagram.Length, out _));
    }
}
