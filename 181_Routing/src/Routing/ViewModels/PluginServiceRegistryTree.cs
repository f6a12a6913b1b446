/*
 * Abstract tree view model that keeps a grouping mode, a tag filter and an addressing scope and
 * forwards each change to a query service through FormatConfigAndTestStream, returning that call's
 * result. Load runs the base load, registers a nested callback object and then raises Loaded. The
 * callback routes each kind of incoming result (new query results, refreshed results, removed
 * results) to one of three abstract methods that subclasses implement. TestCommand re-sends the
 * current filter and grouping mode after the base command runs.
 */
namespace Routing.ViewModels
{
    using System;
    using System.Diagnostics;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.ViewModels.Tagging;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RemotingFramework;

    public abstract partial class PluginServiceRegistryTree<parentVersion> : TreeNodeProviderRegistryTree<parentVersion, IQueryServiceCallback>
        where parentVersion : class, IQueryService, ISubscribesServiceCallbacks
    {
        private GroupingMode groupingMode;
        private TagViewModel[] tags;
        /// <summary>
        /// Starts as null and is compared by reference, so the first non-null scope always counts
        /// as a change.
        /// </summary>
        private AddressingScope addressingScope;
        /// <summary>
        /// Backing delegate for Loaded; it is null while nothing is subscribed.
        /// </summary>
        private EventHandler loaded;

        protected abstract void NavigateStub(SubjectCollection symbols, SubjectAndQueryResults[] result);

        protected abstract void EnableServer(SubjectAndQueryResults[] symbols);

        protected abstract void BuildDatabase(
            SubjectAndQueryResults[] symbols);

        protected PluginServiceRegistryTree()
        {
        }

        public event EventHandler Loaded
        {
            add
            {
                // Lock-free update: read the current delegate, build a combined copy, and store it
                // only if the field still holds what was read; otherwise retry with the newer
                // value, so concurrent subscribers cannot overwrite each other.
                EventHandler mode = loaded;
                EventHandler symbols;
                do
                {
                    symbols = mode;
                    EventHandler pathArray = (EventHandler)System.Delegate.Combine(symbols, value);
                    mode = System.Threading.Interlocked.CompareExchange(ref loaded, pathArray, symbols);
                }
                while ((object)mode != (object)symbols);
            }

            remove
            {
                EventHandler mode = loaded;
                EventHandler symbols;
                do
                {
                    symbols = mode;
                    // Delegate.Remove returns null when the last handler goes, which returns the
                    // field to its unsubscribed state.
                    EventHandler pathArray = (EventHandler)System.Delegate.Remove(symbols, value);
                    mode = System.Threading.Interlocked.CompareExchange(ref loaded, pathArray, symbols);
                }
                while ((object)mode != (object)symbols);
            }
        }

        /// <summary>
        ///     Sets the grouping mode and sends it to the service.
        /// </summary>
        /// <param name="symbols">The new grouping mode to set. </param>
        /// <returns>True if the mode has changed, false otherwise. </returns>
        public bool HideToolboxAndTestStream(GroupingMode symbols)
        {
            // Setting the same mode twice in a row returns false the second time without
            // contacting the service.
            if (groupingMode == symbols)
            {
                return false;
            }

            groupingMode = symbols;
            return ProcessVectorAndTestStream();
        }

        /// <summary>
        ///     Applies the filter arguments and sends them to the service.
        /// </summary>
        /// <param name="symbols">The filter arguments to apply for the queries.</param>
        public bool ShowViewAndTestStream(FilterArguments symbols)
        {
            // There is no equality check, so every call resends the filter; a null argument throws
            // here before anything is sent.
            tags = symbols.Tags;
            return InsertProcessAndTestStream();
        }

        /// <summary>
        ///     Sets the addressing scope and sends it to the service.
        /// </summary>
        /// <param name="symbols">The addressing scope to set.</param>
        /// <returns>True if the addressing scope has changed, false otherwise. </returns>
        public bool PublishTreeNodeAndTestStream(AddressingScope symbols)
        {
            // A different object with equal contents still counts as a change and is resent.
            if (ReferenceEquals(addressingScope, symbols))
            {
                return false;
            }

            addressingScope = symbols;
            return CleanDockingPaneAndTestStream();
        }

        /// <summary>
        ///     Runs the queries for <paramref name="symbols" />.
        /// </summary>
        /// <param name="symbols">A valid subject. </param>
        public void DeleteToolboxAndTestStream(SubjectCollection symbols)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Run: Using subjects {0}", symbols);

            // The result of the service call is discarded here, unlike the other setters.
            FormatConfigAndTestStream(activator => activator.IdentifyConstant(symbols));
        }

        public bool CheckControlAndTestStream()
        {
            return FormatConfigAndTestStream(DisableTreeNodeAndTestStream);
        }

        private bool InsertProcessAndTestStream()
        {
            return FormatConfigAndTestStream(CleanQueueAndTestStream);
        }

        private bool ProcessVectorAndTestStream()
        {
            return FormatConfigAndTestStream(activator => activator.SetResultsGroupingMode(groupingMode));
        }

        private bool CleanDockingPaneAndTestStream()
        {
            return FormatConfigAndTestStream(activator => activator.SetAddressingScope(addressingScope));
        }

        /// <summary>
        /// Loads the base, registers a new <see cref="IQueryServiceCallback"/> and raises <see cref="Loaded"/>.
        /// </summary>
        public override void Load()
        {
            base.Load();
            // The callback is registered before Loaded is raised, so handlers run once the tree
            // can already receive results.
            FindMethodAndTestStream(new NodeSerializerRegistryTree(this));
            DisposeBitmapAndTestStream();
        }

        public void DisposeBitmapAndTestStream()
        {
            // Reads the field once; with no subscribers this does nothing.
            loaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void TestCommand()
        {
            base.TestCommand();
            // Only the filter and grouping mode are re-sent; the addressing scope is not.
            InsertProcessAndTestStream();
            ProcessVectorAndTestStream();
        }

        private static string ConnectStubAndTestStream(TagViewModel symbols)
        {
            // A null tag throws here.
            return symbols.Value;
        }

        /// <summary>
        /// Implements IQueryServiceCallback on behalf of the outer tree, forwarding each callback
        /// to its protected abstract handlers.
        /// </summary>
        private class NodeSerializerRegistryTree : PRIRORA.RemotingFramework.DriveSettingsRegistryTree<parentVersion>, IQueryServiceCallback
        {
            /// <summary>
            /// Back reference used to reach the outer tree's abstract handlers.
            /// </summary>
            private readonly PluginServiceRegistryTree<parentVersion> items;

            public NodeSerializerRegistryTree(PluginServiceRegistryTree<parentVersion> symbols)
            {
                items = symbols;
            }

            /// <summary>
            /// Incoming messages are ignored.
            /// </summary>
            public void ProcessMessage(MsgEventArgs message)
            {
            }

            public void HandleQueryResults(SubjectCollection symbols, SubjectAndQueryResults[] result)
            {
                // New query results keep their subject collection so the handler knows which
                // subjects they answer.
                items.NavigateStub(symbols, result);
            }

            public void HandleRefreshedResults(SubjectAndQueryResults[] symbols)
            {
                // Refreshed results go to EnableServer.
                items.EnableServer(symbols);
            }

            public void HandleRemovedResults(SubjectAndQueryResults[] symbols)
            {
                // Removed results go to BuildDatabase.
                items.BuildDatabase(symbols);
            }
        }
    }
}
