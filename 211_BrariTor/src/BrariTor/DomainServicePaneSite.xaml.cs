/*
 * A WPF user control that rebuilds its outline's points each time its rendered size changes, so
 * the outline follows the control's current left, top and right edges.
 */
using System.Windows.Controls;

namespace BrariTor {
    /// <summary>
    /// Interaction logic for DomainServicePaneSite.xaml
    /// </summary>
    partial class DomainServicePaneSite : UserControl {
        public DomainServicePaneSite() {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);
            // Clearing first keeps each resize from appending to the previous points; for a 200 by
            // 100 size the result is (1,100), (1,1), (200,1), (200,100).
            this.outline.Points.Clear();
            this.outline.Points.Add(new System.Windows.Point(1, this.ActualHeight));
            this.outline.Points.Add(new System.Windows.Point(1, 1));
            this.outline.Points.Add(new System.Windows.Point(this.ActualWidth, 1));
            this.outline.Points.Add(new System.Windows.Point(this.ActualWidth, this.ActualHeight));
        }//OnRenderSizeChange
    }
}
