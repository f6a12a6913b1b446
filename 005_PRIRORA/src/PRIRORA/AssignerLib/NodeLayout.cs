#region Using directives

using PRIRORA.AssignerLib.EventArguments;
using PRIRORA.AssignerLib.Resources;
using PRIRORA.NetworkTypes;

#endregion Using directives

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Function without an id that ignores its input.
    /// </summary>
    internal class NodeLayout : AssignerFunction
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PRIRORA.AssignerLib.NodeLayout"/> class.
        /// </summary>
        internal NodeLayout()
            : base(id: CommonFunctionIds.NoFunctionId, display: DisplayAs.Population, null,
                  inValid: InputValidity.None, outValid: OutputValidity.None,
                  units: DisplayUnits.None,
                  colourType: LedColourType.Constant, stacked: true)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Ignores the input value.
        /// </summary>
        /// <param name="e">The input value.</param>
        protected internal override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// The base data is gathered first, then the touch state is reset on it, so this function
        /// never reports a touch.
        /// </summary>
        protected override void CollatePrepareData()
        {
            base.CollatePrepareData();
            // Must follow the base call, or the base would refill the data this clears.
            ResetTouch(PrepareData);
            return;
        }

        #endregion Methods
    }
}
