/*
 * Placeholder assigner function built with the no-function id, no display, zero input and output
 * validity and one display unit, whose Input override drops every value it gets.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    internal class IconProviderPaneSite : AssignerFunction
    {
        internal IconProviderPaneSite()
            : base(CommonFunctionIds.NoFunctionId, DisplayAs.None, null, InputValidity.Zero, OutputValidity.Zero, DisplayUnits.One, LedColourType.NotApplicable)
        {
        }


        protected internal override void Input(ValueEventArgs e)
        {
            // Overide and do nothing to correct abstract behaviour
        }
    }
}
