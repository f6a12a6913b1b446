/*
 * Drives the KVM card's outputs. The constructor passes 12 to the base class and builds a private
 * OutputsFunction. Each CloseDatabase call writes the inherited States collection to the trace and
 * then publishes it to displays through that function. The nested function ignores all input, so
 * states flow only outward.
 */
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace KvmCard
{
    /// <summary>
    /// Kvm Card Driver
    /// </summary>
    internal sealed class TreeNodeSiteRegistryTree : BuilderConverterRegistryTree
    {
        #region Variables
        private readonly SeverityTraceSource traceSource;
        /// <summary>
        /// Created once in the constructor and used only by CloseDatabase to publish States.
        /// </summary>
        private readonly OutputsFunction outputsFunction;
        #endregion

        #region Classes
        /// <summary>
        /// Specific Assigner Function that publishes the output states.
        /// </summary>
        private class OutputsFunction : AssignerFunction
        {
            #region Constructors
            /// <summary>
            /// Forwards the given name, regularity, minimum and index, and fixes the rest: default
            /// display, input validity One, output validity Two.
            /// </summary>
            public OutputsFunction(string name, AssignerRegularity regularity, int minimum,
                int index)
                : base(name,
                       regularity,
                       minimum,
                       index,
                       DisplayAs.Default,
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
            public void SendStates(GpioCollection states)
            {
                // Wraps the collection in GpioCollectionValueEventArgs so displays receive all
                // states in one value.
                SendToDisplays(new GpioCollectionValueEventArgs(states));
            }

            protected override void Input(ValueEventArgs e)
            {
                // Read Only
            }
            #endregion
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor defines the number of outputs.
        /// </summary>
        /// <param name="traceSource">Trace source for diagnostic messages.</param>
        public TreeNodeSiteRegistryTree(SeverityTraceSource traceSource)
            : base(12)
        {
            this.traceSource = traceSource;
            // The minimum is derived from the same regularity through
            // AssignerRegularityHelper.Min, and the index is 0.
            outputsFunction = new OutputsFunction("KvmCardOutputsDriver", AssignerRegularity.SixtySix,
        AssignerRegularityHelper.Min(AssignerRegularity.SixtySix), 0);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Defines the address of this KVM card device
        /// </summary>
        public override int Index
        {
            get
            {
                // Fixed at 1 regardless of construction, so every instance reports the same
                // address.
                return 1;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sends the current output states to the network.
        /// </summary>
        protected override void CloseDatabase()
        {
            // Traces before sending, so the states are logged even if publishing then fails.
            traceSource.TraceEvent(TraceEventType.Information, 0, "Updating KVM card GPO states with {0}", States);
            outputsFunction.SendStates(States);
        }
        #endregion
    }
}
