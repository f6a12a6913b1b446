/*
 * Holds the routing engine's helper types: four immutable generic pairs with value equality, a
 * class that saves and loads the route database, extension helpers on NetManager, a two-way index
 * of which addresses are connected by routes, and a class that turns validated sources and
 * destinations into route results. The pair classes only carry two values and compare by both of
 * them. CommandManagerActivityQueue writes RouteDatabase.Instance.All to a file with
 * DataContractSerializer and reads such a file back into the router's routing server.
 * ConnectionLayoutActivityQueue validates the sources and destinations of an
 * AddressedRoutesSpecifier once, in its constructor. It then yields one (Result, Route) tuple per
 * candidate pairing each time its SelectClientAndFindStore sequence is enumerated.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Immutable pair of a destLeg and a sourceLegs value; two instances are equal only when both
    /// members are equal under EqualityComparer&lt;T&gt;.Default, so null members compare equal to
    /// null.
    /// </summary>
    internal sealed class ViewInvokerActivityQueue<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 destLegValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 sourceLegsValue;

        [global::System.Diagnostics.DebuggerHidden]
        public ViewInvokerActivityQueue(T0 destLeg, T1 sourceLegs)
        {
            this.destLegValue = destLeg;
            this.sourceLegsValue = sourceLegs;
        }

        public T0 destLeg => destLegValue;

        public T1 sourceLegs => sourceLegsValue;

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object? value)
        {
            // The as cast yields null for any other type, including a pair with different type
            // arguments, so such values are never equal.
            ViewInvokerActivityQueue<T0, T1>? other = value as ViewInvokerActivityQueue<T0, T1>;
            return other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(destLegValue, other.destLegValue) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(sourceLegsValue, other.sourceLegsValue);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the two member hashes as (seed + h0) * multiplier + h1, so swapping the
            // members changes the hash; the default comparer hashes a null member as 0, which is
            // why the null-forgiving operator is enough here.
            return (unchecked(-88786782 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(destLegValue!)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(sourceLegsValue!);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string? destLegText = destLegValue != null ? destLegValue.ToString() : null;
            string? sourceLegsText = sourceLegsValue != null ? sourceLegsValue.ToString() : null;
            // The doubled braces print literal braces, and a null member passes a null argument,
            // which string.Format renders as nothing: destLeg 3 and sourceLegs null give "{
            // destLeg = 3, sourceLegs =  }".
            return string.Format((global::System.IFormatProvider?)null, "{{ destLeg = {0}, sourceLegs = {1} }}", destLegText, sourceLegsText);
        }
    }
    /// <summary>
    /// Same immutable value-equality pair shape, holding an objectToAssign and a
    /// terminalSlotNumber.
    /// </summary>
    internal sealed class ActivityActivityQueue<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 objectToAssignValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 terminalSlotNumberValue;

        [global::System.Diagnostics.DebuggerHidden]
        public ActivityActivityQueue(T0 objectToAssign, T1 terminalSlotNumber)
        {
            this.objectToAssignValue = objectToAssign;
            this.terminalSlotNumberValue = terminalSlotNumber;
        }

        public T0 objectToAssign => objectToAssignValue;

        public T1 terminalSlotNumber => terminalSlotNumberValue;

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object? value)
        {
            ActivityActivityQueue<T0, T1>? other = value as ActivityActivityQueue<T0, T1>;
            return other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(objectToAssignValue, other.objectToAssignValue) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(terminalSlotNumberValue, other.terminalSlotNumberValue);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Same hash scheme with its own seed constant, so equal members in pairs of different
            // classes tend to hash differently.
            return (unchecked(1119516480 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(objectToAssignValue!)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(terminalSlotNumberValue!);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string? objectToAssignText = objectToAssignValue != null ? objectToAssignValue.ToString() : null;
            string? terminalSlotNumberText = terminalSlotNumberValue != null ? terminalSlotNumberValue.ToString() : null;
            return string.Format((global::System.IFormatProvider?)null, "{{ objectToAssign = {0}, terminalSlotNumber = {1} }}", objectToAssignText, terminalSlotNumberText);
        }
    }
    /// <summary>
    /// Same immutable value-equality pair shape, holding a route and its sourceAddress.
    /// </summary>
    internal sealed class SolutionHelperActivityQueue<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 routeValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 sourceAddressValue;

        [global::System.Diagnostics.DebuggerHidden]
        public SolutionHelperActivityQueue(T0 route, T1 sourceAddress)
        {
            this.routeValue = route;
            this.sourceAddressValue = sourceAddress;
        }

        public T0 route => routeValue;

        public T1 sourceAddress => sourceAddressValue;

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object? value)
        {
            SolutionHelperActivityQueue<T0, T1>? other = value as SolutionHelperActivityQueue<T0, T1>;
            return other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(routeValue, other.routeValue) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(sourceAddressValue, other.sourceAddressValue);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-1770956012 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(routeValue!)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(sourceAddressValue!);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string? routeText = routeValue != null ? routeValue.ToString() : null;
            string? sourceAddressText = sourceAddressValue != null ? sourceAddressValue.ToString() : null;
            return string.Format((global::System.IFormatProvider?)null, "{{ route = {0}, sourceAddress = {1} }}", routeText, sourceAddressText);
        }
    }
    /// <summary>
    /// Same immutable value-equality pair shape, holding a transparentIdentifier value and a
    /// destAddress.
    /// </summary>
    internal sealed class CommandStreamActivityQueue<T0, T1>
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 transparentIdentifierValue;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 destAddressValue;

        [global::System.Diagnostics.DebuggerHidden]
        public CommandStreamActivityQueue(T0 transparentIdentifier, T1 destAddress)
        {
            this.transparentIdentifierValue = transparentIdentifier;
            this.destAddressValue = destAddress;
        }

        public T0 transparentIdentifier => transparentIdentifierValue;

        public T1 destAddress => destAddressValue;

        [global::System.Diagnostics.DebuggerHidden]
        public override bool Equals(object? value)
        {
            CommandStreamActivityQueue<T0, T1>? other = value as CommandStreamActivityQueue<T0, T1>;
            return other != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(transparentIdentifierValue, other.transparentIdentifierValue) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(destAddressValue, other.destAddressValue);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-678130487 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(transparentIdentifierValue!)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(destAddressValue!);
        }

        [global::System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string? transparentIdentifierText = transparentIdentifierValue != null ? transparentIdentifierValue.ToString() : null;
            string? destAddressText = destAddressValue != null ? destAddressValue.ToString() : null;
            // The label printed for the first member comes from this format literal, so it does
            // not match the transparentIdentifier property name.
            return string.Format((global::System.IFormatProvider?)null, "{{ <>h__TransparentIdentifier0 = {0}, destAddress = {1} }}", transparentIdentifierText, destAddressText);
        }
    }
    /// <summary>
    /// API for router to manipulate the routing database. It can write the database to a file or read
    /// the routes from a file into the routing server of the router specified at construction.
    /// </summary>
    internal sealed class CommandManagerActivityQueue : IDisposable
    {
        /// <summary>
        /// Nullable so that Dispose can drop the reference; BuildAssistant dereferences it with the
        /// null-forgiving operator and so must run before Dispose.
        /// </summary>
        private Router? router;

        public CommandManagerActivityQueue(Router router)
        {
            this.router = router;
        }

        /// <summary>
        /// Serializes every route in the shared RouteDatabase, not the router's own store, so it
        /// works without the router; File.Create overwrites an existing file. It returns true or
        /// throws on any I/O or serialization failure.
        /// </summary>
        public bool FindStore(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                new DataContractSerializer(typeof(List<Route>)).WriteObject(stream, RouteDatabase.Instance.All);
            }
            return true;
        }

        /// <summary>
        /// Opens the file read-only and deserializes a List&lt;Route&gt;. A null result raises an
        /// exception naming the file, and any other list, even an empty one, goes to the routing
        /// server's ClearStore. It returns true or throws.
        /// </summary>
        public bool BuildAssistant(string fileName)
        {
            using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                List<Route>? routes = (List<Route>?)new DataContractSerializer(typeof(List<Route>)).ReadObject(stream);
                if (routes == null)
                {
                    throw new Exception(string.Format("No routes found in file {0}", fileName));
                }
                // Runs inside the using block, so the file stays open until the routing server has
                // taken the list.
                this.router!.RoutingServer.ClearStore(routes);
            }
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the managed path clears the router; there are no unmanaged resources to release.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.router = null;
            }
        }
    }
    internal static partial class MenuConverterActivityQueue
    {
        /// <summary>
        /// Computes the display text once and stores it through the ref argument; later calls
        /// return the stored text unchanged even if netManager differs. With no NetManager it falls
        /// back to plain ToString, otherwise it uses the nested decorated form.
        /// </summary>
        public static string PublishDeployment(this NetManager netManager, INetDecoratable decoratable, ref string? cachedText)
        {
            return cachedText ?? (cachedText = ((netManager == null) ? ((object)decoratable).ToString() : decoratable.ToDecoratedString(DecoratedStringFlags.Nested))!);
        }

        /// <summary>
        /// Returns the domain the NetManager's redirector maps the address to, or null when it has
        /// none.
        /// </summary>
        public static Domain? FindStore(this NetManager netManager, Address address)
        {
            return netManager.Domains.Redirector.GetRedirectedDomain(address);
        }

        /// <summary>
        /// Iterator method, so nothing here, including the assertion, runs until the sequence is
        /// first enumerated. An IO address yields the components from the BuildAssistant helper
        /// before its redirected component. A component address yields only its redirected domain,
        /// and only when that domain is a Component.
        /// </summary>
        public static IEnumerable<Component> FreeCondition(this NetManager netManager, Address address)
        {
            PriroraAssert.Assert(address.IsIO || address.IsComponent, "(address.IsIO || address.IsComponent) is false.");
            if (address.IsIO)
            {
                foreach (Component component in BuildAssistant(netManager, address))
                {
                    yield return component;
                }
            }
            if (FindStore(netManager, address) is Component redirectedComponent)
            {
                yield return redirectedComponent;
            }
        }
    }
    /// <summary>
    /// Symmetric adjacency index: each route links its source and destination addresses both ways.
    /// An address has an entry only while it has at least one connection, because RemoveConnection
    /// drops emptied sets.
    /// </summary>
    internal sealed class AspectFactoryActivityQueue
    {
        /// <summary>
        /// Maps each address to the set of addresses it shares a route with; sets are never left
        /// empty in the map.
        /// </summary>
        private readonly Dictionary<Address, HashSet<Address>> connectedAddresses = new Dictionary<Address, HashSet<Address>>();

        /// <summary>
        /// Returns a snapshot array, so later changes to the index do not affect callers. An
        /// address with no connections gives null rather than an empty array.
        /// </summary>
        public Address[]? FindStore(Address address)
        {
            HashSet<Address>? connections = DictionaryHelperFunctions.TryGetValueOrDefault((IReadOnlyDictionary<Address, HashSet<Address>>)connectedAddresses, address, null);
            if (connections == null)
            {
                return null;
            }
            return connections.ToArray();
        }

        /// <summary>
        /// True when the address has any connection; because empty sets are removed, the Count
        /// check only guards an entry that somehow holds no items.
        /// </summary>
        public bool BuildAssistant(Address address)
        {
            HashSet<Address>? connections = DictionaryHelperFunctions.TryGetValueOrDefault((IReadOnlyDictionary<Address, HashSet<Address>>)connectedAddresses, address, null);
            return connections != null && connections.Count != 0;
        }

        /// <summary>
        /// Number of distinct connected addresses, 0 when the address is unknown.
        /// </summary>
        public uint FreeCondition(Address address)
        {
            HashSet<Address>? connections = DictionaryHelperFunctions.TryGetValueOrDefault((IReadOnlyDictionary<Address, HashSet<Address>>)connectedAddresses, address, null);
            if (connections == null)
            {
                return 0u;
            }
            return (uint)connections.Count;
        }

        /// <summary>
        /// Adds both directions so lookups work from either end. HashSet ignores duplicates, so the
        /// same link added twice is stored once.
        /// </summary>
        public void ConnectEmulator(Route route)
        {
            AddConnection(route.Source.Address, route.Destination.Address);
            AddConnection(route.Destination.Address, route.Source.Address);
        }

        /// <summary>
        /// Links are not reference-counted: with routes A to B and B to A both added, removing A to
        /// B deletes the A-B link entirely, though B to A remains.
        /// </summary>
        public void JoinCommand(Route route)
        {
            RemoveConnection(route.Source.Address, route.Destination.Address);
            RemoveConnection(route.Destination.Address, route.Source.Address);
        }

        private void AddConnection(Address address, Address connectedAddress)
        {
            HashSet<Address>? connections;
            // The first connection for an address creates its set already holding that connection.
            if (!this.connectedAddresses.TryGetValue(address, out connections))
            {
                this.connectedAddresses[address] = new HashSet<Address>
                {
                    connectedAddress
                };
                return;
            }
            connections.Add(connectedAddress);
        }

        private void RemoveConnection(Address address, Address connectedAddress)
        {
            HashSet<Address>? connections;
            if (!this.connectedAddresses.TryGetValue(address, out connections))
            {
                return;
            }
            connections.Remove(connectedAddress);
            // Dropping the emptied set keeps the invariant that a present key always has
            // connections, which FindStore and BuildAssistant rely on.
            if (connections.Count == 0)
            {
                this.connectedAddresses.Remove(address);
            }
        }
    }
    /// <summary>
    /// Builds route candidates for one AddressedRoutesSpecifier against one Router, returning a
    /// Result and, where one applies, a Route for each pairing of validated source and destination.
    /// </summary>
    internal class ConnectionLayoutActivityQueue : DisposableObject
    {
        private readonly AddressedRoutesSpecifier routesSpecifier;

        private readonly PluginFactoryActivityQueue signalFinder;
        /// <summary>
        /// Set at the start of Dispose, so the candidate sequence turns empty from then on.
        /// </summary>
        private bool disposed;

        private Router router;

        private MethodActivityQueue validatedSources;

        private ResourceProviderActivityQueue validatedDestinations;

        public ConnectionLayoutActivityQueue(Router router, AddressedRoutesSpecifier routesSpecifier)
        {
            PriroraAssert.Assert(router != null, "router is null.");
            PriroraAssert.Assert(routesSpecifier != null, "routesSpecifier is null.");
            // The null-forgiving operator only silences the compiler; the assertions above are
            // what state that the router, the specifier and its Behaviour must not be null.
            PriroraAssert.Assert(routesSpecifier!.Behaviour != null, "routesSpecifier.Behaviour is null.");
            Router = router!;
            this.routesSpecifier = routesSpecifier;
            // Built from the Router property set just above, so this assignment must follow it.
            signalFinder = new PluginFactoryActivityQueue(Router);
            HostID clientId = this.routesSpecifier.ClientId;
            // Each validator is disposed as soon as its validated queue is built, so it lives only
            // for that constructor call.
            using (ConfigInvokerActivityQueue sourceValidator = new ConfigInvokerActivityQueue(router, clientId))
            {
                ValidatedSources = new MethodActivityQueue(sourceValidator, routesSpecifier.Sources);
            }
            using (BuilderTreeActivityQueue destinationValidator = new BuilderTreeActivityQueue(router, clientId))
            {
                ValidatedDestinations = new ResourceProviderActivityQueue(destinationValidator, routesSpecifier.Destinations);
            }
        }

        public Router Router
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

        public MethodActivityQueue ValidatedSources
        {
            get
            {
                return validatedSources;
            }
            private set
            {
                validatedSources = value;
            }
        }

        public ResourceProviderActivityQueue ValidatedDestinations
        {
            get
            {
                return validatedDestinations;
            }
            private set
            {
                validatedDestinations = value;
            }
        }

        /// <summary>
        /// A lazy sequence: each enumeration calls BuildRoute again for every candidate and
        /// re-reads the route database, so results can change between enumerations. Once the object
        /// is disposed, new requests get an empty sequence.
        /// </summary>
        public IEnumerable<Tuple<Result, Route?>> SelectClientAndFindStore
        {
            get
            {
                if (disposed)
                {
                    return Enumerable.Empty<Tuple<Result, Route?>>();
                }
                return ActivatorDictionaryActivityQueue.OpenQueueAndFindStore(ValidatedSources, ValidatedDestinations).Select(BuildRoute);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure decides the result: invalid candidate,
        /// restricted destination, duplicate route from the same client, then signal lookup. Only
        /// after these checks is a Route created and classed as Ok or as an intersection.
        /// </summary>
        private Tuple<Result, Route?> BuildRoute(ActivatorDictionaryActivityQueue candidate)
        {
            PriroraAssert.Assert(candidate != null);
            // The Start event is paired with the Stop event in the finally block, so every exit
            // path, including exceptions, closes the trace pair.
            Router.Trace.TraceEvent(TraceEventType.Start, 0, $"BuildRoute({candidate})");
            try
            {
                if (!candidate!.IncreaseSolutionAndFindStore)
                {
                    return Tuple.Create<Result, Route?>(Result.InvalidRoute, null);
                }
                Address sourceAddress = candidate.Source.Address;
                Address destAddress = candidate.Dest.Address;
                // Restricted destinations are refused unless the specifier's behaviour explicitly
                // allows them.
                if (!routesSpecifier.Behaviour!.AllowRoutesToRestrictedDestinations && CoreComponentsImporter.AllowedDevicesDatabase.IsAddressRestricted(destAddress))
                {
                    return Tuple.Create<Result, Route?>(Result.RestrictedDestination, null);
                }
                Route? existingRoute = RouteDatabase.Instance.GetRoute(sourceAddress, destAddress);
                if (existingRoute != null)
                {
                    HostID existingClientId = existingRoute.ClientID;
                    // A route between the same addresses owned by a different client does not stop
                    // the build; only the same client's route counts as a duplicate. It is
                    // returned so the caller can see the existing route.
                    if (existingClientId == routesSpecifier.ClientId)
                    {
                        Router.Trace.TraceEvent(TraceEventType.Warning, 0, $"BuildRoute: route from {sourceAddress} to {destAddress} (client: {existingClientId}) already exists.");
                        return Tuple.Create<Result, Route?>(Result.DuplicateRoute, existingRoute);
                    }
                }
                // Any result other than Ok from the signal search is passed through unchanged with
                // no route.
                Result signalsResult = signalFinder.FindPageAndFindStore(candidate, out Signals signals);
                if (signalsResult != Result.Ok)
                {
                    return Tuple.Create<Result, Route?>(signalsResult, null);
                }
                Route route = Route.SplitGroupAndFindStore(routesSpecifier.ClientId, sourceAddress, destAddress, signals, routesSpecifier.Layer, Router);
                Result result;
                // An intersecting candidate still returns its route. ShouldReplace picks
                // VpnRouteIntersection when the behaviour would replace the route, otherwise
                // LocalRouteIntersection.
                if (candidate.CopyConfigAndFindStore)
                {
                    result = (routesSpecifier.Behaviour!.ShouldReplace(route) ? Result.VpnRouteIntersection : Result.LocalRouteIntersection);
                    Router.Trace.TraceEvent(TraceEventType.Verbose, 0, $"BuildRoute route: {route}, replace: {routesSpecifier.Behaviour?.ReplaceMode}, result: {result}");
                    return Tuple.Create<Result, Route?>(result, route);
                }
                // Reached only when every check passed and the candidate does not intersect.
                result = Result.Ok;
                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, $"BuildRoute route: {route}, replace: {routesSpecifier.Behaviour?.ReplaceMode}, result: {result}");
                return Tuple.Create<Result, Route?>(result, route);
            }
            finally
            {
                Router.Trace.TraceEvent(TraceEventType.Stop, 0, $"BuildRoute({candidate})");
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set before anything else, so even if releasing the members throws, the object
                // already reports itself as disposed.
                disposed = true;
                if (canDisposeManagedResources)
                {
                    signalFinder.Dispose();
                    // The Router and validated queues are cleared only on the managed path;
                    // signalFinder is disposed first because it was built from the Router.
                    Router = null!;
                    ValidatedSources = null!;
                    ValidatedDestinations = null!;
                }
            }
            finally
            {
                // In finally, so the base class always completes its own disposal even when
                // cleanup above fails.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
