/*
 * Holds both eyes' gaze, pupil size and openness, and the pupil diameter range in millimetres that
 * the blend shapes normalise pupils to. Combined gives one eye's worth of data averaged from both;
 * Reset restores the same starting values that a new instance has.
 */
namespace EyeTracking.Data;

public class EyeData
{
    public SingleEyeData Left = new();
    public SingleEyeData Right = new();
    public float MinDilation = 2;
    public float MaxDilation = 8;

    /// <summary>A new SingleEyeData with each value the mean of the left and right eye's.</summary>
    public SingleEyeData Combined()
    {
        return new SingleEyeData
        {
            GazeX = (Left.GazeX + Right.GazeX) * 0.5f,
            GazeY = (Left.GazeY + Right.GazeY) * 0.5f,
            PupilDiameterMm = (Left.PupilDiameterMm + Right.PupilDiameterMm) * 0.5f,
            Openness = (Left.Openness + Right.Openness) * 0.5f,
        };
    }

    public void Reset()
    {
        Left.Reset();
        Right.Reset();
        MinDilation = 2;
        MaxDilation = 8;
    }
}
