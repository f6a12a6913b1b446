/*
 * Code-behind for the input parameters context view; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips.Input
{
    /// <summary>
    /// Interaction logic for InputParamsContextView.xaml
    /// </summary>
    public partial class InputParamsContextView
    {
        public InputParamsContextView()
        {
            InitializeComponent();
        }

    }
}
