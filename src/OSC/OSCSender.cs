/*
 * Builds OSC 1.0 messages in preallocated arrays and sends each as one datagram over a UDP socket
 * connected to a fixed target. Begin writes the padded address into _packet and resets the
 * counters. Each Add call then appends a tag to _tags and its encoded value to _args through
 * Reserve. Send lays out the comma-led tag string after the address, copies the argument bytes
 * behind it and sends the packet. The tags are known only at the end, so the arguments wait in
 * _args until Send.
 */
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace EyeTracking.OSC;

/// <summary>
/// Sends OSC 1.0 messages from a reusable packet buffer. Build one message at
/// a time with <see cref="Begin"/> and the Add methods, then <see cref="Send"/>.
/// Single message sends are one call:
/// <code>
/// sender.Send("/avatar/change", key); // key is a string
/// </code>
///
/// The sender holds one non-thread-safe builder, so use one instance per thread
/// or synchronize externally.
/// </summary>
public sealed class OSCSender : IDisposable
{
    private const int MaxArguments = 64;
    private readonly Socket _socket;
    private readonly byte[] _packet;
    /// <summary>
    /// One tag byte per argument, which caps a message at MaxArguments arguments.
    /// </summary>
    private readonly byte[] _tags = new byte[MaxArguments];
    /// <summary>
    /// Same size as the packet, so Reserve's check alone doesn't prove the assembled message fits;
    /// Send checks the total.
    /// </summary>
    private readonly byte[] _args;
    private int _addressLength;
    private int _argsLength;
    private int _tagCount;
    /// <summary>
    /// Set by Begin and cleared by Send, so every message needs its own Begin.
    /// </summary>
    private bool _building;

    /// <summary>The fixed destination passed at construction.</summary>
    public IPEndPoint Target { get; }

    /// <summary>Creates a sender to a fixed target given as an IP address string.</summary>
    public OSCSender(string host, int port, int maxPacketSize = 4096)
        : this(new IPEndPoint(IPAddress.Parse(host), port), maxPacketSize)
    {
    }

