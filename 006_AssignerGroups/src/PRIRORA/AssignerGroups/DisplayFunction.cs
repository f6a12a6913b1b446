using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    ///     Creates a function with a single displayable string which can be displayed on
    ///     the control and/or one or more displays via (Emulator) Display functions.  Usually
    ///     this will be used for describing the function of said control.
    /// </summary>
    public partial class DisplayFunction : AssignerFunction
    {
        #region Public Constructors

        /// <summary>
        /// Chains to a constructor taking a FunctionId.
        /// </summary>
        public DisplayFunction(string name, AssignerRegularity regularity, int regular, int index,
            string displayString, string altDisplayString = null, LedColourType baseColour = LedColourType.No)
                : this(new FunctionId(name, regularity, regular, index),
                    displayString, altDisplayString, baseColour)
        {
        }

        #endregion

        #region Protected Methods

        private static readonly string[] names = new[] { "DispLgnd" };

        /// <summary>
        /// The display function ignores input values.
        /// </summary>
        protected override void Input(ValueEventArgs eventArgs)
        {
            // Do nothing
        }

        #endregion
    }
}
