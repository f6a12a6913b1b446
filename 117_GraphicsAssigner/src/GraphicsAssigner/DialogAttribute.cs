/*
 * Defines a tile-displayed assigner function that takes no input and returns nothing; CopyDisk
 * wraps a list of numbered tile names in TileNamesValueEventArgs and sends it to the function's
 * displays.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    public class DialogAttribute : AssignerFunction
    {
        public DialogAttribute(string name) : 
			base(name, 
				AssignerRegularity.Rare, 
				0, 
				0, 
				DisplayAs.Tile, 
				null, 
				InputValidity.NoInput, 
				OutputValidity.NoReturn, 
				DisplayUnits.None)
        {
        }
		
        public void CopyDisk(List<Tuple<int, string>> tileNames)
        {
            SendToDisplays(new TileNamesValueEventArgs(tileNames));
        }

        protected override void Input(ValueEventArgs e)
        {
        }        
    }
}
