/*
 * Link switch for a processing block, taking its regularity, index and snapshot section from the
 * block, with base index 0. Hardware updates raise the event with the current value.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer
{
	internal class StreamDictionary : BoolGenericFunction
	{
		private static readonly string[] Labels = new[] { "Link" };


		public StreamDictionary(string header, BoolValueEventArgs initialValue, ProcessingBlock block)
			: base( initialValue, false)
		{
			SetFunctions(
				new SwitchGenericAssignerFunction(header, block.Regularity, block.Regular, 0, Labels, this),
				new SnapshotStorageGenericStorage( this, block.AutoSection, null ),
				new LinkToMasterSlaveGenericGrouping( this )
				);
		}

		public event EventHandler< BoolValueEventArgs > categoryCollectionAndcurrentKeywords;

		private void OnValueChanged( BoolValueEventArgs value )
		{
			// The delegate is copied first, so an unsubscribe between the null check and the call
			// cannot leave a null handler to invoke.
			var handler = categoryCollectionAndcurrentKeywords;
			if ( handler != null )
				handler( this, value );
		}

		protected override void UpdateHardware( )
		{
			OnValueChanged( CurrentBoolValue );
		}
	}
}
