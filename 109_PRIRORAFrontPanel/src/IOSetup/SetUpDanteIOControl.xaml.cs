using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.PriroraDragDrop;

namespace PRIRORA.FrontPanel.IOSetup
{
	public partial class SetUpDanteIOControl : UserControl
	{
		/// <summary>
		/// Assigned once in the constructor. It is a dependency property so XAML can bind to it.
		/// </summary>
		public static readonly DependencyProperty DeviceDropCommandProperty = DependencyProperty.Register(
			"DeviceDropCommand",
			typeof( DropCommand ),
			typeof( SetUpDanteIOControl ),
			new PropertyMetadata( null ) );

		/// <summary>
		/// Names the list, remote or configured, whose selection drives Focus.FocusedDevice.
		/// Changing it clears the selection in the previously focused list.
		/// </summary>
		public static readonly DependencyProperty FocusedListBoxProperty = DependencyProperty.Register(
			"FocusedListBox",
			typeof( PriroraListBox ),
			typeof( SetUpDanteIOControl ),
			new PropertyMetadata( null, (o, args) => { ( o as SetUpDanteIOControl ).OnFocusedListBoxChanged( args ); } ) );

		/// <summary>
		/// Matched against a drop target's Tag to recognise the `Create New` button.
		/// </summary>
		public static string CreateNewDeviceDropTag
		{
			get { return "Drop_CreateNew"; }
		}

		private const int WantConfigurationSelectionTimeout = 4000; // Time window to allow statemachine to catch up with user-triggered setup processes

		// For use in a short time window following a setup process, e.g. after creating a new configuration.
		private ushort? m_wantConfigurationSelection;
		private long m_wantConfigurationSelectionTimestamp;
		/// <summary>
		/// Reads as null once more than 4000 ms have passed since the last set. Set at t=0, a read
		/// at 3.9 s returns the Uid and a read at 4.1 s returns null. Setting null also restamps
		/// the time.
		/// </summary>
		private ushort? WantConfigurationSelection
		{
			get
			{
				// The timestamp starts at 0, so before the first set the elapsed time is huge and
				// this returns null.
				if ( StopwatchHelperFunctions.TimestampTicksToMilliseconds( Stopwatch.GetTimestamp() - m_wantConfigurationSelectionTimestamp ) > WantConfigurationSelectionTimeout )
				{
					return null; // Expired
				}
				return m_wantConfigurationSelection;
			}
			set
			{
				m_wantConfigurationSelection = value;
				m_wantConfigurationSelectionTimestamp = Stopwatch.GetTimestamp();
			}
		}

		public SetUpDanteIOControl()
		{
			InitializeComponent();

			DeviceDropCommand = new DropCommand( ExecuteDropDevice, CanExecuteDropDevice );
		}

		public DropCommand DeviceDropCommand
		{
			get { return (DropCommand)GetValue( DeviceDropCommandProperty ); }
			set { SetValue( DeviceDropCommandProperty, value ); }
		}

		public PriroraListBox FocusedListBox
		{
			get { return (PriroraListBox)GetValue( FocusedListBoxProperty ); }
			set { SetValue( FocusedListBoxProperty, value ); }
		}

		/// <summary>
		/// A drop on `Create New` is always allowed. Otherwise only a connected-device row dropped
		/// on a configured-device row is allowed, and only if both classifications are non-null and
		/// equal.
		/// </summary>
		private static bool CanExecuteDropDevice( object sender, DropCommandArgs commandArgs )
		{
			FrameworkElement dropTarget = commandArgs.DropTarget as FrameworkElement;
			if ( dropTarget != null && CreateNewDeviceDropTag.Equals( dropTarget.Tag ) )
			{
				// Dropping on `Create New` button; no validation needed
				return true;
			}

			DanteConnectedDeviceRowView dragRow = commandArgs.DragSource as DanteConnectedDeviceRowView;
			DanteConfiguredDeviceRowView dropRow = commandArgs.DropTarget as DanteConfiguredDeviceRowView;
			RemoteDeviceViewModel dragDevice = ( dragRow != null ? dragRow.DataContext : null ) as RemoteDeviceViewModel;
			OfflineDeviceViewModel dropDevice = ( dropRow != null ? dropRow.DataContext : null ) as OfflineDeviceViewModel;

			// NOTE: Get the classification directly known to the system (config-dependent); RemoteDevices are not dependent
			Classification deviceClassification = dragDevice != null ? dragDevice.Classification : null;
			Classification configClassification = dropDevice != null ? dropDevice.Classification : null;

			return deviceClassification != null && configClassification != null && deviceClassification.Equals( configClassification );
		}

