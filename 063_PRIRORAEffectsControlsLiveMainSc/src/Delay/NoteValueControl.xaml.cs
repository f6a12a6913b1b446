/*
 * Shows a context menu of note values beside the control and passes the chosen value to an
 * EnumValueAssignerControlViewModel. The Checked state drives the menu: a click flips it, and
 * OnCheckedChanged opens the menu to the right or closes it. Picking an item or closing the menu
 * sets Checked back to false.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
	/// <summary>
	/// Interaction logic for NoteValueControl.xaml
	/// </summary>
	public partial class NoteValueControl
	{
		public NoteValueControl()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			Click += OnClick;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			UpdateContextMenu();
		}

		private void UpdateContextMenu()
		{
			// A ContextMenu does not take its owner's DataContext, so it is copied over on each
			// change. A missing menu is skipped.
			var contextMenu = ContextMenu;
			if (contextMenu != null) contextMenu.DataContext = DataContext;
		}

		private void OnClick(object sender, RoutedEventArgs routedEventArgs)
		{
			ToggleOpen();
		}

		private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void ToggleOpen()
		{
			Checked = !Checked;
		}

		private void Close()
		{
			Checked = false;
		}

		private void UpdateSettings(PriroraButton sender)
		{
			// A value is sent, as its integer, only when the view model has the expected type and
			// the clicked button carries a NoteValue. The menu closes either way.
			var vm = DataContext as EnumValueAssignerControlViewModel;
			if (vm != null)
			{
				object val = sender.DataContext;
				if (val is NetworkTypes.Enums.NoteValue)
				{
					vm.RequestSetValue((int)val);
				}
			}
			Close();
		}

		protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
		{
			base.OnCheckedChanged(args);
			if (Checked)
			{
				ContextMenu.PlacementTarget = this;
				ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                ContextMenu.IsOpen = true;
			}
			else
			{
                ContextMenu.IsOpen = false;
			}
		}

		private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
		{
			UpdateSettings(sender as PriroraButton);
		}

		private void ContextMenuItem_OnTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
		{
			UpdateSettings(sender as PriroraButton);
		}
	}
}
