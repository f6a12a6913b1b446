/*
 * Holds a RackGate's low-pass filter frequency and forwards each change to the gate's
 * UpdateLpfFreq. It mirrors the high-pass function, sharing its 20 to 20000 pair, its frequency
 * display and its factor storage and grouping, but uses the low-pass legends.
 */
using System.Diagnostics;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class RackGateLpfFreqFunction : RealGenericFunction
	{
		private RackGate valuesToken;
		/// <summary>
		/// The default of 20000 is the upper of the two numbers passed to the base, the opposite
		/// end from the high-pass default of 20.
		/// </summary>
		private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(20000d);

		public RackGateLpfFreqFunction(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, RackGate activeNames)
			: base(optionsToken,
						20d,
						20000d)
		{
			valuesToken = activeNames;
			SetFunctions(
				new KnobGenericAssignerFunction(nameToken,
												syncObjectLength,
												reasonCount,
												activeKeywords,
												PRIRORA.NetworkTypes.DisplayAs.DisplayAsFreq,
												PRIRORA.DisplayUtils.StandardLegends.LpfFreqLegends,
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
			RackGate.Tracer.TraceEvent(TraceEventType.Verbose, 0, "RackGateLpfFreqFunction: Update Hardware called with value {0}", CurrentRealValue);
			valuesToken.UpdateLpfFreq();
		}
	}
}
