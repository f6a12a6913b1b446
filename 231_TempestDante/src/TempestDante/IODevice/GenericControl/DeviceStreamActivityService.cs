/*
 * Shows the device's manufacturer name as text, and the display starts empty. An exported nested
 * Builder creates one instance per regularity and index under the function name
 * "DeviceManufacturer".
 */
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Extensions;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class DeviceStreamActivityService : FormAttributeActivityService
	{
		private static readonly TextValueEventArgs EmptyText = new(string.Empty);

		public DeviceStreamActivityService(FunctionId functionId) : base(
			functionId,
			DisplayAs.Text,
			EmptyText) { }

		protected override void RefreshDisplays()
		{
			var manufacturerName = GetManufacturerName();
			// A null name sends nothing, so the displays keep whatever text they last received.
			if (manufacturerName is not null)
				SendToDisplays(new TextValueEventArgs(manufacturerName));
		}

		/// <summary>
		/// The base EditNodeAndClonePane call supplies the value picked from the device status.
		/// </summary>
		private string? GetManufacturerName() =>
			EditNodeAndClonePane(status => status.ManufacturerName);

		[Export(typeof(IBuildsDeviceControlComponent))]
		private class Builder : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) =>
				new DeviceStreamActivityService(new FunctionId(
					"DeviceManufacturer",
					regularity,
					index));
		}
	}
}
