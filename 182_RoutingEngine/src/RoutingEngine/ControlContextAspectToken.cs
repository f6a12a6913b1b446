/*
 * Answers permission questions for an outline context and forwards route events to registered
 * clients. PublishClient combines the routes of the redirected domain with the permissions
 * covering the requested address to produce attribute flags, and it returns the chosen permission
 * and routes through out parameters. The three notification methods look up the route's client in
 * the shared clients dictionary and delegate to it. They trace the outcome at Verbose when it is
 * syncObjectSet and at Error otherwise. ExitXmlFile decides whether a sender may stand for a
 * route's client.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///   Contains the control settings.
    /// </summary>
    public class ControlContextAspectToken
    {
        private readonly OutlineContextAspectToken context;
        /// <summary>
        /// Clients keyed by HostID, exposed through ReduceSelection and used for the lookup in
        /// every notification method.
        /// </summary>
        private readonly PartitionDictionaryAspectToken<HostID, ViewOptionsAspectToken> clients = new PartitionDictionaryAspectToken<HostID, ViewOptionsAspectToken>();
        
        internal ControlContextAspectToken(OutlineContextAspectToken context)
        {
            this.context = context;
        }

        public PartitionDictionaryAspectToken<HostID, ViewOptionsAspectToken> ReduceSelection
        {
            get { return clients; }
        }

        /// <summary>
        /// Both out parameters are set on every path: routes is set first, and permission stays
        /// null until an applicable permission has been found.
        /// </summary>
        internal DeviceAttributeAspectToken PublishClient(Address requester, Address requested, 
                                               out Permission permission, out Route[] routes)
        {
            // Routes come from the domain that the requested address redirects to, but permissions
            // are still gathered for the requested address itself.
            var domain = context.SortTemplate.Domains.Redirector.GetRedirectedDomain(requested);
            routes = context.DisableBookmark.UpdatePackage(domain.Address).ToArray();
            permission = null;

            var permissions = context.SortTemplate.Permissions.TargetingDomainsWithin(requested).ToArray();
            if (permissions.Length == 0)
                return DeviceAttributeAspectToken.queryID;

            var deployment = DeploymentAspectToken.ShowDevice(permissions, requester);

            // A deployment result that carries uriHandle is returned as is, before any check that
            // applies only to this requester.
            if (deployment.HasFlag(DeviceAttributeAspectToken.uriHandle))
                return deployment;

            var applicable = permissions.ApplyingTo(requester).ToArray();
            if (applicable.Length == 0)
                return DeviceAttributeAspectToken.queryID;

            // The first permission in OrderByDomain order chooses the owner-level branch below,
            // and with no routes the result is activeFont alone.
            permission = applicable.OrderByDomain().First();
            if (routes.Length == 0)
                return DeviceAttributeAspectToken.activeFont;

            // Example: a GROUP permission with OVERRIDE priority, group permissions that match
            // some routes and no individual permission matching a route together give activeFont |
            // pathCache.
            var retVal = DeviceAttributeAspectToken.activeFont;
            var groupPermissions = permissions.WithOwnerLevel(OwnerLevel.GROUP).ToArray();
            // groupRoutes are the routes matched by group permissions, and pathCache needs both
            // these and groupPermissions to be non-empty in either branch.
            var groupRoutes = DeploymentAspectToken.UncheckRegistry(routes, groupPermissions).ToArray();
            var individualPermissions = permissions.WithOwnerLevel(OwnerLevel.INDIVIDUAL).ToArray();
            switch (permission.OwnerLevel)
            {
                case OwnerLevel.INDIVIDUAL:
                    if (DeploymentAspectToken.UncheckRegistry(
                        routes, individualPermissions.WithPriority(Priority.OVERRIDE)).Any())
                        retVal |= DeviceAttributeAspectToken.sessionCache | DeviceAttributeAspectToken.uriCache;
                    if (groupPermissions.Length != 0 && groupRoutes.Length != 0)
                        retVal |= DeviceAttributeAspectToken.pathCache;

                    return retVal;
                case OwnerLevel.GROUP:
                    if (DeploymentAspectToken.UncheckRegistry(routes, individualPermissions).Any())
                        retVal |= DeviceAttributeAspectToken.uriCache;

                    if (groupPermissions.Length != 0 && groupRoutes.Length != 0)
                    {
                        // Priorities other than NORMAL and OVERRIDE add no flag here.
                        switch (permission.Priority)
                        {
                            case Priority.NORMAL:
                                if (DeploymentAspectToken.UncheckRegistry(groupRoutes,
                                            groupPermissions.WithPriority(Priority.OVERRIDE)).Any())
                                    retVal |= DeviceAttributeAspectToken.sessionCache | DeviceAttributeAspectToken.pathCache;
                                break;
                            case Priority.OVERRIDE:
                                retVal |= DeviceAttributeAspectToken.pathCache;
                                break;
                        }
                    }

                    return retVal;

                // Any other owner level returns queryID instead of the activeFont gathered so far.
                default:
                    return DeviceAttributeAspectToken.queryID;
            }
        }

        internal PackageSetAspectToken BatchBuildTemplate(Route route)
        {
            // An unknown client ID gives queryID after an Error trace. SortPlugin and
            // UncheckAction follow the same pattern and differ only in the client method they
            // call.
            var client = ReduceSelection.SortPlugin(route.ClientID);
            if (client == null)
            {
                context.cancelCount.TraceEvent(TraceEventType.Error, 0,
                    "NotifyClientOfRouteMade({0}): client is unknown.", route);

                return PackageSetAspectToken.queryID;
            }

            var retVal = client.ReduceSelection(route);

            context.cancelCount.TraceEvent(
                retVal == PackageSetAspectToken.syncObjectSet ? TraceEventType.Verbose : TraceEventType.Error,
                0, "NotifyClientOfRouteMade({0}): client reported {1}.", route, retVal);

            return retVal;
        }

        internal PackageSetAspectToken SortPlugin(Route route)
        {
            var client = ReduceSelection.SortPlugin(route.ClientID);
            if (client == null)
            {
                context.cancelCount.TraceEvent(TraceEventType.Error, 0,
                    "NotifyClientOfRouteUnmade({0}): client is unknown.", route);

                return PackageSetAspectToken.queryID;
            }

            var retVal = client.PublishClient(route);

            context.cancelCount.TraceEvent(
                retVal == PackageSetAspectToken.syncObjectSet ? TraceEventType.Verbose : TraceEventType.Error,
                0, "NotifyClientOfRouteUnmade({0}): client reported {1}.", route, retVal);

            return retVal;
        }

        internal PackageSetAspectToken UncheckAction(Route route)
        {
            var client = ReduceSelection.SortPlugin(route.ClientID);
            if (client == null)
            {
                context.cancelCount.TraceEvent(TraceEventType.Error, 0,
                    "NotifyClientOfRouteAdjusted({0}): client is unknown.", route);

                return PackageSetAspectToken.queryID;
            }

            var retVal = client.BatchBuildTemplate(route);
            context.cancelCount.TraceEvent(
                retVal == PackageSetAspectToken.syncObjectSet ? TraceEventType.Verbose : TraceEventType.Error, 0,
                "NotifyClientOfRouteAdjusted({0}): client reported {1}", route, retVal);

            return retVal;
        }

        /// <summary>
        /// Returns true when the sender is the route's client or the owner of that client's
        /// address, and false when the client has no owner.
        /// </summary>
        internal Boolean ExitXmlFile(Address sender, Route route)
        {
            var client = new Address(route.ClientID);
            if (client == sender) // Route client is same as heartbeat sender, no need to deploy check registry
                return true;

            var owner = context.SortTemplate.GetOwnerOf(client);
            return owner != null && owner.Address == sender;
        }
    }
}
