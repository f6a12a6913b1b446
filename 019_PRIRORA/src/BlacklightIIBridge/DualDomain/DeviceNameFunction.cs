/*
 * Exposes a bridge device's name as a text function tied to its parent device ID, with no storage
 * and no grouping. It starts with an empty value. Each hardware update becomes an UpdateRequested
 * event carrying the parent ID, so a subscriber can apply the name.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace BlacklightIIBridge.DualDomain
{
	/// <summary>
	/// Device name function.
	/// </summary>
	internal sealed class DeviceNameFunction : TextGenericFunction
	{
		private readonly int parentId;

		private static readonly string[] names =
		{
			"BBDN",
			"BLB Name",
			"Blacklight II Bridge device name"
		};

		public DeviceNameFunction( int parentDeviceId )
		: base( new TextValueEventArgs( string.Empty ), false )
		{
			parentId = parentDeviceId;

			// The ID combines the parent device ID, the ForParent regularity and index zero
			// (byte.MinValue).
			var id = new FunctionId( "BlacklightIIBridgeDeviceName",
				AssignerRegularity.ForParent,
				parentDeviceId,
				byte.MinValue );

			// Construct with NoStorage
			SetFunctions( new TextGenericAssignerFunction( id, names, this ),
				new NoGenericStorage( this ),
				new NoGenericGrouping( this )
			);

			// In the Talberen environment the name may only be set from other functions, not from
			// direct input.
			if( TalberenUtils.EnvironmentIsTalberen )
			{
				GenericAssignerFunction.SetInputValidity( InputValidity.OnlyFromFunctions, true );
			}
		}

		/// <summary>
		/// Writes nothing itself; if nothing subscribes to UpdateRequested, the update has no
		/// effect.
		/// </summary>
		protected override void UpdateHardware()
		{
			RaiseUpdateRequested();
		}

		public event EventHandler<IntValueEventArgs> UpdateRequested;

		private void RaiseUpdateRequested()
		{
			UpdateRequested?.Invoke( this, new IntValueEventArgs( parentId ) );
		}
	}
}
