/*
 * Code-behind whose constructor only calls InitializeComponent to build the control from its XAML
 * markup; nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.SmallScreen.Plugins;
using PRIRORA.BrariTor.Controllers;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for LmcControl.xaml
    /// </summary>
    public partial class LmcControl
    {
        public LmcControl()
        {
            InitializeComponent();
        }
    }
}
