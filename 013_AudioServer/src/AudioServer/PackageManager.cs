/*
 * Exposes a knob-controlled real value from -10 to 10 that starts at the centre value 0. It is
 * saved in the GroupFactory's AutoSection snapshots and grouped by offset. Every hardware update
 * logs the underlying RealValue at verbose level through TextFileStream's session, then calls
 * PublishNode on the GroupFactory.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class PackageManager : RealGenericFunction
	{
		private readonly GroupFactory fc;
		
		public PackageManager(string session, AssignerRegularity functionLockout, int group, int id,
			GroupFactory fc) : base(firstCancel, -10, 10)
		{
			this.fc = fc;

			SetFunctions(
				new KnobGenericAssignerFunction(session, functionLockout, group, id, 
					DisplayAs.Value
					, DisplayUtils.StandardLegends.FxOutputGainLegends
					, this),				
				new OffsetRealSnapshotStorageGenericStorage(this, fc.AutoSection),
				new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(0);

		protected override void UpdateHardware()
		{
			TextFileStream.activeSession.TraceEvent(TraceEventType.Verbose, 0, "MEQOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

			fc.PublishNode();
		}
		
	}
}
