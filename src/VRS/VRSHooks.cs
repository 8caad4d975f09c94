/*
 * Patches three native Il2Cpp methods with managed detours: the VRS render feature's
 * AddRenderPasses and the OnCameraSetup of its set-globals and initialize passes. It also supplies
 * the helpers those detours share. Attach resolves every native field offset by name through the
 * Il2Cpp runtime before it installs any hook, so a missing field fails before anything is patched.
 * The static fields cache native pointers alongside their managed wrappers and the last projected
 * centers. Reset clears that cache on scene load, on detach and after a logged failure. WriteTable
 * fills a shading-rate table for a chosen foveation strength, capped at the resource's maximum
 * rate.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppSLZ.Bonelab.SaveData;
using Il2CppSLZ.Graphics2.VRS;
using MelonLoader.NativeUtils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace EyeTracking.VRS
{
    internal static partial class VRSHooks
    {
        /// <summary>
        /// Minimum milliseconds between two logged hook failures.
        /// </summary>
        private const long WarningInterval = 5000;
        private const int TileSize = 16;
        private const int TableLength = 16;
        private const int MaxTrackedResources = 32;

        /// <summary>
        /// Names of the static Il2CppInterop fields holding each method's native method-info
        /// pointer. Both pass types share the OnCameraSetup name.
        /// </summary>
        private const string AddRenderPassesField = "NativeMethodInfoPtr_AddRenderPasses_Public_Virtual_Void_ScriptableRenderer_byref_RenderingData_0";
        private const string OnCameraSetupField = "NativeMethodInfoPtr_OnCameraSetup_Public_Virtual_Void_CommandBuffer_byref_RenderingData_0";

        private static NativeHook<PassFunc> addRenderPasses;
        private static NativeHook<PassFunc> globalsSetup;
        private static NativeHook<PassFunc> initializeSetup;

        // Native CameraData fields inside the RenderingData value.
        private static int cameraOffset;
        private static int xrOffset;

        // Native pass field offsets.
        private static int eyeCoordsOffset;
        private static int resourceOffset;
        private static int regenOffset;
        private static int radiiPropsOffset;
        private static int screenParamsOffset;

        // Native ShadingRateResource field offsets.
        private static int tablePtrOffset;
        private static int tableOffset;
        private static int maxRateOffset;

        /// <summary>
        /// Clamp uses an entry's position in this array as its rank against a resource's maximum
        /// rate. Index 0 is written for the table's center entries.
        /// </summary>
        private static readonly int[] RateOrder = { 5, 7, 6, 8, 10, 9, 11 };
        /// <summary>
        /// Kept in static fields so the delegates stay alive while native code calls through their
        /// function pointers.
        /// </summary>
        private static readonly PassFunc AddRenderPassesDetour = AddRenderPasses;
        private static readonly PassFunc GlobalsSetupDetour = GlobalsSetup;
        private static readonly PassFunc InitializeSetupDetour = InitializeSetup;
        private static readonly Dictionary<IntPtr, ResourceState> States = new Dictionary<IntPtr, ResourceState>();
        /// <summary>
        /// Scratch buffer reused by every WriteTable call; its contents are copied to native memory
        /// at once.
        /// </summary>
        private static readonly int[] Table = new int[TableLength];

        private static IntPtr featurePtr;
        private static VRSRenderFeature feature;
        private static IntPtr cameraPtr;
        private static Camera camera;
        private static Transform transform;
        private static IntPtr xrPtr;
        private static XRPass xr;
        private static int xrViewCount;
        private static IntPtr centersCamera;
        private static IntPtr centersXR;
        private static bool hasCenters;
        private static Vector4 centers;
        private static long warnAt;

        /// <summary>
        /// Matches the hooked native methods: the instance, the ScriptableRenderer or CommandBuffer
        /// argument, a pointer to the by-ref RenderingData, and the Il2Cpp method info.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate void PassFunc(IntPtr self, IntPtr arg, IntPtr renderingData, IntPtr methodInfo);

        private sealed class ResourceState
        {
            internal bool Modified;
            internal int MaxRate;
            internal IntPtr TablePtr;
            internal FoveationStrength? Strength;
        }

        private static VRSManager Manager => Core.Instance.VRSManager;

        /// <summary>
        /// Every offset lookup can throw, and all of them run before the first hook is installed.
        /// </summary>
        internal static void Attach()
        {
            int cameraDataOffset = ValueFieldOffset<RenderingData>("cameraData");

            cameraOffset = cameraDataOffset + ValueFieldOffset<CameraData>("camera");
            xrOffset = cameraDataOffset + ValueFieldOffset<CameraData>("xr");
            eyeCoordsOffset = FieldOffset<VRSRenderFeature.VRSSetGlobals>("eyeCoords");
            resourceOffset = FieldOffset<VRSRenderFeature.VRSInitialize>("SRR");
            regenOffset = FieldOffset<VRSRenderFeature.VRSInitialize>("regenSRR");
            radiiPropsOffset = FieldOffset<VRSRenderFeature.VRSInitialize>("radiiProps");
            screenParamsOffset = FieldOffset<VRSRenderFeature.VRSInitialize>("screenParams");

            tablePtrOffset = FieldOffset<ShadingRateResource>("SRRTablePtr");
            tableOffset = FieldOffset<ShadingRateResource>("SRRTable");
            maxRateOffset = FieldOffset<ShadingRateResource>("maxShadingRate");

            addRenderPasses = Hook<VRSRenderFeature>(AddRenderPassesField, AddRenderPassesDetour);
            globalsSetup = Hook<VRSRenderFeature.VRSSetGlobals>(OnCameraSetupField, GlobalsSetupDetour);
            initializeSetup = Hook<VRSRenderFeature.VRSInitialize>(OnCameraSetupField, InitializeSetupDetour);
        }

        internal static void Detach()
        {
            Unhook(ref addRenderPasses);
            Unhook(ref globalsSetup);
            Unhook(ref initializeSetup);
            Reset();
        }

        /// <summary>
        /// Drops cached pointers and wrappers so that they are resolved again from the next native
        /// call.
        /// </summary>
        internal static void Reset()
        {
            featurePtr = IntPtr.Zero;
            feature = null;
            cameraPtr = IntPtr.Zero;
            camera = null;
            transform = null;
            xrPtr = IntPtr.Zero;
            xr = null;
            centersCamera = IntPtr.Zero;
            centersXR = IntPtr.Zero;
            hasCenters = false;
        }

        private static void WriteTable(IntPtr tablePtr, int maxRate, FoveationStrength strength)
        {
            ShadingRate near;
            ShadingRate far;
            switch (strength)
            {
                case FoveationStrength.Low:
                    (near, far) = (ShadingRate.FragmentSize_2x2, ShadingRate.FragmentSize_2x4);
                    break;
                case FoveationStrength.High:
                    (near, far) = (ShadingRate.FragmentSize_4x4, ShadingRate.FragmentSize_4x8);
                    break;
                default:
                    (near, far) = (ShadingRate.FragmentSize_2x4, ShadingRate.FragmentSize_4x4);
                    break;
            }
            // Center entries get the rate at RateOrder[0] no matter what the strength or the
            // maximum rate is.
            int center = RateOrder[0];
            int inner = Clamp(near, maxRate);
            int outer = Clamp(far, maxRate);

            for (int i = 0; i < TableLength; i++)
            {
                // Index 0 and indices 7 to 15 get the center rate, 1 to 3 the near rate, and 4 to
                // 6 the far rate.
                Table[i] = i >= 1 && i <= 3 ? inner : i >= 4 && i <= 6 ? outer : center;
            }

            Marshal.Copy(Table, 0, tablePtr, TableLength);
        }

        private static int Clamp(ShadingRate rate, int maxRate)
        {
            // A rate missing from RateOrder gives -1 here and is always returned unchanged.
            int requested = Array.IndexOf(RateOrder, (int)rate);
            int limit = Math.Clamp(maxRate, 0, RateOrder.Length - 1);
            // Example: requested position 3 with maxRate 1 gives limit 1, so the result is
            // RateOrder[1], which is 7. A negative maxRate limits the result to RateOrder[0].
            return requested <= limit ? (int)rate : RateOrder[limit];
        }

        private static void Warn(Exception ex)
        {
            long now = Environment.TickCount64;
            // Failures inside the throttle window are neither logged nor followed by a Reset.
            if (now < warnAt) return;
            warnAt = now + WarningInterval;

            Core.Instance.LoggerInstance.Warning("Foveated rendering hook failed: " + ex.Message);
            // Clears the cache so the next call resolves everything again instead of reusing
            // pointers that may be stale.
            Reset();
        }

        private static unsafe NativeHook<PassFunc> Hook<T>(string methodField, PassFunc detour)
        {
            // Running the static constructor fills the wrapper's static method-info pointer fields
            // before they are read.
            RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
            FieldInfo field = typeof(T).GetField(methodField, BindingFlags.Static | BindingFlags.NonPublic)
                ?? throw new MissingMethodException(typeof(T).Name, methodField);
            IntPtr method = (IntPtr)field.GetValue(null);
            // The first pointer-sized value of the Il2Cpp method info is the native code address
            // that gets patched.
            IntPtr target = method == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(method);
            if (target == IntPtr.Zero) throw new InvalidOperationException(typeof(T).Name + "." + methodField + " has no native code.");

            NativeHook<PassFunc> hook = new NativeHook<PassFunc>(target, Marshal.GetFunctionPointerForDelegate(detour));
            hook.Attach();
            return hook;
        }

        private static void Unhook(ref NativeHook<PassFunc> hook)
        {
            if (hook.IsHooked) hook.Detach();
            hook = null;
        }

        private static int FieldOffset<T>(string name)
        {
            RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
            // Offsets found through the native class are measured from the object start, header
            // included, which suits object pointers directly.
            IntPtr nativeClass = Il2CppClassPointerStore<T>.NativeClassPtr;
            IntPtr field = IL2CPP.il2cpp_class_get_field_from_name(nativeClass, name);
            if (field == IntPtr.Zero) throw new MissingFieldException(typeof(T).Name, name);
            return (int)IL2CPP.il2cpp_field_get_offset(field);
        }

        // Value-type field offsets include the two-pointer object header.
        private static int ValueFieldOffset<T>(string name)
        {
            // Example on 64-bit: a raw offset of 24 becomes 24 - 16 = 8 bytes into the value.
            int offset = FieldOffset<T>(name) - 2 * IntPtr.Size;
            if (offset < 0) throw new InvalidOperationException("Invalid offset for " + typeof(T).Name + "." + name);
            return offset;
        }
    }
}
