/*
 * Code-behind that only runs InitializeComponent to build the control from XAML, with no handlers
 * or fields.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.ExternalControl
{
	/// <summary>
	/// Interaction logic for LisaMasterView.xaml
	/// </summary>
	public partial class LisaMasterView : UserControl
    {
        public LisaMasterView()
        {
            InitializeComponent();
        }
	}
}
