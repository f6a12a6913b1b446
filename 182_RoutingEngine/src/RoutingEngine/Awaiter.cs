/*
 * Validates source and destination addresses for routing and pairs them up.
 * DeviceDesignerConditionInfo expands each address into a group of per-domain results: it follows
 * redirection and aliasing, checks the client's permission, and takes failure and success values
 * from abstract hooks. PackageConverterConditionInfo and PathInvokerConditionInfo pass those
 * groups to their base, and ConditionTreeConditionInfo zips the source and destination results
 * into pairs in several layouts. PackageServiceConditionInfo checks a pair's signal compatibility,
 * and ProcessPlugin decides the outcome for a summing destination. The context and domain manager
 * held by these objects are cleared on explicit disposal.
 */
namespace PRIRORA.RoutingEngine {

  using System;
  using System.Linq;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Text;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Permissions;

  using PRIRORA.NetworkTypes;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;

  using PRIRORA.RoutingEngine;
  using PRIRORA.RoutingEngine.Validation;

  using PRIRORA.Severity;

  using PRIRORA.UtilsLib.Composition;

  /// <summary>
  /// Holds a route together with the context needed to describe it; only explicit Dispose clears
  /// both references, because the finalizer path returns at once.
  /// </summary>
  internal sealed class PaneFactoryConditionInfo : IDisposable {

    public PaneFactoryConditionInfo(Route route, IRoutingContext context) {
      Route = route;
      Context = context;
    }

    public Route Route {
      get {
        return route;
      }
      private set {
        route = value;
      }
    }
    public IRoutingContext Context {
      get {
        return context;
      }
      private set {
        context = value;
      }
    }

    /// <summary>
    /// Guarded because Dispose nulls Context, so ToString after disposal throws
    /// ObjectDisposedException instead of dereferencing null.
    /// </summary>
    private NetManager CurrentNetManager {
      get {
        IRoutingContext am = Context;
        if (am == null) { throw new ObjectDisposedException("RouteStateChanger has been disposed"); }
        return am.NetManager;
      }
    }

    public override string ToString() {
      return Route.ToDecoratedString(CurrentNetManager, DecoratedStringFlags.RemoteRoute);
    }

    ~PaneFactoryConditionInfo() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// When called from the finalizer (disposing false), this does nothing, so the references stay
    /// set until they are collected.
    /// </summary>
    private void Dispose(bool disposing) {
      if (disposing == false) { return; }
      Context = null;
      Route = null;
    }

    private Route route;
    private IRoutingContext context;

  }

  /// <summary>
  /// Subclasses supply the Result values for an unavailable domain, a denied client, and a
  /// permitted client, while this class does the address resolution and the permission check.
  /// </summary>
  internal abstract class DeviceDesignerConditionInfo : EphemeralObject {

    /// <summary>
    /// The context is dereferenced at once, so it must be non-null; the client address built here
    /// is reused for every permission check.
    /// </summary>
    protected DeviceDesignerConditionInfo(IRoutingContext context, HostID clientHost) {
      this.context = context;
      domains = context.NetManager.Domains;
      clientAddress = new Address(clientHost);
    }

    protected IRoutingContext DeployNetworkAndDisconnectNetwork { get { return context; } }

    /// <summary>
    /// This is an iterator, so nothing, including the argument check, runs until enumeration
    /// starts; ToArray then materializes the input so every address is checked before the first
    /// group is yielded. Addresses that are neither IO nor component are silently skipped.
    /// </summary>
    public IEnumerable<ToolbarTypeConditionInfo[]> ResolveFunctionAndDisconnectNetwork(IEnumerable<Address> addresses) {
      Address[] all = addresses.ToArray();
      if (all.Any(addr => (int)addr.QualifiedTo < 4)) { throw new ArgumentException("One or more addresses are invalid", "addresses"); }
      foreach (Address addr in all) {
        if (addr.IsIO) {
          // An IO address yields one group holding a result for each nested domain; an empty
          // expansion is skipped, so no empty group is ever yielded.
          Domain[] expanded = domains.GetNestedDomains(addr, (IoStyle)0, (Signals)0);
          if (expanded.Length == 0) { continue; }
          yield return expanded.Select(ValidateDomain).ToArray();
        }
        else if (addr.IsComponent) { yield return new[] { ValidateAddress(addr) }; }
      }
    }

