/*
 * During construction, walks each regularity of the client's specifier and maps each displayed
 * regular to a slot under that regularity's sub-host. Each of the slot's send/return io pairs goes
 * to the next item from one shared resource enumerator. If the resources run out, configuration
 * stops; otherwise every leftover resource gets a null context. Added path ids stay available to
 * NavigateLine until Dispose clears them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode {
    /// <summary>
    /// Prepares a client to configure a sequence of paths for a rehearsal.
    /// </summary>
    sealed class SelectionResolverConditionInfo : IDisposable {
        readonly Client client;
        /// <summary>
        /// Shared cursor across all regularities and paths. It is used only during the constructor,
        /// which nulls it at the end.
        /// </summary>
        readonly IEnumerator<NodeEditorConditionInfo> resources;
        readonly HashSet<PathId> addedPaths = new HashSet<PathId>();

        public SelectionResolverConditionInfo(Client client) {
            this.client = client;

            this.resources = NodeEditorConditionInfo.AddMenu.GetEnumerator();

            bool exhausted = false;

            foreach (AssignerRegularity regularity in client.RehearsalPathsSpecifier.Regularities) {
                if (!ConfigurePathsOfRegularity(regularity)) {
                    exhausted = true;
                    break;
                }
            }

            // This runs only if no path ran out of resources. For example, with five resources and
            // three io pairs used, the other two get GenerateContext(null, null).
            if (!exhausted) {
                while (resources.MoveNext()) {
                    resources.Current.GenerateContext(null, null);
                }
            }

            this.resources = null;
        }

        bool ConfigurePathsOfRegularity(AssignerRegularity regularity) {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);

            try {
                SubHost subHost = this.client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);

                // A regularity without a sub-host aborts the constructor, and the finally block
                // still writes the Stop trace.
                if (subHost == null) {
                    throw new ArgumentException("No sub-host", "regularity");
                }

                Address subHostAddress = subHost.Address;

                // All stops at the first false, so once resources run out no later regular is
                // tried. A regularity with no displayed regulars yields true.
                return
                    this.client.
                    RehearsalPathsSpecifier.
                    GetDisplayedRegulars(regularity).
                    Select(regular => new PathId {
                        Regularity = regularity,
                        Regular = regular,
                        Location = client.AssignerFunctionLocation
                    }).
                    All(pathId => AssignPathComponentsToRehearsalSlots(subHostAddress, pathId));
            }
            finally {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            }
        }

        bool AssignPathComponentsToRehearsalSlots(Address subHostAddress, PathId pathId) {
            Address nested = subHostAddress.CreateNested((ushort)pathId.Regular, RoutingAssignerArgs.IoStyle.Physical);

            Slot slot = RehearsalEnvironment.CheckSelection.GetDomain(nested) as Slot;

            // A regular with no slot is skipped without using any resource, and returning true
            // lets the remaining paths continue.
            if (slot == null) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", pathId);

                return true;
            }

            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", pathId, slot);

            // The path is recorded before its io pairs are loaded, so a slot without Send and
            // Return pairs still counts as added.
            AddPath(pathId);

            AspectAttributeConditionInfo[] pathIOs = slot.LoadCondition();

            if (pathIOs == null) {
                return true;
            }

            foreach (AspectAttributeConditionInfo pathIO in pathIOs) {
                // Pairs of this slot that were already handed out stay assigned. Returning false
                // ends this regularity and the constructor's outer loop.
                if (!resources.MoveNext()) {
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", pathId);

                    return false;
                }

                resources.Current.GenerateContext(pathId, pathIO);
            }

            return true;
        }

        private void AddPath(PathId pathId) {
            if (addedPaths.Contains(pathId)) {
                throw new InvalidOperationException(string.Format("{0} has already been added", pathId));
            }

            addedPaths.Add(pathId);
        }

        /// <summary>
        /// Matches on Regularity and Regular only, ignoring Location.
        /// </summary>
        public bool NavigateLine(PathId pathId) {
            return
                this.addedPaths.
                Any(added =>
                    added.Regularity == pathId.Regularity &&
                    added.Regular == pathId.Regular);
        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// After clearing, NavigateLine returns false for every path.
        /// </summary>
        void Dispose(bool disposing) {
            if (disposing) {
                this.addedPaths.Clear();
            }
        }
    }
}
