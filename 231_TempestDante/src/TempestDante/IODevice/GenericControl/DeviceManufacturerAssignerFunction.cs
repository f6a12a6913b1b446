/*
 * Shows the selected device's manufacturer name as text, read from the latest versions status
 * through the base class.
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class DeviceManufacturerAssignerFunction : DeviceVersionsStatusFunction
	{
		public DeviceManufacturerAssignerFunction(FunctionId functionId) 
			: base(functionId, DisplayAs.DisplayAsString, emptyText)
		{
		}

		/// <summary>
		/// This is static, so it exists before the constructor passes it to the base as the initial
		/// text.
		/// </summary>
		private static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

		protected override void RefreshDisplays()
		{
			var manufacturerName = GetManufacturerName();
			// A null name leaves the displays unchanged rather than blanking them.
			if (manufacturerName == null)
				return;

			SendToDisplays(new TextValueEventArgs(manufacturerName));
		}

		private string GetManufacturerName()
		{
			return FromLatestVersionsStatus(r => r.ManufacturerName);
		}

		public class Factory : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity section, int index)
			{
				return new DeviceManufacturerAssignerFunction(new FunctionId("DeviceManufacturer", section, index));
			}
		}
	}
}
