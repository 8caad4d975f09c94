/*
 * Stand-in for the parts of Unity's render pipeline the mod reads natively: the shading rates,
 * the RenderingData value a frame is rendered with (its CameraData holding the camera and the XR
 * pass) and the XR pass with its views. Their fields have a native layout (see IL2CPP), so the
 * mod finds them by name, and an XRPass made from a pointer reads the same views.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine.Rendering
{
    /// <summary>Fragment sizes, numbered in the order from 1x1 (0) to 8x8 (11): 1x1, 1x2, 2x1, 1x4,
    /// 4x1, 2x2, 2x4, 4x2, 4x4, 4x8, 8x4, 8x8. Only the sizes the mod names are declared.</summary>
    public enum ShadingRate
    {
        FragmentSize_2x2 = 5,
        FragmentSize_2x4 = 6,
        FragmentSize_4x4 = 8,
        FragmentSize_4x8 = 9,
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>A value type: only its native layout is used.</summary>
    public sealed class CameraData
    {
        static CameraData() => NativeClass.Register<CameraData>(("camera", IntPtr.Size), ("xr", IntPtr.Size));

        internal static int ValueOffset(string field) => NativeClass.Of(typeof(CameraData)).Offset(field) - NativeClass.HeaderSize;
    }

    /// <summary>A boxed RenderingData value; native methods take it by reference, as Value.</summary>
    public sealed class RenderingData : Il2CppObjectBase
    {
        static RenderingData() => NativeClass.Register<RenderingData>(("cameraData", 2 * IntPtr.Size));

        public RenderingData(IntPtr pointer) : base(pointer) { }

        /// <summary>The rendering data of one camera and its XR pass, as the host renders a frame.</summary>
        public RenderingData(Camera camera, XRPass xr)
        {
            var cameraData = Pointer + NativeClass.Of(typeof(RenderingData)).Offset("cameraData");
            Marshal.WriteIntPtr(cameraData, CameraData.ValueOffset("camera"), camera.Pointer);
            Marshal.WriteIntPtr(cameraData, CameraData.ValueOffset("xr"), xr.Pointer);
        }

        internal IntPtr Value => Pointer + NativeClass.HeaderSize;
    }

    public sealed class XRPass : Il2CppObjectBase
    {
        private const int MaxViews = 2;

        static XRPass() => NativeClass.Register<XRPass>(("multipassId", sizeof(int)), ("viewCount", sizeof(int)),
            ("matrices", 2 * MaxViews * Unsafe.SizeOf<Matrix4x4>()));

        public XRPass(IntPtr pointer) : base(pointer) { }

        /// <summary>A pass of the host's headset rendering viewCount views (at most two).</summary>
        public XRPass(int multipassId, int viewCount)
        {
            Field<int>("multipassId") = multipassId;
            Field<int>("viewCount") = viewCount;
        }

        public int multipassId => Field<int>("multipassId");
        public int viewCount => Field<int>("viewCount");

        public Matrix4x4 GetViewMatrix(int viewIndex = 0) => Matrix(viewIndex);
        public Matrix4x4 GetProjMatrix(int viewIndex = 0) => Matrix(MaxViews + viewIndex);

        /// <summary>Sets a view's matrices, as the host's headset.</summary>
        public void SetView(int viewIndex, Matrix4x4 view, Matrix4x4 projection)
        {
            Matrix(viewIndex) = view;
            Matrix(MaxViews + viewIndex) = projection;
        }

        private ref Matrix4x4 Matrix(int index) => ref Unsafe.Add(ref Field<Matrix4x4>("matrices"), index);
    }
}
