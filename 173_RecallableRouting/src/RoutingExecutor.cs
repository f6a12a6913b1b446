/*
 * Applies assignment sets through the shared assigner. For each set it runs a source step and a
 * destination step. Each step makes two assignments: the stored name at the index just before its
 * regularity, then the name with "Ch" appended at a fixed index. The assigner's trace events are
 * forwarded to this trace source only for the span of each assignment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RecallableRouting;
using PRIRORA.ConsoleIO;

namespace RecallableRouting
{
    class RoutingExecutor
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RecallableRoutingRoutingExecutor");

        public void Execute( IEnumerable<AssignmentSet> assignments )
        {
            foreach (var route in assignments)
            {
                // These integers index Identifiers, which the converter fills with two entries.
                // Each must therefore be 0 or 1, or the indexer throws
                // ArgumentOutOfRangeException.
                int sourceRegularity = AssignerRegularity.CiiInput.ToInt();
                int destRegularity = AssignerRegularity.CompanionInput.ToInt();

                int currentRegularity;
                AssignerRegularity? formerRegularity;
                string assigner;
                string derivedAssigner;

                // An empty string, which the converter stores for a route with no source, is not
                // null. The step still runs, and the derived name is just "Ch".
                if (PatchChannelNameRegistry.Instance.IsValidPatchRegularity(AssignerRegularity.CiiInput)
                    && (route.Identifiers[sourceRegularity] != null))
                {
                    currentRegularity = IntegerExtension.ToInt(AssignerRegularity.CiiInput.Previous());
                    formerRegularity = AssignerRegularity.CompanionInput;
                    assigner = route.Identifiers[sourceRegularity];

                    AssignAssigner(assigner, currentRegularity, formerRegularity);

                    // Example: an assigner name "Mix" gives "MixCh", which is assigned at index 1
                    // with CiiInput as the former regularity.
                    derivedAssigner = assigner + "Ch";
                    currentRegularity = 1;
                    formerRegularity = AssignerRegularity.CiiInput;

                    AssignAssigner(derivedAssigner, currentRegularity, formerRegularity);
                }
                if (PatchChannelNameRegistry.Instance.IsValidPatchRegularity(AssignerRegularity.CompanionInput)
                    && (route.Identifiers[destRegularity] != null))
                {
                    currentRegularity = IntegerExtension.ToInt(AssignerRegularity.CompanionInput.Previous());
                    formerRegularity = AssignerRegularity.CiiInput;
                    assigner = route.Identifiers[destRegularity];

                    AssignAssigner(assigner, currentRegularity, formerRegularity);

                    derivedAssigner = assigner + "Ch";
                    // The derived destination name uses index 0, where the derived source name
                    // above uses index 1.
                    currentRegularity = 0;
                    formerRegularity = AssignerRegularity.CompanionInput;

                    AssignAssigner(derivedAssigner, currentRegularity, formerRegularity);
                }
            }
        }

        private static void AssignAssigner( string assignerName, int regularityIndex, AssignerRegularity? formerRegularity )
        {
            Assigner assigner = Assigner.TheAssigner;

            // Handlers are attached just for this call and removed in finally. An exception from
            // Assign therefore does not leave them attached, and repeated calls do not stack them.
            Assigner.DebugTrace += OnAssignerTrace;
            Assigner.CommentTrace += OnAssignerTrace;
            try
            {
                assigner.Assign( assignerName, regularityIndex, formerRegularity );
            }
            finally
            {
                Assigner.DebugTrace -= OnAssignerTrace;
                Assigner.CommentTrace -= OnAssignerTrace;
            }
        }

        private static void OnAssignerTrace( object sender, EventArgs e )
        {
            // Debug messages are traced as Verbose and comment messages as Warning, and other
            // event types are ignored.
            if (e is DebugValueEventArgs )
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, ((DebugValueEventArgs)e).Message);
            }
            else if (e is DebugCommentValueEventArgs)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, ((DebugCommentValueEventArgs)e).Message);
            }
        }
    }
}
