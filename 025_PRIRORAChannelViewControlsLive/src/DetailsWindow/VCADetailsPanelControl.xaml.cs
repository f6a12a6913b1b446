/*
 * Code-behind for a VCA details panel that adds no logic beyond loading its XAML layout.
 */
using System.Windows.Controls;
using ChannelView.ViewModels.Live.DetailsWindow;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for VCADetailsPanelControl.xaml
	/// </summary>
	public partial class VCADetailsPanelControl : UserControl
	{
		public VCADetailsPanelControl()
		{
			InitializeComponent();
		}
	}
}
