/*
 * WPF user control code-behind whose constructor only loads the markup-defined layout and adds no
 * behavior.
 */
using GUIUtils;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for RoutingDomainListsView.xaml
    /// </summary>
    public partial class RoutingDomainListsView : UserControl
    {
        public RoutingDomainListsView()
        {
            InitializeComponent();
        }
    }
}
