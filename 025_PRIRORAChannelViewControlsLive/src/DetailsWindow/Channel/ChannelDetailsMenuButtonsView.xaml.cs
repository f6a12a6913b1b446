/*
 * Code-behind that only builds the user control's XAML-defined content through InitializeComponent
 * and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow.Channel
{
	/// <summary>
    /// Interaction logic for ChannelDetailsMenuButtonsView.xaml
    /// </summary>
    public partial class ChannelDetailsMenuButtonsView : UserControl
    {
	    public ChannelDetailsMenuButtonsView()
	    {
		    InitializeComponent();
	    }
	}
}
