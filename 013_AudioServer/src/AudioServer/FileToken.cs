/*
 * Knob assigner for a ConfigQueue value, shown as gain in frame units with no preset limits. The
 * base class computes the new value first. Unless the action is ignored, the resulting real value
 * then goes to the queue's SplitGroup, and the value is returned unchanged.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class FileToken : KnobGenericAssignerFunction
	{
		private readonly ConfigQueue owner;
		public FileToken(string name, AssignerRegularity regularity, int blockNumber, int subIndex,
			string[] legends, RealGenericFunction function, ConfigQueue owner, ScaleType scaleType = ScaleType.Linear, double stepSize = 1.0) 
			: base(name, regularity, blockNumber, subIndex, DisplayAs.DisplayAsGain, legends, function, false, scaleType, 
			double.NaN, double.NaN, stepSize, DisplayUnits.DisplayUnitsFrames)
		{
			this.owner = owner;
		}

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
			ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
			out bool ignoreAction)
		{
			ValueEventArgs ret = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, 
				out ignoreAction);
			if (!ignoreAction)
			{
				RealValueEventArgs value = ret as RealValueEventArgs;
				owner.SplitGroup(value.RealValue);
			}

			return ret;
		}
	}
}
