/*
 * Keeps a running total of recording channels across a fixed set of regularities from the
 * rehearsal paths. For each regularity it walks the displayed regulars and builds each regular's
 * address nested under the regularity's mapped sub-host. It takes the first sub-domain whose name
 * contains "Record" and adds that domain's sub-domain count. The total is computed in the
 * constructor and again whenever DisplayedRegularsChanged fires. previousNode is raised only when
 * the total changes, while every changed regularity is queued in the batcher whose callback is
 * SearchStream. Both events use compare-exchange accessors over their backing delegates b and c.
 */
namespace RehearseMode
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using SolraLor;
    using SolraLor.Domains;

    using NetworkTypes;

    using UtilsLib;

    #endregion

    /// <summary>
    ///     Watches the displayed regulars of the rehearsal paths and counts their recording channels.
    /// </summary>
    internal sealed partial class ConditionProviderBuilderType
    {
        #region Fields

        private readonly ISpecifiesRehearsalPaths parentName;

        /// <summary>
        /// ToArray copies the regularities at construction, so regularities added to the specifier
        /// later are not counted.
        /// </summary>
        private readonly AssignerRegularity[] lastSyncObject;

        private readonly Batcher<AssignerRegularity> nextWrapper;

        private EventHandler<RegularitiesEventArgs> b;

        private EventHandler<IntValueEventArgs> c;

        /// <summary>
        /// Backing store for ChannelCount, which holds the last computed total.
        /// </summary>
        private int optionsPosition;

        #endregion

        #region Constructors and Destructors

        internal ConditionProviderBuilderType(ISpecifiesRehearsalPaths pathsSpecifier)
        {
            this.parentName = pathsSpecifier;
            lastSyncObject = pathsSpecifier.Regularities.ToArray();
            nextWrapper = new Batcher<AssignerRegularity>("PathMonitor", RehearsalEnvironment.Trace, SearchStream, 1000);
            // Counting before subscribing means the first change notification compares against a
            // real total rather than 0.
            ReduceBuilder();
            pathsSpecifier.DisplayedRegularsChanged += ViewConnection;
        }

        #endregion

        #region Events

        public event EventHandler<RegularitiesEventArgs> containerSet
        {
            add
            {
                // Lock-free add: read the current delegate, combine, then swap only if it is still
                // the value read. If another thread changed b meanwhile, CompareExchange returns
                // the newer value, which differs from handler2, and the loop retries with it.
                EventHandler<RegularitiesEventArgs> handler = b;
                EventHandler<RegularitiesEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RegularitiesEventArgs>)
                        Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref b, handler3, handler2);
                }
                while (handler != handler2);
            }

            remove
            {
                // Same retry loop as add; Delegate.Remove of a handler that is not subscribed
                // leaves the list unchanged.
                EventHandler<RegularitiesEventArgs> handler = b;
                EventHandler<RegularitiesEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RegularitiesEventArgs>)
                        Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref b, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange pattern as containerSet, over c.
        /// </summary>
        public event EventHandler<IntValueEventArgs> previousNode
        {
            add
            {
                EventHandler<IntValueEventArgs> handler = c;
                EventHandler<IntValueEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<IntValueEventArgs>)
                        Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref c, handler3, handler2);
                }
                while (handler != handler2);
            }

            remove
            {
                EventHandler<IntValueEventArgs> handler = c;
                EventHandler<IntValueEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<IntValueEventArgs>)
                        Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref c, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        #endregion

        #region Properties

        private IEnumerable<AssignerRegularity> RebuildOutline => lastSyncObject;

        private int ChannelCount { get { return optionsPosition; } set { optionsPosition = value; } }

        #endregion

        #region Methods

        private void ReduceBuilder()
        {
            // The seed is 0, so an empty regularity list gives a total of 0.
            ChannelCount = RebuildOutline.Aggregate(0, DeleteFunction);
        }

        private int ListBookmark(AssignerRegularity regularity)
        {
            var domainManager = RehearsalEnvironment.ReduceBuilder;
            var subHost = this.parentName.GetSubHostMappedToRegularity(regularity);
            // Example: displayed regulars 3 and 5, where regular 3 has a Record domain with 4
            // sub-domains and regular 5 has none, give 0 + 4 + 0 = 4.
            return this.parentName.GetDisplayedRegulars(regularity).Aggregate(
                0,
                (total, regular) =>
                    {
                        var address = subHost.Address.CreateNested((ushort)regular);
                        var subDomains = domainManager.GetSubDomains(address);
                        // Only the first matching sub-domain counts, by substring match on its
                        // name; a regular without one adds nothing.
                        var firstDomain = subDomains.FirstOrDefault(domain => domain.Name.Contains("Record"));
                        if (firstDomain == null)
                        {
                            return total;
                        }

                        return total + domainManager.GetSubDomains(firstDomain.Address).Count();
                    });
        }

        private void ViewConnection(object sender, RegularityEventArgs e)
        {
            var regularity = e.Regularity;

            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Displayed regulars of {0} have changed.",
                regularity);

            // The old total is captured before recounting so the two can be compared.
            var old = ChannelCount;

            ReduceBuilder();

            // Example: old 4 and new 6 raise previousNode carrying 6; if both are 4, nothing is
            // raised.
            if (old != ChannelCount)
            {
                DeleteClient();
            }

            // Queued whether or not the total changed.
            nextWrapper.AddData(regularity);
        }

        private void EnableAspect(RegularitiesEventArgs e)
        {
            var handler = b;
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between read
            // and call.
            handler?.Invoke(this, e);
        }

        private void DeleteClient()
        {
            var handler = c;
            // The event carries the freshly recomputed total.
            handler?.Invoke(this, new IntValueEventArgs(ChannelCount));
        }

        private int DeleteFunction(int total, AssignerRegularity regularity)
        {
            return total + ListBookmark(regularity);
        }

        #endregion
    }
}
