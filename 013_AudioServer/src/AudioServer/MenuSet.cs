#region Using Directives

using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// A <see cref="BoolGenericFunction" /> instance to turn a band on and off.
    /// </summary>
    internal class MenuSet : BoolGenericFunction
    {
        /// <summary>
        /// Bands start switched off.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        private static readonly FormattedLegendCache Legends =
            new FormattedLegendCache("{0}", "B{0}", "Band {0}");

        private readonly IconConverter m_Owner;

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuSet" /> class.
        /// </summary>
        /// <param name="name">
        /// The name of the function.
        /// </param>
        /// <param name="sortOrder">
        /// The <see cref="AssignerRegularity"/> instance for this object.
        /// </param>
        /// <param name="timelineIndex">
        /// The index passed to the assigner function.
        /// </param>
        /// <param name="position">
        /// The position passed to the assigner function.
        /// </param>
        /// <param name="bandIndex">
        /// The zero based band index used for the legend.
        /// </param>
        /// <param name="owner">
        /// The <see cref="IconConverter" /> that owns this instance.
        /// </param>
        public MenuSet(string name, AssignerRegularity sortOrder, int timelineIndex, int position, int bandIndex,
            IconConverter owner)
            : base(DefaultValue, false)
        {
            m_Owner = owner;
            SetFunctions(
                new EmulatorSite(name, sortOrder, timelineIndex, position,
                    Legends.GetLegends(bandIndex + 1), this),
                new NoGenericStorage(this), new LinkToMasterSlaveGenericGrouping(this));
        }

        #endregion

        #region Overrides

        #region Hardware Control Method Overrides

        /// <summary>
        /// Method to update the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Only the off transition reaches the owner; switching a band on does nothing here.
            if (!CurrentBoolValue.BoolValue)
            {
                m_Owner.ReduceWindow();
            }
        }

        #endregion

        #endregion
    }
}
