/*
 * Shows the IO device's manufacturer name in a text box, which starts out empty. RefreshDisplays
 * reads the name through the inherited RemoveFileAndSaveStream with a selector on ManufacturerName
 * and sends it only when non-null. A null result leaves the displays at their previous value. The
 * nested builder creates instances under the function name "DeviceManufacturer".
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// 	Functional object returning the Manufacturer name
	/// 	of the IO Device to displays.
	/// </summary>
	internal sealed class DockingPaneStackPartitionOptions : ProjectEditorPartitionOptions
	{
		public DockingPaneStackPartitionOptions(FunctionId functionId) :
			base(functionId, DisplayAs.TextBox, EmptyTextValue)
		{
		}

		/// <summary>
		/// As a static field it is set before any constructor runs, so the base constructor call
		/// can use it.
		/// </summary>
		private static readonly TextValueEventArgs EmptyTextValue =
			new TextValueEventArgs(string.Empty);

		protected override void RefreshDisplays()
		{
			var manufacturerName = GetManufacturerName();

			if (manufacturerName != null)
			{
				SendToDisplays(new TextValueEventArgs(manufacturerName));
			}
		}

		private string GetManufacturerName()
		{
			return RemoveFileAndSaveStream(
				status => status.ManufacturerName);
		}

		public class DiskContextPartitionOptions : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity,
				int index)
			{
				return new DockingPaneStackPartitionOptions(
					new FunctionId("DeviceManufacturer", regularity, index, 0));
			}
		}
	}
}
