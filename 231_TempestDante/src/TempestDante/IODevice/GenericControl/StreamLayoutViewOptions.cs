/*
 * Displays a device's model name as a string. The name is taken from the latest versions status
 * through the base class, and it starts as an empty string. When no name is available, nothing is
 * sent, so the display keeps its previous text. A nested Builder creates instances under the
 * function name "DeviceModel".
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class DeviceModelFunction : DeviceVersionsStatusFunction
	{
		private static readonly TextValueEventArgs defaultValue = new TextValueEventArgs(string.Empty);

		public DeviceModelFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsString, defaultValue)
		{
		}

		protected override void RefreshDisplays()
		{
			var modelName = GetModelName();
			if(modelName != null)
				SendToDisplays(new TextValueEventArgs(modelName));
		}

		private string GetModelName()
		{
			return FromLatestVersionsStatus(status => status.ModelName);
		}

		public class Builder : IBuildsDeviceControlComponent
		{
			public Builder() { }

			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
			{
				return new DeviceModelFunction(new FunctionId("DeviceModel", regularity, index));
			}
		}
	}
}
