using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
	/// <summary>
	/// Interaction logic for StripUpperButtonsView.xaml
	/// </summary>
	public partial class StripUpperButtonsView : Canvas
	{
		/// <summary>
		/// Canvas whose content is defined in its XAML.
		/// </summary>
		public StripUpperButtonsView()
		{
			this.InitializeComponent();
		}
	}
}
