using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Function whose name matches the rename control's binding name for a group and slot.
    /// </summary>
    public class SoftKeyRenameFunction : AssignerFunction
    {
        public SoftKeyRenameFunction(SoftKeyGroupId groupId, int index)
            : base(groupId + "_SoftKeysRenameUpdate", AssignerRegularity.META_OBJECT, 0, index, DisplayAs.UI_WINDOW, null, InputValidity.VALUE, OutputValidity.NONE, DisplayUnits.UNKNOWN, LedColourType.OFF, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
