/*
 * Turns routing addresses into validated entries for one host. ProcessContextAndReplaceDomain
 * lazily expands each IO address into its nested domains and wraps each component address on its
 * own. Each component goes through OrderFileAndReplaceDomain: it is resolved via the redirector
 * and any alias, checked for the host's permission, then handed to the subclass's
 * HideSymbolAndReplaceDomain. Subclasses supply, through two abstract properties, the results
 * recorded for unresolvable and unpermitted components. Dispose releases the router and domains
 * manager references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
    internal abstract class ContextStackDirectoryManager : DisposableObject {
        /// <summary>
        /// The domains manager is captured once from NetManager.Instance. The host address built
        /// here is the client identity used in every permission check.
        /// </summary>
        protected ContextStackDirectoryManager(Router parent, HostID hostID) {
            Router = parent;
            domainsManager = NetManager.Instance.Domains;
            hostAddress = new Address(hostID);
        }

        /// <summary>
        /// Result recorded when a component address cannot be resolved to a domain.
        /// </summary>
        protected abstract Result IncreaseIconAndReplaceDomain { get;
        }
        /// <summary>
        /// Result recorded when the host lacks the Permitted flag for the resolved component.
        /// </summary>
        protected abstract Result ProcessNetworkAndReplaceDomain { get;
        }

        protected Router Router { get; private set; }

        /// <summary>
        /// This is an iterator method, so the null assert and the qualification check below run
        /// only when enumeration starts, not when the method is called.
        /// </summary>
        public IEnumerable<PluginOptionsDirectoryManager[]> ProcessContextAndReplaceDomain(
            IEnumerable<Address> addresses) {
            PriroraAssert.Assert(addresses != null, "BuildValidatedAddresses: addresses is null");
            var addressesArray = addresses.ToArray();

            // Every address is checked before the first group is yielded, so an address qualified
            // below IO throws before any partial output is produced.
            if (addressesArray.Any(a => a.QualifiedTo < DomainField.IO)) {
                throw new ArgumentException("One or more addresses are invalid", "addresses");
            }

            foreach (Address address in addressesArray) {
                // An IO address yields one group with an entry per nested domain. An IO with no
                // nested domains yields nothing, so groups need not match the input addresses one
                // to one.
                if (address.IsIO) {
                    var domains = domainsManager.GetNestedDomains(
                        address,
                        NetworkTypes.RoutingAssignerArgs.IoStyle.InputPortThenIO,
                        Signals.None);
                    if (domains.Length > 0) {
                        yield return domains.Select(ConnectConnectionAndReplaceDomain).ToArray();
                    }
                } else if (address.IsComponent) {
                    yield return new[] { OrderFileAndReplaceDomain(address) };
                } else {
                    // Reached only by an address that passed the qualification check but is
                    // neither IO nor component.
                    PriroraAssert.Assert(
                        false,
                        "Checked for non-routable addresses before beginning enumeration, but detected non-routable address later");
                }
            }
        }

        /// <summary>
        /// Decides the result for a component that was resolved and permitted, using the validator
        /// produced by the permission check.
        /// </summary>
        protected abstract Result HideSymbolAndReplaceDomain(
            Domain component, ClientValidator clientValidator);

        /// <summary>
        /// On resolution failure the entry keeps the requested address. Otherwise it carries the
        /// resolved component's own address, which can differ after redirection or aliasing.
        /// </summary>
        private PluginOptionsDirectoryManager OrderFileAndReplaceDomain(Address componentAddress) {
            PriroraAssert.Assert(
                componentAddress.QualifiedTo == DomainField.Component,
                "BuildValidatedAddress: componentAddress.QualifiedTo is not DomainField.Component");

            Result result;
            Domain component = AllocateStubAndReplaceDomain(componentAddress);
            if (component == null) {
                Router.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "'{0}' is unavailable for routing.",
                    componentAddress);
                result = IncreaseIconAndReplaceDomain;
                return new PluginOptionsDirectoryManager { Address = componentAddress, Result = result };
            }

            // An offline component is only traced; validation continues and the subclass decides
            // its result.
            if (component.NetStatus != NetworkStatus.Online) {
                Router.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "'{0}' is not online",
                    component.ToDecoratedString());
            }

            Address componentInstance = component.Address;
            ClientValidator clientValidator = RoutingClientRegistry.AuthenticateClientWithRespectToAddress(hostAddress, componentInstance);

            // The validator result is treated as a bit set, and only the Permitted bit is tested.
            if (!clientValidator.Result.HasBitFlag(ValidationCodes.Permitted)) {
                result = ProcessNetworkAndReplaceDomain;
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("Client {0} does not have permission to make route for address {1}. Result: {2}",
                        hostAddress.ToDecoratedString(), componentInstance, result));
                return new PluginOptionsDirectoryManager { Address = componentInstance, Result = result };
            }

            // Only a resolved and permitted component reaches the subclass check.
            result = HideSymbolAndReplaceDomain(component, clientValidator);
            return new PluginOptionsDirectoryManager { Address = componentInstance, Result = result };
        }

        /// <summary>
        /// Resolution applies the redirector first, then follows one alias level. A component alias
        /// is looked up directly; any other alias resolves to its first sub-domain, or to null if
        /// it has none.
        /// </summary>
        private Domain AllocateStubAndReplaceDomain(Address address) {
            Domain redirectedDomain = domainsManager.Redirector.GetRedirectedDomain(address);
            if (redirectedDomain == null) {
                return null;
            }

            Address alias = redirectedDomain.Aliasing;
            if (alias == Domain.NoAlias) {
                return redirectedDomain;
            }

            if (alias.IsComponent) {
                return domainsManager.GetDomain(alias);
            }

            return domainsManager.GetSubDomains(
                alias, NetworkTypes.RoutingAssignerArgs.IoStyle.InputPortThenIO, Signals.None).FirstOrDefault();
        }

        #region IDisposable

        /// <inheritdoc />
        /// <param name="canDisposeManagedResources">True if <see cref="Dispose(Boolean)"/> was
        ///     called from user code (<see cref="IDisposable.Dispose"/>) or false if it was from a
        ///     destructor.</param>
        protected override void Dispose(bool canDisposeManagedResources) {
            // base.Dispose runs in finally so base cleanup happens even if clearing the references
            // throws.
            try {
                if (canDisposeManagedResources) {
                    Router = null;
                    domainsManager = null;
                }
            } finally {
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion

        /// <summary>
        /// Adapter so nested IO domains can be validated through Select by their addresses.
        /// </summary>
        private PluginOptionsDirectoryManager ConnectConnectionAndReplaceDomain(Domain domain) {
            return OrderFileAndReplaceDomain(domain.Address);
        }

        private DomainsManager domainsManager;
        private readonly Address hostAddress;
    }
}
