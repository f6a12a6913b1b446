/*
 * Declares the calls that pass a peak-hold marker's level, size and line brush to its handler.
 */
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public interface IHandlesMeterPeakHoldUpdates
    {
        void UpdatePeakHoldLevel(double peakHoldLevel);

        void UpdatePeakHoldDimensions(double width, double height);

        void UpdatePeakHoldLineBrush(Brush brush);
    }
}
