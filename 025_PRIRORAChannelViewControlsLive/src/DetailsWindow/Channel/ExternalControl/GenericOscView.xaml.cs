/*
 * Code-behind that only calls InitializeComponent to build the control from its markup, adding
 * nothing else.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel.ExternalControl
{
	/// <summary>
	/// Interaction logic for GenericOscView.xaml
	/// </summary>
	public partial class GenericOscView : UserControl
    {
        public GenericOscView()
        {
            InitializeComponent();
        }
	}
}
