using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Extensions;

namespace TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// Shows the device's model name as text, starting from an empty value. Instances come from an
	/// exported Builder under the function name "DeviceModel", one per regularity and index.
	/// </summary>
	internal sealed class TreeNodeServiceActivityService : FormAttributeActivityService
	{
		private static readonly TextValueEventArgs EmptyText = new(string.Empty);

		public TreeNodeServiceActivityService(FunctionId functionId) : base(
			functionId,
			DisplayAs.Text,
			EmptyText) { }

		protected override void RefreshDisplays()
		{
			var modelName = GetModelName();
			// When the status yields no model name, the update is skipped rather than blanking the
			// display.
			if (modelName is not null)
				SendToDisplays(new TextValueEventArgs(modelName));
		}

		private string? GetModelName() =>
			EditNodeAndClonePane(status => status.ModelName);

		[Export(typeof(IBuildsDeviceControlComponent))]
		private class Builder : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) =>
				new TreeNodeServiceActivityService(new FunctionId(
					"DeviceModel",
					regularity,
					index));
		}
	}
}
