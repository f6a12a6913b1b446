using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// Communicates path assignments to paths when recorder attachments change or client registration changes.
    /// </summary>
    internal sealed class TextFileContextActivityService
    {
        /// <summary>
        /// Reports changes of the regularities of interest.
        /// </summary>
        private readonly ResourceManagerActivityService _regularityMonitor;

        /// <summary>
        /// The client.
        /// </summary>
        private readonly Client _client;

        /// <summary>
        /// The current path to slot assignments.
        /// </summary>
        private AssistantCollectionActivityService _pathsConfiguration;

        /// <summary>
        /// The object that synchronizes access to assignments.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Initializes a new <see cref="TextFileContextActivityService" /> to the client.
        /// </summary>
        /// <param name="newClient"></param>
        internal TextFileContextActivityService(Client newClient)
        {
            this._client = newClient;
            // The monitor and the registration watcher both watch the same paths specifier, so
            // either kind of change triggers a rebuild.
            this._regularityMonitor = new ResourceManagerActivityService(newClient.RehearsalPathsSpecifier);
            this._regularityMonitor.managerList += this.OnRegularitiesChanged;

            // Only the event subscription keeps this watcher referenced; no field holds it.
            var _m = new TextFileAttributeActivityService(newClient.RehearsalPathsSpecifier);
            _m.logCount += this.OnRegistrationChanged;

            // Builds the first assignments straight away, so PathsConfiguration is non-null once
            // the constructor returns. OnRegistrationChanged depends on that.
            this.RebuildPathToSlotAssignments();
        }

        /// <summary>
        /// Gets the object that reports changes of the regularities of interest.
        /// </summary>
        public ResourceManagerActivityService IncreaseAction
        {
            get { return this._regularityMonitor; }
        }

        /// <summary>
        /// Gets/sets the current path to slot assignments.
        /// </summary>
        private AssistantCollectionActivityService PathsConfiguration
        {
            get { return this._pathsConfiguration; }
            set { this._pathsConfiguration = value; }
        }

        /// <summary>
        /// Rebuilds the path to slot assignments by disposing of the old assignments and making new ones.
        /// Communicates the new assignments to connected paths.
        /// </summary>
        private void RebuildPathToSlotAssignments()
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "RebuildPathToSlotAssignments");
            try
            {
                lock (this._syncRoot)
                {
                    // The new assignments are built before the old ones are disposed, and both steps
                    // happen inside the lock, so readers never see a disposed configuration.
                    var newConfiguration = new AssistantCollectionActivityService(this._client);
                    if (this.PathsConfiguration != null)
                        this.PathsConfiguration.Dispose();
                    this.PathsConfiguration = newConfiguration;
                }
            }
            catch (Exception _e)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "RebuildPathToSlotAssignments encountered error: {0}", _e.Message);
                // The error is rethrown after it is traced. A failure therefore reaches the event
                // source that called the handler, and PathsConfiguration may be left disposed.
                throw;
            }
            finally
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "RebuildPathToSlotAssignments");
            }
        }

        /// <summary>
        /// Responds during a change in driving recorder numbers and client regularities of interest.
        /// </summary>
        private void OnRegularitiesChanged(object sender, RegularitiesEventArgs _e)
        {
            if (RehearsalEnvironment.Trace.Switch.ShouldTrace(TraceEventType.Information))
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Handling changed maps of {0}.", _e.AssignerRegularities.AsString(false, true, " "));
            this.RebuildPathToSlotAssignments();
        }

        /// <summary>
        /// Responds during a change in client registration activity.
        /// </summary>
        private void OnRegistrationChanged(object sender, StreamHelperActivityService args)
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Handling domain registration changes.");

            // Only addresses qualified as Return or higher are considered; other registrations
            // never cause a rebuild.
            var pathIdArray = args.ClonePane
                .Where(_a => _a.QualifiedTo >= AddressQualification.Return)
                .Select(_a => this.ToPathId(_a))
                .ToArray();

            if (pathIdArray.Length == 0)
                return;  // nothing of concern

            var r = false;
            lock (this._syncRoot)
            {
                // A rebuild is needed only if some affected path is one the current configuration
                // reports through QuoteOptions. Duplicate path ids are checked once.
                if (pathIdArray.Distinct().Any(_p => this.PathsConfiguration.QuoteOptions(_p)))
                    r = true;
            }

            // The rebuild runs outside the lock and takes the lock again itself.
            if(r)
                this.RebuildPathToSlotAssignments();
        }

        /// <summary>
        /// Regularity is derived from the host and sub-host only; the slot becomes the regular
        /// number.
        /// </summary>
        private PathId ToPathId(Address address)
        {
            return new PathId
                       {
                           Regularity = this._client.GetRegularityFromAddress(new Address(address.HostID, address.SubHost)),
                           Regular = address.Slot
                       };
        }
    }
}