		/// <summary>
		/// Does nothing unless the command parameter is a DanteIoSetupViewModel.
		/// </summary>
		private static void ExecuteDropDevice( object sender, DropCommandArgs commandArgs )
		{
			DanteIoSetupViewModel dataContext = commandArgs.SourceDropCommandParameter as DanteIoSetupViewModel;
			if ( dataContext != null )
			{
				DanteConnectedDeviceRowView dragRow = commandArgs.DragSource as DanteConnectedDeviceRowView;
				RemoteDeviceViewModel dragDevice = ( dragRow != null ? dragRow.DataContext : null ) as RemoteDeviceViewModel;

				FrameworkElement dropTarget = commandArgs.DropTarget as FrameworkElement;
				// Without a drag device, a drop on `Create New` falls through to the row branch.
				if ( dropTarget != null && CreateNewDeviceDropTag.Equals( dropTarget.Tag ) && dragDevice != null )
				{
					// `Create New` chosen, use drag's classification
					dataContext.OfflineDevices.CreateNewConfigurationForDevice( dragDevice.DeviceDomain.Name, dragDevice.Classification.Name );
				}
				else
				{
					DanteConfiguredDeviceRowView dropRow = commandArgs.DropTarget as DanteConfiguredDeviceRowView;
					OfflineDeviceViewModel dropDevice = ( dropRow != null ? dropRow.DataContext : null ) as OfflineDeviceViewModel;
					if ( dragDevice != null && dropDevice != null )
					{
						dataContext.StartAssignment( dragDevice, dropDevice );
					}
				}
			}
		}

		/// <summary>
		/// Bound to both MouseUp and TouchUp, so either kind of input moves focus to the tapped
		/// list.
		/// </summary>
		private void DeviceList_OnInputUp( object sender, InputEventArgs e )
		{
			PriroraListBox listBox = sender as PriroraListBox;
			if ( listBox != null )
			{
				// Just because FocusedListBox is being set does not _require_ that anything is selected (some lists start empty).
				FocusedListBox = listBox;
			}
		}

		private void DeviceList_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			DanteIoSetupViewModel dataContext = DataContext as DanteIoSetupViewModel;
			PriroraListBox listBox = sender as PriroraListBox;
			RemoteDeviceViewModel selectedDevice = ( listBox != null ? listBox.SelectedItem : null ) as RemoteDeviceViewModel;
			// The property callback runs after FocusedListBox already holds the new list. The
			// SelectionChanged raised by UnselectAll on the old list therefore lands here and is
			// ignored.
			if ( dataContext != null && Equals( listBox, FocusedListBox ) )
			{
				// No point in finishing/cancelling the assignment for each new device selection if the list selected is `unfocused`
				if ( dataContext.IsPerformingAssignment && selectedDevice != null && !selectedDevice.Equals( dataContext.AssignmentSourceDevice ) && !selectedDevice.Equals( dataContext.AssignmentTargetConfig ) )
				{
					dataContext.CancelAssignment();
				}
				dataContext.Focus.FocusedDevice = selectedDevice;
			}
		}

		protected void OnFocusedListBoxChanged( DependencyPropertyChangedEventArgs args )
		{
			PriroraListBox oldFocusedBox = args.OldValue as PriroraListBox;
			PriroraListBox newFocusedBox = args.NewValue as PriroraListBox;
			// Only one list shows a selection at a time.
			if ( oldFocusedBox != null && !oldFocusedBox.Equals( newFocusedBox ) )
			{
				oldFocusedBox.UnselectAll();
			}

			DanteIoSetupViewModel dataContext = DataContext as DanteIoSetupViewModel;
			RemoteDeviceViewModel selectedDevice = null;
			// For an empty or null list, FocusedDevice becomes null.
			if ( newFocusedBox != null && newFocusedBox.Items.Count > 0 )
			{
				// Setting SelectedIndex raises SelectionChanged on the now-focused list, so
				// DeviceList_OnSelectionChanged runs before the lines below.
				if ( newFocusedBox.SelectedIndex < 0 )
				{
					newFocusedBox.SelectedIndex = 0;
				}
				selectedDevice = newFocusedBox.Items[newFocusedBox.SelectedIndex] as RemoteDeviceViewModel;
			}
			if ( dataContext != null )
			{
				if ( dataContext.IsPerformingAssignment && selectedDevice != null && !selectedDevice.Equals( dataContext.AssignmentSourceDevice ) && !selectedDevice.Equals( dataContext.AssignmentTargetConfig ) )
				{
					dataContext.CancelAssignment();
				}
				dataContext.Focus.FocusedDevice = selectedDevice;
			}
		}

