/*
 * Redraws the PlotOutline shape along the control's edges every time its rendered size changes, so
 * the outline follows the current width and height.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// DelayPlot
    /// </summary>
    internal partial class DelayPlot : UserControl
    {
        public DelayPlot()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Clearing first keeps exactly four points; otherwise each resize would append more.
            PlotOutline.Points.Clear();
            // Traces bottom-left up, across the top, then down the right edge; the 1 offsets keep
            // the left and top strokes inside the control.
            PlotOutline.Points.Add(new Point(1d, ActualHeight));
            PlotOutline.Points.Add(new Point(1d, 1d));
            PlotOutline.Points.Add(new Point(ActualWidth, 1d));
            PlotOutline.Points.Add(new Point(ActualWidth, ActualHeight));
        }
    }
}
