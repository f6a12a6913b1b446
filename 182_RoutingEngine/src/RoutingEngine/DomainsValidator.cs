namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Validation;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    using SolraLor = PRIRORA.SolraLor;

    /// <summary>
    /// A common implementation of <see cref="DestinationDomainsValidator"/> and <see cref="SourceDomainsValidator"/>.
    /// </summary>
    internal abstract class DomainsValidator : DisposableObject
    {
        private IRoutingContext context;

        private DomainsManager domains;

        private readonly SolraLor.Address hostAddress;

        /// <summary>
        /// Initializes new instance of the <see cref="DomainsValidator"/> class.
        /// </summary>
        /// <param name="context">The <see cref="IRoutingContext"/>.</param>
        /// <param name="hostId">The host (local) <see cref="SolraLor.HostID"/>.</param>
        protected DomainsValidator(IRoutingContext context, SolraLor.HostID hostId)
        {
            this.context = context;
            this.domains = context.NetManager.Domains;
            this.hostAddress = new SolraLor.Address(hostId);
        }
        
        /// <summary>
        /// Gets the result of a routing operation when an operand is unidentified to the routing
        /// engine.
        /// </summary>
        protected abstract Result UnknownResult { get; }

        /// <summary>
        /// Gets the result of a routing operation when an operand has insufficient permission for
        /// that operation.
        /// </summary>
        protected abstract Result InsufficientPermissionResult { get; }

        /// <summary>
        /// Gets the <see cref="IRoutingContext"/> that provides access to infrastructure common
        /// to routing engine components.
        /// </summary>
        protected IRoutingContext Context
        {
            get
            {
                return this.context;
            }
        }

        /// <summary>
        /// Produces the result of a routing operation for a resolved and permitted domain.
        /// </summary>
        /// <param name="domain">The resolved <see cref="Domain"/>.</param>
        /// <param name="client">The <see cref="ClientValidator"/> for the domain.</param>
        /// <returns>The routing operation result.</returns>
        protected abstract Result ValidateDomain(Domain domain, ClientValidator client);

        /// <summary>
        /// The main method of this class: process an <see cref="IEnumerable{T}"/> of addresses (pairs
        /// as required) to produce an <see cref="IEnumerable{T}"/> of
        /// arrays. Where a source address is specified
        /// is specified without a destination, the expansion of <see cref="IEnumerable{T}"/> shall
        /// contain an instance of a <see cref="ValidatedAddressPair"/> instance for each destination
        /// of the route.
        /// </summary>
        /// <param name="addresses">
        /// An <see cref="IEnumerable{T}"/> specifying the source and destination addresses pairs to
        /// validate routes for.
        /// </param>
        /// <returns>An <see cref="IEnumerable{T}"/> of validated address pairs.</returns>
        public IEnumerable<AddressValidation[]> Execute(IEnumerable<SolraLor.Address> addresses)
        {
            // The input is copied into an array so it is enumerated once and can be checked in
            // full before anything is yielded. Because this method is an iterator, the
            // ArgumentException is raised on the first MoveNext, not when Execute is called.
            var allAddresses = addresses.ToArray();
            // Every address must be qualified to at least Instance level. A single partial address
            // rejects the whole batch.
            if (allAddresses.Any((address) => address.QualifiedTo < SolraLor.Address.Qualification.Instance))
            {
                throw new ArgumentException("One or more addresses are invalid", "addresses");
            }

            foreach (var address in allAddresses)
            {
                // An I/O address is expanded into its nested domains, and each one is validated
                // separately. Addresses that are neither I/O nor component produce no output array
                // at all.
                if (address.IsIO)
                {
                    var nestedDomains = this.domains.GetNestedDomains(address, default(NetworkTypes.RoutingAssignerArgs.IoStyle), default(SolraLor.Signals));
                    if (nestedDomains.Length == 0)
                    {
                        continue;
                    }

                    // Each nested domain is validated through its own address, so the permission
                    // and capacity checks apply per domain rather than per I/O address.
                    yield return nestedDomains.Select(this.ValidateDomainAddress).ToArray();
                }
                else if (address.IsComponent)
                {
                    yield return new[] { this.Validate(address) };
                }
            }
        }

        /// <summary>
        /// Performs validation of expanded routes and produces information describing invalid
        /// routes.
        /// </summary>
        /// <param name="address">An address to validate.</param>
        /// <returns>A <see cref="AddressValidation"/> instance containing validation results.</returns>
        private AddressValidation Validate(SolraLor.Address address)
        {
            var resolved = this.Resolve(address);
            // An address that cannot be resolved is reported with the subclass's unknown result
            // instead of throwing, so the rest of the batch still gets processed.
            if (resolved is null)
            {
                this.Context.Trace.TraceEvent(
                    TraceEventType.Verbose, 0, "'{0}' is unavailable for routing.", address);
                return new AddressValidation { Address = address, Result = this.UnknownResult };
            }

            // A domain that is not connected only produces a warning. Validation goes on, so
            // offline endpoints can still be reported as routable.
            if (resolved.NetStatus != SolraLor.NetworkStatus.Connected)
            {
                this.Context.Trace.TraceEvent(
                    TraceEventType.Warning, 0, "'{0}' is not online", resolved);
            }

            // Later results carry the resolved address, which can differ from the caller's address
            // after redirection or aliasing.
            var canonicalAddress = resolved.Address;

            var clientValidator 
                = this.Context.ClientManager
                      .AuthenticateClientWithRespectToAddress(this.hostAddress, canonicalAddress);

            // Permission is a bit flag on the client result, so other flags set alongside it do
            // not block the route.
            if (!clientValidator.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                // Failure to validate a routing operation is codified into the
                // returned object.
                return new AddressValidation { Address = canonicalAddress, Result = this.InsufficientPermissionResult };
            }

            // ValidateDomain is only reached for resolved, permitted domains.
            return new AddressValidation
                       {
                           Address = canonicalAddress,
                           Result = this.ValidateDomain(resolved, clientValidator)
                       }; 
        }

        /// <summary>
        /// Resolves a <see cref="SolraLor.Address"/> into its corresponding <see cref="Domain"/>.
        /// </summary>
        /// <param name="address">A <see cref="SolraLor.Address"/> to resolve.</param>
        /// <returns>The <see cref="Domain"/> corresponding to <paramref name="address"/>.</returns>
        private Domain Resolve(SolraLor.Address address)
        {
            // Redirection is applied before aliasing, so an alias is read from the redirected
            // domain.
            var resolved = this.domains.Redirector.GetRedirectedDomain(address);
            if (resolved is null)
            {
                return null;
            }

            var aliasing = resolved.Aliasing;
            if (aliasing == Domain.NoAlias)
            {
                return resolved;
            }

            // A component alias maps directly to a domain. Any other alias takes the first
            // sub-domain and gives null if there is none, which Validate then reports as unknown.
            return aliasing.IsComponent
                       ? this.domains.GetDomain(aliasing)
                       : this.domains.GetSubDomains(
                           aliasing, default(NetworkTypes.RoutingAssignerArgs.IoStyle), default(SolraLor.Signals)).FirstOrDefault(); 
        }

        /// <inheritdoc/>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // The references are dropped only on explicit disposal. Using Execute after
                    // this would dereference null.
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
        /// Convert a <see cref="Domain"/> into another class while resolving aliasing. This
        /// a "forwarding" method used by Execute(IEnumerable).
        /// </summary>
        /// <param name="domain">The domain to resolve.</param>
        /// <returns>An address validation object.</returns>
        private AddressValidation ValidateDomainAddress(Domain domain)
        {
            return this.Validate(domain.Address);
        }
    }
}
