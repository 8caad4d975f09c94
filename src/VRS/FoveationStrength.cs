/*
 * Three foveation strength levels, numbered from Low 0 to High 2.
 */
namespace EyeTracking.VRS
{
    internal enum FoveationStrength
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
