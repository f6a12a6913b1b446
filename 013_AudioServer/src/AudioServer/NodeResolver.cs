/*
 * Preset storage knob for one leg, holding an input leg number from 0 to 5 in show file storage as
 * path processing data. It has no hardware effect; CopyPreset reads and writes these knobs.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	class NodeResolver : IntRealGenericFunction
	{
		public NodeResolver(string name, AssignerRegularity regularity, int blockNumber,
			int subIndex, int initialValue)
			: base(new RealValueEventArgs(initialValue), 0, 5)
		{
			SetFunctions(new KnobGenericAssignerFunction(name,
				regularity, blockNumber, subIndex, DisplayAs.DisplayAsIntReal, Legends,
				this),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PathProcessing),
				new NoGenericGrouping(this));
		}
		private static readonly string[] Legends = { "IP#", "IP# Preset" };

		protected override void UpdateHardware()
		{
			// no hardware to update
		}
	}
}
