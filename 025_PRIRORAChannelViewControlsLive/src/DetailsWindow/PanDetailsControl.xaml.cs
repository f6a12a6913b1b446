using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for PanDetailsControl.xaml
	/// </summary>
	public partial class PanDetailsControl : UserControl
	{
		/// <summary>
		/// Code-behind only loads the XAML with the pan fader view.
		/// </summary>
		public PanDetailsControl()
		{
			InitializeComponent();
		}
	}
}
