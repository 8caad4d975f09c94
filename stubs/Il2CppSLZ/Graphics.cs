/*
 * Stand-in for the game's graphics: the foveated rendering debug view's switch, and the VRS render
 * feature with its set-globals and initialize passes and the shading-rate resource. The fields the
 * mod reads natively have a native layout (see IL2CPP), and AddRenderPasses and the passes'
 * OnCameraSetup are native methods (see NativeCode) that the host's render step calls each frame.
 * Their bodies do the game's part: the feature sets its passes up for the camera (eye centres in
 * the middle, its own radii), the set-globals pass publishes its eye centres, and the initialize
 * pass publishes its radii and, when regenSRR is set, regenerates the shading rates from the table
 * at SRRTablePtr. The resource keeps the game's own table in SRRTable.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Il2CppSLZ.Bonelab.SaveData
{
    public static class GraphicsManager
    {
        /// <summary>Whether the foveation debug view is shown.</summary>
        public static bool FoveatedVisualization { get; private set; }

        public static void DisableFoveatedVisualization() => FoveatedVisualization = false;

        public static void ToggleFoveatedVisualization() => FoveatedVisualization = !FoveatedVisualization;
    }
}

namespace Il2CppSLZ.Graphics2.VRS
{
    [StructLayout(LayoutKind.Sequential)]
    public struct VRSRadii
    {
        public float RDMInnerRadius;
        public float RDMOuterRadius;
    }

    public sealed class ShadingRateResource : Il2CppObjectBase
    {
        internal const int TableLength = 16;

        static ShadingRateResource() => NativeClass.Register<ShadingRateResource>(
            ("SRRTablePtr", IntPtr.Size), ("SRRTable", IntPtr.Size), ("maxShadingRate", sizeof(int)));

        public ShadingRateResource(IntPtr pointer) : base(pointer) { }

        /// <summary>A resource with the game's own table, for GPUs whose coarsest rate has the given
        /// rank (0 for 2x2 up to 6 for 8x8).</summary>
        public ShadingRateResource(int[] ownTable, int maxShadingRate)
        {
            Field<IntPtr>("SRRTable") = Marshal.AllocHGlobal(TableLength * sizeof(int));
            Field<IntPtr>("SRRTablePtr") = Marshal.AllocHGlobal(TableLength * sizeof(int));
            Marshal.Copy(ownTable, 0, Field<IntPtr>("SRRTable"), TableLength);
            Marshal.Copy(ownTable, 0, Field<IntPtr>("SRRTablePtr"), TableLength);
            Field<int>("maxShadingRate") = maxShadingRate;
            Regenerate();
        }

        /// <summary>The shading rates in effect, as last regenerated from the table at SRRTablePtr.</summary>
        public int[] Rates { get; } = new int[TableLength];

        internal void Regenerate() => Marshal.Copy(Field<IntPtr>("SRRTablePtr"), Rates, 0, TableLength);
    }

    public sealed class VRSRenderFeature : Il2CppObjectBase
    {
        private static readonly IntPtr NativeMethodInfoPtr_AddRenderPasses_Public_Virtual_Void_ScriptableRenderer_byref_RenderingData_0;

        static unsafe VRSRenderFeature()
            => NativeMethodInfoPtr_AddRenderPasses_Public_Virtual_Void_ScriptableRenderer_byref_RenderingData_0 = NativeCode.DefineMethod(
                (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, void>)&AddRenderPassesBody);

        public VRSRenderFeature(IntPtr pointer) : base(pointer) { }

        public VRSRenderFeature(ShadingRateResource resource, VRSRadii radii)
        {
            SetGlobals = new VRSSetGlobals();
            Initialize = new VRSInitialize(resource);
            Radii = radii;
        }

        public VRSSetGlobals SetGlobals { get; }
        public VRSInitialize Initialize { get; }
        public VRSRadii Radii { get; }

        public void AddRenderPasses(RenderingData renderingData)
            => NativeCode.Invoke(NativeMethodInfoPtr_AddRenderPasses_Public_Virtual_Void_ScriptableRenderer_byref_RenderingData_0, Pointer, IntPtr.Zero, renderingData.Value);

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static void AddRenderPassesBody(IntPtr self, IntPtr renderer, IntPtr renderingData, IntPtr methodInfo)
        {
            var feature = Resolve<VRSRenderFeature>(self);
            feature.SetGlobals.eyeCoords = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
            feature.Initialize.radiiProps = feature.Radii;
        }

        public sealed class VRSSetGlobals : Il2CppObjectBase
        {
            private static readonly IntPtr NativeMethodInfoPtr_OnCameraSetup_Public_Virtual_Void_CommandBuffer_byref_RenderingData_0;

            static unsafe VRSSetGlobals()
            {
                NativeClass.Register<VRSSetGlobals>(("eyeCoords", Marshal.SizeOf<Vector4>()));
                NativeMethodInfoPtr_OnCameraSetup_Public_Virtual_Void_CommandBuffer_byref_RenderingData_0 = NativeCode.DefineMethod(
                    (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, void>)&OnCameraSetupBody);
            }

            public VRSSetGlobals(IntPtr pointer) : base(pointer) { }

            internal VRSSetGlobals() { }

            public Vector4 eyeCoords
            {
                get => Field<Vector4>("eyeCoords");
                set => Field<Vector4>("eyeCoords") = value;
            }

            /// <summary>The eye centres last published to the shaders: left x, y, right x, y.</summary>
            public Vector4 PublishedEyeCoords { get; private set; }

            public void OnCameraSetup(RenderingData renderingData)
                => NativeCode.Invoke(NativeMethodInfoPtr_OnCameraSetup_Public_Virtual_Void_CommandBuffer_byref_RenderingData_0, Pointer, IntPtr.Zero, renderingData.Value);

            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
            private static void OnCameraSetupBody(IntPtr self, IntPtr commandBuffer, IntPtr renderingData, IntPtr methodInfo)
            {
                var pass = Resolve<VRSSetGlobals>(self);
                pass.PublishedEyeCoords = pass.eyeCoords;
            }
        }

        public sealed class VRSInitialize : Il2CppObjectBase
        {
            private static readonly IntPtr NativeMethodInfoPtr_OnCameraSetup_Public_Virtual_Void_CommandBuffer_byref_RenderingData_0;

            static unsafe VRSInitialize()
            {
                NativeClass.Register<VRSInitialize>(("SRR", IntPtr.Size), ("regenSRR", sizeof(bool)),
                    ("radiiProps", Marshal.SizeOf<VRSRadii>()), ("screenParams", Marshal.SizeOf<Vector4>()));
                NativeMethodInfoPtr_OnCameraSetup_Public_Virtual_Void_CommandBuffer_byref_RenderingData_0 = NativeCode.DefineMethod(
                    (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, IntPtr, void>)&OnCameraSetupBody);
            }

            public VRSInitialize(IntPtr pointer) : base(pointer) { }

            internal VRSInitialize(ShadingRateResource resource) => Field<IntPtr>("SRR") = resource.Pointer;

            public ShadingRateResource SRR => Resolve<ShadingRateResource>(Field<IntPtr>("SRR"));

            public VRSRadii radiiProps
            {
                get => Field<VRSRadii>("radiiProps");
                set => Field<VRSRadii>("radiiProps") = value;
            }

            /// <summary>The radii last published to the shaders.</summary>
            public VRSRadii PublishedRadii { get; private set; }

            public void OnCameraSetup(RenderingData renderingData)
                => NativeCode.Invoke(NativeMethodInfoPtr_OnCameraSetup_Public_Virtual_Void_CommandBuffer_byref_RenderingData_0, Pointer, IntPtr.Zero, renderingData.Value);

            [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
            private static void OnCameraSetupBody(IntPtr self, IntPtr commandBuffer, IntPtr renderingData, IntPtr methodInfo)
            {
                var pass = Resolve<VRSInitialize>(self);
                pass.PublishedRadii = pass.radiiProps;
                if (!pass.Field<bool>("regenSRR"))
                    return;
                pass.SRR.Regenerate();
                pass.Field<bool>("regenSRR") = false;
            }
        }
    }
}
