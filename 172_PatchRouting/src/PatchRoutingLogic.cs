/*
 * Applies a batch of patch routes to the routing server, using small types that carry and collect
 * source/destination pairs, and also provides a console command that exports patching to CSV.
 * BuildAssistant compares each requested pair with the route already in the route database for
 * that destination and decides which existing routes to remove and which new ones to make. It then
 * issues all removals before a single make request. Pairs are gathered by chaining FindStore on
 * the collector and read back through RouteSpecifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.PatchRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    /// <summary>
    /// Applies a list of patch routes, replacing conflicting existing routes.
    /// </summary>
    internal class DiskOptionsActivityQueue
    {
        #region Private fields

        /// <summary>
        /// Records only warnings and worse; the clash warning in BuildAssistant is the only event
        /// this class writes.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("PatchRoutingRouter", SourceLevels.Warning);

        #endregion

        #region Private Members

        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.PersistData,
                                                                                ReplaceMode.ReplaceExisting, true);
        #endregion

        #region Public Methods

        /// <summary>
        /// Within one call, the last request for a destination decides its outcome, because each
        /// branch first clears earlier pending adds for that destination. The route database is
        /// only read during the loop, so every request for the same destination sees the same
        /// existing route.
        /// </summary>
        public void BuildAssistant(List<EditorInfoActivityQueue> newRoutes)
        {
            var routesToRemove = new List<EditorInfoActivityQueue>();
            var routesToAdd = new List<EditorInfoActivityQueue>();
            foreach(var element in newRoutes)
            {
                // Only the first route to or from the destination is considered.
                var existingRoute = RouteDatabase.Instance.GetRoutesToOrFrom(element.DestAddress).FirstOrDefault();
                if(existingRoute != null)
                {
                    // A fully masked source means clear the destination: the existing route is
                    // removed and nothing is added.
                    if(element.SourceAddress.IsFullyMasked)
                    {
                        routesToRemove.Add(new EditorInfoActivityQueue(existingRoute.Source.Address, existingRoute.Destination.Address));
                        routesToAdd.RemoveAll(route => route.DestAddress.Equals(element.DestAddress));
                        continue;
                    }
                    else if(!existingRoute.UsesAddress(element.SourceAddress))
                    {
                        // The destination is held by a different source, so the existing route is
                        // queued for removal and the new route falls through to be added.
                        routesToRemove.Add(new EditorInfoActivityQueue(existingRoute.Source.Address,
                                                               existingRoute.Destination.Address));
                    }
                    else //existing route is correct, so drop specified route
                    {
                        // The existing route already matches, so any pending add for this
                        // destination and any removal an earlier request queued for this route are
                        // cancelled. For example, a masked request followed by one naming the
                        // current source leaves the route untouched.
                        routesToAdd.RemoveAll(route => route.DestAddress.Equals(element.DestAddress));
                        routesToRemove.RemoveAll(route => route.SourceAddress.Equals(existingRoute.Source.Address) &&
                                                          route.DestAddress.Equals(existingRoute.Destination.Address));
                        continue;
                    }
                }

                // Two new routes to one destination with no matching existing route: the later one
                // replaces the earlier one, which is logged as dropped.
                var clashingRoute = routesToAdd.FirstOrDefault(route => route.DestAddress.Equals(element.DestAddress));
                if(clashingRoute != null)
                {
                    routesToAdd.Remove(clashingRoute);
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                                           "Not making route from {0} to {1} because it clashes with another new route.",
                                           clashingRoute.SourceAddress, clashingRoute.DestAddress);
                }
                routesToAdd.Add(element);
            }
            // Removals go first, so each destination is unmade before its new route is requested.
            RemoveRoutes(routesToRemove);
            MakeRoutes(routesToAdd);
        }

        private static void RemoveRoutes(List<EditorInfoActivityQueue> items)
        {
            foreach(var pair in items)
            {
                // One unmake call per pair, each tagged "patch routing".
                Router.Instance.RoutingServer.UnmakeRoutes(pair.SourceAddress, pair.DestAddress, "patch routing");
            }
        }

        private static void MakeRoutes(List<EditorInfoActivityQueue> items)
        {
            // Sources and destinations are passed as two sequences in the same order, so the i-th
            // source pairs with the i-th destination; the request carries the shared behaviour and
            // the local client ID.
            var req = new AddressedRoutesSpecifier(items.Select(element => element.SourceAddress),
                                                   items.Select(element => element.DestAddress))
                          {Behaviour = routingBehaviour, ClientId = NetManager.Instance.LocalId};

            Router.Instance.RoutingServer.MakeRoutes(req);
        }
        #endregion
    }

    /// <summary>
    /// A source and destination address pair describing a route.
    /// </summary>
    internal class EditorInfoActivityQueue
    {
        private readonly Address sourceAddress;
        private readonly Address destAddress;

        /// <summary>
        /// At least one address must be specified in a route (source or destination).
        /// </summary>
        /// <param name="sourceAddress"></param>
        /// <param name="destAddress"></param>
        public EditorInfoActivityQueue(Address sourceAddress = new Address(), Address destAddress = new Address())
        {
            // Both parameters default to an empty Address, so a call with no arguments trips this
            // assertion, while one empty side is allowed.
            PriroraAssert.Assert(sourceAddress != new Address() || destAddress != new Address());
            this.sourceAddress = sourceAddress;
            this.destAddress = destAddress;
        }

        public Address SourceAddress { get { return sourceAddress; } }

        public Address DestAddress { get { return destAddress; } }
    }

    /// <summary>
    /// Collects route specifications.
    /// </summary>
    internal class EmulatorSerializerActivityQueue
    {
        #region Private members

        private readonly List<EditorInfoActivityQueue> addressPairList;

        #endregion

        #region Constructors

        public EmulatorSerializerActivityQueue()
        {
            addressPairList = new List<EditorInfoActivityQueue>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Appends a pair and returns the same collector so calls can be chained, as in
        /// collector.FindStore(a, b).FindStore(c, d).
        /// </summary>
        public EmulatorSerializerActivityQueue FindStore(Address sourceAddress, Address destAddress)
        {
            RouteSpecifications.Add(new EditorInfoActivityQueue(sourceAddress, destAddress));

            return this;
        }

        /// <summary>
        /// Exposes the live list, not a copy, so pairs added through it or through FindStore are
        /// seen by every reader.
        /// </summary>
        public List<EditorInfoActivityQueue> RouteSpecifications { get { return addressPairList; } }

        #endregion
    }

    /// <summary>
    /// Provides the console command that exports the patching to a CSV file.
    /// </summary>
    internal class TextFileCollectionActivityQueue
    {
        #region Private Members

        private const String CommandName = "EXPort";
        private const String CommandDescription = "Export a CSV to provided File Path.";
        private const String FilePathArgument = "FilePath";
        private const String FilePathArgumentDescription = "Path to CSV File";

        #endregion

        #region Public Methods

        internal CmdBase ConnectEmulator()
        {
            // The command takes an optional FilePath argument, and ExportCommand runs when the
            // command is invoked.
            return new Cmd(CommandName, CommandDescription, ExportCommand, new OptionalArgument(FilePathArgument, FilePathArgumentDescription));
        }

        private void ExportCommand(UserArgumentValues args)
        {
            string filepath;
            // An absent or empty path falls back to Patching.csv in the configuration directory;
            // Length is read only when the argument was found.
            if(!(args.GetValueForArgument(FilePathArgument, out filepath)) || filepath.Length == 0)
            {
                Console.WriteLine("Exporting to default file path");
                filepath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
            }
            new PatchRoutingExporter().JoinCommand(filepath);
        }
        #endregion
    }
}
