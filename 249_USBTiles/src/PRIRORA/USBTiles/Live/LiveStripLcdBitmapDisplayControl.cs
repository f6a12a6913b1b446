using System.Drawing;
using PRIRORA.NetworkTypes;
using USBTiles.Live.TileIO.Displays;
using TileBitmapDisplayFonts = PRIRORA.USBTiles.TileBitmapDisplayFonts;

namespace PRIRORA.USBTiles.Live
{
    /// <summary>
    /// Strip control that draws the path name and legends onto one tile LCD bitmap; each
    /// Display/Draw method ends with Send so the screen shows the new drawing.
    /// </summary>
    public class LiveStripLcdBitmapDisplayControl : StripTileBitmapDisplayControl
    {
        public LiveStripLcdBitmapDisplayControl(LiveTile tile, string name, AssignerRegularity regularity, int regular, int index, TileBitmapDisplay tileBitmapDisplay) : base(tile, name, regularity, regular, index, tileBitmapDisplay) {}

        protected override void DisplayPathName()
        {
            // When the DSP is deallocated, the hatching image is drawn first so the name text is
            // drawn over it, and the last DrawString argument is set from the same flag.
            if (m_dspDeallocated)
            {
                BitmapDisplay.Bitmap.DrawImage(TileBitmap.HatchingBitmap, PathNameX, PathNameY);
            }

            BitmapDisplay.Bitmap.DrawString(
                m_pathName,
                PathNameX,
                PathNameY,
                PathNameWidth,
                PathNameHeight,
                TileBitmapDisplayFonts.FontList.Medium,
                true,
                StringAlignment.Center,
                StringAlignment.Center,
                true,
                false,
                m_dspDeallocated
            );

            BitmapDisplay.Send();
        }

        protected void DisplayLabelLegend()
        {
            // In the ShowSolo show mode both legends come from m_soloBusStrings, so it needs at
            // least two entries.
            var soloBusMode = m_showMode == PathLabelLcd.ShowSolo;
            var leftLegend = soloBusMode ? m_soloBusStrings[0] : $"{m_pathType}{m_pathNumber}";
            var rightLegend = soloBusMode ? m_soloBusStrings[1] : m_pathFormat;
            // Outside ShowSolo mode the left field gets 8 extra pixels and the right field starts 8
            // pixels later and is 8 narrower, so the two fields still cover the same total width.
            var extraWidth = soloBusMode ? 0 : 8;

            // The left legend is also inverted for recall-protected paths, but never in ShowSolo
            // mode.
            BitmapDisplay.Bitmap.DrawString(
                leftLegend, // won't be empty
                LabelLegendX1, LabelLegendY, LabelLegendWidth + extraWidth, LabelLegendHeight,
                TileBitmapDisplayFonts.FontList.Small,
                false, StringAlignment.Near, StringAlignment.Far, true,
                InvertBottomLineOfDisplay || (m_recallProtected && !soloBusMode), false
            );

            BitmapDisplay.Bitmap.DrawString(
                rightLegend, // will always have at least a spacer
                LabelLegendX2 + extraWidth, LabelLegendY, LabelLegendWidth - extraWidth, LabelLegendHeight,
                TileBitmapDisplayFonts.FontList.Small,
                false, StringAlignment.Far, StringAlignment.Far, true,
                InvertBottomLineOfDisplay, false
            );

            BitmapDisplay.Send();
        }

        protected override void DoDrawLegend()
        {
            // When the bottom line is not inverted, the label legend is drawn instead and the
            // assigner legend is ignored.
            if (!InvertBottomLineOfDisplay)
            {
                // bottom line is not part of the assigner and hence m_lastLegend can be completely empty
                // we therefore revert to the three-part (or two-part) legend
                DisplayLabelLegend();
                return;
            }

            // legend is completely empty if legend control is not assigned, so set invert to off
            var legendInverted = InvertBottomLineOfDisplay && m_lastLegend.Length > 0;

            // it contains the legend parts (apart from bus) separated by newlines
            var legend = m_lastLegend;

            BitmapDisplay.Bitmap.DrawString(
                legend,
                ValueLegendX, ValueLegendY, ValueLegendWidth, ValueLegendHeight,
                TileBitmapDisplayFonts.FontList.Small, true,
                StringAlignment.Center, StringAlignment.Center,
                true, legendInverted, false
            );

            BitmapDisplay.Send();
        }
    }
}
