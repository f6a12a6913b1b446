/*
 * Holds a RackGate's hold time and forwards each change to the gate's UpdateHold. It is built like
 * the attack function, with a time knob, the dynamics hold legends, offset snapshot storage in the
 * gate's AutoSection and offset-relative grouping, but it passes four numbers to the base instead
 * of two.
 */
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using DisplayUtils = PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
	internal class RackGateHoldFunction : RealGenericFunction
	{
		private RackGate valuesToken;
		/// <summary>
		/// A shared default of 0, equal to the first number passed to the base, so a new hold
		/// starts at the lower of the 0 and 1000 given there.
		/// </summary>
		private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(0d);

		public RackGateHoldFunction(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(optionsToken,
						0d,
						1000d,
						1d)
		{
			valuesToken = activeNames;
			SetFunctions(
				new KnobGenericAssignerFunction(nameToken,
												syncObjectLength,
												reasonCount,
												activeKeywords,
												PRIRORA.NetworkTypes.DisplayAs.DisplayAsTime,
												DisplayUtils.DynHoldLegends,
												this,
												false),
				new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant()
		{
		}

		protected override void UpdateHardware()
		{
			RackGate.Tracer.TraceEvent(TraceEventType.Verbose, 0, "RackGateHoldFunction: Update Hardware called with value {0}", CurrentRealValue);
			valuesToken.UpdateHold();
		}
	}
}
