/*
 * Code-behind whose constructor only runs InitializeComponent, which builds the control from its
 * XAML markup; there is no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.SmallScreen.Plugins;
using PRIRORA.BrariTor.Controllers;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for BusCompControl.xaml
    /// </summary>
    public partial class BusCompControl
    {
        public BusCompControl()
        {
            InitializeComponent();
        }
    }
}
