using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// The base class for classes that add and/or remove routes to or from an <see cref="DomainsManager"/>,
    /// using the client validation provided by <see cref="RoutingClientRegistry"/>.
    /// </summary>
    /// <remarks>
    /// Deriving classes must provide domain-path-specific implementations of the abstract members,
    /// and may override the <see cref="Dispose(bool)"/> method.
    /// </remarks>
    abstract class MethodGenerator : DisposableObject
    {
        /// <summary>
        /// Returned for an address that resolves to no domain, before any permission check is made.
        /// </summary>
        abstract protected Result UnavailableAddressResult { get; }
        /// <summary>
        /// Returned when the client validator lacks the Permitted flag; EvaluateDomain is then
        /// never called.
        /// </summary>
        abstract protected Result PermissionDeniedResult { get; }

        /// <summary>
        /// Called only after the client is permitted for the domain's own address; gives the
        /// operation-specific result for that domain.
        /// </summary>
        abstract protected Result EvaluateDomain(Domain domain, ClientValidator validation);

        // The route manager whose routes this object will add and/or remove.
        private DomainsManager domainsManager;

        // The address of the client for this object.
        private readonly Address clientAddress;

        protected MethodGenerator(Router router, HostID clientId)
        {
            Router = router;
            // Taken once from the NetManager singleton; Dispose clears it, so no method may run
            // after disposal.
            domainsManager = NetManager.Instance.Domains;
            clientAddress = new Address(clientId);
        }

        protected Router Router { get; private set; }

        /// <summary>
        /// Gets validation results for a set of addresses, one array of results per routable address.
        /// </summary>
        /// <param name="addresses"></param>
        /// <returns></returns>
        public IEnumerable<ValidatedAddress[]> BuildValidatedAddresses(IEnumerable<Address> addresses)
        {
            // The array is built up front so that the whole input is checked before the first
            // result is yielded.
            PriroraAssert.Assert(addresses != null, "BuildValidatedAddresses: addresses is null");
            Address[] addressesArray = addresses.ToArray();
            // Any address qualified below the level just above Component is rejected; this check
            // runs only when enumeration starts, not when this method is called.
            if (addressesArray.Any(
                addr => addr.QualifiedTo < DomainField.Component - 1))
            {
                throw new ArgumentException("One or more addresses are invalid", "addresses");
            }

            // Separate the list of addresses into individual addresses.
            foreach (Address address in addressesArray)
            {
                // An IO address expands to one array holding a result per nested domain; a
                // component address gives a one-element array.
                if (address.IsIO)
                {
                    Domain[] subDomains = domainsManager.GetNestedDomains(address);
                    if (subDomains.Length == 0)
                    {
                        // An IO address with no nested domains yields no array at all, so the
                        // outer sequence can be shorter than the input.
                        continue;
                    }

                    // Each nested domain is checked through its own address, so one denied
                    // subdomain does not stop the others.
                    yield return subDomains.Select(BuildValidatedAddressForDomain).ToArray(); // each subdomain of p
                }
                else if (address.IsComponent)
                {
                    yield return new[] { BuildValidatedAddress(address) };
                }
                else
                {
                    // Unreachable after the qualification check above unless an address at that
                    // level is neither IO nor component.
                    PriroraAssert.Assert(false, "Checked for non-routable addresses before beginning enumeration, but detected non-routable address later");
                }
            }
        }

        /// <summary>
        /// Builds an individual result for a given address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private ValidatedAddress BuildValidatedAddress(Address address)
        {
            /*
             * This method performs all the checks:
             * 1. The address is redirected and maps to a component.
             * 2. The client has permission to add a route between the redirected address and the address.
             */

            PriroraAssert.Assert(address.QualifiedTo == DomainField.Component, "BuildValidatedAddress: componentAddress.QualifiedTo is not DomainField.Component");

            Result result;

            // Resolution follows redirection and then aliasing; null means neither gave a domain.
            Domain domain = ResolveDomain(address);
            if (domain == null)
            {
                Router.Trace.TraceEvent(TraceEventType.Information, 0, "'{0}' is unavailable for routing.", address);
                result = UnavailableAddressResult;
                // The unavailable result keeps the requested address, because no redirected
                // address exists.
                return new ValidatedAddress { Address = address, Result = result };
            }

            // An offline domain is only traced; it still goes on to the permission check and
            // evaluation.
            if (domain.NetStatus != NetworkStatus.Online)
            {
                Router.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "'{0}' is not online",
                    domain.ToDecoratedString());
            }

            // From here on, results carry the redirected address, not the requested one, so
            // callers must not match results to inputs by address.
            Address redirectedAddress = domain.Address;

            // Permission is judged against the redirected address, which is the one a route would
            // actually use.
            ClientValidator validation = RoutingClientRegistry.AuthenticateClientWithRespectToAddress(clientAddress, redirectedAddress);

            if (!validation.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                result = PermissionDeniedResult;
                Router.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "Client {0} does not have permission to make route for address {1}. Result: {2}",
                    clientAddress.ToDecoratedString(),
                    redirectedAddress,
                    result);

                return new ValidatedAddress { Address = redirectedAddress, Result = result };
            }

            result = EvaluateDomain(domain, validation);

            return new ValidatedAddress { Address = redirectedAddress, Result = result };
        }

        /// <summary>
        /// Resolves the path or subpath to which the address maps, either through its own address,
        /// or through a Redirector alias.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private Domain ResolveDomain(Address address)
        {
            // Only one level of aliasing is followed: the domain found through the alias is
            // returned without checking its own alias.
            Domain domain = domainsManager.Redirector.GetRedirectedDomain(address);
            if (domain == null)
            {
                return null;
            }

            Address aliasTarget = domain.Aliasing;
            if (aliasTarget == Domain.NoAlias)
            {
                return domain;
            }

            // A non-component alias target resolves to its first subdomain, or null if it has
            // none.
            return aliasTarget.IsComponent
                       ? domainsManager.GetDomain(aliasTarget)
                       : domainsManager.GetSubDomains(aliasTarget).FirstOrDefault();
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // References are dropped only on explicit disposal; base disposal runs even if
                // this throws.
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

        private ValidatedAddress BuildValidatedAddressForDomain(Domain domain)
        {
            return BuildValidatedAddress(domain.Address);
        }
    }
}
