/*
 * Lists assignable controls across one or more subscribers, each of which supplies its own query
 * source. The subscriber is either fixed at construction, or chosen at run time through an
 * optional endpoint-type argument and resolved by the loader delegate. Execute builds one query
 * per subscriber and lets IncreaseConnection add the shared switch filters plus the bad-only
 * filter. It then passes all the queries to DisableClient and disposes them afterwards.
 */
namespace PRIRORA.Assigner {
    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.Diagnostics;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using System;
    using System.Linq;
    using System.Collections.Generic;

    internal sealed class BookmarkListConditionSet: AddinTypeConditionSet {
        private readonly        BookmarkListConditionSet.PageLoaderConditionSet subscriberLoader;
        private const           string                              subscriberKey   = "subscriber";
        private static readonly Argument                            subscriberArgument = new OptionalArgument(subscriberKey, "Endpoint type of the subscriber (omit to include all subscribers)");
        private const           string                              badKey          = "bad";
        private static readonly Argument                            badArgument      = new SwitchArgument('b', badKey, "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");
        private readonly        MemoryOptionsConditionSet             subscriber;

        /// <summary>
        /// Given the requested endpoint types, or null for all of them, this returns the
        /// subscribers to query, keyed by type. A null or empty result makes the command do
        /// nothing.
        /// </summary>
        public delegate Dictionary<ComponentType, MemoryOptionsConditionSet> PageLoaderConditionSet(ComponentType[] componentType);

        public BookmarkListConditionSet(string     commandLineName, string description,
                                     PageLoaderConditionSet subscriberLoader = null,
                                     MemoryOptionsConditionSet subscriber = null) {
            this.subscriberLoader = subscriberLoader;
            this.subscriber = subscriber;

            List<Argument> filterArguments = new List<Argument>();
            // The subscriber argument is offered only when no subscriber is fixed, because Execute
            // ignores it in that case.
            if (subscriber == null) {
                filterArguments.Add(subscriberArgument);
            }
            filterArguments.AddRange(DetachWindow);
            filterArguments.Add(badArgument);

            Cmd = new Cmd(commandLineName, description, Execute, filterArguments.ToArray());
        }

        protected override Query<AssignableControl> IncreaseConnection(UserArgumentValues args, Query<AssignableControl> query) {
            // The base filters are added first. The bad filter then keeps only
            // CommandDesignerConditionSet controls whose QuoteStub returns true, so any other
            // control type is dropped whenever the bad switch is given.
            base.IncreaseConnection(args, query);

            if (args.ArgumentIsPresent(badKey)) {
                query.AddFilter(controls => controls.OfType<CommandDesignerConditionSet>().Where(IsBad));
            }

            return query;
        }

        private bool IsBad(CommandDesignerConditionSet control) => control.QuoteStub();

        private void Execute(UserArgumentValues args) {
            Dictionary<ComponentType, MemoryOptionsConditionSet> subscribers = null;
            if (subscriber != null) {
                // the subscriber is fixed for this command, so just use the specific one
                subscribers = new Dictionary<ComponentType, MemoryOptionsConditionSet>() {
                    {((EndpointConnectionData) subscriber.ViewDialog.ConnectionData).EndpointType, subscriber}
                };
            } else {
                ComponentType[] endpointTypes;
                try {
                    // A value that is present but cannot be parsed throws; the error is reported
                    // and the command ends. An absent value leaves endpointTypes null, which asks
                    // the loader for every subscriber.
                    endpointTypes = args.GetEnumValueForArgument(subscriberArgument.Name, out ComponentType endpointType)
                              ? new[] {endpointType}
                              : null;
                } catch (Exception exception) {
                    Console.WriteLine($"Invalid subscriber: {exception.Message}");
                    return;
                }

                subscribers = this.subscriberLoader(endpointTypes);

                if (subscribers == null || subscribers.Count == 0) {
                    return;
                }
            }

            // One query is created per subscriber, each over that subscriber's NavigateDomain. The
            // finally block disposes them even if filtering or output throws.
            Query<AssignableControl>[] queries = subscribers.Values.Select(source => new Query<AssignableControl>(source.NavigateDomain)).ToArray();
            try {
                DisableClient(args, queries.Select(query => IncreaseConnection(args, query)).ToArray());
            } finally {
                queries.DisposeAll();
            }
        }
    }
}
