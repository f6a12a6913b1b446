using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for MultiFormatMonitoringControl.xaml
	/// </summary>
	public partial class MultiFormatMonitoringControl : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements are null until it runs.
		/// </summary>
		public MultiFormatMonitoringControl()
		{
			InitializeComponent();
		}
	}
}
