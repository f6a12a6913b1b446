/*
 * Declares calls passing a segmented meter's segment brushes and background, per-segment on/off
 * states, segment margin and overall size to a handler.
 */
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public interface IHandlesSegmentedDawMeterUpdates
    {
        void UpdateSegmentBrushes(Brush[] segmentBrushes, Brush backgroundBrush);

        void UpdateSegmentLedStates(bool[] segmentStates);

        void UpdateSegmentMargin(Thickness thickness);

        void UpdateMeterDimensions(double width, double height);
    }
}
