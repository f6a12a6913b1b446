/*
 * Defines a command that lists assignable controls gathered from one or more assigner subscribers.
 * The constructor builds the argument list, offering the subscriber-type argument only when no
 * single target subscriber was supplied, and binds ListControls as the handler. ListControls
 * builds a map of subscribers, either from the target or through the lookup delegate. It then
 * creates one query per subscriber, applies the base filters plus an optional "bad" filter to
 * each, runs them together and disposes them afterwards.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.AssignerNetworked;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AssignerNetworked
{
    internal sealed class LineTable : ListControlsCommand
    {
        public delegate Dictionary<ComponentType, AssignerSubscriberInfo> PageContext(ComponentType[] componentType);

        private const string SubscriberArgName = "subscriber";
        private static readonly Argument subscriberArgument = new OptionalArgument(SubscriberArgName, "Endpoint type of the subscriber (omit to include all subscribers)");

        private const string BadArgName = "bad";
        /// <summary>
        /// The switch takes the first letter of its name as its short form, so it can be given as
        /// "b" or "bad".
        /// </summary>
        private static readonly Argument badArgument = new SwitchArgument(BadArgName[0], BadArgName, "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

        private readonly PageContext getSubscribers;
        /// <summary>
        /// When set, the command works on this one subscriber and never calls getSubscribers.
        /// </summary>
        private readonly AssignerSubscriberInfo targetSubscriber;

        public LineTable(string parentUri, string cancelAvailable, PageContext containerDisposed = null, AssignerSubscriberInfo sessionPosition = null)
        {
            getSubscribers = containerDisposed;
            targetSubscriber = sessionPosition;

            var args = new List<Argument>();

            // only include the subscriber type/etc. argument if not singly-targeted.
            if (targetSubscriber == null)
                args.Add(subscriberArgument);

            // add the rest
            args.AddRange(StandardArguments);
            args.Add(badArgument);

            Cmd = new Cmd(parentUri, cancelAvailable, ListControls, args.ToArray());
        }

        protected override Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args, Query<AssignableControl> query)
        {
            base.AddFiltersToQuery(args, query);

            // keep only the "bad" controls when asked
            if (args.ArgumentIsPresent(BadArgName))
                query.AddFilter(FilterBadControls);

            return query;
        }

        /// <summary>
        /// Keeps only controls that are ProxyAssignerControl instances and whose AttachCommand call
        /// returns true; any other control type is dropped.
        /// </summary>
        private static IEnumerable<AssignableControl> FilterBadControls(IEnumerable<AssignableControl> controls)
        {
            return controls.OfType<ProxyAssignerControl>().Where(control => control.AttachCommand());
        }

        private void ListControls(UserArgumentValues args)
        {
            // we'll need at least one subscriber (though maybe we've been given a singly-targeted subscriber)
            Dictionary<ComponentType, AssignerSubscriberInfo> map = null;

            if (targetSubscriber != null)
            {
                // The single entry is keyed by the endpoint type from the subscriber's connection
                // data, which must be EndpointConnectionData or the cast throws.
                map = new Dictionary<ComponentType, AssignerSubscriberInfo> { { ((EndpointConnectionData)targetSubscriber.ServiceSubscriberInfo.ConnectionData).EndpointType, targetSubscriber } };
            }
            else
            {
                // get the list of potential subscribers
                ComponentType[] types;

                try
                {
                    // A parsed type yields a one-element array; when the argument is absent, null
                    // goes to the lookup, matching the help text's "omit to include all
                    // subscribers".
                    types = args.GetEnumValueForArgument<ComponentType>(subscriberArgument.Name, out var subscriberType) ? new[] { subscriberType } : null;
                }
                catch (Exception ex)
                {
                    // A value that fails to parse ends the command here with a message instead of
                    // letting the exception escape.
                    Console.WriteLine("Invalid subscriber: {0}", ex.Message);
                    return;
                }

                map = getSubscribers(types);

                // With no subscribers there is nothing to list, so the command returns without
                // output.
                if (map == null || map.Count == 0)
                    return;
            }

            // create the queries that'll receive the signals from the assigner subscribers
            var allQueries = map.Values.Select(subscriber => new Query<AssignableControl>(subscriber.LoadAssistant)).ToArray();

            // now listen for everything from the subscribers
            try
            {
                // Every query receives the same filters built from the user's arguments before all
                // of them run together.
                RunQueries(args, allQueries.Select(query => AddFiltersToQuery(args, query)).ToArray());
            }
            finally
            {
                // Disposing in finally releases every query even when RunQueries throws.
                allQueries.DisposeAll();
            }
        }
    }
}
