/*
 * Holds one weight per mouth-shape viseme, from Sil through OU, as public floats.
 */
namespace EyeTracking.Data;

public class VisemeData
{
    public float Sil;
    public float PP;
    public float FF;
    public float TH;
    public float DD;
    public float KK;
    public float CH;
    public float SS;
    public float NN;
    public float RR;
    public float AA;
    public float E;
    public float IH;
    public float OH;
    public float OU;

    /// <summary>
    /// Zeroes all fifteen weights, which matches a new instance because float fields start at 0.
    /// </summary>
    public void Reset()
    {
        Sil = 0;
        PP = 0;
        FF = 0;
        TH = 0;
        DD = 0;
        KK = 0;
        CH = 0;
        SS = 0;
        NN = 0;
        RR = 0;
        AA = 0;
        E = 0;
        IH = 0;
        OH = 0;
        OU = 0;
    }
}
