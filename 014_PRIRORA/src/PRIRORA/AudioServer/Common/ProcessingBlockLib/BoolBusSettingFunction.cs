using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	/// <summary>
	/// Simple boolean type T setting function where min is false and max is true.<br/> We don't provide defaults 
	/// for all aspects, so you need to pass in settings you want!
	/// </summary>
	public class BoolBusSettingFunction : BoolSettingFunction
	{
		/// <summary>
		/// Assigner, storage and grouping are fixed here. Only the storage class and the
		/// intercancel set can be chosen. parentBlock must not be null, because its AutoSection is
		/// read.
		/// </summary>
		public BoolBusSettingFunction(string functionName, AssignerRegularity regularity, int regular, int index,
			string[] legends, ProcessingBlock parentBlock, BoolValueEventArgs initValue,
			GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.ShowfileStorage,
			IntercancelSet intercancelSet = null)
			: base(initValue, intercancelSet)
		{
			// We don't provide defaults for all aspects, so modify this call to pass in settings you want!
			SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, regular, index, legends, this),
				GenericFunctionResources.MakeGenericStorage(
					storageClass, this, regularity,
					GenericStorageProjectItemType.Misc, FileStorageCategory.Misc, parentBlock.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}
	}
}
