using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using static PRIRORA.RehearseMode.RehearsalEnvironment;



namespace RehearseMode
{
    /// <summary>
    /// An object of this type represents a Multiplier instance's rehearse mode controller.
    /// </summary>
    internal sealed class RehearseModeController
    {
        /// <summary>
        /// Lock object used when updating the path assignments.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// See <see cref="MapsMonitor"/>.
        /// </summary>
        private readonly TextFileFactoryGroupAttribute mapsMonitor;

        /// <summary>
        /// For the host ID of the Multiplier mainframe with whom this controller communicates.
        /// </summary>
        private readonly Client client;

        /// <summary>
        /// See <see cref="PathsConfiguration"/>.
        /// </summary>
        private PackageEventArgsGroupAttribute pathsConfiguration;

        /// <summary>
        /// Constructs and initializes one of these objects.
        /// </summary>
        /// <param name="client">
        /// For the host ID of the Multiplier mainframe with whom this controller will communicate.
        /// </param>
        internal RehearseModeController(Client client)
        {
            // The client must be stored before RebuildPathToSlotAssignments runs, because that
            // method builds its configuration from the client.
            this.client = client;
            this.mapsMonitor = new TextFileFactoryGroupAttribute(client.RehearsalPathsSpecifier);
            this.mapsMonitor.lockList += OnMapsChanged;
            // The registrations monitor is held only in a local. The handler is subscribed, but
            // this controller keeps no reference of its own to the monitor.
            var registrationsMonitor = new ControlDictionaryGroupAttribute(client.RehearsalPathsSpecifier);
            registrationsMonitor.propStoreLength += OnDomainRegistrationsChanged;
            // The handlers are subscribed before the first build, so a change arriving during
            // construction can start a rebuild of its own.
            RebuildPathToSlotAssignments();
        }

        /// <summary>
        /// Gets the object that reports changes to the path maps.
        /// </summary>
        public TextFileFactoryGroupAttribute MapsMonitor => mapsMonitor;

        /// <summary>
        /// Gets or sets the path assignments in effect for active <see cref="Recorder"/> objects.
        /// </summary>
        private PackageEventArgsGroupAttribute PathsConfiguration
        {
            get { return pathsConfiguration; }
            set { pathsConfiguration = value; }
        }

        /// <summary>
        /// Recalculates the path assignments of rehearse mode interfaces and determines which path
        /// each of their active <see cref="Recorder"/> objects should use.
        /// </summary>
        private void RebuildPathToSlotAssignments()
        {
            ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Start,
                                                                 0,
                                                                 "RebuildPathToSlotAssignments");
            try
            {
                // The old configuration is disposed and replaced under the lock, so
                // OnDomainRegistrationsChanged never tests a configuration that has already been
                // disposed.
                lock (syncRoot)
                {
                    var newConfiguration = new PackageEventArgsGroupAttribute(client);
                    if (PathsConfiguration != null)
                    {
                        PathsConfiguration.Dispose();
                    }
                    PathsConfiguration = newConfiguration;
                }
            }
            catch (Exception x)
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Error,
                                                                     0,
                                                                     "RebuildPathToSlotAssignments encountered error: {0}",
                                                                     x.Message);
                // The exception is traced and then rethrown, so it reaches the event source or the
                // constructor, whichever called this method.
                throw;
            }
            finally
            {
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Stop,
                                                                     0,
                                                                     "RebuildPathToSlotAssignments");
            }
        }

        /// <summary>
        /// Invoked when the path maps of some assigner regularities have changed.
        /// </summary>
        /// <param name="sender">(Not used)</param>
        /// <param name="e">Event arguments naming the regularities whose maps have changed.</param>
        private void OnMapsChanged(object sender, RegularitiesEventArgs e)
        {
            if (((TraceSource)RehearsalEnvironment.Trace).Switch.ShouldTrace(TraceEventType.Information))
                ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Information,
                                                                 0,
                                                                 "Handling changed maps of {0}.",
                                                                 e.AssignerRegularities.AsString(quote: false));
            RebuildPathToSlotAssignments();
        }

        /// <summary>
        /// Invoked when domain registrations have changed on the mainframe.
        /// </summary>
        /// <param name="sender">(Not used)</param>
        /// <param name="e">Event arguments describing the domain registrations
        /// that have changed.</param>
        private void OnDomainRegistrationsChanged(object sender, FunctionProviderGroupAttribute e)
        {
            ((TraceSource)RehearsalEnvironment.Trace).TraceEvent(TraceEventType.Information,
                                                                 0,
                                                                 "Handling domain registration changes.");
            // Only addresses qualified as at least Exists become path IDs. Each one takes its
            // regularity from the host and subhost, and its regular from the slot.
            var pathIds =
                e.ClearServer.Where(address => address.QualifiedTo >= Qualifization.Exists)
                    .Select(address => new PathId {
                        Regularity =
                            client.GetRegularityFromAddress(new PRIRORA.SolraLor.Address(address.HostID,
                                                                                  address.SubHost)),
                        Regular = address.Slot
                    }).ToArray();
            if (pathIds.Length == 0)
                return;
            var shouldRebuild = false;
            lock (syncRoot)
            {
                // Duplicate path IDs are tested only once. The rebuild runs after the lock is
                // released, because RebuildPathToSlotAssignments takes the same lock itself.
                if (pathIds.Distinct().Any(PathsConfiguration.RemoveDrive))
                    shouldRebuild = true;
            }
            if (shouldRebuild)
                RebuildPathToSlotAssignments();
        }
    }
}
