/*
 * Code-behind that only loads the control's XAML, with no added logic.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	public partial class ManualRouteInsert : UserControl
	{
		public ManualRouteInsert()
		{
			this.InitializeComponent();
		}
	}
}
