using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Allows tile names to be sent to a device.
    /// </summary>
    public class TileNamesFunction : AssignerFunction
    {
        /// <summary>
        /// Global function with no initial value and invalid input, so it can only be written to,
        /// never driven from a panel.
        /// </summary>
        public TileNamesFunction(string name)
            : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsStringList, null, InputValidity.InputInvalid,
            OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <param name="tiles">Item1 = Tile ID; Item2 = Name</param>
        public void SendTiles(List<Tuple<int, string>> tiles)
        {
            // Each call sends the whole list as one value; entries pair a tile ID with its name.
            this.SendToDisplays(new TileNamesValueEventArgs(tiles));
        }

        protected override void Input(ValueEventArgs e)
        {
            // N/A
        }
    }
}
