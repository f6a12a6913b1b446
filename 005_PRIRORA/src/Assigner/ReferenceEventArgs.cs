/*
 * An assigner function bound to CommonFunctionIds.NoFunctionId that ignores every input value. The
 * constructor passes fixed display flags, input and output validity to the base, and
 * CollatePrepareData extends the base step with ResetTouch on PrepareData.
 */
namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Functions who do not process any input.
    /// </summary>
    internal class ReferenceEventArgs : PRIRORA.AssignerLib.AssignerFunction
    {
        internal ReferenceEventArgs()
            : base(PRIRORA.AssignerLib.CommonFunctionIds.NoFunctionId, PRIRORA.NetworkTypes.DisplayAs.HasInputSocket | PRIRORA.NetworkTypes.DisplayAs.FunctionListFullWidth,
                   null, PRIRORA.NetworkTypes.InputValidity.Mandatory, PRIRORA.NetworkTypes.OutputValidity.Optional,
                   PRIRORA.NetworkTypes.DisplayUnits.Enum, PRIRORA.NetworkTypes.LedColourType.Undefined, true)
        {
        }

        protected internal override void Input(PRIRORA.NetworkTypes.ValueEventArgs valuesID)
        {
            //Do nothing on input
        }

        protected override void CollatePrepareData()
        {
            // The base step runs first, so ResetTouch acts on the data it has just collated.
            base.CollatePrepareData();
            PRIRORA.AssignerLib.AssignerFunction.ResetTouch(PrepareData);
        }
    }
}
