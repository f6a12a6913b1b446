/*
 * Defines a per-slot assigner function named from the group and "_SoftKeysReplacementUpdate", the
 * same name the replacement controls are bound to; any input it receives is ignored.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace GraphicsAssigner
{
    public class VectorStreamRegistryTree : AssignerFunction
    {
        public VectorStreamRegistryTree(SoftKeyGroupId groupId, int index)
            : base(groupId + "_SoftKeysReplacementUpdate", AssignerRegularity.PerSoftKey,
                0, index, DisplayAs.DisplayAsSoftKeyReplacement, null, InputValidity.InputValid,
                OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, default(LedColourType), true)
        { }
        protected override void Input(ValueEventArgs e) { }
    }
}
