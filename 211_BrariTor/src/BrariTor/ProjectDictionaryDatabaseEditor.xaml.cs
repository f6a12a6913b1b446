/*
 * Draws an open outline along the left, top and right edges, rebuilding ActualLine's points
 * whenever the control's rendered size changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for DelayPlot.xaml
    /// </summary>
    internal partial class ProjectDictionaryDatabaseEditor : UserControl
    {
        public ProjectDictionaryDatabaseEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Draws the outline 
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Clearing first keeps exactly four points; for example, a 50×20 control gives (1,20),
            // (1,1), (50,1), (50,20), which leaves the bottom edge open.
            ActualLine.Points.Clear();
            ActualLine.Points.Add(new Point(1, ActualHeight));
            ActualLine.Points.Add(new Point(1, 1));
            ActualLine.Points.Add(new Point(ActualWidth, 1));
            ActualLine.Points.Add(new Point(ActualWidth, ActualHeight));
        }
    }
}
