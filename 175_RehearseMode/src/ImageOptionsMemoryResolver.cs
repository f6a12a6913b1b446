/*
 * Holds a slot-assignment map built from the client and rebuilds it when the map provider reports
 * changed maps, or when a domain-registration change includes a qualified address whose path id
 * the current map's ListProcess accepts. Every replacement of the map happens under syncRoot. A
 * failed rebuild is traced and rethrown to the caller.
 */
namespace RehearseMode {
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.RehearseMode;
    using PRIRORA.UtilsLib;

    internal sealed class ImageOptionsMemoryResolver {
        private readonly TextFileProviderMemoryResolver mapProvider;
        private readonly Client client;
        private readonly object syncRoot = new object();
        private FormHelperMemoryResolver assignments;

        internal ImageOptionsMemoryResolver(Client client) {
            this.client = client;
            this.mapProvider = new TextFileProviderMemoryResolver(client.RehearsalPathsSpecifier);
            // Handlers are attached before the first build, which the constructor runs itself.
            this.mapProvider.childSession += OnMapsChanged;
            var registrations = new ConfigCollectionMemoryResolver(client.RehearsalPathsSpecifier);
            registrations.generatorCache += OnDomainRegistrationsChanged;

            RebuildPathToSlotAssignments();
        }

        public TextFileProviderMemoryResolver CheckPath => mapProvider;

        private FormHelperMemoryResolver PathToSlotAssignments {
            get { return assignments; }
            set { assignments = value; }
        }

        /// <summary>
        /// Start and Stop trace events bracket every rebuild, including one that fails.
        /// </summary>
        private void RebuildPathToSlotAssignments() {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "RebuildPathToSlotAssignments");
            try {
                lock (syncRoot) {
                    // The new map is built before the old one is disposed and replaced, all under
                    // the lock so readers never see a disposed map.
                    var newAssignments = new FormHelperMemoryResolver(client);
                    // The map is null only before the first build.
                    if (PathToSlotAssignments != null) {
                        PathToSlotAssignments.Dispose();
                    }

                    PathToSlotAssignments = newAssignments;
                }
            }
            catch (Exception exception) {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error, 0, "RebuildPathToSlotAssignments encountered error: {0}",
                    exception.Message);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "RebuildPathToSlotAssignments");
            }
        }

        private void OnMapsChanged(object sender, RegularitiesEventArgs args) {
            // Checking the switch first avoids formatting the regularities when Information
            // tracing is off.
            if (RehearsalEnvironment.Trace.Switch.ShouldTrace(TraceEventType.Information)) {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Information, 0, "Handling changed maps of {0}.",
                    args.AssignerRegularities.AsString(false, true, " "));
            }

            RebuildPathToSlotAssignments();
        }

        private void OnDomainRegistrationsChanged(object sender, NodeListMemoryResolver args) {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Handling domain registration changes.");
            // Only addresses qualified at least to Qualified count; if none remain, the handler
            // returns without taking the lock.
            var regulars = args.JoinDirectory
                .Where(address => address.QualifiedTo >= Qualification.Qualified)
                .Select(ToPathId).ToArray();
            if (regulars.Length == 0) {
                return;
            }

            var rebuild = false;
            lock (this.syncRoot) {
                // Duplicate path ids are dropped before asking the current map whether any of them
                // matters.
                if (regulars.Distinct().Any(PathToSlotAssignments.ListProcess)) {
                    rebuild = true;
                }
            }

            // The rebuild runs after this lock is released; RebuildPathToSlotAssignments takes the
            // lock again itself.
            if (rebuild) {
                RebuildPathToSlotAssignments();
            }
        }

        private PathId ToPathId(Address address) {
            // The regularity is looked up from the host and sub-host alone, and the address's slot
            // becomes the path's Regular.
            return new PathId {Regularity = client.GetRegularityFromAddress(new Address(address.HostID, address.SubHost)), Regular = address.Slot};
        }
    }
}
