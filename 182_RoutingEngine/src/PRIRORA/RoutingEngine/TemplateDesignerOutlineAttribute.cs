/*
 * Turns requested addresses into groups of per-component validation results, and judges whether a
 * summing request fits a destination. ListPartitionAndReplacePage rejects addresses qualified
 * below IO, then yields one group per IO address (its nested component domains) or per component
 * address (a single entry). Each component is resolved through the redirector and aliasing,
 * checked against the client's permission from RoutingClientRegistry, and finally judged by the
 * derived class's FindServerAndReplacePage. The two abstract Result properties supply the codes
 * for an unroutable or unpermitted component. The SearchActivity extension maps summing capacity
 * and the caller's permission to a Result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Base class for all classes that represent a tentatively-approved route request,
    /// and that are able to perform the tentative approval tasks.
    /// </summary>
    internal abstract class TemplateDesignerOutlineAttribute : DisposableObject
    {
        private DomainsManager domainsManager;
        /// <summary>
        /// Built once from the host ID and used as the client identity in every permission check.
        /// </summary>
        private readonly Address clientAddress;
        private Router router;

        /// <summary>
        /// Result recorded when a component address resolves to no routable domain.
        /// </summary>
        protected abstract Result IncreaseDomainAndReplacePage { get; }
        /// <summary>
        /// Result recorded when the client's validation codes lack the Permitted flag.
        /// </summary>
        protected abstract Result HideComponentAndReplacePage { get; }

        /// <summary>
        /// Runs only after the component has resolved and the client is permitted; its return value
        /// becomes that component's Result.
        /// </summary>
        protected abstract Result FindServerAndReplacePage(
            Domain componentDomain,
            ClientValidator clientValidator);

        protected TemplateDesignerOutlineAttribute(Router router, HostID hostID)
        {
            Router = router;
            domainsManager = NetManager.Instance.Domains;
            clientAddress = new Address(hostID);
        }

        protected Router Router
        {
            get { return router; }
            private set { router = value; }
        }

        /// <summary>
        /// An iterator, so nothing here runs, not even the null assert or the up-front address
        /// check, until the caller starts enumerating, and each new enumeration validates again.
        /// </summary>
        public IEnumerable<PageCollectionOutlineAttribute[]> ListPartitionAndReplacePage(IEnumerable<Address> addresses)
        {
            PriroraAssert.Assert(addresses != null, "BuildValidatedAddresses: addresses is null");
            var routingAddresses = addresses.ToArray();
            // Checks every address before yielding anything, so one bad address throws at the
            // first MoveNext instead of part-way through.
            if (routingAddresses.Any(a => a.QualifiedTo < DomainField.IO))
            {
                throw new ArgumentException(
                    "One or more addresses are invalid", "addresses");
            }

            foreach (var routingAddress in routingAddresses)
            {
                // An IO address expands into one group with a result for each nested component
                // domain; an IO address with no nested domains yields no group and drops out.
                if (routingAddress.IsIO)
                {
                    var componentDomains =
                        domainsManager.GetNestedDomains(routingAddress);
                    if (componentDomains.Length > 0)
                    {
                        yield return
                            componentDomains.Select(BuildValidatedAddressFromDomain).ToArray();
                    }
                    continue;
                }

                // A component address becomes a group of exactly one.
                if (routingAddress.IsComponent)
                {
                    yield return new[] { BuildValidatedAddress(routingAddress) };
                    continue;
                }

                // Reached only by an address that passed the up-front check yet is neither IO nor
                // component.
                PriroraAssert.Assert(false,
                    "Checked for non-routable addresses before beginning enumeration, but detected non-routable address later");
            }
        }

        /// <summary>
        /// Performs initial tentative validation of address, managing the appropriate side-effects on routerDomains
        /// </summary>
        private PageCollectionOutlineAttribute BuildValidatedAddress(Address componentAddress)
        {
            // IO addresses are expanded into their components before reaching here, so only
            // component-level addresses are expected.
            PriroraAssert.Assert(componentAddress.QualifiedTo == DomainField.Component,
                "BuildValidatedAddress: componentAddress.QualifiedTo is not DomainField.Component");

            Result result;
            // May be a different domain from the one the address names, because of redirection or
            // aliasing.
            Domain componentDomain = GetRoutableDomain(componentAddress);
            if (componentDomain == null)
            {
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, "'{0}' is unavailable for routing.", componentAddress);
                result = IncreaseDomainAndReplacePage;
                // Here the requested address is recorded, whereas the later branches record the
                // resolved domain's address.
                return new PageCollectionOutlineAttribute
                {
                    Address = componentAddress,
                    Result = result
                };
            }

            // Offline status is only traced; validation continues regardless.
            if (componentDomain.NetStatus != NetworkStatus.Online)
            {
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, "'{0}' is not online", componentDomain.ToDecoratedString());
            }

            var componentFullAddress = componentDomain.Address;
            // Permission is checked against the resolved domain's address, not the requested one.
            var clientValidator = RoutingClientRegistry.AuthenticateClientWithRespectToAddress(
                clientAddress,
                componentFullAddress);

            var validationCodes = clientValidator.Result;
            // Without the Permitted flag the derived check is skipped entirely.
            if (!validationCodes.HasBitFlag(ValidationCodes.Permitted))
            {
                result = HideComponentAndReplacePage;
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, 
                    string.Format("Client {0} does not have permission to make route for address {1}. Result: {2}",
                    clientAddress.ToDecoratedString(), 
                    componentFullAddress, result));
                return new PageCollectionOutlineAttribute
                {
                    Address = componentFullAddress,
                    Result = result
                };
            }

            result = FindServerAndReplacePage(componentDomain, clientValidator);

            return new PageCollectionOutlineAttribute
            {
                Address = componentFullAddress,
                Result = result
            };
        }

        /// <summary>
        /// Resolves in up to two steps. A null from the redirector means unroutable; a domain with
        /// no alias is used as is. An alias to a component address yields that component's domain,
        /// and an alias to a broader address yields its first subdomain, or null if it has none.
        /// </summary>
        private Domain GetRoutableDomain(Address address)
        {
            var redirectedDomain = domainsManager.Redirector.GetRedirectedDomain(address);

            if (redirectedDomain == null)
            {
                return null;
            }

            var aliasAddress = redirectedDomain.Aliasing;

            if (aliasAddress == Domain.NoAlias)
            {
                return redirectedDomain;
            }

            if (aliasAddress.IsComponent)
            {
                return domainsManager.GetDomain(aliasAddress);
            }

            return domainsManager.GetSubDomains(aliasAddress).FirstOrDefault();
        }

        /// <summary>
        /// References are cleared only for managed disposal, and the base Dispose runs even if
        /// clearing throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    Router = null;
                    domainsManager = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        /// <summary>
        /// Adapter used by Select in ListPartitionAndReplacePage; validates the nested domain by
        /// its own address, which passes through redirection again.
        /// </summary>
        private PageCollectionOutlineAttribute BuildValidatedAddressFromDomain(Domain componentDomain)
        {
            return BuildValidatedAddress(componentDomain.Address);
        }
    }

    /// <summary>
    /// Miscellaneous utility methods and extension methods.
    /// </summary>
    internal static class MethodDictionaryOutlineAttribute
    {
        /// <summary>
        /// Determines if the input client has permission to request a summing mix using the given dest domain
        /// </summary>
        public static Result SearchActivity(
            this Router router,
            Domain destDomain, Permission providedPermission, uint indexOfSummingRequest)
        {
            // Destinations that cannot sum are rejected before capacity or permission are
            // considered.
            var summingDomain = destDomain as ISumsSignals;
            if (summingDomain == null)
            {
                router.Trace.TraceEvent(TraceEventType.Warning, 0, 
                    "'{0}' does not support summing.", destDomain);
                return Result.InsufficientDestinationResources;
            }

            // For example, with a SummingCount of 2, request indices 0 and 1 are Ok and index 2
            // falls through to the permission check.
            var summingResourcesAvailable = summingDomain.SummingCount;

            // if the index of the summing request is less than the available number of summing resource slots,
            // the request is locally permitted
            if (indexOfSummingRequest < summingResourcesAvailable)
            {
                return Result.Ok;
            }

            // Beyond capacity, only a Super owner gets a Result: WriteProtected gives NotSupported
            // and Dependent gives ReplacesExistingRoute; every other owner level or priority
            // throws.
            switch (providedPermission.OwnerLevel)
            {
                case OwnerLevel.Normal:
                    return Result.InsufficientDestinationPermission;
                case OwnerLevel.Super:
                    switch (providedPermission.Priority)
                    {
                        case Priority.WriteProtected:
                            return Result.NotSupported;
                        case Priority.Dependent:
                            // This is the dest-side Result that a route pair still accepts as
                            // approvable, because it means an existing route is overwritten.
                            return Result.ReplacesExistingRoute;
                        case Priority.Conflicting:
                            throw new SystemException(); // conflicting priority has no bearing on the routing engine
                        default:
                            throw new NotSupportedException();
                    }
                default:
                    throw new NotSupportedException();
            }
        }
    }

}
