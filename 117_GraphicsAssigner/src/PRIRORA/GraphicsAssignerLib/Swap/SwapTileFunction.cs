/*
 * Turns tile switch input into a swap request for SwapManager with the originating tile id. On and
 * Off give an explicit state, Press toggles from the current LED, and Release or other values send
 * nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.Swap
{
	public class SwapTileFunction : DisableableAssignerFunction
	{
		public SwapTileFunction( string name, AssignerRegularity regularity, int regular, int index )
			: base( name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red )
		{
		}

		protected override void Input( ValueEventArgs e )
		{
			if( !( e is TileSwitchValueEventArgs switchArgs ) )
				return;

			bool swapper;
			switch( switchArgs.SwitchValue )
			{
				default:
					return;

				case SwitchEventType.Press:
					// Press requests a swap only when the last displayed LED was Off, otherwise it
					// requests un-swapping.
					swapper = ( (LedValueEventArgs) LastDisplayedValue ).LedStatus == LedStatus.Off;
					break;

				case SwitchEventType.On:
					swapper = true;
					break;

				case SwitchEventType.Off:
					swapper = false;
					break;

				case SwitchEventType.Release:
					return;
			}

			Singleton<SwapManager>.Instance.SwapFromTile( swapper, switchArgs.OriginatingTileInfo.TileId );
		}
	}
}
