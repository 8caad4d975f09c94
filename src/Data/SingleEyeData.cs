/*
 * Holds one eye's gaze, pupil size and openness; Reset restores the same starting values that a
 * new instance has.
 */
namespace EyeTracking.Data;

public class SingleEyeData
{
    public float GazeX;
    public float GazeY;
    public float PupilDiameterMm = 2;
    public float Openness = 1.0f;

    public void Reset()
    {
        GazeX = 0;
        GazeY = 0;
        PupilDiameterMm = 2;
        Openness = 1.0f;
    }
}
