/*
 * Generic on/off switch with labels supplied by the caller, stored in the channel's snapshot
 * section and linked across master/slave groups. Each hardware update only clears the channel
 * outline and passes no value on.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	internal class EditorAttribute : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;


		public EditorAttribute( string header, AssignerRegularity regularity, int regular, int baseIndex, string[] labels, WindowResolver channel )
			: base( DefaultValue, false )
		{
			SetFunctions(
				new ActionLinkableSwitchGenericAssignerFunction( new FunctionId( header, regularity, regular, baseIndex ), labels, this ),
				new SnapshotStorageGenericStorage( this, channel.FreeBookmark.AutoSection, null ),
				new LinkToMasterSlaveGenericGrouping( this )
				);
			this.channel = channel;
		}


		protected override void UpdateHardware()
		{
			channel.ClearOutline( );
		}

		
		private readonly WindowResolver channel;
	}
}
