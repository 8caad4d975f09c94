/*
 * Stand-in for the game's native code as the IL2CPP runtime lays it out: each method the stand-in
 * game defines gets a method info in unmanaged memory whose first word is the address of its code.
 * That address is an entry point which looks up, on every call, where the call goes: to the
 * method's own body, or to a detour that NativeHook put in its place (as a hook patches the
 * function's first instructions).
 */
using System.Runtime.InteropServices;

namespace Il2CppInterop.Runtime;

/// <summary>The shape of the native methods the game defines: instance, one argument, a by-ref
/// value and the method info.</summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void NativeMethod(IntPtr self, IntPtr argument, IntPtr value, IntPtr methodInfo);

internal static class NativeCode
{
    private static readonly Dictionary<IntPtr, IntPtr> Routes = new();
    // Entry points whose function pointers are handed out must stay alive.
    private static readonly List<NativeMethod> Alive = new();

    /// <summary>Defines a native method running the body (an unmanaged-callable function) and
    /// returns its method info.</summary>
    internal static IntPtr DefineMethod(IntPtr body)
    {
        var entry = IntPtr.Zero;
        NativeMethod jump = (self, argument, value, methodInfo) => Call(Routes[entry], self, argument, value, methodInfo);
        Alive.Add(jump);
        entry = Marshal.GetFunctionPointerForDelegate(jump);
        Routes[entry] = body;
        var methodInfo = Marshal.AllocHGlobal(IntPtr.Size);
        Marshal.WriteIntPtr(methodInfo, entry);
        return methodInfo;
    }

    /// <summary>Sends the calls of an entry point to the code given and returns the code they went to.</summary>
    internal static IntPtr Divert(IntPtr entry, IntPtr code)
    {
        if (!Routes.TryGetValue(entry, out var previous))
            throw new InvalidOperationException($"No native method at 0x{entry:X}.");
        Routes[entry] = code;
        return previous;
    }

    /// <summary>Calls a method through the address in its method info, as the engine does.</summary>
    internal static void Invoke(IntPtr methodInfo, IntPtr self, IntPtr argument, IntPtr value)
        => Call(Marshal.ReadIntPtr(methodInfo), self, argument, value, methodInfo);

    private static unsafe void Call(IntPtr code, IntPtr self, IntPtr argument, IntPtr value, IntPtr methodInfo)
        => ((delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, void>)code)(self, argument, value, methodInfo);
}
