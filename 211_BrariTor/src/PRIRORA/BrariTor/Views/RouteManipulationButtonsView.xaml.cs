/*
 * WPF user control code-behind with no logic of its own; construction only loads its markup.
 */
using GUIUtils;
using System.Windows.Controls;
using UApplication = System.Windows.Application;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for RouteManipulationButtonsView.xaml
    /// </summary>
    public partial class RouteManipulationButtonsView : UserControl
    {
        public RouteManipulationButtonsView()
        {
            // Any later setup must follow this call.
            this.InitializeComponent();
        }
    }
}
