/*
 * Code-behind for a headered content control with no logic beyond loading its XAML markup in the
 * constructor.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    /// <summary>
    /// Interaction logic for BlacklightConfigurationView.xaml
    /// </summary>
    public partial class BlacklightConfigurationView : HeaderedContentControl
    {
        public BlacklightConfigurationView()
        {
            InitializeComponent();
        }
    }
}
