/*
 * Shows as an LED whether the selected Dante device has been browsed: on when it has, off when it
 * has not or when no device is selected. When the selection changes, the handler subscription
 * moves from the old driver to the new one. Each browsed-state notification then causes a refresh,
 * which resends the LED value.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class DeviceHasBeenBrowsedAssignerFunction : DeviceStatusAssignerFunction
	{
		public DeviceHasBeenBrowsedAssignerFunction(FunctionId functionId)
			: base(functionId, DisplayAs.LED, LedValueEventArgs.Off)
		{
		}

		protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
		{
			base.HandleDeviceChanged(oldDeviceDriver);
			// Unsubscribing here stops a deselected driver from refreshing this function.
			if (oldDeviceDriver != null)
			{
				oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
			}
			var danteDeviceDriver = DanteDeviceDriver;
			if (danteDeviceDriver != null)
			{
				danteDeviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
			}
		}

		private void HandleHasBeenBrowsedChanged(object o, System.EventArgs eventArgs)
		{
			Refresh();
		}
		protected override void RefreshDisplays()
		{
			SendToDisplays(GetLedValue());
		}

		private LedValueEventArgs GetLedValue()
		{
			var deviceDriver = DanteDeviceDriver;
			// No selected device shows off, matching the initial value given to the base.
			if (deviceDriver == null) return LedValueEventArgs.Off;

			return deviceDriver.HasBeenBrowsed ? LedValueEventArgs.On : LedValueEventArgs.Off;
		}

		public class Factory : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity section, int index)
			{
				return new DeviceHasBeenBrowsedAssignerFunction(new FunctionId("DeviceHasBeenBrowsed", section, index));
			}
		}
	}
}
