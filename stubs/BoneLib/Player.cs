/*
 * Stand-in for BoneLib's Player: the local player's rig, set by the host when it builds the player.
 */
using Il2CppSLZ.Marrow;

namespace BoneLib;

public static class Player
{
    public static RigManager RigManager { get; set; }
}
