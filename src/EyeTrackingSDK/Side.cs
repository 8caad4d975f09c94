/*
 * Side marker with None as zero; Right implicitly takes value 2.
 */
namespace EyeTracking.EyeTrackingSDK
{
    internal enum Side
    {
        None = 0,
        Left = 1,
        Right
    }
}
