/*
 * Watches domain registrations and unregistrations, keeps only addresses matched by a fixed list
 * built from the paths specifier, and batches them. Each processed batch is raised as one logCount
 * event. Both kinds of activity feed the same batcher, so a batch does not say which addresses
 * were added and which removed.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.RehearseMode;
    using PRIRORA.UtilsLib;

    sealed class TextFileAttributeActivityService
    {
        readonly Address[] monitoredAddresses;

        readonly Batcher<Address> registrationBatcher;

        public TextFileAttributeActivityService(ISpecifiesRehearsalPaths pathsSpecifier)
        {
            // Built once, so later changes to the specifier do not change what is monitored.
            this.monitoredAddresses = PackageSerializerActivityService.BuildMemory(pathsSpecifier);

            registrationBatcher = new Batcher<Address>(
                "DomainsMonitor", 
                RehearsalEnvironment.Trace, ProcessBatchOfRegistrationActivity, 1000);

            RehearsalEnvironment.DeployDockingPane.DomainRegistered += OnDomainRegistered;

            RehearsalEnvironment.DeployDockingPane.DomainUnregistered += OnDomainUnregistered;
        }

        bool IsMonitored(Address address)
        {
            // An address passes if any monitored address's EqualsOrNests accepts it; with an empty
            // list nothing passes.
            return this.monitoredAddresses.Any(monitored => monitored.EqualsOrNests(address));
        }

        void OnDomainRegistered(object sender, RegistrationEventArgs<Address> args)
        {
            var e = args.Item;

            if (IsMonitored(e))
            {
                this.registrationBatcher.AddData(e);
            }
        }

        void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> args)
        {
            var e = args.Item;

            if (IsMonitored(e))
            {
                this.registrationBatcher.AddData(e);
            }
        }

        void ProcessBatchOfRegistrationActivity(Address[] batch)
        {
            // An empty or null batch only logs a warning and raises no event.
            if (batch == null || batch.Length == 0)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");

                return;
            }

            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Verbose, 0, "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations", batch.Length);

            // The whole batch goes into a single event argument rather than one event per address.
            RaiseDomainsChanged(new StreamHelperActivityService(batch));
        }

        public event EventHandler<StreamHelperActivityService> logCount;

        void RaiseDomainsChanged(StreamHelperActivityService args)
        {
            var e = logCount;

            if (e != null)
            {
                e(this, args);
            }
        }
    }
}
