/*
 * Declares a per-soft-key replacement function named after the group plus
 * "_SoftKeysReplacementUpdate", the same name SoftKeyAssignments assigns its replace controls to;
 * input is marked valid and output invalid.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class SoftKeyReplacementFunction : AssignerFunction
    {
        public SoftKeyReplacementFunction(SoftKeyGroupId groupId, int index)
            : base(groupId + "_SoftKeysReplacementUpdate", AssignerRegularity.PerSoftKey, 0, index, DisplayAs.DisplayAsSoftKeyReplacement, null, InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// Values sent to this function are ignored here.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
