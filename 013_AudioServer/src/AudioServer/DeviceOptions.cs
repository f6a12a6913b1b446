/*
 * Exposes a knob-controlled real value from -12 to 12 that starts at 0. The value is saved with
 * offsets in the SolutionDesigner's AutoSection snapshots and grouped relative to a master. Every
 * hardware update writes a verbose trace of the value and then calls PublishNode on the
 * SolutionDesigner it was given.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class DeviceOptions : RealGenericFunction
	{
		SolutionDesigner fc;

		public DeviceOptions(string session, int id, AssignerRegularity functionLockout, int group,
			SolutionDesigner fc) : base(firstCancel, -12, 12)
		{
			this.fc = fc;

			SetFunctions(
				new KnobGenericAssignerFunction(session, functionLockout, id, group, 
					DisplayAs.Value
					, DisplayUtils.StandardLegends.FxOutputGainLegends
					, this),				
				new OffsetRealSnapshotStorageGenericStorage(this, fc.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		/// <summary>
		/// Initial value, which is the midpoint of the range.
		/// </summary>
		static RealValueEventArgs firstCancel = new RealValueEventArgs(0);

		protected override void UpdateHardware()
		{
			SolutionDesigner.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "DrawEQOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue);

			fc.PublishNode();
		}
		
	}
}
