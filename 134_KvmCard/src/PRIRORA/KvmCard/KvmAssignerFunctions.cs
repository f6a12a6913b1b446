/*
 * Defines two per-console assigner functions for the KVM card. The connection function accepts
 * input but does nothing with it. The control function forwards each incoming KvmFunctions enum
 * value to the KvmCardManager supplied at construction and traces the value it sends. Any other
 * value type is only logged as an error and never reaches the manager.
 */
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
    public class KvmConnectionsAssignerFunction : AssignerFunction
    {
        public KvmConnectionsAssignerFunction()
            : base
            (
                "KVM Connection Function",
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsEnum,
                null,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true
            )
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }

    public class KvmControlAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Static, so every control function instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource KvmAssignerFunctionTraceSource = new SeverityTraceSource("KvmAssignerFunction", true);
        private readonly KvmCardManager m_KvmCardManager;

        public KvmControlAssignerFunction(KvmCardManager kvmCardManager)
            : base
            (
                "KVM Control",
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsEnum,
                null,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                true
            )
        {
            // Input calls into this manager for every matching value, so it must be non-null
            // before any input arrives.
            m_KvmCardManager = kvmCardManager;
            
        }

        protected override void Input(ValueEventArgs e)
        {
            // The "as" cast gives null for a null argument or for any argument type other than
            // EnumValueEventArgs<KvmFunctions>. Both cases fall through to the error branch.
            EnumValueEventArgs<KvmFunctions> _e = e as EnumValueEventArgs<KvmFunctions>;

            if (_e != null)
            {
                KvmAssignerFunctionTraceSource.TraceInformation("Sending value {0} to the KVM", _e.EnumValue);
                m_KvmCardManager.SetKvmFunction(_e.EnumValue);
            }
            else
            {
                // A mismatched value is logged and then discarded; no exception is raised and the
                // manager is not called.
                KvmAssignerFunctionTraceSource.TraceEvent(TraceEventType.Error, 0, "Expected a KvmFunctions Enum");
            }
        }
    }
}
