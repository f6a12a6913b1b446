using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Function whose name matches the replace control's binding name for a group and slot.
    /// </summary>
    public class SoftKeyReplacementFunction : AssignerFunction
    {
        public SoftKeyReplacementFunction(SoftKeyGroupId groupId, int index)
            : base(groupId + "_SoftKeysReplacementUpdate", AssignerRegularity.META_OBJECT, 0, index, DisplayAs.UI_MENU, null, InputValidity.VALUE, OutputValidity.NONE, DisplayUnits.UNKNOWN, LedColourType.OFF, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
