/*
 * Holds an on/off setting for a RackGate, starting off, and sends each hardware update to the
 * gate's UpdateDuckMode. The constructor registers a switch assigner, snapshot storage in the
 * gate's AutoSection and linked grouping, each bound to this instance.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ComponentService : BoolGenericFunction
	{
		private readonly RackGate valuesToken;
		/// <summary>
		/// A single label, passed where the sibling switches pass a StandardLegends set.
		/// </summary>
		private static readonly string[] nextUri = new[] { "Duck" };
		private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;

		public ComponentService(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(logEnabled, false)
		{
			valuesToken = activeNames;
			SetFunctions(
				new SwitchGenericAssignerFunction(nameToken,
													reasonCount,
													syncObjectLength,
													activeKeywords,
													nextUri,
													this),
				new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			valuesToken.UpdateDuckMode();
		}
	}
}
