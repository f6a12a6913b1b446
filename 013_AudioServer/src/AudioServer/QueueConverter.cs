/*
 * A boolean switch function that defaults to false and calls BatchBuildPage on its TextFileService
 * on each hardware update. It is saved in snapshots of that service's AutoSection and links to
 * master/slave grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class QueueConverter : BoolGenericFunction
	{
		protected override void UpdateHardware()
		{
			parallelReturn.BatchBuildPage();
		}

		public QueueConverter(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, TextFileService position)
			: base(BoolValueEventArgs.False)
		{
			parallelReturn = position;
			SetFunctions(new SwitchGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, NotShownLegend, this), new SnapshotStorageGenericStorage(this, position.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}
		readonly TextFileService parallelReturn;

		static readonly string[] NotShownLegend = new[] { "C", "Centre", "Enable Centre" };
	}
}
