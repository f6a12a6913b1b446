/*
 * Code-behind that only loads the control's XAML layout through InitializeComponent.
 */
using System.CodeDom.Compiler;

#pragma warning disable 1591

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for PathTypesBlockControl.xaml
    /// </summary>
    public partial class PathTypesBlockControl
    {
        public PathTypesBlockControl()
        {
            InitializeComponent();
        }
    }
}