    /// <summary>Creates a sender to a fixed target. maxPacketSize sizes the reusable buffer.</summary>
    public OSCSender(IPEndPoint target, int maxPacketSize = 4096)
    {
        Target = target;
        _packet = new byte[maxPacketSize];
        _args = new byte[maxPacketSize];
        // The socket follows the target's address family, so an IPv6 target gets an IPv6 socket.
        _socket = new Socket(target.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
        OSCSocketUtil.DisableConnectionReset(_socket);
        // Connected socket so each send skips the endpoint address serialization.
        _socket.Connect(target);
    }

    /// <summary>Starts a message, address must start with '/'. Returns the sender for Add chaining. Not thread-safe.</summary>
    public OSCSender Begin(string address)
    {
        if (string.IsNullOrEmpty(address) || address[0] != '/')
        {
            throw new ArgumentException("OSC addresses must start with '/'.", nameof(address));
        }

        // _addressLength is the padded end of the address, where Send places the comma.
        _addressLength = WriteString(_packet, 0, address);
        _argsLength = 0;
        _tagCount = 0;
        _building = true;
        return this;
    }

    /// <summary>Adds a float32 argument.</summary>
    public OSCSender AddFloat(float value)
    {
        BinaryPrimitives.WriteSingleBigEndian(Reserve('f', 4), value);
        return this;
    }

    /// <summary>Adds an int32 argument.</summary>
    public OSCSender AddInt(int value)
    {
        BinaryPrimitives.WriteInt32BigEndian(Reserve('i', 4), value);
        return this;
    }

    /// <summary>Adds an int64 argument.</summary>
    public OSCSender AddLong(long value)
    {
        BinaryPrimitives.WriteInt64BigEndian(Reserve('h', 8), value);
        return this;
    }

    /// <summary>Adds a float64 argument.</summary>
    public OSCSender AddDouble(double value)
    {
        BinaryPrimitives.WriteDoubleBigEndian(Reserve('d', 8), value);
        return this;
    }

    /// <summary>Adds a T or F argument.</summary>
    public OSCSender AddBool(bool value)
    {
        // T and F carry no data bytes, only the tag.
        Reserve(value ? 'T' : 'F', 0);
        return this;
    }

    /// <summary>Adds an s argument, characters outside ASCII are written as '?'.</summary>
    public OSCSender AddString(string value)
    {
        // The tag is reserved with 0 bytes because WriteString checks its own bounds and returns
        // the new _argsLength.
        Reserve('s', 0);
        _argsLength = WriteString(_args, _argsLength, value);
        return this;
    }

    /// <summary>Adds a b argument, copied into the packet.</summary>
    public OSCSender AddBlob(ReadOnlySpan<byte> value)
    {
        // 4 bytes of length plus the padded data, e.g. a 5-byte blob reserves 4 + 8 = 12 bytes.
        Span<byte> span = Reserve('b', 4 + OSCMessage.Pad4(value.Length));
        BinaryPrimitives.WriteInt32BigEndian(span, value.Length);
        value.CopyTo(span.Slice(4));
        span.Slice(4 + value.Length).Clear(); // zero the padding
        return this;
    }

    /// <summary>Sends the built message. Returns false on a socket error.</summary>
    public bool Send()
    {
        if (!_building)
        {
            throw new InvalidOperationException("Call Begin before Send.");
        }

        // Cleared before the size check, so a throw here still ends the message.
        _building = false;
        int pos = _addressLength;

        // Tag string, comma, the tags, NUL, padded to 4 bytes.
        int tagPaddedLength = OSCMessage.Pad4(_tagCount + 2);
        // E.g. 2 tags need ',', the 2 tags and a NUL, Pad4(4) = 4 bytes, while 3 tags need Pad4(5)
        // = 8; with no tags, ',' and NUL pad to 4.
        if (pos + tagPaddedLength + _argsLength > _packet.Length)
        {
            throw new InvalidOperationException("OSC message exceeds max packet size.");
        }

        _packet[pos] = (byte)',';
        _tags.AsSpan(0, _tagCount).CopyTo(_packet.AsSpan(pos + 1));
        // Zeros everything from the NUL through the padding, since _packet still holds bytes from
        // earlier messages.
        _packet.AsSpan(pos + 1 + _tagCount, tagPaddedLength - 1 - _tagCount).Clear();
        pos += tagPaddedLength;

        _args.AsSpan(0, _argsLength).CopyTo(_packet.AsSpan(pos));
        pos += _argsLength;

        try
        {
            // A short send counts as a failure, the same as a socket error.
            return _socket.Send(_packet.AsSpan(0, pos), SocketFlags.None) == pos;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    // No-argument send for heartbeats and trigger messages.
    /// <summary>Sends an address with no arguments, for pings and trigger messages.</summary>
    public bool Send(string address) => Begin(address).Send();

    // One argument sends, the common case for updates to one parameter.
    /// <summary>Sends an address with a single float argument.</summary>
    public bool Send(string address, float value) => Begin(address).AddFloat(value).Send();

    /// <summary>Sends an address with a single int argument, e.g. an avatar key or enum index.</summary>
    public bool Send(string address, int value) => Begin(address).AddInt(value).Send();

    /// <summary>Sends an address with a single bool argument.</summary>
    public bool Send(string address, bool value) => Begin(address).AddBool(value).Send();

    /// <summary>Sends an address with a single string argument, e.g. an avatar name.</summary>
    public bool Send(string address, string value) => Begin(address).AddString(value).Send();

    /// <summary>Sends an address with every float from a span as one message.</summary>
    public bool Send(string address, ReadOnlySpan<float> values)
    {
        Begin(address);
        foreach (float value in values)
        {
            AddFloat(value);
        }

        // More than MaxArguments values throws from Reserve before anything is sent.
        return Send();
    }

    // Space for one argument's value at the end of the arg buffer.
    private Span<byte> Reserve(char tag, int size)
    {
        if (!_building)
        {
            throw new InvalidOperationException("Call Begin before adding arguments.");
        }

        if (_tagCount >= MaxArguments)
        {
            throw new InvalidOperationException("Too many OSC arguments.");
        }
        // Total size is checked again at send time, but catching overflows
        // early means the caller finds out while still building the message.
        if (_argsLength + size > _args.Length)
        {
            throw new InvalidOperationException("OSC message exceeds max packet size.");
        }

        // The tag is recorded only after both checks pass, so a throwing call leaves the message
        // unchanged.
        _tags[_tagCount++] = (byte)tag;
        Span<byte> span = _args.AsSpan(_argsLength, size);
        _argsLength += size;
        return span;
    }

    // ASCII only, one byte each, '?' for anything outside 0 .. 127.
    private static int WriteString(byte[] buffer, int offset, string value)
    {
        // The string, its NUL and its padding, e.g. "abc" takes 4 bytes and "abcd" takes 8.
        int paddedLength = OSCMessage.Pad4(value.Length + 1);
        if (offset + paddedLength > buffer.Length)
        {
            throw new InvalidOperationException("OSC message exceeds max packet size.");
        }

        for (int i = 0; i < value.Length; i++)
        {
            // Each char above 0x7F becomes a single '?' byte, so the bytes written always equal
            // value.Length.
            buffer[offset + i] = value[i] < 0x80 ? (byte)value[i] : (byte)'?';
        }

        // The pad covers the NUL and the rest alignment.
        buffer.AsSpan(offset + value.Length, paddedLength - value.Length).Clear();
        return offset + paddedLength;
    }

    /// <summary>Closes the socket.</summary>
    public void Dispose()
    {
        _socket.Dispose();
    }
}
