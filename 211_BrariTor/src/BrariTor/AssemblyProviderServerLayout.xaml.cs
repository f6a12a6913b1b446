/*
 * A user control that, each time its rendered size changes, rebuilds the borderLine point list as
 * an open outline running up the left edge, across the top and down the right edge, so the bottom
 * side is never drawn.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for AssemblyProviderServerLayout.xaml
    /// </summary>
    internal partial class AssemblyProviderServerLayout : UserControl
    {
        public AssemblyProviderServerLayout()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Clearing first stops each resize from adding to the previous outline.
            this.borderLine.Points.Clear();
            this.borderLine.Points.Add(new Point(1, this.ActualHeight));
            this.borderLine.Points.Add(new Point(1, 1));
            this.borderLine.Points.Add(new Point(this.ActualWidth, 1));
            this.borderLine.Points.Add(new Point(this.ActualWidth, this.ActualHeight));
        }
    }
}
