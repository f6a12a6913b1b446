/*
 * Code-behind whose constructor only calls InitializeComponent to build the control from XAML; no
 * other logic.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.BrariTor.Controllers;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for Param6EqControl.xaml
    /// </summary>
    public partial class Param6EqControl
    {
        public Param6EqControl()
        {
            InitializeComponent();
        }
    }
}
