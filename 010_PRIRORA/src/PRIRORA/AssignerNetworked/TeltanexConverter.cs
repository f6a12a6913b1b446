/*
 * Builds a console command that lists the controls of proxy subscribers, taken either from one
 * fixed subscriber given at construction or from a delegate that looks them up by endpoint type.
 * When run, the command makes one query per subscriber and applies the standard list filters, plus
 * an optional switch filter. It then runs all the queries together and disposes of them
 * afterwards.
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
    /// <summary>
    /// List subscriber proxy controls command in Assigner Server.
    /// </summary>
    internal sealed class TeltanexConverter : ListControlsCommand
    {
        /// <summary>
        /// Gets a single-element array when a subscriber type was given, or null when the argument
        /// was omitted.
        /// </summary>
        public delegate Dictionary<ComponentType, AssignerSubscriberInfo> DialogInfo(ComponentType[] componentType);
        private const string parentQuery = "subscriber";
        private const string previousOutput = "bad";

        /// <summary>
        /// Registered only when no fixed subscriber was supplied, because a fixed subscriber
        /// already decides which subscriber is listed.
        /// </summary>
        private static readonly Argument namesSet = new OptionalArgument(parentQuery, "Endpoint type of the subscriber (omit to include all subscribers)");

        private static readonly Argument outputID = new SwitchArgument('b', previousOutput, "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");

        private readonly DialogInfo childNode;
        private readonly AssignerSubscriberInfo categoryHeader;

        /* - - - C O N S T R U C T O R S * */

        public TeltanexConverter(string queryHeader, string currentKeywords, DialogInfo firstUserData = null, AssignerSubscriberInfo timerMap = null)
        {
            childNode = firstUserData;
            categoryHeader = timerMap;
            var userText = new List<Argument>();

            if (categoryHeader == null)
                userText.Add(namesSet);

            userText.AddRange(StandardArguments);
            userText.Add(outputID);

            Cmd = new Cmd(queryHeader, currentKeywords, CloneView, userText.ToArray());
        }

        /* - - - - M E T H O D S * */

        protected override Query<AssignableControl> AddFiltersToQuery(UserArgumentValues args, Query<AssignableControl> query)
        {
            // The base filters change the query in place, so their return value is not needed.
            base.AddFiltersToQuery(args, query);

            // OfType also drops any control that is not a ProxyAssignerControl, so only proxy
            // controls whose CloneDialog() returns true remain.
            if (args.ArgumentIsPresent(previousOutput))
                query.AddFilter(controls => controls.OfType<ProxyAssignerControl>().Where(control => control.CloneDialog()));

            return query;
        }

        private void CloneView(UserArgumentValues queryHeader)
        {
            Dictionary<ComponentType, AssignerSubscriberInfo> proxySubscriberInfo;

            if (this.categoryHeader != null)
            {
                // The key comes from the fixed subscriber's connection data, which must be
                // EndpointConnectionData or the cast throws.
                proxySubscriberInfo = new Dictionary<ComponentType, AssignerSubscriberInfo>
                                      {
                                          {
                                              ((EndpointConnectionData)this.categoryHeader.ServiceSubscriberInfo.ConnectionData).EndpointType, this.categoryHeader
                                          }
                                      };
            }
            else
            {
                ComponentType[] subscribers;
                try
                {
                    // A value that cannot be parsed throws, and the command reports it and stops
                    // without running any query.
                    subscribers = queryHeader.GetEnumValueForArgument(namesSet.Name, out ComponentType value) ? new[] { value } : null;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Invalid subscriber: {e.Message}");
                    return;
                }

                proxySubscriberInfo = childNode(subscribers);

                // With no subscribers found, the command returns without printing anything.
                if (proxySubscriberInfo == null || proxySubscriberInfo.Count == 0)
                    return;
            }

            // Each query reads its controls from its own subscriber's CloneView.
            var boundQueries = proxySubscriberInfo.Values.Select(
                subscriber => new Query<AssignableControl>(subscriber.CloneView)).ToArray();

            try
            {
                RunQueries(queryHeader, boundQueries.Select(
                    query => AddFiltersToQuery(queryHeader, query)).ToArray());
            }
            finally
            {
                // Running this in finally disposes of the queries even if RunQueries throws.
                boundQueries.DisposeAll();
            }
        }
    }
}
