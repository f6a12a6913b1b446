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
            : base(name, AssignerRegularity.Global, 0, 0, DisplayAs.TileNames, null, InputValidity.Invalid,
            OutputValidity.Valid, DisplayUnits.Control, LedColourType.Off, true)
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
