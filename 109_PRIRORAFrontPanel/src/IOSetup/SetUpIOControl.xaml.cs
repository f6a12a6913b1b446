/*
 * UserControl whose content is declared in XAML; its constructor only runs InitializeComponent to
 * load it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for SetUpIOControl.xaml
    /// </summary>
    public partial class SetUpIOControl : UserControl
    {
        public SetUpIOControl()
        {
            InitializeComponent();
        }
    }
}
