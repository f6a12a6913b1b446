/*
 * Holds the analyser's response speed as an enum value that starts at Slow. It uses the standard
 * speed legends, snapshot storage in the owning block's section and master/slave linking. Each
 * hardware update is traced and then handed to the owning ToolbarCollection, which turns the value
 * into a DSP speed code.
 */
using System.Diagnostics;

namespace AudioServer
{
	internal class RtaSpeedFunction : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.RtaSpeed>
	{
		private static readonly PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.RtaSpeed> DefaultValue = PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.RtaSpeed>.GetEnumValueEventArgs(PRIRORA.NetworkTypes.RtaSpeed.Slow);
		
		private ToolbarCollection rtaBlock;

		public RtaSpeedFunction(string name,
		                      int regular,
		                      PRIRORA.NetworkTypes.AssignerRegularity regularity, 
		                      int index,
		                      ToolbarCollection block) : base(DefaultValue)
		{
			// The block is stored before SetFunctions runs, so rtaBlock is already set by the time
			// the functions exist.
			rtaBlock = block;
			
			SetFunctions(new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<PRIRORA.NetworkTypes.RtaSpeed>(name,
			                                                                                 regularity,
			                                                                                 regular,
			                                                                                 index,
			                                                                                 PRIRORA.DisplayUtils.StandardLegends.SpeedLegends,
			                                                                                 this),
			             new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(this, block.AutoSection),
			             new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
		}
		
		protected override void UpdateHardware()
		{
			ToolbarCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "RtaSpeedFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
			// CopyControl maps Slow, Fast and Impulse to 0, 1 and 2, and sends 0 with an error
			// trace for any other value.
			rtaBlock.CopyControl();
		}
	}
}
