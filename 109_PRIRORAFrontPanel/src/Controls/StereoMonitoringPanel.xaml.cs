using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for StereoMonitoringPanel.xaml
	/// </summary>
	public partial class StereoMonitoringPanel : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements are null until it runs.
		/// </summary>
		public StereoMonitoringPanel()
		{
			InitializeComponent();
		}

	}
}
