/*
 * Validates routing addresses for one client host. ValidateAddresses first checks that every
 * address is qualified to at least domain level. It then expands each IO address into its nested
 * domains and yields one group of ValidatedAddress per input address. Each domain is resolved
 * through redirection and aliasing, then checked for client permission, and only then passed to
 * the subclass's ValidateDomain. Subclasses supply the results used for unavailable and
 * not-permitted addresses, and Dispose drops the context and domains manager references.
 */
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
    internal abstract class AddressValidator : DisposableObject
    {
        private IRoutingContext context;
        private DomainsManager domainsManager;
        /// <summary>
        /// Built once from the client host in the constructor and used as the client side of every
        /// permission check.
        /// </summary>
        private readonly Address clientAddress;

        protected AddressValidator(IRoutingContext context, HostID clientHost)
        {
            this.context = context;
            this.domainsManager = context.NetManager.Domains;
            clientAddress = new Address(clientHost);
        }

        protected IRoutingContext Context => context;

        /// <summary>
        /// This is an iterator, so nothing runs until the caller starts enumerating, not even the
        /// qualification check. An IO address with no nested domains yields no group, so there can
        /// be fewer groups than addresses. Addresses that are neither IO nor component are skipped.
        /// </summary>
        public IEnumerable<ValidatedAddress[]> ValidateAddresses(IEnumerable<Address> addresses)
        {
            // Taken as an array so the input is enumerated only once, although both loops walk it.
            var addressArray = addresses.ToArray();
            foreach (var address in addressArray)
            {
                if (address.QualifiedTo < AddressQualificationLevel.Domain)
                {
                    throw new ArgumentException("One or more addresses are invalid", nameof(addresses));
                }
            }

            foreach (var address in addressArray)
            {
                if (address.IsIO)
                {
                    var domains = this.domainsManager.GetNestedDomains(address);
                    if (domains.Length == 0) continue;
                    yield return domains.Select(this.ValidateDomainAddress).ToArray();
                }
                else if (address.IsComponent)
                {
                    yield return new[] { ValidateAddress(address) };
                }
            }
        }

        protected abstract Result UnavailableResult { get; }
        
        protected abstract Result NotPermittedResult { get; }

        protected abstract Result ValidateDomain(Domain domain, ClientValidator clientValidator);

        private ValidatedAddress ValidateAddress(Address address)
        {
            var domain = ResolveDomain(address);

            // The unavailable result keeps the caller's address because no domain was found to
            // take an address from.
            if (domain == null)
            {
                this.Context.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "'{0}' is unavailable for routing.", address);
                var resultWithNullAddress = this.UnavailableResult;
                return new ValidatedAddress { Address = address, Result = resultWithNullAddress };
            }

            // An offline domain is only traced, and validation continues.
            if (domain.NetStatus != NetworkStatus.Online)
            {
                this.Context.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online",
                    domain);
            }

            // From here on the result carries the resolved domain's address, which can differ from
            // the input after redirection or aliasing.
            var sourceAddress = domain.Address;
            var clientValidator =
                this.Context.ClientManager.AuthenticateClientWithRespectToAddress(
                    this.clientAddress, sourceAddress);

            // The permission check comes before ValidateDomain, so a subclass only sees domains
            // the client is permitted to route.
            if (!clientValidator.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                var resultWithLogin = this.NotPermittedResult;
                Context.Trace.TraceEvent(
                    TraceEventType.Verbose, 0, $"Client {this.clientAddress.ToDecoratedString()} does not have permission to make route for address {sourceAddress}. Result: {resultWithLogin}");
                return new ValidatedAddress { Address = sourceAddress, Result = resultWithLogin };
            }

            var @result = this.ValidateDomain(domain, clientValidator);
            Context.Trace.TraceEvent(
                TraceEventType.Verbose, 0, $"Domain validated: {domain.ToDecoratedString()}, Result: {@result}");

            return new ValidatedAddress { Address = sourceAddress, Result = @result };
        }

        private Domain ResolveDomain(Address address)
        {
            var domain = this.domainsManager.Redirector.GetRedirectedDomain(address);

            if (domain == null) return null;

            var canRedirectTo = domain.Aliasing;
            if (canRedirectTo == Domain.NoAlias) return domain;

            // An alias that is a component maps to that domain. Any other alias maps to its first
            // sub-domain, or to null when it has none, which ValidateAddress reports as
            // unavailable.
            return canRedirectTo.IsComponent
                ? this.domainsManager.GetDomain(canRedirectTo)
                : this.domainsManager.GetSubDomains(canRedirectTo).FirstOrDefault();
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    this.context = null;
                    this.domainsManager = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private ValidatedAddress ValidateDomainAddress(Domain domain)
        {
            return this.ValidateAddress(domain.Address);
        }
    }
}
