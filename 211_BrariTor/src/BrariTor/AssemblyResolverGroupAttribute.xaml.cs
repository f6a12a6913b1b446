namespace BrariTor {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DelayPlot.xaml
    /// </summary>
    internal partial class DelayPlot : UserControl {
        public DelayPlot() {
            this.InitializeComponent();
        }
        /// <summary>
        /// Points run up the left edge, across the top and down the right edge, leaving the bottom
        /// open; x and y start at 1 so the 1-pixel stroke is not clipped at the edge.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);

            // Redefine Plotter so the corners of the outside rectangle make an angle
            this.polyline.Points.Clear();
            this.polyline.Points.Add(new Point(1, this.ActualHeight));
            this.polyline.Points.Add(new Point(1, 1));
            this.polyline.Points.Add(new Point(this.ActualWidth, 1));
            this.polyline.Points.Add(new Point(this.ActualWidth, this.ActualHeight));
        }
    }
}
