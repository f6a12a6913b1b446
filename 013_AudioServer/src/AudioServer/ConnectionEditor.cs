/*
 * Adds one step to a gain knob. The knob shows its value with one decimal place in gain-constant
 * units and uses the given scale type and step size. Each value the base knob logic accepts is
 * also passed on to the owning PackageAttribute.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ConnectionEditor : KnobGenericAssignerFunction
	{
		private readonly PackageAttribute previousPropStore;

		public ConnectionEditor(string uniqueId, AssignerRegularity regularity, int position,
			int instanceFlags, string[] legends, RealGenericFunction genericFunction,
			PackageAttribute parent, ScaleType gainScaleType = ScaleType.Gain, double stepSize = 1.0)
			: base(uniqueId, regularity, position, instanceFlags, DisplayAs.PolarityDelayReal1Dp, legends,
				genericFunction,
				false, gainScaleType, double.NaN, double.NaN, stepSize, DisplayUnits.GainConstantMeasure)
		{
			previousPropStore = parent;
		}

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
			ValueEventArgs currentUngroupedValue,
			ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			// The base class works out the new value and decides whether the action counts. The
			// parent is told only when ignoreAction comes back false, so a rejected turn never
			// reaches ResolveMenu.
			ValueEventArgs ret = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

			if (!ignoreAction)
			{
				// The accepted result is read as a real value, and its RealValue is what the
				// parent receives.
				RealValueEventArgs realParam = ret as RealValueEventArgs;
				previousPropStore.ResolveMenu(realParam.RealValue);
			}

			return ret;
		}
	}
}
