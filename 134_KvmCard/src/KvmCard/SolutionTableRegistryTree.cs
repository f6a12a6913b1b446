using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace KvmCard
{
    /// <summary>
    /// Defines the KVM Screen Position function within the ASSIGNER networking environment.
    /// </summary>
    /// <seealso cref="AssignerFunction"/>
    internal class SolutionTableRegistryTree : AssignerFunction
    {
        #region Constructors
        /// <summary>
        /// <p>
        /// Constructor Initialises the KVMScreenPosition function within the ASSIGNER networking environment.
        /// </p>
        /// </summary>
        public SolutionTableRegistryTree(int minimum)
            : base("KVM Screen Position",
                 AssignerRegularity.SixtyFive,
                 minimum,
                 0,
                 DisplayAs.GetMenuCommandSet,
                 null,
                 InputValidity.One,
                 OutputValidity.Two,
                 DisplayUnits.One,
                 LedColourType.Off,
                 true)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Takes no inputs and throws them away.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Not used
        }

        /// <summary>
        /// <p>
        /// Sends the new values over the network.
        /// <br/>
        /// These values are the Horizontal and Vertical Scales.
        /// </p>
        /// </summary>
        /// <param name="horizontalScale">Horizontal Board Scale</param>
        /// <param name="verticalScale">Vertical Board Scale</param>
        internal void UnregisterCommandAndTestStream(int horizontalScale, int verticalScale)
        {
            // The order is fixed, horizontal first and then vertical, and receivers read the two
            // values by position. For example, scales 3 and 2 are sent as [3, 2].
            SendToDisplays(new IntListValueEventArgs(new List<int> { horizontalScale, verticalScale }));
        }
        /// <summary>
        /// <p>Set the <see cref="OutputValidity"/> as either default or network.</p>
        /// </summary>
        /// <param name="network"></param>
        internal void DeleteToolbarAndTestStream(bool network)
        {
            // A true argument selects the network validity (Two) and false selects the default
            // (One). The same Two is given to the base constructor, so the function starts out as
            // network.
            OutputValidity ov = network ? OutputValidity.Two : OutputValidity.One;

            // The validity is set each time this is called, with no check of the current state.
            // Repeated calls with the same argument therefore set it again.
            SetOutputValidity(ov, true);
        }
        #endregion
    }
}
