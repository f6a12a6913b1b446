/*
 * Caches the last prepare arguments and the last real value shown on an assigner control. It
 * exposes that value as a nullable integer only while output is valid. Every Display call replaces
 * the cached value and runs the supplied callback. Prepare with invalid output routes through
 * Display(null), which clears the value and notifies the callback.
 */
namespace PRIRORA.RalneRen {
    using System;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;

    internal class RegistryTableConditionInfo : AssignerControl {
        private static readonly SeverityTraceSource sts = new SeverityTraceSource("HibernationTimeControl");

        /// <summary>
        /// Run after every Display call; a null callback makes Display throw.
        /// </summary>
        private readonly Action displayCallback;

        private PrepareEventArgs prepareEventArgs;
        private RealValueEventArgs realValueEventArgs;


        public RegistryTableConditionInfo(string name, AssignerRegularity regularity, int regular,
                int index, Action onDisplay)
                : base(name, regularity, regular, index) {
            displayCallback = onDisplay;
        }

        public int? BuildMenuItemAndDisconnectNetwork {
            get {
                int? result = null;
                // Null until a Prepare with valid output and a real value have both arrived.
                if (prepareEventArgs != null && prepareEventArgs.OutputValid == OutputValidity.On
                        && realValueEventArgs != null) {
                    result = Convert.ToInt32(realValueEventArgs.RealValue);
                }
                return result;
            }
        }


        // Called when there is a value to display
        public override void Display(ValueEventArgs anEventArgs) {
            realValueEventArgs = anEventArgs as RealValueEventArgs;
            // A null argument clears the value silently; a value of the wrong type also clears it
            // but logs an error.
            if (realValueEventArgs == null && anEventArgs != null) {
                sts.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Display for {0} received ValueEventArgs of unsupported type {1}.", this, anEventArgs.GetType());
            }
            // The callback runs even when the value was rejected.
            displayCallback();
        }

        public override void Prepare(PrepareEventArgs receivedPrepareEventArgs) {
            prepareEventArgs = receivedPrepareEventArgs;
            // A null argument throws here.
            if (prepareEventArgs.OutputValid != OutputValidity.On) {
                // Clears the cached value so the integer property reads null, and notifies the
                // callback.
                Display(null);
            }
        }
    }
}
