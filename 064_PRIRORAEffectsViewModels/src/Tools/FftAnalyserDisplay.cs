/*
 * Lists the three channel views an FFT analyser display can select.
 */
namespace PRIRORA.Effects.ViewModels.Tools
{
    public enum FftAnalyserDisplay
    {
        CentreLeft,
        Right,
        RightLeftDifference
    }
}
