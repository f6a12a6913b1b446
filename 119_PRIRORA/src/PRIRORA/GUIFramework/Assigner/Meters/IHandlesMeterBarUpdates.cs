/*
 * Declares the calls that push a meter bar's level, size, mask draw direction and mask and
 * background brushes to a renderer, plus the four-value MaskDrawDirection enum.
 */
using System.Windows.Media;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public interface IHandlesMeterBarUpdates
    {
        void UpdateMeterBarLevel(double newlevel);

        void UpdateMeterBarDimensions(double width, double height);

        void UpdateDrawDirection(MaskDrawDirection direction);

        void UpdateBarMaskBrush(Brush newBrush);
        void UpdateBarBgndBrush(Brush newBrush);
    }

    public enum MaskDrawDirection
    {
        TopToBottom,
        BottomToTop,
        LeftToRight,
        RightToLeft
    }
}
