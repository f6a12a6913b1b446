using PRIRORA.AssignerLib;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Assigner function representing the IP addresses of a specified device.
	/// </summary>
	public sealed class DeviceIpAddressesAssignerFunction : AssignerFunction, IDeviceControlComponent
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="functionId">The IPAS function id for this assigner function.</param>
		public DeviceIpAddressesAssignerFunction(FunctionId functionId)
			: base(functionId,
			       DisplayAs.DisplayAsStringList,
			       null,
			       InputValidity.InputInvalid,
			       OutputValidity.OutputValid,
			       DisplayUnits.DisplayUnitsUnknown,
			       LedColourType.NotSet,
			       true)
		{
		}

		/// <summary>
		/// Gets or sets the device selected by this control. 
		/// </summary>
		public PRIRORA.IODevice.DeviceDriverBase DeviceDriver
		{
			get { return Device; }
			set
			{
				// Reassigning the same device does nothing, so handlers are never subscribed
				// twice.
				if (value == Device)
					return;

				// Handlers are removed from the old device before the swap so it no longer
				// triggers refreshes.
				if (Device != null)
				{
					Device.NetworkConnectionsChanged -= HandleControllerNetworkConnectionsChanged;
					Device.IsOnlineChanged -= HandleControllerStatusChanged;
				}
				// A driver of another type is stored as null, so the control then shows as empty.
				Device = value as DanteDeviceDriver;
				if (Device != null)
				{
					Device.IsOnlineChanged += HandleControllerStatusChanged;
					Device.NetworkConnectionsChanged += HandleControllerNetworkConnectionsChanged;
				}
				// Validity is updated before the refresh so displays get the new state together
				// with the value.
				HandleControllerChange();
				Refresh();
			}
		}

		private DanteDeviceDriver Device { get; set; }

		#region Implementation Details

		private System.Collections.Generic.List<string> DeviceIpAddressStrings()
		{
			// Null when no device is selected; the display then gets a null list.
			return Device?.GetIpAddressStrings();
		}

		private void HandleControllerChange()
		{
			// With no device the output is valid but empty rather than invalid (this version's
			// OutputValidity has no valid-empty value: both are OutputValid).
			SetOutputValidity(OutputValidity.OutputValid, true);
		}

		private void Refresh()
		{
			SendToDisplays(new StringListValueEventArgs(DeviceIpAddressStrings()));
		}

		#region Event Handlers

		private void HandleControllerNetworkConnectionsChanged(object sender, System.EventArgs e)
		{
			Refresh();
		}

		private void HandleControllerStatusChanged(object sender, System.EventArgs e)
		{
			Refresh();
		}

		#endregion

		#endregion

		#region Overrides of AssignerFunction
		/// <summary>
		/// The control is display-only; input is ignored, matching InputValidity.Invalid.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}
		#endregion

		/// <summary>
		/// Function to build controller function components for this class.
		/// </summary>
		public class Factory : IBuildsDeviceControlComponent
		{
			/// <summary>
			/// Builds an instance of this class.
			/// </summary>
			/// <param name="section">The domain in which the function is hosted.</param>
			/// <param name="index">The index at which the function is hosted within its domain.</param>
			/// <returns>The newly created component.</returns>
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity section, int index)
			{
				// One instance is built per device index within the section.
				return new DeviceIpAddressesAssignerFunction(new FunctionId("DeviceIpAddresses", section, index));
			}
		}
	}
}
