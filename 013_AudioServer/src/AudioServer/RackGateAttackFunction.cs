/*
 * Holds a RackGate's attack time as a real value and forwards each change to the gate's
 * UpdateAttack. The constructor pairs a knob assigner that shows the value as a time and uses the
 * dynamics attack legends with offset snapshot storage in the gate's AutoSection and
 * offset-relative grouping, all bound back to this instance.
 */
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using DisplayUtils = PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
	internal class RackGateAttackFunction : RealGenericFunction
	{
		private RackGate valuesToken;
		/// <summary>
		/// One shared default of 1 for every instance, lying between the 0.03 and 100 passed to the
		/// base alongside it.
		/// </summary>
		private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(1d);

		public RackGateAttackFunction(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(optionsToken,
						0.03,
						100d)
		{
			valuesToken = activeNames;
			SetFunctions(
				new KnobGenericAssignerFunction(nameToken,
												syncObjectLength,
												reasonCount,
												activeKeywords,
												PRIRORA.NetworkTypes.DisplayAs.DisplayAsTime,
												DisplayUtils.DynAttackLegends,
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
			RackGate.Tracer.TraceEvent(TraceEventType.Verbose, 0, "RackGateAttackFunction: Update Hardware called with value {0}", CurrentRealValue);
			// Every value change re-sends through the owning RackGate; no value is passed, so
			// the owner must read it back.
			valuesToken.UpdateAttack();
		}
	}

}
