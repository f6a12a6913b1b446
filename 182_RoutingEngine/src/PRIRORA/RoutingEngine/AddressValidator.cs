/*
 * Checks a client's right to route to or from a set of addresses, and returns the outcome for each
 * address in groups. Validate rejects the whole batch if any address is under-qualified. It then
 * expands each IO address into its nested domains and treats each component address as a group of
 * one, sending every entry through ValidateAddress. ValidateAddress resolves redirects and
 * aliases, asks the client manager for permission, and then calls the subclass hook for any
 * further check. Subclasses supply the result codes for unknown and forbidden addresses, which is
 * how the source and destination variants differ.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using SolraLor;
    using SolraLor.Domains;

    using NetworkTypes;
    using NetworkTypes.RoutingAssignerArgs;

    using PRIRORA.RoutingEngine.Validation;

    using UtilsLib;

    internal abstract class AddressValidator : DisposableObject
    {
        /// <summary>
        /// Each address's QualifiedTo is cast to int and compared against this value; any address
        /// below it fails the whole call.
        /// </summary>
        private const int MinimumQualification = 4;

        private IRoutingContext      context; 
        private DomainsManager       domains;
        /// <summary>
        /// Built once from the client host and used as the client identity in every permission
        /// check; Dispose leaves it in place.
        /// </summary>
        private readonly Address     clientAddress;

        protected AddressValidator(IRoutingContext context, HostID clientHost)
        {
            this.context = context;
            this.domains = context.NetManager.Domains;
            this.clientAddress = new Address(clientHost);
        }

        protected abstract Result UnknownAddressResult { get; }

        protected abstract Result InsufficientPermissionResult { get; }

        protected IRoutingContext Context
        {
            get
            {
                // After Dispose has cleared the field, this assertion fails in debug builds, so
                // the subclass hooks must not run on a disposed validator.
                Debug.Assert(this.context != null);
                return this.context;
            }
        }

        /// <summary>
        /// This is an iterator, so the qualification check and its ArgumentException run only when
        /// the caller starts enumerating, not when Validate is called.
        /// </summary>
        public IEnumerable<ValidatedAddress[]> Validate(IEnumerable<Address> addresses)
        {
            // The input is copied to an array once so that the qualification check and the loop
            // walk the same items, and a lazy source is enumerated only once.
            var addressArray = addresses.ToArray();
            if (addressArray.Any(address => (int)address.QualifiedTo < MinimumQualification))
            {
                throw new System.ArgumentException("One or more addresses are invalid", nameof(addresses));
            }
            foreach (var address in addressArray)
            {
                // Addresses that are neither IO nor component yield nothing, so the result can
                // hold fewer groups than there were input addresses.
                if (address.IsIO)
                {
                    var nestedDomains = this.domains.GetNestedDomains(address, IoStyle.None);
                    // An IO address with no nested domains is skipped rather than reported, so it
                    // gets no failure entry.
                    if (nestedDomains.Length == 0)
                    {
                        continue;
                    }
                    yield return nestedDomains.Select(this.ValidateDomain).ToArray();
                }
                else if (address.IsComponent)
                {
                    yield return new[] { this.ValidateAddress(address) };
                }
            }
        }

        protected abstract Result ValidatePermittedDomain(Domain domain, ClientValidator validator);

        private ValidatedAddress ValidateAddress(Address address)
        {
            // The lookup follows redirects and aliases, so the address that comes back in the
            // result can differ from the one passed in.
            var domain = this.ResolveDomain(address);
            if (null == domain)
            {
                this.Context.Trace.TraceEvent(TraceEventType.Verbose, 0, "'{0}' is unavailable for routing.", address);
                // Only this unknown case keeps the caller's original address; every later return
                // uses the resolved domain's address.
                return new ValidatedAddress { Address = address, Result = this.UnknownAddressResult };
            }
            // An offline domain is only traced as a warning, and validation goes on as normal.
            if (domain.NetStatus != NetworkStatus.Online)
            {
                this.Context.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online", domain);
            }
            var domainAddress = domain.Address;
            var validator = this.Context.ClientManager.AuthenticateClientWithRespectToAddress(this.clientAddress, domainAddress);
            if (!validator.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                return new ValidatedAddress { Address = domainAddress, Result = this.InsufficientPermissionResult };
            }
            // The subclass hook is reached only after permission is granted, and it receives the
            // validator so it can read the permission and the existing routes.
            return new ValidatedAddress { Address = domainAddress, Result = this.ValidatePermittedDomain(domain, validator) };
        }

        /// <summary>
        /// Returns the Domain at the specified address, taking into account reidrections.
        /// If the domain is not redirectable, the specified domain is returned.
        /// If the specified domain is redirected, the redirect is resolved.
        /// </summary>
        /// <returns>null if no domain exists.</returns>
        private Domain ResolveDomain(Address address)
        {
            var domain = this.domains.Redirector.GetRedirectedDomain(address);
            if (null == domain)
            {
                return null;
            }
            var alias = domain.Aliasing;
            if (alias == Domain.NoAlias)
            {
                return domain;
            }
            if (alias.IsComponent)
            {
                return this.domains.GetDomain(alias);
            }
            // A non-component alias resolves to its first subdomain, or null if it has
            // none.
            return this.domains.GetSubDomains(alias, IoStyle.None).FirstOrDefault();
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Only the references are cleared, so a disposed validator cannot be used
                    // again.
                    this.context = null;
                    this.domains = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        /// <summary>
        /// This adapter lets each nested domain be validated by its own address when passed as a
        /// Select delegate.
        /// </summary>
        private ValidatedAddress ValidateDomain(Domain domain)
        {
            return this.ValidateAddress(domain.Address);
        }
    }
}
