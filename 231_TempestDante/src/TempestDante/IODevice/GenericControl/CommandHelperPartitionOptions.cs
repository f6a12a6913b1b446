/*
 * Shows on its displays an LED that is on while the current device driver reports it has been
 * browsed and off otherwise. HandleDeviceChanged moves the HasBeenBrowsedChanged subscription from
 * the old driver to the new one. Each change then calls Refresh, and RefreshDisplays sends the
 * freshly computed LED value. The nested builder creates instances under the function name
 * "DeviceHasBeenBrowsed".
 */
using System;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// 	Functional object returning an LED value to displays
	/// 	that indicates whether this device has been browsed.
	/// </summary>
	internal sealed class CommandHelperPartitionOptions : DeviceStatusAssignerFunction
	{
		public CommandHelperPartitionOptions(FunctionId functionId) :
			base(functionId, DisplayAs.Choice, LedValueEventArgs.Off)
		{
		}

		/// <summary>
		/// The old driver is unsubscribed before the new one is subscribed, so only the current
		/// driver's changes reach the handler.
		/// </summary>
		protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
		{
			base.HandleDeviceChanged(oldDeviceDriver);

			if (oldDeviceDriver != null)
			{
				oldDeviceDriver.HasBeenBrowsedChanged -= HasBeenBrowsedChangedHandler;
			}

			var driver = DanteDeviceDriver;
			if (driver != null)
			{
				driver.HasBeenBrowsedChanged += HasBeenBrowsedChangedHandler;
			}
		}

		private void HasBeenBrowsedChangedHandler(object sender, EventArgs args)
		{
			Refresh();
		}

		protected override void RefreshDisplays()
		{
			SendToDisplays(GetBrowsedLedValue());
		}

		private LedValueEventArgs GetBrowsedLedValue()
		{
			var driver = DanteDeviceDriver;

			// With no driver the LED reads Off, matching the initial value passed to the base
			// constructor.
			if (driver == null)
			{
				return LedValueEventArgs.Off;
			}

			return driver.HasBeenBrowsed ? LedValueEventArgs.On : LedValueEventArgs.Off;
		}

		public class DomainContextPartitionOptions : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity,
				int index)
			{
				return new CommandHelperPartitionOptions(new FunctionId("DeviceHasBeenBrowsed", regularity, index, 0));
			}
		}
	}
}