    /// <summary>
    /// The result carries the resolved routable address, not the input address, except when
    /// resolution fails, in which case the original address is kept.
    /// </summary>
    private ToolbarTypeConditionInfo ValidateAddress(Address address) {
      Domain domain = ResolveRoutableDomain(address);
      if (domain == null) { DeployNetworkAndDisconnectNetwork.Trace.TraceEvent(TraceEventType.Information, 0, "'{0}' is unavailable for routing.", address); return new ToolbarTypeConditionInfo { Address = address, Result = UnregisterQueueAndDisconnectNetwork }; }
      // An offline domain is only traced as a warning; validation still goes on with its address.
      if (domain.NetStatus != NetworkStatus.Online) { DeployNetworkAndDisconnectNetwork.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' is not online", domain); }
      Address routableAddress = domain.Address;
      ClientValidator validator = DeployNetworkAndDisconnectNetwork.ClientManager.AuthenticateClientWithRespectToAddress(clientAddress, routableAddress);
      // When the Permitted flag is missing from the validator's result, the denied hook is used;
      // otherwise the subclass derives the result from the domain and validator.
      return !validator.Result.HasBitFlag(ValidationCodes.Permitted)
        ? new ToolbarTypeConditionInfo { Address = routableAddress, Result = DeployPathAndDisconnectNetwork }
        : new ToolbarTypeConditionInfo { Address = routableAddress, Result = ExtractTreeNodeAndDisconnectNetwork(domain, validator) };
    }

    /// <summary>
    /// Follows the redirect first and then the alias: no alias keeps the redirected domain, a
    /// component alias is looked up directly, and any other alias takes the first sub-domain, or
    /// null if there is none, which the caller reports as unavailable.
    /// </summary>
    private Domain ResolveRoutableDomain(Address address) {
      Domain domain = domains.Redirector.GetRedirectedDomain(address);
      if (domain == null) { return null; }
      Address routableAddress = domain.Aliasing;
      if (routableAddress == Domain.NoAlias) { return domain; }
      if (routableAddress.IsComponent) { return domains.GetDomain(routableAddress); }
      return domains.GetSubDomains(routableAddress, (IoStyle)0, (Signals)0).FirstOrDefault();
    }

    /// <summary>
    /// Drops references only on explicit disposal, and always chains to the base in the finally
    /// block, even if clearing throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        if (disposing) {
          context = null;
          domains = null;
        }
      }
      finally {
        base.Dispose(disposing);
      }
    }

    private ToolbarTypeConditionInfo ValidateDomain(Domain domain) {
      return ValidateAddress(domain.Address);
    }

    protected abstract Result UnregisterQueueAndDisconnectNetwork { get; }
    protected abstract Result DeployPathAndDisconnectNetwork { get; }
    protected abstract Result ExtractTreeNodeAndDisconnectNetwork(Domain domain, ClientValidator validator);

    private IRoutingContext context;
    private DomainsManager domains;
    private readonly Address clientAddress;

  }

  internal static class LineAttributeConditionInfo {

    /// <summary>
    /// If the domain cannot sum, it warns and returns InsufficientDestinationResources. If
    /// routeCount is below SummingCount it returns Ok, so with SummingCount 4, routeCount 3 gives
    /// Ok, while routeCount 4 falls through to the owner checks. Not owned gives
    /// InsufficientDestinationPermission; owned with priority 0 gives NotSupported and priority 1
    /// gives ReplacesExistingRoute; priority 2, any other priority and any other owner level throw.
    /// </summary>
    public static Result ProcessPlugin(this IRoutingContext context, Domain domain, Permission permission, uint routeCount) {
      ISumsSignals summing = domain as ISumsSignals;
      if (summing == null) { context.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", domain); return Result.InsufficientDestinationResources; }
      uint summingCount = summing.SummingCount;
      if (routeCount < summingCount) { return Result.Ok; }
      switch (permission.OwnerLevel) {
      case OwnerLevel.NotOwned: { return Result.InsufficientDestinationPermission; }
      case OwnerLevel.Owned: { switch (permission.Priority) {
      case (Priority)0: { return Result.NotSupported; }
      case (Priority)1: { return Result.ReplacesExistingRoute; }
      case (Priority)2: { throw new SystemException(); }
      default: { throw new NotSupportedException(); }
      } }
      default: { throw new NotSupportedException(); }
      }
    }

  }

  internal sealed class PackageConverterConditionInfo : PluginOptionsConditionInfo {
    public PackageConverterConditionInfo(ToolboxCollectionConditionInfo validator, IEnumerable<Address> addresses) : base(validator.ResolveFunctionAndDisconnectNetwork(addresses)) { }
  }

  internal sealed class PackageServiceConditionInfo : EphemeralObject {

    public PackageServiceConditionInfo(IRoutingContext context) {
      this.context = context;
      domains = this.context.NetManager.Domains;
    }

    /// <summary>
    /// Shared by all instances; the Warning level means the Verbose entry trace is normally
    /// suppressed.
    /// </summary>
    private static readonly TraceSource trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);

    /// <summary>
    /// Builds the decorated description lazily, so the string is made only when a trace line is
    /// written. The source is checked before the destination, so a source without signals is
    /// reported first. Signals must match exactly. The out value stays zero on every failing return
    /// except the sample-rate case, where it keeps the matched signals even when the options flag
    /// turns the result into Ok.
    /// </summary>
    public Result SortEditorAndDisconnectNetwork(ConditionTreeConditionInfo pair, out Signals signals) {
      Func<string> describe = () => pair.ToDecoratedString(context.NetManager, 0);
      if (disposed) { throw new ObjectDisposedException("SignalCompatibilityChecker"); }
      if (trace.Switch.ShouldTrace(TraceEventType.Verbose)) { trace.TraceEvent(TraceEventType.Verbose, 0, "CheckSignalCompatibility({0}).", describe()); }
      signals = (Signals)0;
      Domain sourceNode = domains.GetDomain(pair.Source.Address);
      ICarriesSignals temp;
      if ((temp = sourceNode as ICarriesSignals) == null) { trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", describe()); return Result.InsufficientSourceResources; }
      Domain destNode = domains.GetDomain(pair.Dest.Address);
      ICarriesSignals destView;
      if ((destView = destNode as ICarriesSignals) == null) { trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", describe()); return Result.InsufficientDestinationResources; }
      Signals sourceSignals = temp.CarriedSignals;
      Signals destSignals = destView.CarriedSignals;
      if (sourceSignals != destSignals) { trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", describe(), sourceSignals, destSignals); return Result.IncompatibleSignals; }
      signals = sourceSignals;
      // Per its trace message, the code treats a zero result from the common-rate lookup for this
      // signal value as incompatible audio sample rates.
      if (signals == (Signals)2 && context.NetManager.GetCommonAudioSampleRate(new[] { sourceNode, destNode }) == (SampleRate)0) {
        trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates.", describe());
        return !(Options.Options.AllowsRoutesWithMismatchedAudioSampleRates) ? Result.MismatchedSampleRates : Result.Ok;
      }
      return Result.Ok;
    }

    /// <summary>
    /// The disposed flag is set on both the explicit and the finalizer paths, so any later check
    /// call throws; it is volatile so other threads see the change.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        disposed = true;
        if (disposing) {
          context = null;
          domains = null;
        }
      }
      finally {
        base.Dispose(disposing);
      }
    }

    private IRoutingContext context;
    private DomainsManager domains;
    private volatile bool disposed;

  }
  internal sealed class PathInvokerConditionInfo : PluginOptionsConditionInfo {
    public PathInvokerConditionInfo(ControlDictionaryConditionInfo validator, IEnumerable<Address> addresses) : base(validator.ResolveFunctionAndDisconnectNetwork(addresses)) { }
  }

  /// <summary>
  /// Mutable record of one validated address and its Result; ToString renders it as the address
  /// followed by the result in brackets.
  /// </summary>
  internal class ToolbarTypeConditionInfo {
    public ToolbarTypeConditionInfo() {
    }

    public Address Address {
      get {
        return address;
      }
      set {
        address = value;
      }
    }
    public Result Result {
      get {
        return result;
      }
      set {
        result = value;
      }
    }
    public override string ToString() {
      return new StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
    }

    private Address address;
    private Result result;

  }

  internal class ConditionTreeConditionInfo : INetDecoratable {
    public ConditionTreeConditionInfo() { }

    public ToolbarTypeConditionInfo Source {
      get {
        return source;
      }
      private set {
        source = value;
      }
    }
    public ToolbarTypeConditionInfo Dest {
      get {
        return dest;
      }
      private set {
        dest = value;
      }
    }
    /// <summary>
    /// True only when both sides exist, the source is Ok, and the destination is either Ok or
    /// marked ReplacesExistingRoute.
    /// </summary>
    public bool CleanGroupAndDisconnectNetwork {
      get {
        if (Source == null || Dest == null) { return false; }
        bool shouldEnableSrcPort = Source.Result == Result.Ok;
        bool shouldEnableDstPort = Dest.Result == Result.Ok || RemoveNetworkAndDisconnectNetwork;
        return shouldEnableSrcPort && shouldEnableDstPort;
      }
    }
    public bool RemoveNetworkAndDisconnectNetwork {
      get {
        return Dest != null && Dest.Result == Result.ReplacesExistingRoute;
      }
    }

    /// <summary>
    /// Each destination group is zipped with the flattened sources starting again from the first
    /// source, and Zip stops at the shorter list: sources [S1,S2] with destination groups
    /// [[D1,D2],[D3]] gives (S1,D1),(S2,D2),(S1,D3). The group element becomes Dest and the source
    /// element becomes Source.
    /// </summary>
    public static IEnumerable<ConditionTreeConditionInfo> DisableTemplateAndDisconnectNetwork(PackageConverterConditionInfo sources, PathInvokerConditionInfo dests) {
      return dests.Addresses.SelectMany(m => m.Zip(sources.FlattenedAddresses, (sAddr, nAddr) => new ConditionTreeConditionInfo { Source = nAddr, Dest = sAddr }));
    }

    /// <summary>
    /// Zips the groups pairwise and then the elements inside each pair of groups, and extra groups
    /// or elements are dropped: sources [[S1,S2],[S3]] with destinations [[D1],[D2,D3]] gives
    /// (S1,D1),(S3,D2).
    /// </summary>
    public static IEnumerable<ConditionTreeConditionInfo> SavePackageAndDisconnectNetwork(PackageConverterConditionInfo sources, PathInvokerConditionInfo dests) {
      return sources.Addresses.Zip(dests.Addresses, (srcs, dsts) => srcs.Zip(dsts, (sAddr, nAddr) => new ConditionTreeConditionInfo { Source = sAddr, Dest = nAddr })).SelectMany(r => r);
    }

    /// <summary>
    /// Pairs the flattened lists one-to-one, ignoring group boundaries, and stops at the shorter
    /// list.
    /// </summary>
    public static IEnumerable<ConditionTreeConditionInfo> DeployDomainAndDisconnectNetwork(PackageConverterConditionInfo sources, PathInvokerConditionInfo dests) {
      return sources.FlattenedAddresses.Zip(dests.FlattenedAddresses, (lAddr, rAddr) => new ConditionTreeConditionInfo { Source = lAddr, Dest = rAddr });
    }

    public static IEnumerable<ConditionTreeConditionInfo> EditFunctionAndDisconnectNetwork(PackageConverterConditionInfo sources, PathInvokerConditionInfo dests) {
      return DeployDomainAndDisconnectNetwork(sources, dests);
    }

    public override string ToString() {
      return new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(Source).Append("]").Append("[").Append(Dest).Append("]").ToString();
    }

    /// <summary>
    /// Describes each side by the domain looked up from its address, rather than by the raw result
    /// that ToString uses.
    /// </summary>
    public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags) {
      return new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(netManager.Domains.Lookup(Source.Address)).Append("]").Append("[").Append(netManager.Domains.Lookup(Dest.Address)).Append("]").ToString();
    }

    private ToolbarTypeConditionInfo source;
    private ToolbarTypeConditionInfo dest;

  }

}
