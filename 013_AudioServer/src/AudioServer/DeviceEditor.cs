/*
 * One leg selector knob, whose value is the input leg that feeds a given path leg. Each hardware
 * update passes that pair to the ConfigTable, which forwards it to the attached routing point IO.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	class DeviceEditor : IntRealGenericFunction
	{
		private readonly BookmarkManager.ConfigTable owner;
		private readonly int pathLeg;

		/// <summary>
		/// The initial value, minimum and maximum all equal the path leg, so the knob starts as an
		/// identity mapping until UpdateLegSelectors widens its range.
		/// </summary>
		public DeviceEditor(string name, AssignerRegularity regularity, int blockNumber, int subIndex,
			AutoSection autoSection, int pathLeg, BookmarkManager.ConfigTable owner)
			: base(new RealValueEventArgs(pathLeg), pathLeg, pathLeg)
		{
			this.pathLeg = pathLeg;
			this.owner = owner;

			SetFunctions(new KnobGenericAssignerFunction(name, 
				regularity, blockNumber, subIndex, DisplayAs.DisplayAsIntReal, Legends,
				this),
				new SnapshotStorageGenericStorage(this, autoSection),
				new NoGenericGrouping(this));
		}
		private static readonly string[] Legends = { "IP#" };

		protected override void UpdateHardware()
		{
			owner.SetPathLegInputLeg(pathLeg, CurrentIntValue);
		}
	}
}
