/*
 * Provides a display-only function whose value is its own regularity and regular. Input is
 * ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class RegularityRegularDisplayFunction : AssignerFunction
    {
        public RegularityRegularDisplayFunction(string name, AssignerRegularity regularity, int regular, int index,
            ValueEventArgs initialValue=null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsRegularityAndRegular,
                new RegularityRegularValueEventArgs(regularity, regular))
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        protected override void CollatePrepareData()
        {
            // New regularity-regular prepare data is created on each call, before the base fills
            // in the shared fields.
            PrepareData = new RegularityRegularPrepareEventArgs();
            base.CollatePrepareData();
        }
    }
}
