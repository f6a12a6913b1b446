/*
 * WPF code-behind that rebuilds the plotOutline corner points each time the control's rendered
 * size changes.
 */
using System.Windows;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for DelayPlot.xaml
    /// </summary>
    internal partial class DelayPlot
    {
        public DelayPlot()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Clearing first stops each resize from appending to the previous points.
            plotOutline.Points.Clear();
            // Points run from bottom-left up to top-left, across to top-right and down, with a
            // 1-unit inset on the left and top only.
            plotOutline.Points.Add(new Point(1, ActualHeight));
            plotOutline.Points.Add(new Point(1, 1));
            plotOutline.Points.Add(new Point(ActualWidth, 1));
            plotOutline.Points.Add(new Point(ActualWidth, ActualHeight));
        }
    }
}
