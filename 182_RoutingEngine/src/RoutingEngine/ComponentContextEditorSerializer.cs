using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Builds a list of <see cref="DeviceHelperEditorSerializer"/> objects for a list of <see cref="Address"/> objects.
    /// </summary>
    internal abstract class ComponentContextEditorSerializer:DisposableObject
    {
        private DomainsManager domains;
        private readonly Address clientAddress;
        private Router router;

        #region abstract members

        /// <summary>
        /// Gets the <see cref="Result"/> to use for destination resource related failures.
        /// </summary>
        protected abstract Result FormatToolbarAndReplaceBuilder { get; }

        /// <summary>
        /// Gets the <see cref="Result"/> to use for source resource related failures.
        /// </summary>
        protected abstract Result ResolveStreamAndReplaceBuilder { get; }

        /// <summary>
        /// Gets the available <see cref="Result"/> codes for client related failures.
        /// </summary>
        /// <param name="destination">The destination</param>
        /// <param name="validation">The validation</param>
        /// <returns>A <see cref="Result"/> code.</returns>
        protected abstract Result CopyBookmarkAndReplaceBuilder(Domain destination, ClientValidator validation);

        #endregion abstract members

        #region construction

        /// <summary>
        /// Initializes a new <see cref="ComponentContextEditorSerializer"/>.
        /// </summary>
        protected ComponentContextEditorSerializer(Router route, HostID clientID)
        {
            Router = route;
            domains = NetManager.Instance.Domains;
            clientAddress = new Address(clientID);
        }

        #endregion construction

        /// <summary>
        /// Gets the <see cref="PRIRORA.RoutingEngine.Router"/> used for validation.
        /// </summary>
        protected Router Router
        {
            get
            {
                return router;
            }
            private set
            {
                router = value;
            }
        }

        /// <summary>
        /// Builds a list of lists of <see cref="DeviceHelperEditorSerializer"/> objects for the specified addresses.
        /// </summary>
        /// <param name="addresses">The addresses.</param>
        /// <returns>A list of lists of <see cref="DeviceHelperEditorSerializer"/> objects</returns>
        /// <exception cref="System.ArgumentException">One or more <see cref="Address"/> values are invalid.</exception>
        public IEnumerable<DeviceHelperEditorSerializer[]> BuildTreeNodeAndReplaceBuilder
            (IEnumerable<Address> addresses)
        {
            // The enumeration is lazy, so this assert and the argument check run only when the
            // caller first iterates, not when the method is called.
            PriroraAssert.Assert(addresses != null, "BuildValidatedAddresses: addresses is null");

            var addressesArray = addresses.ToArray();

            // Reject everything before yielding anything, so a caller never gets a partial
            // sequence for a bad list. Only component-level and one-level-coarser (IO) addresses
            // pass this check.
            if (addressesArray.Any(address => address.QualifiedTo < DomainField.Component - 1))
                throw new ArgumentException("One or more addresses are invalid", "addresses");

            foreach (var address in addressesArray)
            {
                if (address.IsIO)
                {
                    var subDomains =
                        domains.GetNestedDomains(address);

                    // An IO address with no nested domains produces no inner array at all, so the
                    // outer sequence can be shorter than the input list.
                    if (subDomains.Length > 0)
                        yield return subDomains.Select(BuildValidatedDomain).ToArray();
                }
                else if (address.IsComponent)
                {
                    yield return new[] { BuildValidatedAddress(address) };
                }
                else
                {
                    // Unreachable when the pre-check above holds; an address that passes it but is
                    // neither IO nor component is yielded as nothing.
                    PriroraAssert.Assert(false,
                                  "Checked for non-routable addresses before beginning enumeration, but detected non-routable address later");
                }
            }
        }

        private DeviceHelperEditorSerializer BuildValidatedAddress(Address destAddress)
        {
            PriroraAssert.Assert(destAddress.QualifiedTo == DomainField.Component,
                "BuildValidatedAddress: componentAddress.QualifiedTo is not DomainField.Component");

            Result result;
            // The domain is resolved through redirection and aliasing, so the address reported
            // back can differ from the one requested.
            var destDomain = FindDomain(destAddress);

            if (destDomain == null)
            {
                Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "'{0}' is unavailable for routing.", destAddress);
                result = FormatToolbarAndReplaceBuilder;
                // A missing domain reports the requested address, because there is no resolved
                // address to report.
                return new DeviceHelperEditorSerializer { Address = destAddress, Result = result };
            }

            // Offline domains are only traced; validation continues and they can still be reported
            // by the derived class.
            if (destDomain.NetStatus != NetworkStatus.Online)
            {
                Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "'{0}' is not online", destDomain.ToDecoratedString());
            }

            var actualDestAddress = destDomain.Address;
            // Permission is checked against the resolved address, not the requested one, so an
            // alias is judged by its target's rights.
            var destValidation = RoutingClientRegistry.AuthenticateClientWithRespectToAddress(clientAddress, actualDestAddress);
            if (!destValidation.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                result = ResolveStreamAndReplaceBuilder;
                Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    string.Format("Client {0} does not have permission to make route for address {1}. Result: {2}",
                        clientAddress.ToDecoratedString(), actualDestAddress, result));
                return new DeviceHelperEditorSerializer { Address = actualDestAddress, Result = result };
            }

            // The derived class decides the final result once the client is permitted, using the
            // validator's detailed codes.
            result = CopyBookmarkAndReplaceBuilder(destDomain, destValidation);
            return new DeviceHelperEditorSerializer { Address = actualDestAddress, Result = result };
        }

        /// <summary>
        /// Take an address and locate a Domain in the list that matches its type.
        /// </summary>
        /// <param name="srcAddr">Address of the Source</param>
        /// <returns>One of the domains or NULL</returns>
        private Domain FindDomain(Address srcAddr)
        {
            // Perform a multi-step query: resolve any alias, then perform a final code-specific spot check
            var initialGuess = domains.Redirector.GetRedirectedDomain(srcAddr);
            if (initialGuess == null) return null;
            var aliasOfGuess = initialGuess.Aliasing;
            // Not aliased: the redirected domain is the answer.
            if (aliasOfGuess == Domain.NoAlias) return initialGuess;
            // A component alias resolves directly; any coarser alias falls back to its first
            // sub-domain, or null if it has none.
            if (aliasOfGuess.IsComponent)
                return domains.GetDomain(aliasOfGuess);
            return domains.GetSubDomains(aliasOfGuess).FirstOrDefault();
        }

        #region IDisposable

        /// <summary>
        /// Disposes of resources implemented by this class.
        /// </summary>
        /// <param name="canDisposeManagedResources"><see langword="true"/> if managed resources can be disposed; otherwise <see langword="false"/>.</param>
        /// <remarks>Derived classes would override this method to dispose their own resources sets, being ensured to call the base method last.</remarks>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Cleared through the private setter so later use fails with a null reference
                    // rather than touching the shared manager.
                    Router = null;
                    domains = null;
                }
            }
            finally
            {
                // The base call sits in finally so it runs even if clearing fields throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion IDisposable

        private DeviceHelperEditorSerializer BuildValidatedDomain(Domain domain)
        {
            return BuildValidatedAddress(domain.Address);
        }
    }
}
