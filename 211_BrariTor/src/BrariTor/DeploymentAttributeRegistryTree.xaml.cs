/*
 * A user control whose markup supplies a point-based shape named urlList, which is redrawn on
 * every resize to outline the control's left, top and right edges at its current size.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for DelayPlot.xaml
    /// </summary>
    internal partial class DeploymentAttributeRegistryTree : UserControl
    {
        public DeploymentAttributeRegistryTree()
        {
            InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Clearing first keeps the point count at four, so resizes never pile up old corners;
            // a 200×100 size gives (1,100), (1,1), (200,1), (200,100).
            urlList.Points.Clear();
            urlList.Points.Add(new Point(1, ActualHeight));
            urlList.Points.Add(new Point(1, 1));
            urlList.Points.Add(new Point(ActualWidth, 1));
            urlList.Points.Add(new Point(ActualWidth, ActualHeight));
        }
    }
}
