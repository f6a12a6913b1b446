/*
 * Keeps the path configuration in step with two sources of change: when the regularities monitor
 * reports changed maps, the configuration is always rebuilt, and when domain registrations change,
 * it is rebuilt only if one of the affected paths is known to the current configuration.
 * Rebuilding builds a fresh SolutionLoaderSymbolSite from the client and disposes the old one, all
 * under syncRoot, so a handler reading the configuration under the same lock sees either the old
 * one or the new one. The constructor wires both event sources first and then performs the initial
 * build.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.RehearseMode;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Monitors path/slot to input assignments and rehearsal assignments,
    /// and dynamically configures the overall path configuration.
    /// </summary>
    internal sealed class DomainInfoSymbolSite
    {
        private readonly DialogQueueSymbolSite regularitiesMonitor;
        private readonly Client client;
        private SolutionLoaderSymbolSite pathsConfiguration;
        private readonly object syncRoot = new object();

        internal DomainInfoSymbolSite(Client client)
        {
            this.client = client;

            this.regularitiesMonitor =
                new DialogQueueSymbolSite(client.RehearsalPathsSpecifier);

            this.regularitiesMonitor.valuesPosition += this.OnRegularitiesChanged;

            var rehearsalAssignmentDecoder = new RegistryDesignerSymbolSite(client.RehearsalPathsSpecifier);

            rehearsalAssignmentDecoder.optionsCache += this.OnDomainRegistrationChanged;

            this.RebuildPathToSlotAssignments();
        }

        public DialogQueueSymbolSite DisconnectBitmap => this.regularitiesMonitor;

        /// <summary>
        /// Gets or sets the path configuration.
        /// </summary>
        private SolutionLoaderSymbolSite PathsConfiguration
        {
            get
            {
                return this.pathsConfiguration;
            }

            set
            {
                this.pathsConfiguration = value;
            }
        }

        private void RebuildPathToSlotAssignments()
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "RebuildPathToSlotAssignments");

            try
            {
                lock (this.syncRoot)
                {
                    // The replacement is built before the old configuration is disposed, so if
                    // construction throws, the old one stays in place and the exception is traced
                    // and rethrown to the caller.
                    var newConfiguration = new SolutionLoaderSymbolSite(this.client);
                    if (this.PathsConfiguration != null)
                    {
                        this.PathsConfiguration.Dispose();
                    }

                    this.PathsConfiguration = newConfiguration;
                }
            }
            catch (Exception exc)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "RebuildPathToSlotAssignments encountered error: {0}",
                    exc.Message);
                throw;
            }
            finally
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "RebuildPathToSlotAssignments");
            }
        }

        private void OnRegularitiesChanged(object sender, RegularitiesEventArgs e)
        {
            // Checked first so the map text is only formatted when Information tracing is enabled.
            if (RehearsalEnvironment.Trace.Switch.ShouldTrace(TraceEventType.Information))
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Handling changed maps of {0}.",
                    e.AssignerRegularities.AsString(false, true, " ", null, null));
            }

            this.RebuildPathToSlotAssignments();
        }

        private void OnDomainRegistrationChanged(object sender, PageManagerSymbolSite e)
        {
            RehearsalEnvironment.Trace.TraceEvent(
                     TraceEventType.Information,
                     0,
                     "Handling domain registration changes.");

            // Only addresses whose QualifiedTo is at least Memory are considered, and each is
            // turned into a PathId. If none qualify, the handler returns without locking or
            // rebuilding.
            var addresses =
                e.SaveStream
                .Where(address => address.QualifiedTo >= ConfigurationSupport.QualifiedTo.Memory)
                .Select(this.ToPathId)
                .ToArray();

            if (addresses.Length == 0)
            {
                return;
            }

            var changes = false;
            lock (this.syncRoot)
            {
                // Duplicates are dropped by PathId equality, and Any stops at the first path that
                // the current configuration's ConnectNode accepts. The rebuild runs after this
                // lock is released and takes syncRoot again itself.
                if (addresses.Distinct().Any(this.PathsConfiguration.ConnectNode))
                {
                    changes = true;
                }
            }

            if (changes)
            {
                this.RebuildPathToSlotAssignments();
            }
        }

        private PathId ToPathId(Address address)
        {
            // The regularity is looked up from host and sub-host alone, with the slot left out of
            // the lookup address and kept separately as Regular.
            return new PathId
            {
                Regularity = this.client.GetRegularityFromAddress(
                    new Address(address.HostID, address.SubHost)),
                Regular = address.Slot
            };
        }
    }
}
