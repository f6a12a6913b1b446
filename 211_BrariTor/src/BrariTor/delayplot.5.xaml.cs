/*
 * Rebuilds the point list of activeManager whenever the control's rendered size changes, so the
 * outline follows the control's left, top and right edges.
 */
namespace BrariTor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Interaction logic for delayplot.xaml
    /// </summary>
    internal partial class OptionsManagerConditionInfo : UserControl
    {
        /// <summary>
        /// Instantiates a new instance of <see cref="OptionsManagerConditionInfo" />.
        /// </summary>
        public OptionsManagerConditionInfo()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Clearing first stops each resize from appending four more points to the old ones.
            this.activeManager.Points.Clear();
            // Runs bottom-left, top-left, top-right, bottom-right, leaving the bottom open; at
            // 200x50 this gives (1,50), (1,1), (200,1), (200,50).
            this.activeManager.Points.Add(new Point(1, this.ActualHeight));
            this.activeManager.Points.Add(new Point(1, 1));
            this.activeManager.Points.Add(new Point(this.ActualWidth, 1));
            this.activeManager.Points.Add(new Point(this.ActualWidth, this.ActualHeight));
        }
    }
}
