/*
 * Receives UDP datagrams into one 64 KiB buffer and routes each OSC message to the callbacks bound
 * to its exact address. Datagrams arrive either through a background thread started by Start or
 * through Poll on the caller's update loop. Both paths feed HandlePacket, which unwraps bundles
 * recursively and parses messages with OSCMessage.TryParse. Bind and Unbind swap in a new copy of
 * the address map under a lock, so the receiving side reads a stable dictionary without locking.
 * Dispose ends the loop by closing the socket under it.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EyeTracking.OSC;

/// <summary>
/// Listens for OSC 1.0 over UDP, dispatching messages to callbacks bound to
/// exact addresses with <see cref="Bind(string,Action{OSCMessage})"/>.
///
/// The parsed OSCMessage handed to a callback views the receive buffer, so it
/// is only valid for the duration of that callback. Copy out anything that
/// needs to outlive it.
/// </summary>
public sealed class OSCReceiver : IDisposable
{
    // "#bundle" and its NUL, the first 8 of the 16 bytes of a bundle header.
    private static readonly byte[] BundleHeader = Encoding.ASCII.GetBytes("#bundle\0");
    /// <summary>
    /// Bundles nested deeper than this are dropped without dispatching anything.
    /// </summary>
    private const int MaxBundleDepth = 8;

    private readonly Socket _socket;
    /// <summary>
    /// Large enough for any IPv4 UDP payload; every parse and callback reads this one array, which
    /// is why Start and Poll can't run together.
    /// </summary>
    private readonly byte[] _buffer = new byte[65536];
    private readonly object _bindLock = new();
    private Thread _thread;
    private volatile bool _running;

    // Copied on every Bind/Unbind so the receive thread reads the map with no lock.
    private volatile Dictionary<ulong, Binding> _bindings = new();

    /// <summary>The bound port, resolved when 0 was passed for an ephemeral port.</summary>
    public int Port { get; }

    /// <summary>Called for messages with no exact-address match. Runs on the receive thread.</summary>
    public Action<OSCMessage> OnUnhandled;

    /// <summary>Called when a callback throws.</summary>
    public Action<Exception> OnError;

    /// <summary>Binds the listening socket. Pass 0 for port to take an ephemeral port.</summary>
    public OSCReceiver(int port, IPAddress bindAddress = null)
    {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        OSCSocketUtil.DisableConnectionReset(_socket);
        // Defaults to loopback, so unless another address is passed, only processes on the same
        // machine can reach the listener.
        _socket.Bind(new IPEndPoint(bindAddress ?? IPAddress.Loopback, port));
        // Reading the endpoint back after Bind gives the port the OS chose when 0 was passed.
        Port = ((IPEndPoint)_socket.LocalEndPoint).Port;
    }

    /// <summary>
    /// Routes messages whose address matches exactly to the callback. Binding
    /// the same address twice keeps both callbacks.
    /// </summary>
    public void Bind(string address, Action<OSCMessage> callback)
    {
        if (callback == null)
        {
            throw new ArgumentNullException(nameof(callback));
        }

        byte[] addressBytes = ToAddressBytes(address);
        ulong hash = Hash(addressBytes);
        lock (_bindLock)
        {
            // Copy-then-swap: a reader holding the old dictionary keeps a consistent view while
            // the new one is built.
            Dictionary<ulong, Binding> copy = new(_bindings);
            if (copy.TryGetValue(hash, out Binding existing))
            {
                if (!existing.Address.AsSpan().SequenceEqual(addressBytes))
                {
                    // Two different addresses with one hash can't share a slot, so the second Bind
                    // throws instead of overwriting the first.
                    throw new InvalidOperationException($"OSC address hash collision between '{address}' and '{Encoding.ASCII.GetString(existing.Address)}'");
                }

                // Delegate combination keeps both callbacks and invokes them in the order they
                // were bound.
                copy[hash] = new Binding(addressBytes, existing.Callback + callback);
            }
            else
            {
                copy[hash] = new Binding(addressBytes, callback);
            }

            _bindings = copy;
        }
    }

    /// <summary>Unbinds one callback, or with no callback the whole address.</summary>
    public void Unbind(string address, Action<OSCMessage> callback = null)
    {
        byte[] addressBytes = ToAddressBytes(address);
        ulong hash = Hash(addressBytes);
        lock (_bindLock)
        {
            // An unknown address, or one that only shares a hash, leaves the map unchanged.
            if (!_bindings.TryGetValue(hash, out Binding binding) || !binding.Address.AsSpan().SequenceEqual(addressBytes))
            {
                return;
            }

            Dictionary<ulong, Binding> copy = new(_bindings);
            // Delegate removal takes out the last matching subscription; when nothing is left, or
            // no callback was given, the address is removed entirely.
            Action<OSCMessage> remaining = callback == null ? null : binding.Callback - callback;
            if (remaining == null)
            {
                copy.Remove(hash);
            }
            else
            {
                copy[hash] = new Binding(addressBytes, remaining);
            }

            _bindings = copy;
        }
    }

    /// <summary>Removes every binding. OnUnhandled and OnError persist.</summary>
    public void UnbindAll()
    {
        lock (_bindLock)
        {
            _bindings = new Dictionary<ulong, Binding>();
        }
    }

    /// <summary>
    /// Starts the background receive loop, for apps with a thread of their own.
    /// Don't combine with <see cref="Poll"/>.
    /// </summary>
    public void Start()
    {
        // A second Start is ignored while a thread exists.
        if (_thread != null)
        {
            return;
        }

        _running = true;
        _thread = new Thread(ReceiveLoop) { IsBackground = true, Name = $"OSCReceiver:{Port}" };
        _thread.Start();
    }

    /// <summary>
    /// Drains queued datagrams on the calling thread, for game hosts that pump
    /// OSC from an update tick. Don't combine with <see cref="Start"/>.
    /// </summary>
    public int Poll()
    {
        if (_thread != null)
        {
            throw new InvalidOperationException("Poll can't be used while the receive thread is running.");
        }

        int count = 0;
        // Available counts queued bytes, so Receive always has data waiting and the loop stops
        // once the socket is drained.
        while (_socket.Available > 0)
        {
            int received;
            try
            {
                received = _socket.Receive(_buffer, SocketFlags.None);
            }
            catch (SocketException ex) when (IsTransient(ex.SocketErrorCode))
            {
                continue;
            }

            // Parsing always starts at the beginning of the shared buffer, with bundle depth 0.
            HandlePacket(0, received, 0);
            count++;
        }

        return count;
    }

    private void ReceiveLoop()
    {
        while (_running)
        {
            int received;
            try
            {
                received = _socket.Receive(_buffer, SocketFlags.None);
            }
            catch (SocketException ex) when (_running && IsTransient(ex.SocketErrorCode))
            {
                // A transient error only skips that datagram; after Dispose clears _running, the
                // filter fails and the next catch ends the loop.
                continue;
            }
            catch (SocketException)
            {
                // Closing the socket in Dispose wakes Receive with one of these exceptions, and
                // the thread exits.
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }

            HandlePacket(0, received, 0);
        }
    }

    private static bool IsTransient(SocketError error)
    {
        // MessageSize is a datagram cut off by the too small buffer, ConnectionReset
        // an ICMP port unreachable reported on Windows.
        return error == SocketError.MessageSize || error == SocketError.ConnectionReset;
    }

    private void HandlePacket(int offset, int length, int depth)
    {
        // A bundle is "#bundle\0" followed by an 8-byte time tag, hence the 16-byte minimum and
        // elements starting at offset + 16.
        if (length >= 16 && IsBundle(offset))
        {
            // Bundles may nest, depth guards an adversarial packet of self referencing bundles.
            if (depth >= MaxBundleDepth)
            {
                return;
            }

            int pos = offset + 16;
            int end = offset + length;
            // Each element is a big-endian int32 size followed by that many bytes; the time tag
            // isn't read, so elements are dispatched right away, in order.
            while (pos + 4 <= end)
            {
                int elementLength = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(_buffer, pos, 4));
                pos += 4;
                // A zero, negative or overlong size stops the rest of the bundle, but elements
                // already handled stay dispatched.
                if (elementLength <= 0 || elementLength > end - pos)
                {
                    return;
                }

                HandlePacket(pos, elementLength, depth + 1);
                pos += elementLength;
            }

            return;
        }

        // A datagram that fails to parse is dropped without reaching OnUnhandled.
        if (OSCMessage.TryParse(_buffer, offset, length, out OSCMessage message))
        {
            Dispatch(in message);
        }
    }

    private void Dispatch(in OSCMessage message)
    {
        ReadOnlySpan<byte> address = message.Address;
        Action<OSCMessage> callback;
        // The byte comparison guards against hash collisions accidentally dispatching to a wrong binding
        if (_bindings.TryGetValue(Hash(address), out Binding binding) && address.SequenceEqual(binding.Address))
        {
            callback = binding.Callback;
        }
        else
        {
            // OnUnhandled only receives messages that have no exact binding.
            callback = OnUnhandled;
        }

        if (callback == null)
        {
            return;
        }
        try
        {
            // The message is passed by value but still views _buffer, and the next receive
            // overwrites it.
            callback(message);
        }
        catch (Exception ex)
        {
            // With no OnError set, the exception is swallowed and receiving continues.
            OnError?.Invoke(ex);
        }
    }

    private bool IsBundle(int offset)
    {
        // Compares the first 8 bytes; HandlePacket has already checked that at least 16 are
        // present.
        return new ReadOnlySpan<byte>(_buffer, offset, 8).SequenceEqual(BundleHeader);
    }

    // The dispatcher uses ordinal comparison, so addresses are ASCII with no variation.
    private static byte[] ToAddressBytes(string address)
    {
        if (string.IsNullOrEmpty(address) || address[0] != '/')
        {
            throw new ArgumentException("OSC addresses must start with '/'.", nameof(address));
        }

        // NUL and anything above 0x7F are rejected, so the ASCII encoding below maps each char to
        // one byte.
        foreach (int c in address)
        {
            if (c == 0 || c > 0x7F)
            {
                throw new ArgumentException("OSC addresses must be non-null ASCII.", nameof(address));
            }
        }

        return Encoding.ASCII.GetBytes(address);
    }

    // FNV-1a, fast and allocation-free.
    private static ulong Hash(ReadOnlySpan<byte> bytes)
    {
        ulong hash = 14695981039346656037UL;
        foreach (byte b in bytes)
        {
            hash ^= b;
            hash *= 1099511628211UL;
        }

        return hash;
    }

    /// <summary>Stops the receive thread and closes the socket.</summary>
    public void Dispose()
    {
        _running = false;
        _socket.Dispose();
        // Waits up to 500 ms for the thread to leave Receive, then drops the reference either way.
        _thread?.Join(500);
        _thread = null;
    }

    /// <summary>
    /// An immutable pair of address bytes and combined callback; Bind and Unbind replace it rather
    /// than edit it.
    /// </summary>
    private sealed class Binding
    {
        public readonly byte[] Address;
        public readonly Action<OSCMessage> Callback;

        public Binding(byte[] address, Action<OSCMessage> callback)
        {
            Address = address;
            Callback = callback;
        }
    }
}
