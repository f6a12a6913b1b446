/*
 * Sets five coefficients per indexed biquad and a combined value, and reports the biquad count.
 */
namespace PRIRORA.AudioEngineLib
{
    public interface IBiquadProcess
    {
        void SetBiquadCoeffs(int biquad, double a, double b, double c, double d, double e);

        double CombinedCoeffsE { set; }

        int NumBiquads { get; }
    }
}
