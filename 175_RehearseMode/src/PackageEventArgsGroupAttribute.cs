/*
 * Matches a client's rehearsal paths to resources enumerated from
 * PathDictionaryGroupAttribute.ResolvePartition, all within the constructor. For each regularity
 * the sub-host is resolved, a PathId is built per displayed regular, and the slot at the nested
 * address is looked up and recorded. Each send/return pair of that slot then goes to the next
 * resource through OrderDialog. Running out of resources stops the walk; otherwise every leftover
 * resource receives OrderDialog(null, null). The recorded PathIds are afterwards queried through
 * RemoveDrive and cleared by Dispose.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RehearseMode;

    internal sealed class PackageEventArgsGroupAttribute : IDisposable
    {
        private readonly PRIRORA.RehearseMode.Client client;

        private readonly IEnumerator<PathDictionaryGroupAttribute> resources;

        /// <summary>
        /// Holds each PathId that mapped to a slot; AddPath rejects a repeated one.
        /// </summary>
        private readonly HashSet<PRIRORA.RehearseMode.PathId> assignedPaths = new HashSet<PRIRORA.RehearseMode.PathId>();
        
        public PackageEventArgsGroupAttribute(PRIRORA.RehearseMode.Client client)
        {
            this.client = client;
            resources = PathDictionaryGroupAttribute.ResolvePartition.GetEnumerator();
            // Set once some pair found no resource left, which also means the enumerator is
            // already past its end.
            bool exhausted = false;
            foreach (PRIRORA.NetworkTypes.AssignerRegularity regularity in client.RehearsalPathsSpecifier.Regularities)
            {
                if (!ConfigurePathsOfRegularity(regularity))
                {
                    exhausted = true;
                    break;
                }
            }

            if (!exhausted)
            {
                while (resources.MoveNext())
                {
                    resources.Current.OrderDialog(null, null);
                }
            }
            // Only the constructor uses the enumerator, so the field is cleared once matching
            // ends; a readonly field may still be assigned here.
            resources = null;
        }

        private bool ConfigurePathsOfRegularity(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            try
            {
                PRIRORA.SolraLor.Domains.SubHost subHost = client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
                // A missing sub-host is raised as an argument error; the finally block still
                // traces the Stop event.
                if (subHost == null)
                {
                    throw new ArgumentException("No sub-host", "regularity");
                }
                PRIRORA.SolraLor.Address address = subHost.Address;
                // All stops at the first regular that returns false, meaning resources ran out,
                // and that false reaches the constructor so the remaining regularities are
                // skipped.
                return client.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity).Select(r => new PRIRORA.RehearseMode.PathId {Regularity = regularity, Regular = r, Location = client.AssignerFunctionLocation}).All(r => AssignPathComponentsToRehearsalSlots(address, r));
            }
            finally 
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            }
        }

        private bool AssignPathComponentsToRehearsalSlots(PRIRORA.SolraLor.Address subHostAddress, PRIRORA.RehearseMode.PathId pathId)
        {
            // The regular is cast to ushort; in the default unchecked context only the low 16 bits
            // remain, so 65537 would become 1.
            PRIRORA.SolraLor.Address address = subHostAddress.CreateNested((ushort)pathId.Regular, IoStyle.Undirected);
            PRIRORA.SolraLor.Domains.Slot slot = RehearsalEnvironment.AllocateXmlFile.GetDomain(address) as PRIRORA.SolraLor.Domains.Slot;
            if (slot == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", pathId);
                // A regular without a slot is skipped, is not recorded and does not stop the walk.
                return true;
            }
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", pathId, slot);
            // Recording happens before the IO lookup, so a slot without send/return pairs still
            // counts as assigned.
            AddPath(pathId);
            ConditionTreeGroupAttribute[] pathIOs = ActivityOptionsGroupAttribute.PublishGroup(slot);
            if (pathIOs == null)
            {
                return true;
            }
            foreach (ConditionTreeGroupAttribute pathIO in pathIOs)
            {
                // Each pair uses up one resource. With 3 resources and 2 pairs per slot, the first
                // slot takes 2, and the second slot orders its first pair, then finds none left
                // and returns false.
                if (!resources.MoveNext())
                {
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", pathId);
                    return false;
                }
                resources.Current.OrderDialog(pathId, pathIO);
            }
            return true;
        }

        private void AddPath(PRIRORA.RehearseMode.PathId pathId)
        {
            if (assignedPaths.Contains(pathId))
            {
                throw new InvalidOperationException(string.Format("{0} has already been added", pathId));
            }
            assignedPaths.Add(pathId);
        }

        /// <summary>
        /// Matches on Regularity and Regular only, ignoring Location, and just reports whether such
        /// a path was recorded; the set is not changed.
        /// </summary>
        public bool RemoveDrive(PRIRORA.RehearseMode.PathId pathId)
        {
            return this.assignedPaths.Any(r => r.Regularity == pathId.Regularity && r.Regular == pathId.Regular);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposing only empties the set of recorded paths.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                assignedPaths.Clear();
            }
        }
    }
}
