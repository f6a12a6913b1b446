/*
 * Assigner function for the no-function id: momentary display with no feedback, units or LED
 * colour. It discards every input and, after the base collation, resets the touch state held in
 * its prepare data.
 */
namespace PRIRORA.Assigner
{
    internal class NullAssignerFunction : PRIRORA.AssignerLib.AssignerFunction
    {

        internal NullAssignerFunction() : base(PRIRORA.AssignerLib.CommonFunctionIds.NoFunctionId, PRIRORA.NetworkTypes.DisplayAs.Momentary, null, PRIRORA.NetworkTypes.InputValidity.NoFeedback, PRIRORA.NetworkTypes.OutputValidity.NoFeedback, PRIRORA.NetworkTypes.DisplayUnits.None, PRIRORA.NetworkTypes.LedColourType.Off, true)
        {
        }

        protected internal override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
        }

        protected override void CollatePrepareData()
        {
            base.CollatePrepareData();
            PRIRORA.AssignerLib.AssignerFunction.ResetTouch(PrepareData);
        }
    }
}
