/*
 * Lets a WPF control act as a selection strip for a bound DriveDirectoryManager. A touch or left
 * click either switches the link on at once when its link mode is Instant, or passes this strip to
 * the assigned selection manager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
	/// <summary>
	/// Interaction logic for TextFileStackDirectoryManager.xaml
	/// </summary>
	public partial class TextFileStackDirectoryManager : UserControl, ISelectionStrip
	{
		/// <summary>
		/// Must be assigned before any non-Instant selection, since HandleSelect calls it without a
		/// null check.
		/// </summary>
		private ISelectionManager selectionManager;

		public TextFileStackDirectoryManager()
		{
			InitializeComponent();
		}

		ISelectionManager ISelectionStrip.SelectionManager
		{
			get => selectionManager;
			set => selectionManager = value;
		}

		/// <summary>
		/// Null when the DataContext is not a DriveDirectoryManager.
		/// </summary>
		PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (DataContext as DriveDirectoryManager)?.LinkSelect;

		bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

		private void HandleSelect()
		{
			var drd = DataContext as DriveDirectoryManager;
			if (drd == null) return;


			if (drd.LinkMode.Value == PathLinkMode.Instant)
			{
				drd.LinkSelect.SendOn();
			}
			else
			{
				((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
			}
		}

		private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
		{
			HandleSelect();
		}

		private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Mouse events promoted from touch or stylus carry a StylusDevice, so skipping them
			// stops one touch from selecting twice.
			if (e.StylusDevice != null) return;

			HandleSelect();
		}
	}
}
