using KvmCard;
using PRIRORA.UtilsLib;
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.KvmCard
{
    /// <summary>
    /// Exposes the KVM connection state to displays as a single output-only dropdown; it accepts no
    /// input from the assigner.
    /// </summary>
    public class KvmConnectionsAssignerFunction : AssignerFunction
    {
        public KvmConnectionsAssignerFunction()
            : base
            (
                "KVM Connection Function",
                AssignerRegularity.Singleton,
                AssignerRegularityHelper.Min(AssignerRegularity.Singleton),
                0,
                DisplayAs.Dropdown,
                null,
                InputValidity.Undetermined,
                OutputValidity.OutputOnly,
                DisplayUnits.AsMaster,
                LedColourType.NoLed,
                true
            )
        {
        }

        /// <summary>
        /// Left empty because the function is output-only, so any value arriving from the assigner
        /// is dropped.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    /// <summary>
    /// Forwards a KVM function chosen in the assigner to the card manager given at construction.
    /// </summary>
    public class KvmControlAssignerFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource KvmAssignerFunctionTraceSource = new SeverityTraceSource("KvmAssignerFunction", true);
        private readonly KvmCardManager m_KvmCardManager;

        public KvmControlAssignerFunction(KvmCardManager kvmCardManager)
            : base
            (
                "KVM Control",
                AssignerRegularity.Singleton,
                AssignerRegularityHelper.Min(AssignerRegularity.Singleton),
                0,
                DisplayAs.Dropdown,
                null,
                InputValidity.Undetermined,
                OutputValidity.OutputOnly,
                DisplayUnits.AsMaster,
                LedColourType.NoLed,
                true
            )
        {
            // Stored without a null check, so a null manager only fails when the first value
            // arrives in Input.
            m_KvmCardManager = kvmCardManager;
            
        }

        protected override void Input(ValueEventArgs e)
        {
            // Any other event type gives null here and is logged as an error instead of throwing.
            EnumValueEventArgs<KvmFunctions> _e = e as EnumValueEventArgs<KvmFunctions>;

            if (_e != null)
            {
                KvmAssignerFunctionTraceSource.TraceInformation("Sending value {0} to the KVM", _e.EnumValue);
                // Runs on the thread that raised the input event, after the trace line, so the log
                // shows the value even if the manager call fails.
                m_KvmCardManager.SetKvmFunction(_e.EnumValue);
            }
            else
            {
                KvmAssignerFunctionTraceSource.TraceEvent(TraceEventType.Error, 0, "Expected a KvmFunctions Enum");
            }
        }
    }
}
namespace KvmCard
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.GpiIO;
    using PRIRORA.Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using Utils;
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
            // Count is the minimum for the KvmCardCollection regularity and index is 0, which
            // differs from the Index property below.
            m_AssignerFunction = new OutputsAssignerFunction("KvmCardOutputsDriver", AssignerRegularity.KvmCardCollection,
                AssignerRegularityHelper.Min(AssignerRegularity.KvmCardCollection), 0);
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
                    DisplayAs.Invisible,
                    null,
                    InputValidity.Valid,
                    OutputValidity.OutputOnly,
                    DisplayUnits.AsMaster,
                    LedColourType.NoLed,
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
