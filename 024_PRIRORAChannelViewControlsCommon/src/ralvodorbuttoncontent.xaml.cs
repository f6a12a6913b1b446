/*
 * Code-behind for RalvodorButtonContent; its constructor only builds the XAML-defined content by
 * calling InitializeComponent.
 */
using System.Windows.Controls;
using PRIRORA.GUIUtils.HelperClasses;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for RalvodorButtonContent.xaml
    /// </summary>
    public partial class RalvodorButtonContent : UserControl
    {
        public RalvodorButtonContent()
        {
            InitializeComponent();
        }
    }
}
