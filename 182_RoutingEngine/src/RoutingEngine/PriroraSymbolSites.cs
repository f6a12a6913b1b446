/*
 * Holds four routing helpers. ToolboxSymbolSite keeps a two-way map from each address to the
 * addresses it shares a route with; routes are added to it and removed from it one at a time.
 * EmulatorSetSymbolSite writes every route in RouteDatabase to a file with DataContractSerializer,
 * and reads such a file back into the router's routing server. TextFileTokenSymbolSite adds
 * NetManager extension methods that cache display text and find components for an address.
 * PaneConverterSymbolSite checks a specifier's sources and destinations when it is built, then
 * turns each candidate into a result and a route, checking for duplicates and resolving signals
 * first.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>Keeps track of which addresses are linked to each other by routes.</summary>
    internal sealed class ToolboxSymbolSite
    {
        #region Constructors

        /// <summary>Initialises a new instance of the <see cref="ToolboxSymbolSite"/> class.</summary>
        public ToolboxSymbolSite()
        {
        }
        #endregion

        #region Methods

        /// <summary>Gets the addresses linked to the given address, or null if there are none.</summary>
        public Address[] SaveStream(Address address)
        {
            // An address with no entry gives null, not an empty array. Empty sets are removed from
            // the map, so a stored set always has at least one address.
            HashSet<Address> linked = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(links, address, null);
            if (linked == null)
            {
                return null;
            }

            // ToArray returns a new array, so changing the result does not change the stored set.
            return linked.ToArray();
        }

        /// <summary>Determines whether the given address is linked to any other address.</summary>
        public bool ChangeMemory(Address address)
        {
            HashSet<Address> linked = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(links, address, null);
            // The map keeps no empty sets, so the Count check only adds a guard against an empty
            // set.
            return linked != null && linked.Count != 0;
        }

        /// <summary>Gets the number of addresses linked to the given address.</summary>
        public uint RebuildPath(Address address)
        {
            HashSet<Address> linked = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(links, address, null);
            if (linked == null)
            {
                return 0;
            }

            // A HashSet count is never negative, so the cast to uint keeps its value.
            return (uint)linked.Count;
        }

        /// <summary>Links the source and destination of the given route in both directions.</summary>
        public void DisconnectBitmap(Route route)
        {
            // Both directions are added so a lookup from either end finds the other. For example,
            // route A→B gives links[A]={B} and links[B]={A}.
            AddLink(route.Source.Address, route.Destination.Address);
            AddLink(route.Destination.Address, route.Source.Address);
        }

        /// <summary>Unlinks the source and destination of the given route in both directions.</summary>
        public void DisposeFunction(Route route)
        {
            // The sets hold no counts. If routes A→B and B→A both exist, removing either one
            // removes the A–B link completely.
            RemoveLink(route.Source.Address, route.Destination.Address);
            RemoveLink(route.Destination.Address, route.Source.Address);
        }

        private void AddLink(Address from, Address to)
        {
            HashSet<Address> linked;
            if (!links.TryGetValue(from, out linked))
            {
                // The set is created with its first member, so a stored set is never empty.
                links[from] = new HashSet<Address> { to };
            }
            else
            {
                // HashSet.Add ignores an address that is already there, so the same route added
                // twice gives one link.
                linked.Add(to);
            }
        }

        private void RemoveLink(Address from, Address to)
        {
            HashSet<Address> linked;
            if (!links.TryGetValue(from, out linked))
            {
                // Removing a link that was never added does nothing.
                return;
            }

            linked.Remove(to);
            // Dropping the key when its last link goes keeps the rule that every stored set is
            // non-empty. Lookups then return null or zero rather than an empty set.
            if (linked.Count == 0)
            {
                links.Remove(from);
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Every read and write goes through this one map. There is no locking, so callers must
        /// arrange any shared access themselves.
        /// </summary>
        private readonly Dictionary<Address, HashSet<Address>> links = new Dictionary<Address, HashSet<Address>>();
        #endregion
    }

    /// <summary>Saves and loads the route list to and from files.</summary>
    internal sealed class EmulatorSetSymbolSite : IDisposable
    {
        #region Fields

        private Router router;
        #endregion

        #region Constructors

        /// <summary>Initialises a new instance of the <see cref="EmulatorSetSymbolSite"/> class.</summary>
        public EmulatorSetSymbolSite(Router router)
        {
            this.router = router;
        }
        #endregion

        #region Methods

        /// <summary>Saves all routes to the given file.</summary>
        public bool SaveStream(string path)
        {
            // File.Create overwrites an existing file. Exceptions from the file or serializer pass
            // to the caller, so true is the only value this method returns.
            using (FileStream stream = File.Create(path))
            {
                // The serializer type is List<Route>, so RouteDatabase.Instance.All must serialize
                // as that contract for ChangeMemory to read the file back.
                new DataContractSerializer(typeof(List<Route>)).WriteObject(stream, RouteDatabase.Instance.All);
            }

            return true;
        }

        /// <summary>Loads routes from the given file and hands them to the routing server.</summary>
        public bool ChangeMemory(string path)
        {
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                // If the file holds a different type, the cast throws. A file that deserializes to
                // null is reported by the exception below.
                List<Route> routes = (List<Route>)new DataContractSerializer(typeof(List<Route>)).ReadObject(stream);
                if (routes == null)
                {
                    throw new Exception($"No routes found in file {path}");
                }

                // The routes go to the routing server while the file is still open. After Dispose
                // the router is null, so this call would fail.
                router.RoutingServer.ProcessDrive(routes);
            }

            return true;
        }

        /// <summary>Releases the router.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing only drops the router reference; this class holds no file handles
                // between calls.
                router = null;
            }
        }
        #endregion
    }

    internal static partial class TextFileTokenSymbolSite
    {
        #region Methods

        /// <summary>A NetManager extension method that gets the cached display text of an item, creating it if needed.</summary>
        /// <param name="netManager">The NetManager to act on.</param>
        public static string TogglePlugin(this NetManager netManager, INetDecoratable decoratable, ref string cache)
        {
            // The first call fills the caller's cache through ref; later calls return it without
            // recomputing, so the text never refreshes. Without a NetManager, plain ToString is
            // used; otherwise a decorated string without links.
            return cache ?? (cache = netManager == null ? decoratable.ToString() : decoratable.ToDecoratedString(DecoratedStringFlags.NoLinks));
        }

        /// <summary>A NetManager extension method that gets a redirected domain.</summary>
        /// <param name="netManager">The NetManager.</param>
        public static Domain SaveStream(this NetManager netManager, Address address)
        {
            return netManager.Domains.Redirector.GetRedirectedDomain(address);
        }

        /// <summary>A NetManager extension method that gets the components for the given address.</summary>
        /// <param name="netManager">The NetManager.</param>
        public static IEnumerable<Component> RebuildPath(this NetManager netManager, Address address)
        {
            // This is an iterator, so nothing runs until enumeration. For IO addresses, the
            // components from ChangeMemory come first.
            if (address.IsIO)
            {
                foreach (Component component in ChangeMemory(netManager, address))
                {
                    yield return component;
                }
            }

            // The `as` cast gives null when the redirected domain is not a Component, and that
            // case yields nothing. An IO address can therefore yield both its IO components and
            // its redirected component.
            Component redirected = netManager.SaveStream(address) as Component;
            if (redirected != null)
            {
                yield return redirected;
            }
        }
        #endregion
    }

    /// <summary>
    /// Builds routes for one client from an AddressedRoutesSpecifier. It owns the signal resolver
    /// and releases it when disposed.
    /// </summary>
    internal class PaneConverterSymbolSite : DisposableObject
    {
        #region Fields

        private readonly AddressedRoutesSpecifier specifier;

        private readonly ContextAttributeSymbolSite signalResolver;

        private bool disposed;

        private Router router;

        private PluginEditorSymbolSite validatedSources;

        private GroupServiceSymbolSite validatedDestinations;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PaneConverterSymbolSite"/> class.
        /// </summary>
        public PaneConverterSymbolSite(Router router, AddressedRoutesSpecifier specifier)
        {
            PriroraAssert.Assert(router != null);
            PriroraAssert.Assert(specifier != null);
            Router = router;
            this.specifier = specifier;
            signalResolver = new ContextAttributeSymbolSite(Router);
            HostID clientId = this.specifier.ClientId;
            // Each validator lives only inside its using block. The validated sources and
            // destinations are built while it is still alive.
            using (OutlineEditorSymbolSite sourceValidator = new OutlineEditorSymbolSite(router, clientId))
            {
                ValidatedSources = new PluginEditorSymbolSite(sourceValidator, specifier.Sources);
            }

            using (ProjectTreeSymbolSite destinationValidator = new ProjectTreeSymbolSite(router, clientId))
            {
                ValidatedDestinations = new GroupServiceSymbolSite(destinationValidator, specifier.Destinations);
            }
        }
        #endregion

        #region Properties

        /// <summary>Gets the router.</summary>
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

        /// <summary>Gets the validated sources.</summary>
        public PluginEditorSymbolSite ValidatedSources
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

        /// <summary>Gets the validated destinations.</summary>
        public GroupServiceSymbolSite ValidatedDestinations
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

        /// <summary>Gets the tuples.</summary>
        public IEnumerable<Tuple<Result, Route>> BuildCommandAndSaveStream
        {
            get
            {
                // After disposal an empty sequence is returned, because the router and validated
                // sets have been set to null.
                if (disposed)
                {
                    return Enumerable.Empty<Tuple<Result, Route>>();
                }

                // Select is lazy. BuildRoute runs again for each candidate every time the sequence
                // is enumerated, checking duplicates and writing trace events again.
                return RegistryConverterSymbolSite.LoadBuilderAndSaveStream(ValidatedSources, ValidatedDestinations).Select(BuildRoute);
            }
        }
        #endregion

        #region Methods

        private Tuple<Result, Route> BuildRoute(RegistryConverterSymbolSite candidate)
        {
            PriroraAssert.Assert(candidate != null);
            // Start and Stop events are paired. The finally block writes Stop on every exit,
            // including early returns and exceptions.
            Router.Trace.TraceEvent(TraceEventType.Start, 0, string.Format("BuildRoute({0})", candidate));
            try
            {
                // A candidate that fails this check gives InvalidRoute with a null route, before
                // any database lookup.
                if (!candidate.ReplaceEditorAndSaveStream)
                {
                    return Tuple.Create(Result.InvalidRoute, default(Route));
                }

                Address source = candidate.Source.Address;
                Address destination = candidate.Dest.Address;
                Route existing = RouteDatabase.Instance.GetRoute(source, destination);
                if (existing != null)
                {
                    HostID existingClient = existing.ClientID;
                    // Only a route already owned by the same client counts as a duplicate, and it
                    // is returned. A route between the same addresses owned by another client does
                    // not stop a new one being built.
                    if (existingClient == specifier.ClientId)
                    {
                        Router.Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("BuildRoute: route from {0} to {1} (client: {2}) already exists.", source, destination, existingClient));
                        return Tuple.Create(Result.DuplicateRoute, existing);
                    }
                }

                Signals signals;
                // A failed signal resolution passes its own Result back unchanged, with no route.
                Result resolveResult = signalResolver.UpdateDockingPaneAndSaveStream(candidate, out signals);
                if (resolveResult != Result.Ok)
                {
                    return Tuple.Create(resolveResult, default(Route));
                }

                Route route = Route.AttachActivatorAndSaveStream(specifier.ClientId, source, destination, signals, specifier.Layer, Router);
                // The result stays Ok unless the candidate's OrderResourceAndSaveStream flag is
                // set. Then a Behaviour that says replace gives ReplacedRoute, and anything else,
                // including a null Behaviour, gives AddedRoute.
                Result result = Result.Ok;
                if (candidate.OrderResourceAndSaveStream)
                {
                    // A null Behaviour is treated as not replacing, matching the ?. in the trace
                    // below.
                    result = specifier.Behaviour?.ShouldReplace(route) == true ? Result.ReplacedRoute : Result.AddedRoute;
                }

                Router.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("BuildRoute route: {0}, replace: {1}, result: {2}", route, specifier.Behaviour?.ReplaceMode, result));
                return Tuple.Create(result, route);
            }
            finally
            {
                Router.Trace.TraceEvent(TraceEventType.Stop, 0, string.Format("BuildRoute({0})", candidate));
            }
        }

        /// <summary>Releases the resources used by this route builder.</summary>
        /// <param name="canDisposeManagedResources">True to release both managed and unmanaged
        ///  resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The flag is set first, so BuildCommandAndSaveStream returns empty even if the
                // cleanup below throws. The finally block always calls base.Dispose.
                disposed = true;
                if (canDisposeManagedResources)
                {
                    // The signal resolver is created by this object, so it is disposed here. This
                    // happens only on the managed path.
                    signalResolver.Dispose();
                    Router = null;
                    ValidatedSources = null;
                    ValidatedDestinations = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
        #endregion
    }
}
