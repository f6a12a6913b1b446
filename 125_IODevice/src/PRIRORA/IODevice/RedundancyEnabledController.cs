/*
 * Holds one redundancy-enabled flag and writes it to hardware as an array with the same value in
 * every settable state. If no hardware applier is available when the flag is set, the value is
 * held as pending. It is applied once the base class reports that an applier was obtained. Both
 * paths run under the same lock, so a pending value is applied and cleared in one step.
 */
using System;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public sealed class RedundancyEnabledController : RedundancyController
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(RedundancyEnabledController));
        private readonly object syncRoot = new object();

        /// <summary>
        /// Null means nothing is waiting. Only the latest value set while no applier existed is
        /// kept.
        /// </summary>
        private bool? pendingIsRedundancyEnabled;

        protected override void HandleObtainedHardwareRedundancyApplier()
        {
            base.HandleObtainedHardwareRedundancyApplier();

            lock (syncRoot)
            {
                if (pendingIsRedundancyEnabled != null)
                {
                    ApplyToHardware(pendingIsRedundancyEnabled.Value, HardwareRedundancyApplier);
                    pendingIsRedundancyEnabled = null;
                }
            }
        }

        /// <summary>
        /// Returns true when the value reached the hardware now, and false when it was deferred
        /// until an applier arrives.
        /// </summary>
        public bool SetIsRedundancyEnabled(bool isRedundancyEnabled)
        {
            lock (syncRoot)
            {
                var mgr = HardwareRedundancyApplier;
                if (mgr == null)
                {
                    pendingIsRedundancyEnabled = isRedundancyEnabled;
                    return false;
                }

                ApplyToHardware(isRedundancyEnabled, mgr);
                return true;
            }
        }

        private bool[] CreateStates(bool isRedundancyEnabled)
        {
            // For example, with NumSettableStates of 3 and true, this yields {true, true, true}.
            return Enumerable.Range(0, NumSettableStates).Select(GetState).ToArray();

            bool GetState(int _) => isRedundancyEnabled;
        }

        private void ApplyToHardware(bool isRedundancyEnabled, IAppliesRedundancyToHardware applier)
        {
            trace.TraceInformation("Set state to hardware - is redundancy enabled: {0}", isRedundancyEnabled);
            applier.ApplyRedundantStatesToHardware(CreateStates(isRedundancyEnabled));
        }
    }
}
