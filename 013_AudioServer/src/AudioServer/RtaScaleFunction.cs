/*
 * Holds the analyser's band-scale choice as an enum value that starts at ThirdOctave, can be
 * assigned to a control with the two legends below, is saved in snapshots of the owning block's
 * section and is linked for master/slave grouping. Each time the value reaches the hardware step,
 * it asks the owning ToolbarCollection to rewrite the band count of its DSP process.
 */
using System.Diagnostics;

namespace AudioServer
{
	internal class RtaScaleFunction : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.RtaScale>
	{
		private static readonly PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.RtaScale> DefaultValue = PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.RtaScale>.GetEnumValueEventArgs(PRIRORA.NetworkTypes.RtaScale.ThirdOctave);

		private ToolbarCollection rtaBlock;

		private static readonly string[] Legends = new[]
		{
			"Scle",
			"Scale"
		};

		/// <summary>
		/// The constructor takes regular before regularity, and the assigner function below
		/// receives them as regularity, regular.
		/// </summary>
		public RtaScaleFunction(string name, 
		                              int regular,
		                              PRIRORA.NetworkTypes.AssignerRegularity regularity, 
		                              int index, 
		                              ToolbarCollection block) : base(DefaultValue)
		{
			SetFunctions(new PRIRORA.GenericFunctionLib.EnumGenericAssignerFunction<PRIRORA.NetworkTypes.RtaScale>(name,
			                                                                                 regularity,
			                                                                                 regular,
			                                                                                 index,
			                                                                                 Legends,
			                                                                                 this),
			             new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(this, block.AutoSection),
			             new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
			
			rtaBlock = block;
		}
		
		protected override void UpdateHardware()
		{
			ToolbarCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "RtaScaleFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
			// ShowIcon reads this function's current value back and writes 32 bands for
			// ThirdOctave or 0 for any other value.
			rtaBlock.ShowIcon();
		}
	}
}
