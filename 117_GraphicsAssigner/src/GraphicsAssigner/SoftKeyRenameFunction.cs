/*
 * Declares a per-soft-key rename function named after the group plus "_SoftKeysRenameUpdate", the
 * same name SoftKeyAssignments assigns its rename controls to; input is marked valid and output
 * invalid.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class SoftKeyRenameFunction : AssignerFunction
    {
        public SoftKeyRenameFunction(SoftKeyGroupId groupId, int index)
            : base(groupId + "_SoftKeysRenameUpdate", AssignerRegularity.PerSoftKey, 0, index, DisplayAs.DisplayAsSoftKeyRename, null, InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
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
