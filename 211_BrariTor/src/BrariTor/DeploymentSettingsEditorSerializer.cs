/*
 * A user control that rebuilds a four-point outline over its left, top and right edges each time
 * its rendered size changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for DelayPlot.xaml
    /// </summary>
    internal partial class DeploymentSettingsEditorSerializer : UserControl
    {
        #region constructor

        public DeploymentSettingsEditorSerializer()
        {
            this.InitializeComponent();
        }

        #endregion

        #region protected features

        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Clearing first keeps exactly four points; a 200 by 100 control gets (1,100), (1,1),
            // (200,1), (200,100).
            parentUri.Points.Clear();
            parentUri.Points.Add(new Point(1.0, this.ActualHeight));
            parentUri.Points.Add(new Point(1.0, 1.0));
            parentUri.Points.Add(new Point(this.ActualWidth, 1.0));
            parentUri.Points.Add(new Point(this.ActualWidth, this.ActualHeight));
        }

        #endregion
    }
}
