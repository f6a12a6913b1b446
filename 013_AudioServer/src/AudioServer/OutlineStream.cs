/*
 * A boolean switch function that defaults to true, is saved in snapshots of the given
 * EditorContext's AutoSection, and links to master/slave grouping. Its UpdateHardware is empty, so
 * value changes are not pushed anywhere from here.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class OutlineStream : BoolGenericFunction
	{
		protected override void UpdateHardware()
		{
		}

		/// <summary>
		/// The position argument must not be null, since its AutoSection is read for the storage.
		/// </summary>
		public OutlineStream(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, EditorContext position)
			: base(BoolValueEventArgs.True)
		{
			extractor = position;
			SetFunctions(new SwitchGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, NotShownLegend, this), new SnapshotStorageGenericStorage(this, position.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}
		readonly EditorContext extractor;

		static readonly string[] NotShownLegend = { "Play" };
	}
}
