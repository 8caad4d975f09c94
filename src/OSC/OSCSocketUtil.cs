/*
 * Turns off Windows' reporting of ICMP port-unreachable as a connection reset on a UDP socket; on
 * other systems it does nothing, and any failure is ignored.
 */
using System;
using System.Net.Sockets;

namespace EyeTracking.OSC;

// A UDP ICMP port unreachable otherwise fails a later send with WSAECONNRESET.
internal static class OSCSocketUtil
{
    private const int SIO_UDP_CONNRESET = -1744830452; // _WSAIOW(IOC_VENDOR, 12)

    public static void DisableConnectionReset(Socket socket)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        try
        {
            socket.IOControl(SIO_UDP_CONNRESET, new byte[1], null);
        }
        catch
        {
        }
    }
}
