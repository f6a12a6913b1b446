using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// A named input fixed to "ZeroIntList" that always gives an empty integer list and ignores
    /// input.
    /// </summary>
    public class PathHelper : AssignerFunction
    {
        public PathHelper()
            : base("ZeroIntList",  AssignerRegularity.AssignNamedInput, 0, 0, DisplayAs.AsString, new IntListValueEventArgs(new List<int>()), InputValidity.Analog, OutputValidity.Any, DisplayUnits.Numeric, LedColourType.Off, true)
        { }

        protected override void Input(ValueEventArgs e) { }
    }
}
