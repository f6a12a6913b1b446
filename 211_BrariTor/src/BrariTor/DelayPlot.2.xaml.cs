/*
 * Redraws the outline shape so it follows the control's edges each time the control is resized.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrariTor
{

	/// <summary>
	/// Interaction logic for DelayPlot.xaml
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

			// Clearing first stops points piling up across resizes. The path runs from bottom-left
			// up to top-left, across to top-right, then down to bottom-right, so the bottom edge
			// stays open.
			outline.Points.Clear();
			outline.Points.Add(new System.Windows.Point(1, ActualHeight));
			outline.Points.Add(new System.Windows.Point(1, 1));
			outline.Points.Add(new System.Windows.Point(ActualWidth, 1));
			outline.Points.Add(new System.Windows.Point(ActualWidth, ActualHeight));
		}
	}
}
