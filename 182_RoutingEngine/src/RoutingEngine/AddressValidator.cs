/*
 * Validates each requested routing address for one client and reports a Result per address.
 * BuildValidatedAddresses expands an IO address into the addresses of its nested domains and takes
 * a component address as it is. It sends each of these addresses through BuildValidatedAddress.
 * That method resolves the destination domain through the redirector and any alias, then checks
 * the client's permission against it, and only then hands the domain to the subclass's
 * ValidateDestination. Subclasses supply the results used when a destination cannot be resolved or
 * is not permitted.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Subclasses choose the failure result codes and the final destination check; the client
    /// address is fixed at construction for the object's whole life.
    /// </summary>
    internal abstract class AddressValidator : DisposableObject
    {
        /// <summary>
        /// Taken from NetManager.Instance.Domains at construction and cleared on disposal; used for
        /// nested-domain expansion, redirection and alias lookup.
        /// </summary>
        private DomainsManager domains;
        private readonly Address clientAddress;
        private Router router;

        #region protected abstract result props

        protected abstract Result NotPermittedResult { get; }

        protected abstract Result UnavailableResult { get; }

        #endregion

        protected abstract Result ValidateDestination(Domain destination, ClientValidator clientValidator);

        protected AddressValidator(Router router, HostID clientHost)
        {
            Router = router;
            domains = NetManager.Instance.Domains;
            clientAddress = new Address(clientHost);
        }

        protected Router Router
        {
            get => router;
            private set => router = value;
        }

        #region public methods

        /// <summary>
        /// This is an iterator, so nothing runs until the result is first enumerated, including the
        /// null assertion and the ArgumentException. Each yielded array is one branch. An IO
        /// address yields one entry per nested domain, or nothing at all when it has none. A
        /// component address yields a single entry.
        /// </summary>
        public IEnumerable<ValidatedAddress[]> BuildValidatedAddresses(IEnumerable<Address> addresses)
        {
            PriroraAssert.Assert(addresses != null, "BuildValidatedAddresses: addresses is null");
            // Copied to an array so every address is checked before any branch is yielded, and the
            // input sequence is read only once.
            Address[] activeAddresses = addresses.ToArray();
            if (activeAddresses.Any(activeAddress => activeAddress.QualifiedTo < DomainField.Component - 1))
            {
                throw new ArgumentException("One or more addresses are invalid", "addresses");
            }

            foreach (Address activeAddress in activeAddresses)
            {
                if (activeAddress.IsIO)
                {
                    Domain[] subDomains = domains.GetNestedDomains(activeAddress, default(NetworkTypes.RoutingAssignerArgs.IoStyle), Signals.None);
                    if (subDomains.Length > 0)
                    {
                        yield return subDomains.Select(BuildValidatedDomainAddress).ToArray();
                    }
                }
                else if (activeAddress.IsComponent)
                {
                    yield return new[] { BuildValidatedAddress(activeAddress) };
                }
                else
                {
                    // Reached only by an address that passed the qualification check but is
                    // neither IO nor component; nothing is yielded for it.
                    PriroraAssert.Assert(false, "Checked for non-routable addresses before beginning enumeration, but detected non-routable address later");
                }
            }
        }

        #endregion

        #region private methods

        private ValidatedAddress BuildValidatedDomainAddress(Domain domain)
        {
            return BuildValidatedAddress(domain.Address);
        }

        /// <summary>
        /// The order of checks matters. An unresolved destination returns UnavailableResult with
        /// the requested address. A permission failure returns NotPermittedResult with the resolved
        /// destination address. Only a permitted client reaches ValidateDestination. A destination
        /// that is not online is only traced, and validation continues.
        /// </summary>
        private ValidatedAddress BuildValidatedAddress(Address componentAddress)
        {
            PriroraAssert.Assert(componentAddress.QualifiedTo == DomainField.Component, "BuildValidatedAddress: componentAddress.QualifiedTo is not DomainField.Component");

            Domain dest = ResolveDestinationDomain(componentAddress);
            if (dest == null)
            {
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "'{0}' is unavailable for routing.", componentAddress);
                Result result = UnavailableResult;
                return new ValidatedAddress
                {
                    Address = componentAddress,
                    Result = result,
                };
            }
            if (dest.NetStatus != NetworkStatus.Online)
            {
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "'{0}' is not online", dest.ToDecoratedString());
            }

            Address destAddress = dest.Address;
            // Permission is checked against the resolved destination, so a redirected or aliased
            // address is judged by where it actually leads.
            ClientValidator clientValidator = RoutingClientRegistry.AuthenticateClientWithRespectToAddress(clientAddress, destAddress);
            if (!clientValidator.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                Result result = NotPermittedResult;
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    $"Client {clientAddress.ToDecoratedString()} does not have permission to make route for address {destAddress}. Result: {result}");
                return new ValidatedAddress
                {
                    Address = destAddress,
                    Result = result,
                };
            }

            Result actionResult = ValidateDestination(dest, clientValidator);
            return new ValidatedAddress
            {
                Address = destAddress,
                Result = actionResult,
            };
        }

        /// <summary>
        /// Follows a redirect first, then the redirected domain's alias. With no alias the
        /// redirected domain is kept, a component alias is looked up directly, and any other alias
        /// resolves to its first sub-domain. Returns null when there is no redirect target or the
        /// alias has no sub-domains.
        /// </summary>
        private Domain ResolveDestinationDomain(Address componentAddress)
        {
            Domain destDomain = domains.Redirector.GetRedirectedDomain(componentAddress);
            if (destDomain == null)
            {
                return null;
            }

            Address destAddressBase = destDomain.Aliasing;
            if (destAddressBase == Domain.NoAlias)
            {
                return destDomain;
            }
            if (destAddressBase.IsComponent)
            {
                return domains.GetDomain(destAddressBase);
            }
            return domains.GetSubDomains(destAddressBase, default(NetworkTypes.RoutingAssignerArgs.IoStyle), Signals.None).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// After disposal Router and domains are null, so the validator must not be used again.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // dispose managed resources by setting references to null
                    Router = null;
                    domains = null;
                }
            }
            finally
            {
                // call base class implementation
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
