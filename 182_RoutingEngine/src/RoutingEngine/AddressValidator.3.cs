/*
 * Validates the addresses of a proposed route on behalf of one host and turns each into a
 * ValidatedAddress carrying a Result. ValidateAddresses rejects the whole batch if any address is
 * under-qualified. It then expands IO addresses into their nested domains and validates component
 * addresses directly. Each address is resolved through the domain redirector and any alias, then
 * checked for client permission against the host's own address. Only a permitted domain reaches
 * the subclass hook, which, like the unknown and no-permission results, is supplied by the source
 * or destination subclass.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using JetBrains.Annotations;
using PRIRORA.RoutingEngine.Validation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
  internal abstract class AddressValidator : DisposableObject {
    /// <summary>
    /// Any address whose QualifiedTo, cast to int, is below this value causes the whole batch to be
    /// rejected.
    /// </summary>
    private const int MinimumQualification = 4;

    [CanBeNull]
    private IRoutingContext context;
    [CanBeNull]
    private DomainsManager domains;
    [NotNull]
    private readonly Address self;

    protected abstract Result UnknownResult { get; }

    protected abstract Result NoPermissionResult { get; }

    protected abstract Result CheckPermittedDomain([NotNull] Domain domain, [NotNull] ClientValidator validator);

    protected AddressValidator([NotNull] IRoutingContext context, HostID self) {
      this.context = context;
      domains = context.NetManager.Domains;
      this.self = new Address(self);
    }

    protected IRoutingContext Context {
      get { return context; }
    }

    /// <summary>
    /// Validates each component address in <paramref name="addresses"/> and each domain nested under an IO address in
    /// <paramref name="addresses"/>.
    /// </summary>
    /// <param name="addresses"></param>
    /// <returns>
    /// One group holding a single <see cref="ValidatedAddress"/> for each component address, and one group for each IO address
    /// that has nested domains, holding a <see cref="ValidatedAddress"/> for each nested domain. Other addresses are skipped.
    /// </returns>
    public IEnumerable<ValidatedAddress[]> ValidateAddresses(IEnumerable<Address> addresses) {
      // The input is copied so it is enumerated once and fully checked before anything is yielded;
      // because this method is an iterator, the check and its exception only happen when the
      // caller starts enumerating the result.
      Address[] all = addresses.ToArray();
      if (all.Any(address => (int) address.QualifiedTo < MinimumQualification)) {
        throw new ArgumentException("One or more addresses are invalid", "addresses");
      }
      foreach (Address addr in all) {
        if (addr.IsIO) {
          // An IO address with no nested domains produces no group at all, so it leaves no trace
          // in the output.
          Domain[] nestedDomains = domains.GetNestedDomains(addr);
          if (nestedDomains.Length == 0) {
            continue;
          }
          yield return nestedDomains.Select(ValidateDomain).ToArray();
          continue;
        }
        // Addresses that are neither IO nor component fall through and are skipped without a
        // result.
        if (addr.IsComponent) {
          yield return new[] {ValidateAddress(addr)};
        }
      }
    }

    [NotNull]
    private ValidatedAddress ValidateAddress([NotNull] Address address) {
      Domain domain = ResolveDomain(address);
      if (domain == null) {
        Context.Trace.TraceEvent(TraceEventType.Verbose, 0, "'{0}' is unavailable for routing.", address);
        return new ValidatedAddress {Address = address, Result = UnknownResult};
      }
      // An offline domain is only logged; validation still continues and can still succeed.
      if (domain.NetStatus != NetworkStatus.Online) {
        Context.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online", domain);
      }
      // From here on the result carries the resolved domain's address, which may differ from the
      // requested one after redirection or aliasing.
      Address addr = domain.Address;
      ClientValidator validator = Context.ClientManager.AuthenticateClientWithRespectToAddress(self, addr);
      // Without the Permitted flag the subclass hook is never called.
      if (!validator.Result.HasBitFlag(ValidationCodes.Permitted)) {
        return new ValidatedAddress {Address = addr, Result = NoPermissionResult};
      }
      return new ValidatedAddress {Address = addr, Result = CheckPermittedDomain(domain, validator)};
    }

    [CanBeNull]
    private Domain ResolveDomain([NotNull] Address addr) {
      // Resolution order: the redirected domain if it has no alias, else the aliased component's
      // domain, else the first sub-domain of the alias, or null when none exists.
      Domain redirector = domains.Redirector.GetRedirectedDomain(addr);
      if (redirector == null) {
        return null;
      }
      Address aliasing = redirector.Aliasing;
      if (aliasing == Domain.NoAlias) {
        return redirector;
      }
      if (aliasing.IsComponent) {
        return domains.GetDomain(aliasing);
      }
      return domains.GetSubDomains(aliasing).FirstOrDefault();
    }

    #region Disposable
    protected override void Dispose(bool canDisposeManagedResources) {
      try {
        if (canDisposeManagedResources) {
          // Set reference fields to null
          context = null;
          domains = null;
        } // if
      } // try
      finally {
        base.Dispose(canDisposeManagedResources);
      } // finally
    } // Dispose()
    #endregion Disposable

    [NotNull]
    private ValidatedAddress ValidateDomain([NotNull] Domain domain) {
      return ValidateAddress(domain.Address);
    }
  }
}
