/*
 * Code-behind for a tabbed device view. On every tab change it refreshes the naming schemes for
 * the tab reported as CurrentTab and turns the view menu on or off.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Devices;

/// <summary>
/// Interaction logic for Ml3232View.xaml
/// </summary>
public partial class Ml3232View
{
    public Ml3232View()
    {
        InitializeComponent();
    }
    /// <summary>
    /// The "as" cast yields null for no selection or for an item that is not a TabItem.
    /// </summary>
    protected override DependencyObject CurrentTab => TabControl.SelectedItem as TabItem;
    private void TabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selecting the setup tab disables the view menu, and any other tab re-enables it.
        ViewMenuIsEnabled = !SetupTabItem.IsSelected;
        RefreshNamingSchemes();
    }
}
