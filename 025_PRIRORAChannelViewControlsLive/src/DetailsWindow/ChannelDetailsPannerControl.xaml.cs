using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for ChannelDetailsPannerControl.xaml
	/// </summary>
	public partial class ChannelDetailsPannerControl : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML that hosts PanDetailsControl.
		/// </summary>
		public ChannelDetailsPannerControl()
		{
			InitializeComponent();
		}
	}
}
