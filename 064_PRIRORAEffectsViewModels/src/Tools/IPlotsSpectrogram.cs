/*
 * Contract for a spectrogram plot: draw rows of dB values, clear, check readiness.
 */
namespace PRIRORA.Effects.ViewModels.Tools
{
    public interface IPlotsSpectrogram
    {
        void DrawRows(int numRows, double[] dbVals, bool restoring);
        void ClearPlot();
        bool IsAbleToPlot();
    }
}
