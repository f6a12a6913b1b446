/*
 * Serves as the base for output-only components that display status read from a Dante device
 * driver. Setting DeviceDriver stores the driver, or null if it is not a DanteDeviceDriver, and
 * calls HandleDeviceChanged. By default, that calls Refresh. Refresh recomputes output validity
 * from CanGenerateOutput and calls the subclass's RefreshDisplays only when output is possible.
 */
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	public abstract class DeviceStatusAssignerFunction : OutputOnlyAssignerFunction, IDeviceControlComponent
	{
		private DanteDeviceDriver deviceDriver;

		/// <summary>
		/// Holds the result of CanGenerateOutput from the last validity update, so subclasses can
		/// read it without recomputing.
		/// </summary>
		private bool lastOutputValidityAsBool;

		protected bool LastOutputValidityAsBool
		{
			get
			{
				return lastOutputValidityAsBool;
			}
			private set
			{
				lastOutputValidityAsBool = value;
			}
		}

		protected virtual bool CanGenerateOutput => deviceDriver != null;

		public DeviceDriverBase DeviceDriver
		{
			get
			{
				return deviceDriver;
			}
			set
			{
				if(value == deviceDriver)
					return;
				var oldDeviceDriver = deviceDriver;
				deviceDriver = value as DanteDeviceDriver;
				HandleDeviceChanged(oldDeviceDriver);
			}
		}

		protected DanteDeviceDriver DanteDeviceDriver => deviceDriver;

		protected abstract void RefreshDisplays();

		protected DeviceStatusAssignerFunction(FunctionId functionId, DisplayAs displayAs, ValueEventArgs initialValue = null) : base(functionId, displayAs, initialValue)
		{
			// CanGenerateOutput is virtual and runs here, before any derived constructor body, so
			// overrides must cope with a null driver.
			UpdateOutputValidity();
		}

		protected virtual void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
		{
			Refresh();
		}

		protected virtual void Refresh()
		{
			UpdateOutputValidity();
			// Displays are left unchanged when output is invalid.
			if(CanGenerateOutput)
				RefreshDisplays();
		}

		private void UpdateOutputValidity()
		{
			LastOutputValidityAsBool = CanGenerateOutput;
			var outputValidity = LastOutputValidityAsBool ? OutputValidity.OutputValid : OutputValidity.OutputInvalid;
			SetOutputValidity(outputValidity, true);
		}
	}
}
