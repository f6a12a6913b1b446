/*
 * Holds a RackGate's high-pass filter frequency and forwards each change to the gate's
 * UpdateHpfFreq. The knob shows the value as a frequency with the high-pass legends. Its storage
 * and grouping use the factor variants, rather than the offset variants that the attack and hold
 * functions use.
 */
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class RackGateHpfFreqFunction : RealGenericFunction
	{
		private RackGate valuesToken;
		/// <summary>
		/// The default of 20 matches the lower of the 20 and 20000 passed to the base, so a new
		/// filter starts at that lower number.
		/// </summary>
		private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(20d);

		public RackGateHpfFreqFunction(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(optionsToken,
						20d,
						20000d)
		{
			this.valuesToken = activeNames;
			SetFunctions(
				new KnobGenericAssignerFunction(nameToken,
												syncObjectLength,
												reasonCount,
												activeKeywords,
												PRIRORA.NetworkTypes.DisplayAs.DisplayAsFreq,
												PRIRORA.DisplayUtils.StandardLegends.HpfFreqLegends,
												this,
												false),
				new FactorRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
				new FactorRelativeMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant()
		{
		}

		protected override void UpdateHardware()
		{
			RackGate.Tracer.TraceEvent(TraceEventType.Verbose, 0, "RackGateHpfFreqFunction: Update Hardware called with value {0}", CurrentRealValue);
			valuesToken.UpdateHpfFreq();
		}
	}
}
