/*
 * Code-behind for a user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for MultiFormatMonitoringBassPanel.xaml
	/// </summary>
	public partial class MultiFormatMonitoringBassPanel : UserControl
	{
		public MultiFormatMonitoringBassPanel()
		{
			InitializeComponent();
		}
	}
}
