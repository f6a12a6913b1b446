/*
 * Code-behind for the tablet connections list view; it only loads the content defined in XAML.
 */
#region

using System.Windows.Controls;

#endregion

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    ///     Interaction logic for TabletConnectionsListView.xaml
    /// </summary>
    public partial class TabletConnectionsListView : UserControl
    {
        public TabletConnectionsListView()
        {
            InitializeComponent();
        }
    }
}
