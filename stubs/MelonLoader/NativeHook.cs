/*
 * Stand-in for MelonLoader's NativeHook: diverts calls of a native function to a detour and hands
 * back the code that ran there before as Trampoline. The native functions are those of the IL2CPP
 * stand-in (NativeCode), whose entry points look up where a call goes on every call.
 */
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime;

namespace MelonLoader.NativeUtils;

public class NativeHook<T> where T : Delegate
{
    private IntPtr original;

    public NativeHook(IntPtr target, IntPtr detour)
    {
        Target = target;
        Detour = detour;
    }

    public IntPtr Target { get; }
    public IntPtr Detour { get; }
    public T Trampoline { get; private set; }
    public bool IsHooked { get; private set; }

    public void Attach()
    {
        if (IsHooked)
            return;
        original = NativeCode.Divert(Target, Detour);
        Trampoline = Marshal.GetDelegateForFunctionPointer<T>(original);
        IsHooked = true;
    }

    public void Detach()
    {
        if (!IsHooked)
            return;
        NativeCode.Divert(Target, original);
        IsHooked = false;
    }
}
