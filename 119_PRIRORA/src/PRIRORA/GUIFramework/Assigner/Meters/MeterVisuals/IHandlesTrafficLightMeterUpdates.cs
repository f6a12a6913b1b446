/*
 * Declares the calls that give a three-light meter its orientation, size, a brush for each of the
 * closed, transition and open lights, and each light's opacity.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals
{
    public interface IHandlesTrafficLightMeterUpdates
    {
        void UpdateOrientation(Orientation meterOrientation);

        void UpdateMeterDimensions(double width, double height);

        void UpdateRectangleBrushes(Brush closedBrush, Brush transitionBrush, Brush openBrush);

        void UpdateRectangleOpacities(double closedOpacity, double transitionOpacity, double openOpacity);
    }
}
