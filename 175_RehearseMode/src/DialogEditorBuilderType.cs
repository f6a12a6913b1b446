/*
 * Hands recorder connections of displayed rehearsal paths to resources from
 * MethodSiteBuilderType.SearchStream. The constructor does all the work. For each regularity it
 * turns each displayed regular into a PathId and maps it to a slot under the regularity's
 * sub-host. It records the path and gives each send/return pair of the slot to the next resource
 * through DeleteClient. If resources run out, assignment stops. Otherwise every leftover resource
 * gets DeleteClient(null, null). Afterwards RebuildOutline reports whether a path was assigned.
 */
namespace RehearseMode
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class DialogEditorBuilderType : IDisposable
    {
        private readonly Client client;
        /// <summary>
        /// The enumerator is shared across all regularities and paths, so resources are handed out
        /// in one running order.
        /// </summary>
        private readonly IEnumerator<MethodSiteBuilderType> resources;
        private readonly HashSet<PathId> assignedPaths = new HashSet<PathId>();

        public DialogEditorBuilderType(Client client)
        {
            this.client = client;
            this.resources = MethodSiteBuilderType.SearchStream.GetEnumerator();
            // Set when a regularity stopped because MoveNext returned false; the enumerator then
            // has nothing left to clear.
            var exhausted = false;
            foreach (var regularity in client.RehearsalPathsSpecifier.Regularities)
            {
                if (!this.ConfigurePathsOfRegularity(regularity))
                {
                    exhausted = true;
                    break;
                }
            }
            if (!exhausted)
            {
                while (this.resources.MoveNext())
                {
                    // Resources given no connection are passed null for both path and connection.
                    this.resources.Current.DeleteClient(null, null);
                }
            }
            this.resources = null;
        }

        private bool ConfigurePathsOfRegularity(AssignerRegularity regularity)
        {
            RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            try
            {
                var subHost = this.client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
                if (subHost == null)
                {
                    // A regularity without a sub-host throws out of the constructor; the finally
                    // block still traces Stop.
                    throw new ArgumentException("No sub-host", "regularity");
                }
                var address = subHost.Address;
                Func<int, PathId> toPath = (regular) =>
                {
                    var path = new PathId();
                    path.Regularity = regularity;
                    path.Regular = regular;
                    path.Location = this.client.AssignerFunctionLocation;
                    return path;
                };
                Func<PathId, bool> assign = (path) => this.AssignPathComponents(address, path);
                // All stops at the first regular that returns false, so later regulars of this
                // regularity are not assigned.
                return this.client.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity).Select(toPath).All(assign);
            }
            finally
            {
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            }
        }

        private bool AssignPathComponents(Address address, PathId path)
        {
            var slotAddress = address.CreateNested((ushort)path.Regular, RoutingAssignerArgs.IoStyle.@in);
            var slot = RehearsalEnvironment.ReduceBuilder.GetDomain(slotAddress) as Slot;
            if (slot == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", path);
                // A regular with no slot is skipped without being recorded, and true lets the walk
                // continue.
                return true;
            }
            RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", path, slot);

            // The path is recorded before connections are checked, so a slot without send and
            // return still counts in RebuildOutline.
            this.AddPath(path);
            var connections = slot.ViewConnection();
            if (connections == null)
            {
                return true;
            }
            foreach (var connection in connections)
            {
                // One resource is taken per connection. If they run out mid-slot, the slot's
                // earlier connections keep their resources.
                if (!this.resources.MoveNext())
                {
                    RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", path);
                    return false;
                }
                this.resources.Current.DeleteClient(path, connection);
            }
            return true;
        }

        private void AddPath(PathId path)
        {
            // Adding the same path twice throws, where sameness is PathId equality in the HashSet.
            if (this.assignedPaths.Contains(path))
            {
                throw new InvalidOperationException(string.Format("{0} has already been added", path));
            }
            this.assignedPaths.Add(path);
        }

        public bool RebuildOutline(PathId path)
        {
            // Only Regularity and Regular are compared, so a path differing just in Location still
            // matches.
            Func<PathId, bool> matches = (other) => other.Regularity == path.Regularity && other.Regular == path.Regular;
            return this.assignedPaths.Any(matches);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After disposal the set is empty, so RebuildOutline returns false for every path.
                this.assignedPaths.Clear();
            }
        }
    }
}
