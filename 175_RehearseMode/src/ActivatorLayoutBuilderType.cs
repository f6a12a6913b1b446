/*
 * Filters the environment's domain registration and de-registration events down to addresses that
 * equal or sit below one of the monitored paths. Matching addresses go into a batcher. Its
 * ProcessBatch callback wraps each non-empty batch in a PathHelperBuilderType and raises
 * nextWrapper. Both kinds of event feed the same batcher, so a batch mixes registrations and
 * de-registrations without marking which is which.
 */
namespace RehearseMode
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Linq;

    using SolraLor;
    using UtilsLib;

    #endregion

    /// <summary>
    ///     Watches domain registrations and de-registrations below the rehearsal paths and reports them in batches.
    /// </summary>
    internal sealed class ActivatorLayoutBuilderType
    {
        #region Fields

        /// <summary>
        /// Computed once in the constructor and never changed afterwards, so later changes to the
        /// paths specifier are not seen here.
        /// </summary>
        private readonly Address[] monitoredPaths;

        private readonly Batcher<Address> registrationBatcher;

        #endregion

        #region Constructors and Destructors

        public ActivatorLayoutBuilderType(ISpecifiesRehearsalPaths pathsSpecifier)
        {
            monitoredPaths = ServerInfoBuilderType.ClearCommand(pathsSpecifier);
            registrationBatcher = new Batcher<Address>("DomainsMonitor", RehearsalEnvironment.Trace, ProcessBatch, 1000);

            // Both fields are assigned before these subscriptions, so a handler can never run
            // while monitoredPaths or the batcher is still null.
            RehearsalEnvironment.ReduceBuilder.DomainRegistered += OnDomainRegistered;
            RehearsalEnvironment.ReduceBuilder.DomainUnregistered += OnDomainUnregistered;
        }

        #endregion

        #region Events

        public event EventHandler<PathHelperBuilderType> nextWrapper;

        #endregion

        #region Methods

        private bool IsMonitored(Address address)
        {
            // With no monitored paths, Any returns false and nothing is ever batched.
            return monitoredPaths.Any(path => path.EqualsOrNests(address));
        }

        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            var address = e.Item;
            if (IsMonitored(address))
            {
                registrationBatcher.AddData(address);
            }
        }

        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            var address = e.Item;
            if (IsMonitored(address))
            {
                registrationBatcher.AddData(address);
            }
        }

        private void ProcessBatch(Address[] batch)
        {
            // A null or empty batch is traced as a warning and no event is raised.
            if ((batch == null) || batch.Length == 0)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations",
                batch.Length);

            OnBatchProcessed(new PathHelperBuilderType(batch));
        }

        private void OnBatchProcessed(PathHelperBuilderType e)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave handler null.
            var handler = nextWrapper;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
