/*
 * Provides a console command that lists assignable controls from one or more assigner subscribers,
 * optionally restricted to the "bad" ones. When built with a fixed subscriber, the command drops
 * its subscriber argument and always queries that one. Otherwise ListControls asks the supplied
 * delegate for subscribers, passing either the single parsed endpoint type or null. Each
 * subscriber's UncheckQueue feeds its own query, which passes through AddFiltersToQuery before all
 * queries run together and are then disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked
{
    internal sealed class DatabaseTree : ListControlsCommand
    {
        private const string SubscriberArgName = "subscriber";
        private const string BadArgName = "bad";        // list "bad" (NULL/failed TX display) controls only
        /// <summary>
        /// Subscriber lookup, consulted by ListControls only when no fixed subscriberInfo was
        /// given.
        /// </summary>
        private readonly WindowType getSubscribers;
        private readonly AssignerSubscriberInfo subscriberInfo;

        public delegate Dictionary<ComponentType, AssignerSubscriberInfo> WindowType(ComponentType[] componentType);

        public DatabaseTree(
            string captionID,
            string firstAddress,
            WindowType rootLog = null,
            AssignerSubscriberInfo namesMap = null
        )
        {
            getSubscribers = rootLog;
            subscriberInfo = namesMap;

            var argList = new List<Argument>();
            // The subscriber argument is offered only without a fixed subscriber, since
            // ListControls would ignore any value given with one.
            if (subscriberInfo == null)
                argList.Add(subscriberArgument);
            argList.AddRange(StandardArguments);
            argList.Add(badSwitch);

            Cmd = new Cmd(captionID, firstAddress, ListControls, argList.ToArray());
        }


        private static readonly Argument subscriberArgument = new OptionalArgument(SubscriberArgName,
                    "Endpoint type of the subscriber (omit to include all subscribers)");

        private static readonly Argument badSwitch = new SwitchArgument('b', BadArgName,
                    "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

        protected override Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args, Query<AssignableControl> query)
        {
            base.AddFiltersToQuery(args, query);
            // Keeps only ProxyAssignerControl instances whose JoinGroup returns true, so controls
            // of any other type are dropped entirely.
            if (args.ArgumentIsPresent(BadArgName))
                query.AddFilter(
                    (controls) =>
                    {
                        var filterControls = controls.OfType<ProxyAssignerControl>()
                            .Where((control) => control.JoinGroup());

                        return filterControls;
                    }
                );

            return query;
        }

        private void ListControls(UserArgumentValues args)
        {
            Dictionary<ComponentType, AssignerSubscriberInfo> subscribers = null;
            if (subscriberInfo != null)
            {
                // The key comes from casting the connection data to EndpointConnectionData, so a
                // subscriber with another connection data type makes this cast throw.
                subscribers = new Dictionary<ComponentType, AssignerSubscriberInfo>
                {
                    { ((EndpointConnectionData)subscriberInfo.ServiceSubscriberInfo.ConnectionData).EndpointType, subscriberInfo }
                };
            }
            else
            {
                ComponentType[] componentTypes;
                try
                {
                    // A parsed value yields a one-element array; an omitted argument yields null,
                    // which is handed to the delegate as is.
                    componentTypes = args.GetEnumValueForArgument<ComponentType>(subscriberArgument.Name, out ComponentType componentType)
                        ? new[] { componentType }
                        : null;
                }
                catch (Exception ex)
                {
                    // A parse failure prints its message and ends the command before any
                    // subscriber is queried.
                    Console.WriteLine("Invalid subscriber: {0}", ex.Message);
                    return;
                }

                subscribers = this.getSubscribers(componentTypes);
                // A null or empty lookup ends the command silently, printing nothing.
                if (subscribers == null || subscribers.Count == 0)
                    return;
            }

            var queries =
                subscribers.Values.Select((subscriber) => new Query<AssignableControl>(new ResultOutput.GetResults<AssignableControl>(subscriber.UncheckQueue))).ToArray();
            try
            {
                // Filters are attached to each query just before all of them run together.
                ListControlsCommand.RunQueries(args, queries.Select((query) => AddFiltersToQuery(args, query)).ToArray());
            }
            finally
            {
                // Runs in finally, so the queries are disposed even when running or filtering
                // throws.
                DisposableExtensions.DisposeAll(queries);
            }
        }
    }
}
