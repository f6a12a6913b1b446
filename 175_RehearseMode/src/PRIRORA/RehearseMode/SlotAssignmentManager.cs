/*
 * Keeps one current RehearsalPathsConfiguration built from the client and replaces it whenever the
 * rehearsal maps change, or when a domain registration change touches a path that the current
 * configuration contains. The constructor creates the map query and a registration monitor for the
 * same paths specifier, subscribes to both, and then builds the first configuration. Each rebuild
 * holds syncRoot while it builds the new configuration, disposes the old one, swaps them and
 * raises SlotAssignmentsChanged. A failed rebuild is traced and rethrown, so it reaches the
 * constructor or the event source that caused it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RehearseMode
{
    internal sealed class SlotAssignmentManager
    {
        private readonly RehearsalMapQuery query;

        private readonly object syncRoot = new object();
        private readonly RehearseModeClient rehearseModeClient;

        private RehearsalPathsConfiguration pathsConfiguration;

        /// <summary>
        ///     Initializes a new instance of the <see cref="SlotAssignmentManager" /> class.
        /// </summary>
        /// <param name="rehearseModeClient">
        ///     The rehearse mode client.
        /// </param>
        internal SlotAssignmentManager(RehearseModeClient rehearseModeClient)
        {
            PriroraAssert.Assert(rehearseModeClient != null, "rehearseModeClient is null.");
            this.rehearseModeClient = rehearseModeClient;
            this.query = new RehearsalMapQuery(rehearseModeClient.RehearsalPathsSpecifier);
            this.query.MapsChanged += OnMapsChanged;
            var registrationMonitor = new DomainRegistrationMonitor(rehearseModeClient.RehearsalPathsSpecifier);
            registrationMonitor.RegistrationsChanged += OnDomainRegistrationsChanged;
            // This runs after both subscriptions, and it throws out of the constructor if the
            // first configuration cannot be built.
            RebuildPathToSlotAssignments();
        }

        /// <summary>
        ///     Occurs when slot assignments change.  The event handler receives an argument of type
        ///     <see cref="System.EventArgs" /> containing data related to this event.
        /// </summary>
        public event EventHandler SlotAssignmentsChanged;

        void OnSlotAssignmentsChanged()
        {
            // The delegate is read once into a local, so a handler removed between the check and
            // the call cannot cause a null invocation.
            var handler = SlotAssignmentsChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Gets the query interface of this <see cref="SlotAssignmentManager" /> instance.
        /// </summary>
        public RehearsalMapQuery Query
        {
            get
            {
                return query;
            }
        }

        private RehearsalPathsConfiguration PathsConfiguration
        {
            get
            {
                return pathsConfiguration;
            }
            set
            {
                pathsConfiguration = value;
            }
        }

        /// <summary>
        ///     Rebuilds the routing paths to slot assignments.
        /// </summary>
        private void RebuildPathToSlotAssignments()
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "RebuildPathToSlotAssignments");
            try
            {
                lock (syncRoot)
                {
                    // The new configuration is built before the previous one is disposed, so a
                    // failed build leaves the previous one in place, not disposed.
                    var newConfiguration = new RehearsalPathsConfiguration(rehearseModeClient);
                    if (PathsConfiguration != null)
                    {
                        PathsConfiguration.Dispose();
                    }
                    PathsConfiguration = newConfiguration;
                    // The event is raised while syncRoot is still held, so handlers run inside
                    // this lock.
                    OnSlotAssignmentsChanged();
                }
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0,
                    "RebuildPathToSlotAssignments encountered error: {0}", ex.Message);
                // The exception is rethrown after tracing, so the caller, for example the
                // MapsChanged raiser, sees the failure.
                throw;
            }
            finally
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "RebuildPathToSlotAssignments");
            }
        }

        private void OnMapsChanged(object sender, RegularitiesEventArgs eventArgs)
        {
            // The check skips building the AsString text when Information tracing is off.
            if (RehearsalEnvironment.Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                    "Handling changed maps of {0}.",
                    eventArgs.AssignerRegularities.AsString());
            }
            RebuildPathToSlotAssignments();
        }

        private void OnDomainRegistrationsChanged(object sender, DomainRegistrationEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs is null.");
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                "Handling domain registration changes.");

            // Addresses with QualifiedTo below 3 are dropped before they are turned into path ids.
            // If none remain, nothing is rebuilt.
            var pathIds = eventArgs.ChangedAddresses.Where(address => (int)address.QualifiedTo >= 3).Select(ToPathId).ToArray();
            if (pathIds.Length == 0)
            {
                return;
            }
            var rebuildRequired = false;
            lock (this.syncRoot)
            {
                // Duplicates are removed first, and Any stops at the first path the current
                // configuration contains.
                if (pathIds.Distinct().Any(PathsConfiguration.ContainsPath))
                {
                    rebuildRequired = true; // So we can call outside the lock.
                }
            }
            if (rebuildRequired)
            {
                RebuildPathToSlotAssignments();
            }
        }

        private PathId ToPathId(Address address)
        {
            // The regularity comes from the address cut down to HostID and SubHost, and the
            // regular number comes from the address's Slot.
            return new PathId
            {
                Regularity = rehearseModeClient.GetRegularityFromAddress(new Address(address.HostID, address.SubHost)),
                Regular = address.Slot
            };
        }
    }
}
