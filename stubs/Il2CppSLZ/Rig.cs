/*
 * Stand-in for the game's rig classes: the player's RigManager with its avatar, the controller rig
 * whose eyeGaze the game's eyes follow, and the mirror that shows a rig's reflection. The methods
 * the mod patches are real methods that the host calls each frame as the game does; they are kept
 * from being inlined so Harmony's postfixes run. The game's own work in them (moving the rig,
 * posing the reflection) is not stood in for.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Il2CppSLZ.VRMK
{
    public class Avatar : MonoBehaviour
    {
        public Avatar(IntPtr pointer) : base(pointer) { }
    }
}

namespace Il2CppSLZ.Marrow
{
    using Il2CppSLZ.VRMK;

    public class RigManager : MonoBehaviour
    {
        public Avatar avatar;

        public RigManager(IntPtr pointer) : base(pointer) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
        }
    }

    public class OpenControllerRig : MonoBehaviour
    {
        public RigManager manager;
        public Transform vrRoot;
        /// <summary>Where the eyes look: a direction and, in w, the distance they converge at.</summary>
        public Vector4 eyeGaze;

        public OpenControllerRig(IntPtr pointer) : base(pointer) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEarlyUpdate()
        {
        }
    }

    public class Mirror : MonoBehaviour
    {
        public RigManager rigManager;
        public Avatar Reflection;

        public Mirror(IntPtr pointer) : base(pointer) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteTransforms()
        {
        }
    }
}
