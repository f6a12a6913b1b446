/*
 * Holds an on/off switch whose value is combined with a validity flag to turn the decoder on or
 * off through RegisterAssembly. The constructor wires an assigner switch, snapshot storage in the
 * channel's FreeBookmark.AutoSection and master/slave link grouping. UpdateHardware clears the
 * channel outline before recomputing the decoder state, and PrintDevice recomputes it after
 * changing validity.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class AddinManager : BoolGenericFunction
	{
		private static readonly string[] Labels = new[] { "MS", "MS Decode" };
		private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

		private readonly WindowResolver channel;
		private readonly ConditionDesigner decoder;


		public AddinManager(string header, AssignerRegularity regularity, int regular, int baseIndex, WindowResolver channel, ConditionDesigner decoder)
			: base( DefaultValue, false)
		{
			this.decoder = decoder;
			// Starts valid, so a true value enables the decoder until PrintDevice(false) is
			// called.
			isValid = true;
			SetFunctions(
				new ActionLinkableSwitchGenericAssignerFunction( new FunctionId( header, regularity, regular, baseIndex ), Labels, this ),
				new SnapshotStorageGenericStorage( this, channel.FreeBookmark.AutoSection, null ),
				new LinkToMasterSlaveGenericGrouping( this )
				);
			this.channel = channel;
		}

		protected override void UpdateHardware()
		{
			channel.ClearOutline();
			UpdateDecoder( );
		}

		public void PrintDevice( bool valid )
		{
			((DisableableAssignerFunction)GenericAssignerFunction).SetValidity( valid );
			isValid = valid;
			UpdateDecoder( );
		}

		private bool isValid;

		private void UpdateDecoder( )
		{
			// Example: a true value with isValid false gives false; with a null decoder nothing is
			// called.
			var enabled = CurrentBoolValue.BoolValue && isValid;
			decoder?.RegisterAssembly( enabled );
		}
	}
}
