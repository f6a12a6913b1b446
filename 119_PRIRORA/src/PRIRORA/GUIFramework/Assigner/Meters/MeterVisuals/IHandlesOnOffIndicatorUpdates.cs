/*
 * Declares calls that give an on/off indicator its state, the background and text brush for each
 * state, font settings, size and the text shown when on or off.
 */
using System.Windows;
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters.MeterVisuals
{
    public interface IHandlesOnOffIndicatorUpdates
    {
        void UpdateIndicatorState(bool on);

        void UpdateBrushes(Brush onBgndBrush, Brush offBgndBrush, Brush onTextBrush, Brush offTextBrush);

        void UpdateFontParameters(FontFamily family, FontWeight weight, FontStyle fontStyle, double fontSize);

        void UpdateRenderDimensions(double width, double height);

        void UpdateIndicatorText(string onText, string offText);
    }
}
