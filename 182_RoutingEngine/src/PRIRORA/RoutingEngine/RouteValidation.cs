/*
 * Provides the checks used to decide whether a route can be made. One check asks whether a summing
 * endpoint can take another input. Another compares the signal types carried by a route's source
 * and destination domains. A third turns client addresses into per-domain validation results. In
 * that last flow, EnableResourceAndAddCommand expands each address into domains,
 * BuildValidatedAddress resolves redirects and aliases and asks RoutingClientRegistry for a
 * ClientValidator, and subclasses supply the Result for each outcome. The disposable classes drop
 * their Router and DomainsManager references on managed disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Only holds a shared static trace source; instances carry no state.
    /// </summary>
    public sealed class RoutingTraceSource
    {
        public RoutingTraceSource()
        {
            
        }
        /// <summary>
        /// Created once when the type is initialised and shared by every caller through the static
        /// field.
        /// </summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("RoutingEngine.RoutingTraceSource");
    }
}

namespace PRIRORA.RoutingEngine
{
    internal static class OptionsAttributeDriveConverter
    {
        /// <summary>
        /// Compares the requested summing order to the endpoint's summing count, and returns whether this route is possible.
        /// </summary>
        /// <param name="endpoint"></param>
        /// <param name="permission"></param>
        /// <param name="order"></param>
        public static Result OrderResource(this Router engine, Domain endpoint, Permission permission, uint order)
        {
            // The `as` cast yields null both for a null endpoint and for a domain that cannot sum,
            // so both cases warn and fail with InsufficientDestinationResources.
            var summator = endpoint as ISumsSignals;
            if (summator == null)
            {
                engine.Trace.TraceEvent(TraceEventType.Warning, 0, "'{0}' does not support summing.", endpoint);
                return Result.InsufficientDestinationResources;
            }

            uint maxValue = summator.SummingCount;

            // Any order below the summing capacity fits. For example, with SummingCount 4, orders
            // 0 to 3 return Ok, and order 4 falls through to the permission decision.
            if (order < maxValue)
            {
                return Result.Ok;
            }

            // At or beyond capacity, a Guest gets InsufficientDestinationPermission, an Owner with
            // Default priority gets NotSupported, and an Owner with Override gets
            // ReplacesExistingRoute. Any other level or priority throws NotSupportedException.
            switch (permission.OwnerLevel)
            {
                case OwnerLevel.Guest:
                    return Result.InsufficientDestinationPermission;
                case OwnerLevel.Owner:
                    switch (permission.Priority)
                    {
                        case Priority.Default:
                            return Result.NotSupported;
                        case Priority.Override:
                            return Result.ReplacesExistingRoute;
                        default:
                            throw new NotSupportedException();
                    }

                default:
                    throw new NotSupportedException();
            }
        }
    }
}

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Checks if source and dest signals domains can connect.
    /// </summary>
    internal sealed class EmulatorLoaderDriveConverter : DisposableObject
    {
        /// <summary>
        /// Captures the router and the current DomainsManager from NetManager once, so every later
        /// lookup uses this same manager.
        /// </summary>
        public EmulatorLoaderDriveConverter(Router engine)
        {
            router = engine;
            domains = NetManager.Instance.Domains;
        }
        private Router router;
        private DomainsManager domains;

        /// <summary>
        /// Volatile, so a Dispose on one thread is visible to the disposed check made by another
        /// thread.
        /// </summary>
        private volatile bool isDisposed;

        /// <summary>
        /// Filters at Warning level, so the Verbose entry trace in IncreaseTeltanexAndAddCommand is
        /// written only if the switch is raised.
        /// </summary>
        private static readonly System.Diagnostics.TraceSource trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);
        
        
        
        /// <summary>
        /// Fails on the first problem found: the source is not a carrier, the destination is not a
        /// carrier, the signal types differ, or (for audio) no shared sample rate exists. The out
        /// value stays None on the early failures. It is already set to Audio when
        /// MismatchedSampleRates is returned.
        /// </summary>
        public Result IncreaseTeltanexAndAddCommand( QueueTreeDriveConverter route, out Signals signals)
        {
            if (isDisposed) throw new ObjectDisposedException("SignalCompatibilityChecker");

            // Building the decorated route string is shared through this delegate. The Verbose
            // call below guards it with ShouldTrace, so that string is built only when verbose
            // tracing is on.
            Func<string> routeString = () => route.ToDecoratedString(DecoratedStringFlags.None);
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose)) { trace.TraceEvent(TraceEventType.Verbose, 0, "CheckSignalCompatibility(" + routeString() + ")."); }

            signals = Signals.None;

            // Найти исходный и конечный домены которые непосредственно присоеденены к маршруту и выяснить что они совместимы
            Domain sourceDomain = domains.GetDomain(route.Source.Address);
            ICarriesSignals sourceCarrier = sourceDomain as ICarriesSignals;
            if (sourceCarrier == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", routeString());
                    return Result.InsufficientSourceResources;
            }


            Domain destDomain = domains.GetDomain(route.Dest.Address);
            ICarriesSignals destCarrier = destDomain as ICarriesSignals;
            if (destCarrier == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", routeString());
                return Result.InsufficientDestinationResources;
            }

            Signals sourceSignals = sourceCarrier.CarriedSignals;
            Signals destSignals = destCarrier.CarriedSignals;

            // Requires exact equality of the two Signals values; any difference rejects the route.
            if (sourceSignals != destSignals)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", routeString(), sourceSignals, destSignals);
                return Result.IncompatibleSignals;
            }

            signals = sourceSignals;
            // Для аудио проверить совместимость частот дискретизации

            if (signals == Signals.Audio)
            {
                SampleRate[] commonSampleRates;
                // A return of NoSampleRate means the two domains share no audio rate. The rates
                // returned through the out array are then formatted into the warning.
                if (NetManager.Instance.GetCommonAudioSampleRate(new[] { sourceDomain, destDomain }, out commonSampleRates) == SampleRate.NoSampleRate)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}", routeString(), FormatSampleRates(commonSampleRates));
                    
                    // Маршруты с несовпадающими частотами допускаются только если это разрешено опцией

                    if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    {
                        return Result.MismatchedSampleRates;
                    }
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Wraps each rate in brackets with no separator; two rates give "[a][b]".
        /// </summary>
        private string FormatSampleRates(IEnumerable<SampleRate> sampleRates)
        {
            StringBuilder sb = new StringBuilder();
            foreach (SampleRate rate in sampleRates)
            {
                sb.Append("[").Append(rate).Append("]");
            }
            return sb.ToString();
        }

        #region IDisposable Members

        /// <summary>
        /// Sets the disposed flag first, so later calls throw ObjectDisposedException. References
        /// are cleared only on managed disposal, and the finally block makes sure the base class
        /// still runs if clearing throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                isDisposed = true;

                if (canDisposeManagedResources)
                {
                    router = null;
                    domains = null;
                }
            }
            finally
            {
                // Слою базового класса позволено освободить неуправляемые ресурсы
                base.Dispose(canDisposeManagedResources);
            }
        }
        #endregion
    }
}
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Pass this object into BuildValidatedAddress to return whether the route can be made, and sets <see cref="Address"/> and <see cref="Result"/>
    /// </summary>
    internal class AssemblyManagerDriveConverter
    {
        /// <summary>
        /// Plain storage behind the Address and Result properties; both start at their default
        /// values until the builder sets them.
        /// </summary>
        private Address AddressInstance;
        private Result ResultInstance;

        public AssemblyManagerDriveConverter()
        {
        }

        public Address Address
        {
            get { return AddressInstance; }
            set { AddressInstance = value; }
        }

        public Result Result
        {
            get { return ResultInstance; }
            set { ResultInstance = value; }
        }

        /// <summary>
        /// Renders as the address followed by the result in brackets, for use in trace messages.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder().Append(Address).Append(" [").Append(Result).Append("]").ToString();
        }
    }
}
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Processes an address from SolraLor namespace into addresses for the target domain or sub-domains.
    /// </summary>
    internal abstract class DatabaseEditorDriveConverter : DisposableObject
    {

        private DomainsManager Netmanager;
        /// <summary>
        /// Identifies the requesting client in every permission check this instance makes.
        /// </summary>
        private readonly Address clientAddress;
        protected DatabaseEditorDriveConverter(Router engine, HostID hostId)
        {
            Router = engine;
            Netmanager = NetManager.Instance.Domains;

            // Использовать хост ИД который приходит, а не выводить его из Session.Host
            clientAddress = new Address(hostId);
        }

        protected Router Router
        {
            get; private set;
        }
        

        /// <summary>
        /// Result reported when an address resolves to no domain.
        /// </summary>
        protected abstract Result ConnectConnectionAndAddCommand { get; }

        /// <summary>
        /// Result reported when the client validator lacks the Permitted flag.
        /// </summary>
        protected abstract Result ExitNetworkAndAddCommand { get; }

        /// <summary>
        /// Implementations return the result of validating a route to the given domain.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="validator"></param>
        protected abstract Result InsertDirectoryAndAddCommand(Domain domain, ClientValidator validator);

        /// <summary>
        /// Converts <paramref name="sources"/> into AssemblyManagerDriveConverter objects that can be examined to test whether the routes can be created
        /// </summary>
        public IEnumerable<AssemblyManagerDriveConverter[]> EnableResourceAndAddCommand(IEnumerable<Address> sources)
        {
            PriroraAssert.Assert(sources != null, "BuildValidatedAddresses: addresses is null");

            // МАССИВ СТРОИТСЯ СНАЧАЛА ПО ПРИЧИНЕ ВОЗМОЖНОГО ИСКЛЮЧЕНИЯ

            var addresses =sources.ToArray();

            // Because this method is an iterator, this ArgumentException is thrown on the first
            // MoveNext, not at the call. It still comes before any item is yielded, since the
            // whole array is checked up front.
            if (addresses.Any(addr => addr.QualifiedTo < AddressQualification.Component - 1))
            {
                throw new ArgumentException("One or more addresses are invalid", "addresses");
            }

            // Each address yields one array. An IO address gives one entry per nested domain and
            // yields nothing if it has none. A component address gives a single entry.
            foreach (var addr in addresses)
            {
                if (addr.IsIO)
                {
                    var addrSubdomains = Netmanager.GetNestedDomains(addr);
                    if (addrSubdomains.Length != 0)
                    {
                        yield return addrSubdomains.Select(BuildValidatedAddressForDomain).ToArray();
                    }
                }
                else if (addr.IsComponent)
                {
                    yield return new[] { BuildValidatedAddress(addr) };
                }
                else
                {
                    PriroraAssert.Assert(false, "Checked for non-routable addresses before beginning enumeration, but detected non-routable address later");
                }
            }
        }

        /// <summary>
        /// Возвращает результаты проверки маршрута.
        /// </summary>
        private AssemblyManagerDriveConverter BuildValidatedAddress(Address component)
        {
            PriroraAssert.Assert(component.QualifiedTo == AddressQualification.Component, "BuildValidatedAddress: componentAddress.QualifiedTo is not DomainField.Component");

            Result processingResult;

            // Разрешения работают по адресам указывающим на ИО - получить безусловный домен
            Domain target = ResolveDomain(component); 
            // An unresolved address is returned unchanged. Every other outcome carries the
            // resolved target's address, which can differ from the one passed in.
            if (target == null)
            {
                Router.Trace.TraceEvent(TraceEventType.Information, 0, "'{0}' is unavailable for routing.", component);
                processingResult = ConnectConnectionAndAddCommand;
                return new AssemblyManagerDriveConverter() { Address = component, Result = processingResult };
            }

            // Being offline is only traced; the route is still validated.
            if (target.NetStatus != NetworkStatus.Online)
            {
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, "'{0}' is not online", target.ToDecoratedString());
            }

            Address targetAddr = target.Address;

            // Permission is checked against the resolved target, not the address that was
            // requested.
            var validator = RoutingClientRegistry.AuthenticateClientWithRespectToAddress(clientAddress, targetAddr);

            if (!validator.Result.HasBitFlag(ValidationCodes.Permitted))
            {
                processingResult = ExitNetworkAndAddCommand;
                Router.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "Client {0} does not have permission to make route for address {1}. Result: {2}", clientAddress.ToDecoratedString(),
                    targetAddr, processingResult);
                return new AssemblyManagerDriveConverter() { Address = targetAddr, Result = processingResult };
            }

            // The subclass receives the validator, so it can use the chosen Permission and the
            // ValidationCodes flags in its decision.
            processingResult = InsertDirectoryAndAddCommand(target, validator);

            return new AssemblyManagerDriveConverter() { Address = targetAddr, Result = processingResult };
        }

        /// <summary>
        /// Follows the redirector, then at most one alias step. A component alias resolves to that
        /// domain; any other alias resolves to its first sub-domain, or null if it has none.
        /// </summary>
        private Domain ResolveDomain(Address port)
        {
            Domain bot = Netmanager.Redirector.GetRedirectedDomain(port);
            if (bot == null)
            {
                return null;
            }
            Address botOwner = bot.Aliasing;
            if (botOwner == Domain.NoAlias)
            {
                return bot;
            }
            return botOwner.IsComponent 
                ? Netmanager.GetDomain(botOwner) 
                : Netmanager.GetSubDomains(botOwner).FirstOrDefault();

        }

        #region IDisposable Members

        /// <summary>
        /// Clears references only on managed disposal. The base Dispose always runs from the
        /// finally block.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    Router = null;
                    Netmanager = null;
                }
            }
            finally
            {
                // Слою базового класса позволено освободить неуправляемые ресурсы
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion

        /// <summary>
        /// Adapts a nested Domain to BuildValidatedAddress so it can be passed to Select.
        /// </summary>
        private AssemblyManagerDriveConverter BuildValidatedAddressForDomain(Domain bot)
        {
            return BuildValidatedAddress(bot.Address);
        }
    }
}
