/*
 * Defines an assigner function with no function id and no display that discards every incoming
 * value and, when prepare data is collated, resets touch state on it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    class ConnectionDesigner : AssignerFunction
    {
        #region Internal Constructors

        internal ConnectionDesigner()
            : base(CommonFunctionIds.NoFunctionId, DisplayAs.None, null, InputValidity.Optional, OutputValidity.Optional, DisplayUnits.Volts, LedColourType.Default, true)
        {
        }

        #endregion

        #region Protected Methods

        protected override internal void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
        }

        protected override void CollatePrepareData()
        {
            base.CollatePrepareData();

            // Runs after the base call so it acts on the freshly collated PrepareData.
            ResetTouch(PrepareData);
        }

        #endregion
    }
}
