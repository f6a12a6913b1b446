/*
 * Shows the IO device's model name in a text box, which starts out empty. RefreshDisplays reads
 * ModelName through the inherited RemoveFileAndSaveStream and sends it only when non-null. A null
 * model name leaves the displays unchanged. The nested builder creates instances under the
 * function name "DeviceModel".
 */
using SolteRen.ConMon;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
	/// <summary>
	/// 	Functional object returning the Device Model
	/// 	of the IO Device to displays.
	/// </summary>
	internal sealed class PageContextPartitionOptions : ProjectEditorPartitionOptions
	{
		public PageContextPartitionOptions(FunctionId functionId) :
			base(functionId, DisplayAs.TextBox, EmptyTextValue)
		{
		}

		/// <summary>
		/// Set before any constructor runs, so the base constructor call can use it as the initial
		/// value.
		/// </summary>
		private static readonly TextValueEventArgs EmptyTextValue =
			new TextValueEventArgs(string.Empty);


		protected override void RefreshDisplays()
		{
			var modelName = GetModelName();

			if (modelName != null)
			{
				SendToDisplays(new TextValueEventArgs(modelName));
			}
		}

		private string GetModelName()
		{
			return RemoveFileAndSaveStream(
				status => status.ModelName);
		}

		public class XmlFileConverterPartitionOptions : IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity,
				int index)
			{
				// The FunctionId carries the name, the caller's regularity and index, and a final
				// argument of 0.
				return new PageContextPartitionOptions(new FunctionId("DeviceModel", regularity, index, 0));
			}
		}
	}
}
