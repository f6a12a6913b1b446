/*
 * Code-behind for a details control that adds no logic beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for MGDetailsControl.xaml
	/// </summary>
	public partial class MGDetailsControl : UserControl
	{
		public MGDetailsControl()
		{
			InitializeComponent();
		}
	}
}
