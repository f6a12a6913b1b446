/*
 * Defines a per-console function named "ZeroIntList" whose initial display value is an empty int
 * list and which ignores all input.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    public class PathHelper : AssignerFunction
    {
        /// <summary>
        /// Takes no arguments, so the name, the per-console location 0, 0 and the initial value are
        /// fixed.
        /// </summary>
        public PathHelper()
            : base("ZeroIntList",  AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, new IntListValueEventArgs(new List<int>()), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        { }

        protected override void Input(ValueEventArgs e) { }
    }
}
