using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerFunctions
{
    /// <summary>
    /// This class represents a function that sets whether the Overview screen is displayed in 'zoom mode'.
    /// </summary>
    public class OverviewZoomModeFunction : BoolGenericFunction
    {
        /// <summary>
        /// The false state passed to the base is the initial value, so zoom mode starts off for a
        /// new instance.
        /// </summary>
        private static readonly BoolValueEventArgs s_initVal = new BoolValueEventArgs(false);
        /// <summary>
        /// Both legends are handed to the assigner switch; the short one first, then the full text.
        /// </summary>
        private static readonly string[] s_legends = { "OvZm", "Overview screen zoom mode" };

        /// <summary>
        /// Initalize a new instance
        /// </summary>
        public OverviewZoomModeFunction()
            : base(s_initVal, false)
        {
            // Registers the switch assigner, saves the state in the show file as a
            // non-programmable parameter, and opts out of grouping.
            SetFunctions(new SwitchGenericAssignerFunction
            (
                "OverviewZoomModeFunction",
                AssignerRegularity.Zero,
                (int)MixProjArrayItem.Zero,
                (int)MixProjArrayItem.Zero,
                s_legends,
                this
            ),
            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.NonProgrammableParameter),
            new NoGenericGrouping(this));
        }

        /* Nothing to do here. The Overview ZoomMode state doesn't influence hardware */
        protected override void UpdateHardware()
        {

        }
    }
}
