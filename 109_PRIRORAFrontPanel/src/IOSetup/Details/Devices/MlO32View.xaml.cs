/*
 * Code-behind for a tabbed device view. It exposes the selected tab as CurrentTab and, on each
 * selection change, updates the view menu and refreshes the naming schemes.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details.Devices;

/// <summary>
/// Interaction logic for MlO32View.xaml
/// </summary>
public partial class MlO32View
{
	public MlO32View()
	{
		InitializeComponent();
	}
	/// <summary>
	/// This is null if the selection is empty or is not a TabItem.
	/// </summary>
	protected override DependencyObject CurrentTab => TabControl.SelectedItem as TabItem;
	private void TabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// The view menu is enabled unless the setup tab is selected.
		ViewMenuIsEnabled = !SetupTabItem.IsSelected;
		RefreshNamingSchemes();
	}
}
