/*
 * Keeps recorder routing in step with whichever MADI port entry becomes selected in this control.
 * A newly selected SelectionContentControl hands its port view model to SubscribeToMadiPortVm. For
 * a device-backed port, the port's Devices PropertyChanged is watched so that a "DeviceElement"
 * change runs the refresh again. Each refresh finds the port's recorder settings and the
 * IoSetupViewModel on the parent SetUpIOControl. It then links the settings to the recorder
 * routing model and selects the matching recorder, or RecorderHostId.None when the port has no
 * recorder settings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.IO;
using PRIRORA.ViewModel.IO.Device;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup
{
	public partial class SetUpGeneralIOControl : FocusedContextControl
	{
		/// <summary>
		/// Set on the first successful lookup. It stays null until the parent SetUpIOControl and
		/// its DataContext exist, so a lookup made before loading simply fails and is retried on
		/// the next call.
		/// </summary>
		private IoSetupViewModel m_cachedIoSetupVm;
		/// <summary>
		/// The current port; null when the selected item's DataContext is not a MadiPortViewModel.
		/// </summary>
		private MadiPortViewModel m_subscribedMadiPortVm;

		public SetUpGeneralIOControl()
			: base()
		{
			InitializeComponent();
		}

		private bool TryGetIoSetupVm( out IoSetupViewModel ioSetupVm )
		{
			ioSetupVm = null;
			if ( m_cachedIoSetupVm == null )
			{
				SetUpIOControl ioSetupControl = this.FindVisualParent<SetUpIOControl>();
				if ( ioSetupControl == null )
				{
					return false; // Parent setup control not yet loaded; cannot find VM
				}
				IoSetupViewModel ioSetupVm2 = ioSetupControl.DataContext as IoSetupViewModel;
				if ( ioSetupVm2 == null )
				{
					return false; // IO Setup VM not yet loaded; cannot fetch routing VM
				}

				m_cachedIoSetupVm = ioSetupVm2; // Only fetching once, the IO's IoSetupViewModel will not change its VM
			}

			ioSetupVm = m_cachedIoSetupVm;
			return true;
		}

		/// <summary>
		/// A DanteBulkIOViewModel carries its own recorder settings. A DeviceBulkIOPortViewModel
		/// takes them from its device element, or from a device stack's First element. Returns
		/// false for null or any other port type.
		/// </summary>
		private bool TryGetRecorderSettingsFromMadiPortVm( MadiPortViewModel madiPortVm, out RecorderSettingsViewModel recorderSettingsVm )
		{
			recorderSettingsVm = null;

			DanteBulkIOViewModel dbioVm = madiPortVm as DanteBulkIOViewModel;
			if ( dbioVm != null )
			{
				recorderSettingsVm = dbioVm.RecorderSettings;
			}
			else
			{
				DeviceBulkIOPortViewModel devDbioVm = madiPortVm as DeviceBulkIOPortViewModel;
				if ( devDbioVm != null )
				{
					DeviceElementViewModel deviceElementVm = devDbioVm.Devices.DeviceElement;
					GenericMadiDeviceViewModel madiDeviceVm = null;

					DeviceStackViewModel deviceStackVm = deviceElementVm as DeviceStackViewModel;
					if ( deviceStackVm != null )
					{
						madiDeviceVm = deviceStackVm.First as GenericMadiDeviceViewModel;
					}
					else
					{
						madiDeviceVm = deviceElementVm as GenericMadiDeviceViewModel;
					}

					if ( madiDeviceVm != null )
					{
						recorderSettingsVm = madiDeviceVm.RecorderSettings;
					}
				}
			}

			return recorderSettingsVm != null;
		}

		private void SubscribeToMadiPortVm( MadiPortViewModel madiPortVm )
		{
			// The old port is detached before it is replaced, so a port that is no longer selected
			// cannot trigger refreshes.
			DeviceBulkIOPortViewModel oldDevDbioVm = m_subscribedMadiPortVm as DeviceBulkIOPortViewModel;
			if ( oldDevDbioVm != null )
			{
				oldDevDbioVm.Devices.PropertyChanged -= MadiPortVm_DevicesPropertyChanged;
			}

			m_subscribedMadiPortVm = madiPortVm;

			DeviceBulkIOPortViewModel newDevDbioVm = m_subscribedMadiPortVm as DeviceBulkIOPortViewModel;
			if ( newDevDbioVm != null )
			{
				newDevDbioVm.Devices.PropertyChanged += MadiPortVm_DevicesPropertyChanged;
			}

			RefreshRecorderConfiguration();
			RefreshRecorderSelection();
		}

		private void RefreshRecorderConfiguration()
		{
			RecorderSettingsViewModel recorderSettingsVm;
			IoSetupViewModel ioSetupVm;
			if ( TryGetRecorderSettingsFromMadiPortVm( m_subscribedMadiPortVm, out recorderSettingsVm ) && TryGetIoSetupVm( out ioSetupVm ) )
			{
				recorderSettingsVm.RoutingViewModel = ioSetupVm.RecorderRoutingVM;
			}
		}

		private void RefreshRecorderSelection()
		{
			IoSetupViewModel ioSetupVm;
			if ( TryGetIoSetupVm( out ioSetupVm ) )
			{
				RecorderSettingsViewModel recorderSettingsVm;
				if ( TryGetRecorderSettingsFromMadiPortVm( m_subscribedMadiPortVm, out recorderSettingsVm ) )
				{
					// Grab the recorder instance from the MadiPortVM for a bit more 'resiliency'. The recorderSettingsVm will be bound to the configuration inside the ourput.
					ioSetupVm.RecorderRoutingVM.SetSelectedRecorder( m_subscribedMadiPortVm.Regularity, m_subscribedMadiPortVm.Regular, m_subscribedMadiPortVm.Index );
				}
				else
				{
					// Also reached when no port is subscribed, because both casts in
					// TryGetRecorderSettingsFromMadiPortVm yield null for a null port.
					ioSetupVm.RecorderRoutingVM.SetSelectedRecorder( RecorderHostId.None );
				}
			}
		}

		private void MadiPortVm_DevicesPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			DeviceBulkIOPortViewModel port = m_subscribedMadiPortVm as DeviceBulkIOPortViewModel;
			if ( port == null )
			{
				return;
			}
			// Only a DeviceElement change can alter which device supplies the recorder settings,
			// so other property changes are ignored.
			if ( e.PropertyName.Equals( "DeviceElement" ) )
			{
				RefreshRecorderConfiguration();
				RefreshRecorderSelection();
			}
		}

		protected void SelectionContentControl_IsSelectedChanged( object sender, RoutedEventArgs e )
		{
			base.SelectionContentControl_IsSelectedChanged( sender, e );

			SelectionContentControl selectionControl = e.OriginalSource as SelectionContentControl;
			PriroraAssert.Assert( selectionControl != null );
			// Deselection is ignored, so the last selected port stays subscribed until another
			// entry becomes selected.
			if ( !selectionControl.IsSelected )
			{
				return;
			}

			// May be null. Subscribing null detaches the previous port and clears the recorder
			// selection.
			MadiPortViewModel madiPortVM = selectionControl.DataContext as MadiPortViewModel;
			SubscribeToMadiPortVm( madiPortVM );
		}
	}
}
