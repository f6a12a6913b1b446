/*
 * Decides, for each address handed to the base class, how a client's request for the device at
 * that address is answered. The constructor passes the addresses to ShowDevice, and ExitXmlFile
 * applies the rule to each address. It resolves the domain and asks
 * ControlContextAspectToken.PublishClient for attribute flags, with this client as the requester.
 * ResolvePermission then maps the domain's summing capacity and the chosen permission's priority
 * and owner level to a PackageSetAspectToken result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    ///   Update any route directing to <see cref="Device"/> to another route.
    /// </summary>
    internal class GroupListAspectToken : TemplateEventArgsAspectToken
    {
        /// <summary>
        ///   Initialises a new instance of the <see cref="GroupListAspectToken"/> class.
        /// </summary>
        public GroupListAspectToken(OutlineContextAspectToken context, HostID client, IEnumerable<Address> addresses)
            : base(client, context)
        {
            ShowDevice(addresses);
        }

        /// <summary>
        ///   Applies rules to determine whether to approve a device.
        /// </summary>
        /// <param name="address">Client to apply rules on.</param>
        /// <returns>Whether the rule application was interrupted.</returns>
        protected override PackageSetAspectToken ExitXmlFile(Address address)
        {
            var domain = SearchComponent.SortTemplate.GetDomain(address);

            // An address with no known domain gives uriHandle.
            if (domain == null)
            {
                SearchComponent.cancelCount.TraceEvent(TraceEventType.Information,
                    0, "'{0}' is unknown", address);

                return PackageSetAspectToken.uriHandle;
            }
            // An offline domain only produces a warning, and evaluation continues.
            if (domain.NetStatus != NetworkStatus.ONLINE)
            {
                SearchComponent.cancelCount.TraceEvent(TraceEventType.Warning,
                    0, "'{0}' is not online", domain);
            }

            Route[] routes;
            Permission permission;

            var attributes = SearchComponent.BatchBuildMethod.PublishClient(new Address(Client), address, out permission, out routes);

            // Without activeFont the result is session, and neither summing nor the permission is
            // examined.
            if (!attributes.HasFlag(DeviceAttributeAspectToken.activeFont))
                return PackageSetAspectToken.session;

            return ResolvePermission(domain, permission, (uint) routes.Length);
        }

        private PackageSetAspectToken ResolvePermission(Domain domain, Permission permission, UInt32 routeCount)
        {
            var summing = domain as ISumsSignals;
            // A domain that does not implement ISumsSignals gives queryLength after a warning.
            if (summing == null)
            {
                SearchComponent.cancelCount.TraceEvent(TraceEventType.Warning, 0,
                    "'{0}' does not support summing.", domain);

                return PackageSetAspectToken.queryLength;
            }

            var summingCount = summing.SummingCount;
            {
                // Example: 2 routes with a SummingCount of 3 give syncObjectSet, while 3 or more
                // routes let the permission decide.
                if (routeCount < summingCount)
                {
                    SearchComponent.cancelCount.TraceEvent(TraceEventType.Verbose, 0,
                        "'{0}' does not support summing.", domain);

                    return PackageSetAspectToken.syncObjectSet;
                }
            }

            // NORMAL gives session for an individual owner and firstHandler for a group. OVERRIDE
            // gives firstHandler for either, and MANDATE gives syncObjectSet. Any other priority
            // or owner level throws ArgumentOutOfRangeException.
            switch (permission.Priority)
            {
                case Priority.NORMAL:
                    var ownerLevel = permission.OwnerLevel;
                    switch (ownerLevel)
                    {
                        case OwnerLevel.INDIVIDUAL:
                            return PackageSetAspectToken.session;
                        case OwnerLevel.GROUP:
                            return PackageSetAspectToken.firstHandler;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case Priority.OVERRIDE:
                    switch (permission.OwnerLevel)
                    {
                        case OwnerLevel.INDIVIDUAL:
                            return PackageSetAspectToken.firstHandler;
                        case OwnerLevel.GROUP:
                            return PackageSetAspectToken.firstHandler;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                case Priority.MANDATE:
                    return PackageSetAspectToken.syncObjectSet;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