		private void ConfiguredDeviceRow_OnEditClick( object sender, EventArgs eventArgs )
		{
			DanteIoSetupViewModel dataContext = DataContext as DanteIoSetupViewModel;
			DanteConfiguredDeviceRowView dropRow = sender as DanteConfiguredDeviceRowView;
			OfflineDeviceViewModel dropDevice = ( dropRow != null ? dropRow.DataContext : null ) as OfflineDeviceViewModel;
			if ( dropRow != null && dropDevice != null && dataContext != null )
			{
				// Toggles edit mode per configuration Uid.
				if ( dataContext.EditingOfflineDevices.Contains( dropDevice.Uid ) )
				{
					dataContext.RemoveEditingOfflineDevice( dropDevice.Uid );
				}
				else
				{
					dataContext.AddEditingOfflineDevice( dropDevice.Uid );
				}
			}
		}

		private void ButtonWithContextMenu_OpenContext( object sender, RoutedEventArgs e )
		{
			FrameworkElement button = sender as FrameworkElement;
			if ( button != null )
			{
				button.ContextMenu.Placement = PlacementMode.Right;
				button.ContextMenu.PlacementTarget = button;
				button.ContextMenu.IsOpen = !button.ContextMenu.IsOpen; // Toggling is used since the ContextMenu doesn't support a Click behavior
			}
		}

		/// <summary>
		/// Returns true if it toggled a button's context menu or opened a MenuItem's submenu. A
		/// leaf MenuItem returns false, so the caller treats it as a selection.
		/// </summary>
		private bool TrySubmenu( object sender )
		{
			FrameworkElement button = sender as FrameworkElement;
			MenuItem menuItem = sender as MenuItem;
			if ( button != null && button.ContextMenu != null )
			{
				ButtonWithContextMenu_OpenContext( button, null );
				return true;
			}
			else if ( menuItem != null && menuItem.HasItems )
			{
				menuItem.IsSubmenuOpen = true;
				return true;
			}
			return false; // No submenu operation took place - Click/TouchUp should be processed.
		}

		private void CreateNewConfiguration( object sender )
		{
			MenuItem menuItem = sender as MenuItem;
			DanteIoSetupViewModel dataContext = DataContext as DanteIoSetupViewModel;
			if ( menuItem != null )
			{
				if ( dataContext != null && menuItem.CommandParameter is string )
				{
					string classification = menuItem.CommandParameter as string;

					dataContext.OfflineDevices.CreateNewConfigurationWithClassification( classification );
				}
				// The menu closes even when no configuration was created.
				NewConfigurationButton.ContextMenu.IsOpen = false;
			}
		}

		private void NewConfigurationMenuItem_OnClick( object sender, RoutedEventArgs e )
		{
			// Click is a bubbling routed event, so e.Source is the item actually clicked, which
			// may differ from sender.
			if ( !TrySubmenu( e.Source ) )
			{
				CreateNewConfiguration( e.Source );
			}
		}

		// As 'Click' is not processed on the touch Up event, we need to set up this special case handling.
		private void NewConfigurationMenuItem_OnTouchUp( object sender, TouchEventArgs e )
		{
			if ( !PRIRORA.TempestUtils.ProcessUtil.ShouldHandleTouchEvents )
			{
				return; // Only gets handled in a Tempest process
			}

			if ( !TrySubmenu( e.Source ) )
			{
				CreateNewConfiguration( e.Source );

				// Already called if lacking a submenu as the mouse event will come through, but, needed for TouchScreen hardware
				MenuItem menuItem = sender as MenuItem;
				// Touch does not close the context menu on its own, so the ancestor menu is closed
				// here.
				ContextMenu ancestorMenu = ( sender is MenuItem ? ( menuItem as FrameworkElement ).FindVisualParent<ContextMenu>() : null );
				if ( ancestorMenu != null )
				{
					ancestorMenu.IsOpen = false;
				}
			}
		}

		// Activating / deactivating the IO Tab will change pages and FocusedDevice, so `un-focus the link`
		private void SetUpDanteIOControl_OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			DanteIoSetupViewModel oldVm = e.OldValue as DanteIoSetupViewModel;
			DanteIoSetupViewModel newVm = e.NewValue as DanteIoSetupViewModel;
			// FocusedDevice is cleared only when the control loses its view model entirely.
			if ( e.NewValue == null && oldVm != null )
			{
				oldVm.Focus.FocusedDevice = null;
			}

