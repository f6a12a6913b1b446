using System;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.DraneNo.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using DraneNo.IODevice.GenericControl;

namespace DraneNo.IODevice.GenericControl
{
	/// <summary>
	///     Derived class that shows on a red/green LED whether the device has been browsed.
	///     Overrides the base class's RefreshDisplays.  On each refresh it sends the LED state to the displays,
	///     and it refreshes whenever the device's browsed state changes.
	/// </summary>
	sealed class DeviceStatusIndicator : DeviceStatusAssignerFunction
	{
		public DeviceStatusIndicator(FunctionId functionId)
			: base(functionId, DisplayAs.redGreenLed, LedValueEventArgs.Off) { }

		protected override void HandleDeviceChanged(PRIRORA.DraneNo.IODevice.DanteDeviceDriver oldDeviceDriver)
		{
			// The base runs first so that DanteDeviceDriver already refers to the new driver when
			// it is read below.
			base.HandleDeviceChanged(oldDeviceDriver);

			// Unhook from the previous driver so a replaced device no longer triggers refreshes on
			// this indicator.
			if (null != oldDeviceDriver)
				oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;

			var newDeviceDriver = DanteDeviceDriver;

			if (null != newDeviceDriver)
				newDeviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
		}

		/// <summary>
		/// Re-reads HasBeenBrowsed through Refresh instead of using the event arguments, which
		/// carry nothing.
		/// </summary>
		void HandleHasBeenBrowsedChanged(object sender, EventArgs e) { Refresh(); }

		protected override void RefreshDisplays() { SendToDisplays(GetLedState()); }
		LedValueEventArgs GetLedState()
		{
			var danteDeviceDriver = DanteDeviceDriver;

			// With no driver assigned the LED stays off, the same as for a device not yet browsed.
			if (null == danteDeviceDriver)
				return LedValueEventArgs.Off;

			if (!danteDeviceDriver.HasBeenBrowsed)
				return LedValueEventArgs.Off;

			return LedValueEventArgs.On;
		}

		/// <summary>
		///     Concrete builder class that constructs an instance of this class.
		/// </summary>
		public class Builder : IBuildsDeviceControlComponent
		{		
			public Builder() {}

			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
			{
				return new DeviceStatusIndicator(new FunctionId("DeviceHasBeenBrowsed", regularity, index, 0));
			}
		}
	}
}
