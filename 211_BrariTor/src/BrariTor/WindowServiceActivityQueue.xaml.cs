/*
 * Whenever the control's rendered size changes, it rebuilds the points of queryHeader so they
 * trace the control's left, top and right edges.
 */
namespace BrariTor
{
    using System.Windows;
    using System.Windows.Controls;

    internal partial class WindowServiceActivityQueue : UserControl
    {
        public WindowServiceActivityQueue()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Clearing first keeps exactly four points; otherwise each resize would append more.
            // The order runs bottom-left, top-left, top-right, bottom-right, one unit in from the
            // left and top.
            this.queryHeader.Points.Clear();
            this.queryHeader.Points.Add(new Point(1, this.ActualHeight));
            this.queryHeader.Points.Add(new Point(1, 1));
            this.queryHeader.Points.Add(new Point(this.ActualWidth, 1));
            this.queryHeader.Points.Add(new Point(this.ActualWidth, this.ActualHeight));
        }
    }
}
