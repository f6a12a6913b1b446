using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// Draws a phase scope's trace: the points of PlotPoints (in the plot's own coordinates) joined
    /// in order, starting at OldestPointIndex, since its views write the points round as a ring
    /// buffer. The trace takes the Foreground brush; its views redraw it with InvalidateVisual.
    /// </summary>
    public class LissajousPlot : Control
    {
        public LissajousPlot()
        {
            PlotPoints = new List<Point>();
        }

        public List<Point> PlotPoints { get; private set; }

        /// <summary>
        /// The index of the oldest point of the ring buffer, where the trace starts.
        /// </summary>
        public int OldestPointIndex { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            int count = PlotPoints.Count;
            if (count < 2 || Foreground == null)
                return;

            int start = OldestPointIndex >= 0 && OldestPointIndex < count ? OldestPointIndex : 0;
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(PlotPoints[start], false, false);
                for (int i = 1; i < count; i++)
                {
                    context.LineTo(PlotPoints[(start + i) % count], true, false);
                }
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, new Pen(Foreground, 1.0), geometry);
        }
    }
}
