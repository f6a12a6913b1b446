namespace KvmCard
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.GpiIO;
    using PRIRORA.Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using GpioCollection = PRIRORA.NetworkTypes.GpioLib.GpioCollection;

    /// <summary>
    /// This class handles the state of the KVM outputs
    /// </summary>
    internal sealed class KvmOutputsDriver : OutputDriverBase
    {
        #region Fields

        /// <summary>
        /// The m_parent
        /// </summary>
        private readonly SeverityTraceSource m_parent;

        /// <summary>
        /// The m assigner function
        /// </summary>
        private readonly OutputsAssignerFunction m_AssignerFunction;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="KvmOutputsDriver"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public KvmOutputsDriver(SeverityTraceSource parent) : base(12)
        {
            // This trace source is the one the base calls reach through UpdateHardware, so every
            // GPO update is logged under the parent's name.
            m_parent = parent;
            // Regular 0 of the PerKvmCard regularity and index 0, which differs from the Index
            // property below.
            m_AssignerFunction = new OutputsAssignerFunction("KvmCardOutputsDriver", AssignerRegularity.PerKvmCard,
                0, 0);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the assigner function index (required by the driver)
        /// </summary>
        public override int Index
        {
            // Fixed at 1 whatever index the inner assigner function was built with.
            get { return 1; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the output states should be written to the KVM card
        /// </summary>
        protected override void UpdateHardware()
        {
            // Write Hardware
            m_parent.TraceEvent(TraceEventType.Information, 0, "Updating KVM card GPO states with {0}", States);
            // Sends the whole collection of twelve states each time, not just the outputs that
            // changed.
            m_AssignerFunction.SendStates(States);
        }

        #endregion

        #region Nested Types

        /// <summary>
        ///     Tells the assigner to talk to the driver
        /// </summary>
        private class OutputsAssignerFunction : AssignerFunction
        {
            /// <summary>
            /// The function is invisible, so it carries states to displays without showing up as a
            /// control.
            /// </summary>
            public OutputsAssignerFunction(string name, AssignerRegularity regularity, int count,
                int index)
                : base(
                    name,
                    regularity,
                    count,
                    index,
                    DisplayAs.DisplayAsNothing,
                    null,
                    InputValidity.InputValid,
                    OutputValidity.OutputValid,
                    DisplayUnits.DisplayUnitsUnknown,
                    LedColourType.NotSet,
                    true)
            {
            }

            public void SendStates(GpioCollection states)
            {
                // States are wrapped as they stand; the call does not filter or check them.
                SendToDisplays(new GpioCollectionValueEventArgs(states));
            }

            /// <summary>
            /// Output-only carrier, so input is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
        #endregion
    }
}
