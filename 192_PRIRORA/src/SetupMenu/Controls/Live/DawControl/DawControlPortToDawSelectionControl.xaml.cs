/*
 * Forwards button clicks to the view model: the click handler takes the clicked button's Tag and
 * passes it unchanged to Input on the DataContext, when that DataContext is a
 * DawControlPortToDawSelectionViewModel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.SetupMenu.ViewModels.Live.DawControl;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.SetupMenu.Controls.Live.DawControl
{
	/// <summary>
	/// Interaction logic for DawControlPortToDawSelectionControl.xaml
	/// </summary>
	public partial class DawControlPortToDawSelectionControl
	{
		public DawControlPortToDawSelectionControl()
		{
			InitializeComponent();
		}

		private void Button_OnClick(object sender, RoutedEventArgs e)
		{
			// Clicks from anything other than an PriroraButton are ignored.
			if (!(sender is PriroraButton button))
			{
				return;
			}
			ProcessPortToDawSelection(button.Tag);
		}

		private void ProcessPortToDawSelection(object tag)
		{
			// If DataContext is unset or of another type, the as-cast yields null and the click is
			// dropped without any error.
			GetViewModel()?.Input(tag);
		}

		private DawControlPortToDawSelectionViewModel GetViewModel()
		{
			return DataContext as DawControlPortToDawSelectionViewModel;
		}
	}
}
