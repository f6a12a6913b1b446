/*
 * Builds a boolean list, one entry per PSU input that has a parameter named with "Status", and
 * sends it to displays as a bool list. When the device driver changes, it moves its ValueUpdated
 * subscriptions from the old driver's status parameters to the new driver's, then lets the base
 * class refresh. Any later status update triggers Refresh, which re-reads every status from the
 * current driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	public class DevicePsuStatusesAssignerFunction : DeviceStatusAssignerFunction
	{
		private static readonly BoolListValueEventArgs defaultValue = new BoolListValueEventArgs();

		public DevicePsuStatusesAssignerFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsBoolList, defaultValue)
		{
		}

		/// <summary>
		/// Output is only possible when at least one PSU status can be read, so a driver without a
		/// PSU collection, or with no status parameters, marks the output invalid.
		/// </summary>
		protected override bool CanGenerateOutput => base.CanGenerateOutput && GetStatuses() != null && GetStatuses().Count > 0;

		private List<SwitchDeviceParameter> GetStatusParameters(DanteDeviceDriver deviceDriver)
		{
			var deviceIoCollection = deviceDriver?.GetDeviceIOCollection(SubHostId.Psu);
			if(deviceIoCollection == null)
				return null;
			// Each PSU input contributes its first parameter whose name contains "Status", and
			// inputs without one are dropped by WhereNotNull. Every match must be a
			// SwitchDeviceParameter, or Cast throws InvalidCastException.
			return deviceIoCollection.Inputs.Select(deviceIo => deviceIo.DeviceParameters.FirstOrDefault(parameter => parameter.Name.Contains("Status"))).WhereNotNull().Cast<SwitchDeviceParameter>().ToList();
		}

		protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
		{
			if(oldDeviceDriver != null)
			{
				// Handlers are removed from the old driver's parameters first, so updates from a
				// driver that is no longer assigned cannot trigger refreshes.
				var parameters = GetStatusParameters(oldDeviceDriver);
				if(parameters != null)
				{
					foreach(var parameter in parameters)
						parameter.ValueUpdated -= OnStatusValueUpdated;
				}
			}
			var deviceDriver = DanteDeviceDriver;
			if(deviceDriver != null)
			{
				var parameters2 = GetStatusParameters(deviceDriver);
				if(parameters2 != null)
				{
					foreach(var parameter2 in parameters2)
						parameter2.ValueUpdated += OnStatusValueUpdated;
				}
			}
			// Subscriptions are in place before the base Refresh reads the new statuses.
			base.HandleDeviceChanged(oldDeviceDriver);
		}

		protected override void RefreshDisplays()
		{
			var statuses = GetStatuses();
			if(statuses != null && statuses.Count > 0)
				SendToDisplays(new BoolListValueEventArgs(statuses));
		}

		private List<bool> GetStatuses()
		{
			var parameters = GetStatusParameters(DanteDeviceDriver);
			if(parameters == null)
				return null;
			// The list order follows the order of the PSU inputs, so two inputs reading true and
			// false give [true, false].
			return parameters.Select(parameter => parameter.FormattedValue).ToList();
		}

		private void OnStatusValueUpdated(object sender, EventArgs e)
		{
			Refresh();
		}
	}
}
