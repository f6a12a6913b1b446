using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Provides a convenience wrapper around a Tile in the case where it doesn't make sense to use a tile of Int or bool subtype.
    /// </summary>
    public class TileLatchSwitchAssignerFunction  : AssignerFunction, IHandlesTileInput
    {
        protected readonly TileInput m_tileInput;

        public TileLatchSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, TileInput switchInput,
            DisplayAs displayAs = DisplayAs.DisplayAsSwitch)
            : base(name, regularity, regular, index, displayAs)
        {
            m_tileInput = switchInput;
            // A null input is allowed; the function then never receives events.
            if (m_tileInput != null)
            {
                m_tileInput.SetTileInputHandler(this);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            // Values flow only from the tile to the displays; input from controls is not expected.
            PriroraAssert.Assert(false, nameof(TileLatchSwitchAssignerFunction) + " should not receive input from controls.");
        }

        public void HandleEvent(int state)
        {
            // Any positive state lights the LED; zero or a negative state turns it off.
            var ledEvent = (state > 0) ? LedValueEventArgs.On : LedValueEventArgs.Off;

            SendToDisplays(ledEvent);
        }
    }
}
