/*
 * Per-slot rename tracker, named from the group ID plus the rename suffix. The group manager sends
 * rename events through it, and it ignores any incoming value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
    public class SoftKeyRenameTrackerAssignerFunction : AssignerFunction
    {
        public SoftKeyRenameTrackerAssignerFunction(SoftKeyGroupId groupId, int index)
            : base(groupId + SoftKeyFunctionGroupManager.SoftKeyRenameTrackerNameSuffix,
                   AssignerRegularity.PerSoftKey, 0, index, DisplayAs.DisplayAsSoftKeyRename, null)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
