/*
 * Placeholder function named "ZeroIntList" with disabled regularity and an empty integer list as
 * its initial value. It does nothing with input.
 */
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    public class DirectoryDesigner : AssignerFunction
    {
        public DirectoryDesigner()
            : base("ZeroIntList", AssignerRegularity.Disabled, 0, 0, DisplayAs.Kpad, new IntListValueEventArgs(new List<int>()),
                   InputValidity.SingleReadOnly, OutputValidity.SingleChannel, DisplayUnits.Analogue, LedColourType.None, true)
        {

        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
