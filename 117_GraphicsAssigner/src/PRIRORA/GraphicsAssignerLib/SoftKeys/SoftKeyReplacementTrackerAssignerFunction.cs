/*
 * Per-slot replacement tracker, named from the group ID plus the replacement suffix. The group
 * manager sends replace events through it, and it ignores any incoming value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
    public class SoftKeyReplacementTrackerAssignerFunction : AssignerFunction
    {
        public SoftKeyReplacementTrackerAssignerFunction(SoftKeyGroupId groupId, int index)
            : base(groupId + SoftKeyFunctionGroupManager.SoftKeyReplacementTrackerNameSuffix,
                   AssignerRegularity.PerSoftKey, 0, index, DisplayAs.DisplayAsSoftKeyReplacement, null)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
