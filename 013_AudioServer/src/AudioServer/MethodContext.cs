/*
 * A boolean generic function that, each time its hardware update runs, asks the
 * production-automation system's ShowfileLoadAssignments object to act. It starts as false and is
 * stored with console storage, with no grouping.
 */
using System.Diagnostics;

using JetBrains.Annotations;

using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class MethodContext
        : BoolGenericFunction
    {
        public MethodContext([NotNull] string name,
                         AssignerRegularity regularity,
                         int regular,
                         int instance,
                         [NotNull] ProdAutoSystem system)
            : base(defaultValue, false)
        {
            prodAutoSystem = system;
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, instance, assignerNames, this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // When the assignments object is missing, nothing is pushed and an error is traced
            // that includes the current value.
            if (null != prodAutoSystem.ShowfileLoadAssignments)
            {
                prodAutoSystem.ShowfileLoadAssignments.DisposeStream();

                return;
            }

            trace.TraceEvent(TraceEventType.Error,
                             "Failed to find ShowfileLoadAssignments object when setting ShowfileLoadEnabled to {0}",
                             CurrentBoolValue.BoolValue); // lgtm [cs/log-forging]
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProdAutoShowfileControlEnabled", SourceLevels.Warning);
        private readonly ProdAutoSystem prodAutoSystem;
        /// <summary>
        /// Shared default of false used for every instance.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.GetBoolValueEventArgs(false);
        /// <summary>
        /// The assigner names that this switch is offered under.
        /// </summary>
        private static readonly string[] assignerNames = { "Show", "Show Enabled", "Showfile Load Enabled" };
    }
}
