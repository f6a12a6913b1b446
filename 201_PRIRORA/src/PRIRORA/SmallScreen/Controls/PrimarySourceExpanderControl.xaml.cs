/*
 * Code-behind for a UserControl whose constructor only calls InitializeComponent to build it from
 * its XAML markup, adding no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.SmallScreen.Plugins;
using PRIRORA.BrariTor.Controllers;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for PrimarySourceExpanderControl.xaml
    /// </summary>
    public partial class PrimarySourceExpanderControl : UserControl
    {
        public PrimarySourceExpanderControl()
        {
            InitializeComponent();
        }
    }
}