			// Handlers are detached from the old view model before being attached to the new one.
			// Otherwise a swap would leave duplicate handlers and keep the old view model
			// referenced. Any assignment still running on the old view model is cancelled.
			if ( oldVm != null )
			{
				oldVm.OfflineDevices.DevicesCollectionChanged -= OfflineDevices_CollectionChanged;
				oldVm.OfflineDevices.NewConfigurationCreated -= OfflineDevices_NewConfigurationCreated;
				oldVm.OfflineDevices.ConfigurationLinked -= OfflineDevices_ConfigurationLinked;
				oldVm.CancelAssignment();
			}
			if ( newVm != null )
			{
				newVm.OfflineDevices.DevicesCollectionChanged += OfflineDevices_CollectionChanged;
				newVm.OfflineDevices.NewConfigurationCreated += OfflineDevices_NewConfigurationCreated;
				newVm.OfflineDevices.ConfigurationLinked += OfflineDevices_ConfigurationLinked;
			}
		}

		// Set up for refreshing IO Tab upon activation
		private void OfflineDevices_CollectionChanged( object sender, EventArgs e )
		{
			// Read once, because the getter can expire between two reads.
			ushort? selectOnUid = WantConfigurationSelection;
			if ( selectOnUid != null )
			{
				DanteIoSetupViewModel dataContext = DataContext as DanteIoSetupViewModel;
				if ( dataContext != null )
				{
					// If the Uid is not in Devices yet, the request stays pending until a later
					// change adds it or the 4000 ms pass.
					OfflineDeviceViewModel wantSelectDevice = dataContext.OfflineDevices.Devices.FirstOrDefault( ( device ) => device.Uid == selectOnUid.Value );
					if ( wantSelectDevice != null )
					{
						ConfiguredDeviceList.SelectedItem = wantSelectDevice;
						FocusedListBox = ConfiguredDeviceList;
						// Cleared after use so later collection changes don't force the selection
						// again.
						WantConfigurationSelection = null; // Not sure if we should forget about this info..
					}
				}
			}

			// Refresh panel's `Sorted` device collection
			CollectionViewSource sortedDevicesViewSource = SetUpDanteIOControlPanel.TryFindResource( "SortedOfflineDevices" ) as CollectionViewSource;
			if ( sortedDevicesViewSource != null )
			{
				// No live shaping is set on this view, so it does not re-sort by itself. Refresh
				// re-applies the sort.
				sortedDevicesViewSource.View.Refresh();
			}
		}

		private void SortedRemoteDevices_OnFilter( object sender, FilterEventArgs e )
		{
			// RemoteDevices in the `RemoteList` need to be sortedand filtered so that they do not glitch/ the selected 
			// device can disappear during connectivity reconfiguration, and devices by `identity` will have a
			// repeatable sort order over enumeration changes e.g. adding a remote device during enumeration.
			RemoteDeviceViewModel device = e.Item as RemoteDeviceViewModel;
			// Non-remote items keep FilterEventArgs' default Accepted of true.
			if ( device == null )
			{
				return;
			}

			// FILTER: only devices that are `Detected` in the remotes list (the rest are confusing as only configured devices
			// can be edited, added etc.)
			e.Accepted = device.DeviceDomain.NetworkStatus.Equals( NetworkStatus.Detected );
		}

		private void SetUpDanteIOControl_OnIsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Hiding the control always cancels a pending assignment.
			if ( !IsVisible )
			{
				// Just in case of accidental hotkey navigation, etc.
				DanteIoSetupViewModel dataContext = DataContext as DanteIoSetupViewModel;
				if ( dataContext != null )
				{
					dataContext.CancelAssignment();
				}
			}
		}

		private void OfflineDevices_NewConfigurationCreated( object sender, OfflineDeviceValueEventArgs offlineDeviceValueEventArgs )
		{
			if ( offlineDeviceValueEventArgs != null && offlineDeviceValueEventArgs.OfflineDevice != null )
			{
				// Temporary hack for retaining configured device selection after refreshing a view of offline devices
				WantConfigurationSelection = offlineDeviceValueEventArgs.OfflineDevice.Uid;
			}
		}

		private void OfflineDevices_ConfigurationLinked( object sender, IntValueEventArgs e )
		{
			if ( e != null )
			{
				// Temporary hack for retaining configured device selection after refreshing a view of offline devices
				WantConfigurationSelection = (ushort)e.IntValue;
			}
		}
	}
}
