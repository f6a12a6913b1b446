using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// This function is used for controls that don't have an assigned function.
    /// </summary>
    internal class ClientQueueDatabaseEditor : AssignerFunction
    {
        /// <summary>
        /// Placeholder function for controls that have no assigned function.
        /// </summary>
        internal ClientQueueDatabaseEditor()
            : base(CommonFunctionIds.NoFunctionId, DisplayAs.GpioDisplayNoFunction, null, InputValidity.NormalValidity, OutputValidity.NormalValidity, DisplayUnits.NormalUnits, LedColourType.RedGrn, true)
        { }

        protected internal override void Input(ValueEventArgs e)
        { }

        /// <summary>
        /// The base data is collated first, then passed to ResetTouch.
        /// </summary>
        protected override void CollatePrepareData()
        {
            base.CollatePrepareData();

            ResetTouch(PrepareData);
        }
    }
}
