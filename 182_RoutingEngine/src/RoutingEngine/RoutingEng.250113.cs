using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using static System.Reflection.BindingFlags;
using static PRIRORA.RoutingEngine.RouteDatabase;
using static PRIRORA.RoutingEngine.Router;
using static PRIRORA.RoutingEngine.RouteHelpers;
using static PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Holds the route specifier and the router of a database event
    /// </summary>
    internal class DatabaseEventArgsSymbolSite: DisposableObject
    {
        /// <summary>
        /// Only the router is taken from the context. The specifier is held as given.
        /// </summary>
        public DatabaseEventArgsSymbolSite(SnapshottingContext context, AddressedRoutesSpecifier specifier)
        {
            AddressedRoutesSpecifier = specifier;
            Router = context.Router;
        }
        public AddressedRoutesSpecifier AddressedRoutesSpecifier { get; private set; }
        public Router Router { get; private set; }
        
        public override string ToString() => AddressedRoutesSpecifier.ToDecoratedString(DecoratedStringFlags.Name);

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // References are dropped only on an explicit dispose. The base dispose always runs
                // because it is called from finally.
                if (canDisposeManagedResources)
                {
                    AddressedRoutesSpecifier = null;
                    Router = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }

    /// <summary>
    /// Class used to lookup a string representing the affected routes
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    internal class NetworkTableSymbolSite
    {
        /// <summary>
        /// Dictionary stores the routes affected by each offline host, keyed by the host's name
        /// </summary>
        private readonly Dictionary<string, HashSet<StoreManagerSymbolSite>> offlineRoutesByHost;
        
        /// <summary>
        /// Client names of the affected routes, looked up by route
        /// </summary>
        private readonly Dictionary<StoreManagerSymbolSite, string> routeClients;

        public NetworkTableSymbolSite()
        {
            offlineRoutesByHost = new Dictionary<string, HashSet<StoreManagerSymbolSite>>();
            routeClients = new Dictionary<StoreManagerSymbolSite, string>();
        }
        
        /// <summary>
        /// Records an uninitialised external route against its offline hosts, or warns about an active route that is not locally owned
        /// </summary>
        /// <param name="route">the affected route</param>
        /// <param name="eventArgs">the event args containing the I/Os</param>
        internal void ChangeMemory(Route route, DatabaseEventArgsSymbolSite eventArgs)
        {
            // FirstOrDefault gives default(Address) for an empty list, and the check below treats
            // that as having no addressing. Only the first source and destination are considered.
            Address source = eventArgs.AddressedRoutesSpecifier.Sources.FirstOrDefault();
            Address destination = eventArgs.AddressedRoutesSpecifier.Destinations.FirstOrDefault();

            // Do nothing if the route has no valid addressing
            if (source == default(Address) || destination == default(Address))
            {
                return;
            }

            // Only external routes that are in the database are of interest
            if (RouteDatabase.Instance.GetRoute(source, destination) == null || !route.IsExternalRoute())
            {
                // ... otherwise do nothing
                return;
            }

            // Statuses other than Uninitialised and Active fall through with no effect.
            switch (route.ActivityStatus)
            {
                case Route.Activity.Uninitialised:
                {
                    // If the route still has uninitialised status then record it against each offline host
                    // Two dictionary entries per route if the source and destination are on different offline nodes
                    string clientName;
                    // A route gets one entry per offline host. If both source and destination sit
                    // on the same offline host, the set receives a second add for the same host.
                    // Null names are dropped here.
                    foreach (string hostName in GetOfflineHostNames(source, destination).WhereNotNull())
                    {
                        if (!offlineRoutesByHost.ContainsKey(hostName))
                        {
                            offlineRoutesByHost[hostName] = new HashSet<StoreManagerSymbolSite>();
                        }
                        offlineRoutesByHost[hostName].Add(new StoreManagerSymbolSite(source, destination));
                    }
                    // A client name is recorded only when HideConnection returns true. Routes
                    // without one are later reported with the generic message.
                    if (Singleton<AddinInvokerSymbolSite>.Instance.HideConnection(eventArgs.AddressedRoutesSpecifier, out clientName))
                    {
                        routeClients[new StoreManagerSymbolSite(source, destination)] = clientName;
                    }
                    break;
                }
                case Route.Activity.Active:
                {
                    // Warn if an active route is not owned by this console
                    if (!route.IsLocallyOwned())
                    {
                        StatusBar.SendMessage(new WarningMsgEventArgs($"Route {route.ToDecoratedString(DecoratedStringFlags.Name)} is not owned by this console", StatusMessageDuration.MessageDisplayDuration));
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reports all recorded offline routes to the user and clears the records
        /// </summary>
        public void RebuildPath()
        {
            // For each offline host . . .
            foreach (string hostName in offlineRoutesByHost.Keys)
            {
                // . . . report each route affected by the host
                foreach (StoreManagerSymbolSite route in offlineRoutesByHost[hostName])
                {
                    string clientName;
                    if (routeClients.TryGetValue(route, out clientName))
                    {
                        ReportRouteOffline(route, clientName);
                        // Removing the client entry here means the later loop reports only routes
                        // that have a known client but no recorded offline host, so no route is
                        // reported twice through this path.
                        routeClients.Remove(route);
                    }
                    else
                    {
                        // create a brief user warning
                        StatusBar.SendMessage(new WarningMsgEventArgs($"Route offline: {route}", StatusMessageDuration.MessageDisplayDuration));
                    }
                }
                // One summary line per host, sent after that host's individual route messages.
                StatusBar.SendMessage(new WarningMsgEventArgs($"Some routes were not initialised because {hostName} is offline", StatusMessageDuration.MessageDisplayDuration));
            }

            // Report the remaining routes with a known client
            foreach (KeyValuePair<StoreManagerSymbolSite, string> entry in routeClients)
            {
                ReportRouteOffline(entry.Key, entry.Value);
            }

            // start again
            offlineRoutesByHost.Clear();
            routeClients.Clear();
        }

        private static void ReportRouteOffline(StoreManagerSymbolSite route, string clientName)
        {
            // create a brief user warning
            StatusBar.SendMessage(new WarningMsgEventArgs($"Route offline ({clientName}): {route}", StatusMessageDuration.MessageDisplayDuration));
        }

        /// <summary>
        /// Gets the names of the remote hosts of the given addresses that are not available
        /// </summary>
        /// <param name="addresses">The addresses to process</param>
        private static IEnumerable<string> GetOfflineHostNames(params Address[] addresses)
        {
            foreach (Address address in addresses)
            {
                HostID hostId = address.HostID;
                // The local host is never reported, and neither is a host whose domain is
                // available. So only remote hosts that are missing or not available yield a name.
                if (hostId.Equals(GetLocalHostId()) || IsHostAvailable(address.HostID, out string hostName))
                {
                    continue;
                }

                yield return hostName;
            }
        }

        /// <summary>
        /// Function to return a name which can be used to look up a dictionary table of which I/Os are affected by a particular host
        /// </summary>
        /// <param name="hostId">hostid for which to return the friendly name</param>
        /// <param name="hostName">the name of the host</param>
        /// <returns>true if the host's domain exists and is available</returns>
        private static bool IsHostAvailable(HostID hostId, out string hostName)
        {
            Address address = new Address(hostId);
            DomainName domainName = NetManager.Instance.Domains.Lookup(address);
            // The name is set before the availability check, so the caller gets a name even when
            // the host is unavailable. That is the only case in which GetOfflineHostNames uses it.
            hostName = domainName.ToString();
            Domain domain = NetManager.Instance.Domains.GetDomain(address);
            // A host with no domain at all counts as unavailable, the same as one whose status is
            // not Available.
            return domain != null && domain.NetStatus == NetworkStatus.Available;
        }
    }
    
    /// <summary>
    /// Two-way dictionary between keys and domains, with a reverse lookup by the domain's address
    /// </summary>
    /// <typeparam name="T0">type of the keys, normally one of <c>RouteKey</c>, <c><see cref="Route"/></c>,
    /// or some kind of quickly-computed <c>object</c></typeparam>
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    internal sealed class EmulatorStreamSymbolSite<T0> where T0 : class
    { 
        /// <summary>
        /// Lock guarding both dictionaries
        /// </summary>
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// Forward dictionary: look up a key and thereby obtain a matching Domain object.
        /// </summary>
        private readonly Dictionary<T0, Domain> domainsByKey = new Dictionary<T0, Domain>();
        /// <summary>
        /// Reverse lookup dictionary: look up an Address and obtain the corresponding key
        /// </summary>
        private readonly Dictionary<Address, T0> keysByAddress = new Dictionary<Address, T0>();

        /// <summary>
        /// Provides a copy of all keys currently in the dictionary
        /// </summary>
        public T0[] RebuildPath
        {
            get
            {
                using (syncLock.Read())
                {
                    // ToArray copies the keys while the read lock is held, so callers can
                    // enumerate the result after the lock is released.
                    return domainsByKey.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a key-value pair to both dictionaries
        /// </summary>
        /// <param name="key">key, mapping to the forward lookup</param>
        /// <param name="domain">value, mapping to the reverse lookup</param>
        /// <returns>status flag</returns>
        public bool DisconnectBitmap(T0 key, Domain domain)
        {
            // The write lock is released in finally, so the ArgumentExceptions below do not leave
            // it held.
            syncLock.EnterWriteLock();
            try
            {
                if (domainsByKey.ContainsKey(key))
                {
                    throw new ArgumentException($"Key {key} is already present in collection", "key");
                }
                if (keysByAddress.ContainsKey(domain.Address))
                {
                    throw new ArgumentException($"Key {domain.Address} is already present in collection", "domain");
                }
                domainsByKey.Add(key, domain);
                keysByAddress.Add(domain.Address, key);
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }
    
        /// <summary>
        /// Removes a key-value pair from both dictionaries
        /// </summary>
        /// <param name="key">key, to look up the forward mapping</param>
        /// <returns>status flag</returns>
        public bool DisposeFunction(T0 key)
        {
            syncLock.EnterWriteLock();
            try
            {
                // An absent key returns false and leaves both dictionaries untouched.
                if (!domainsByKey.TryGetValue(key, out Domain domain))
                {
                    return false;
                }
                domainsByKey.Remove(key);
                // The reverse entry is found through the stored domain's address, so both maps are
                // kept in step for this key.
                keysByAddress.Remove(domain.Address);
                return true;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes a group of key-value pairs from both dictionaries
        /// </summary>
        /// <param name="entries">list to remove</param>
        public void DisposeFunction(Dictionary<T0, Address> entries)
        {
            using (syncLock.Write())
            {
                // Remove all the elements by iterating
                foreach (KeyValuePair<T0, Address> entry in entries)
                {
                    domainsByKey.Remove(entry.Key);
                    keysByAddress.Remove(entry.Value);
                }
            }
        }

        /// <summary>
        /// Tests whether a key is present in the forward mapping dictionary
        /// </summary>
        /// <param name="key">key, to look up</param>
        /// <returns>presence flag</returns>
        public bool ConnectNode(T0 key)
        {
            syncLock.EnterReadLock();
            try
            {
                return domainsByKey.ContainsKey(key);
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }
        
        /// <summary>
        /// Tests whether a key has a matching domain
        /// </summary>
        /// <param name="key">key, to look up</param>
        /// <returns>corresponding domain, or null if key not found</returns>
        public Domain ChangeCommand(T0 key)
        {
            syncLock.EnterReadLock();
            try
            {
                // Returns null rather than throwing when the key is absent.
                return domainsByKey.TryGetValue(key, out Domain domain) ? domain : null;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Performs a safe reverse lookup of the address corresponding to a key
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>matching address, or the "fully masked" I/O (PRIRORA.SolraLor.Address.FullyMasked), if the key is not present</returns>
        public Address UncheckAssembly(T0 key)
        {
            syncLock.EnterReadLock();
            try
            {
                // Callers can tell that a key is absent by comparing the result with
                // Address.FullyMasked rather than testing for null.
                return domainsByKey.TryGetValue(key, out Domain domain) ? domain.Address : Address.FullyMasked;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }
        
        /// <summary>
        /// Gets the key for an I/O, or for the range containing it, together with the zero-based index of the I/O in the range
        /// </summary>
        /// <param name="address">the I/O that will be used for lookup</param>
        /// <param name="index">the index in the range of the I/O</param>
        /// <returns>matching key, or default(T) if the I/O is not present in the dictionary or indexing range</returns>
        public T0 IncreaseSolution(Address address, out int index)
        {
            // The out value must be assigned on every path, including an exact match.
            index = 0;
            using (syncLock.Read())
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.InputOutput:
                    {
                        return keysByAddress.TryGetValue(address, out T0 key) ? key : default;
                    }
                    case DomainField.Range:
                    {
                        // An exact match on the range-qualified address wins, and the index stays
                        // 0.
                        if (keysByAddress.TryGetValue(address, out T0 key))
                        {
                            return key;
                        }
                        // Component is one-based while the returned index is zero-based. For
                        // example, component 3 of a range gives index 2. The lookup is then
                        // retried on the enclosing address from CreateNester.
                        index = (int) address.Component - 1;
                        Address node = address.CreateNester();
                        return keysByAddress.TryGetValue(node, out key) ? key : default;
                    }
                    // Addresses qualified to anything other than an I/O or a range never match.
                    // The index is 0 and the key is default.
                    default:
                    {
                        index = default;
                        return default;
                    }
                }
            }
        }
        public T0 IncreaseSolution(Address address, bool includeRange)
        {
            using (syncLock.Read())
            {
                switch (address.QualifiedTo)
                {
                    case DomainField.InputOutput:
                        return keysByAddress.TryGetValueOrDefault(address, default);
                    case DomainField.Range:
                        if (keysByAddress.TryGetValue(address, out T0 key))
                        {
                            return key;
                        }

                        // Without includeRange only an exact match is returned, and the enclosing
                        // range address is not tried.
                        if (includeRange)
                        {
                            Address node = address.CreateNester();
                            return keysByAddress.TryGetValue(node, out key) ? key : default;
                        }
                        return default;
                    default:
                        return default;
                }
            }
        }
    }
    
    /// <summary>
    /// Extension class which registers with the command interpreter to make the routes between contiguous sources and destinations
    /// </summary>
    internal sealed class ConnectionEventArgsSymbolSite
    {
        #region constant strings
        private const string sourceName = "source";
        private const string destinationName = "destination";
        private const string minArgName = "min index";
        private const string maxArgName = "max index";
        private const string clientName = "client";
        private const string replaceName = "replace";
        #endregion
        private readonly Router router;
        public ConnectionEventArgsSymbolSite(Router router)
        {
            this.router = router;
        }

        /// <summary>
        /// Returns a command which can be registered with the terminal
        /// </summary>
        public Cmd ChangeCommand => new Cmd("MAKERange", "Make routes between contiguous sources and destinations.", MakeRanges,
            new MandatoryArgument(sourceName, "Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
            new MandatoryArgument(destinationName, "Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
            new MandatoryArgument(minArgName, "Minimum value for X."),
            new MandatoryArgument(maxArgName, "Maximum value for X."),
            new SwitchValueArgument('c', clientName, "Domain name or host ID of the client of the route (local host if not specified)"),
            new SwitchArgument('r', replaceName, "Whether to replace existing routes automatically if necessary."));

        /// <summary>
        /// Main logic function (Terminal API)
        /// </summary>
        /// <param name="args">User specified parameters</param>
        private void MakeRanges(UserArgumentValues args)
        {
            try
            {
                // Get the source domain
                if (!args.GetValueForArgument(sourceName, out string sourcePattern))
                {
                    PriroraAssert.Assert(false, "Source I/O argument not supplied");
                }

                // I/Os must contain .X and will form the range later
                if (!sourcePattern.Contains(".X"))
                {
                    Console.WriteLine("Source range element not found");
                }

                // Get the destination domain
                if (!args.GetValueForArgument(destinationName, out string destinationPattern))
                {
                    PriroraAssert.Assert(false, "Destination I/O argument not supplied");
                }

                if (!destinationPattern.Contains(".X"))
                {
                    Console.WriteLine("Destination range element not found");
                }

                // Work out the range value to start at
                if (!args.GetInt32ValueForArgument(minArgName, out int minIndex))
                {
                    PriroraAssert.Assert(false, "Min index argument not supplied");
                }

                // and the range element to end at
                if (!args.GetInt32ValueForArgument(maxArgName, out int maxIndex))
                {
                    PriroraAssert.Assert(false, "Max index argument not supplied");
                }

                // Get the client name; default to the local console name if not supplied
                if (!args.GetValueForArgument(clientName, out string client))
                {
                    // When the switch is absent, the client defaults to the local console name.
                    client = NetManager.Instance.LocalName;
                }

                // Whether we want to attempt to replace existing I/O
                bool replace = args.ArgumentIsPresent(replaceName);

                // Now make the routes in the background
                Task.Run(()=>MakeCommand());
                return;

                void MakeCommand()
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
                        // Both bounds are inclusive. For example, min 1 and max 4 make four
                        // routes, for .1 through .4. If min is greater than max, no routes are
                        // made.
                        for (int index = minIndex; index <= maxIndex; index++)
                        {
                            AddressedRoutesSpecifier routes;
                            // Every occurrence of ".X" is replaced, not just the first.
                            string sourceText = sourcePattern.Replace(".X", $".{index}");
                            string destinationText = destinationPattern.Replace(".X", $".{index}");
                            // Text that parses as a numeric address is routed directly. In that
                            // case the client and replace options are not applied, because they
                            // are set only on the named specifier below.
                            if (Address.TryParse(sourceText, out Address source))
                            {
                                if (!Address.TryParse(destinationText, out Address destination))
                                {
                                    Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceText, destinationText, client);
                                    // Returning here stops the whole loop, so later indices in the
                                    // range are not attempted.
                                    return;
                                }
                                routes = new AddressedRoutesSpecifier(source, destination);
                            }
                            else
                            {
                                // Build a route specifier
                                NamedRoutesSpecifier named = new NamedRoutesSpecifier(new DomainName(sourceText), new DomainName(destinationText))
                                {
                                    ClientName = new DomainName(client),
                                    Layer = Layers.DataLayer,
                                    ReplaceMode = replace ? ReplaceMode.DeleteDisputedRoutes : ReplaceMode.NeverDelete
                                };
                                Result result = ReferenceDictionarySymbolSite.ConnectNode(router, named, out routes);
                                // exit without making the route if we can't do that (e.g. I/O does not exist)
                                if (result != Result.Ok)
                                {
                                    Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", sourceText, destinationText, client, result);
                                    // This return also abandons all remaining indices.
                                    return;
                                }
                            }

                            Result[] results = router.RoutingServer.MakeRoutes(routes);
                            StringBuilder summary = new StringBuilder();
                            // The results are appended separated by commas, one for each route made
                            // from the specifier.
                            foreach (Result item in results)
                            {
                                summary.Append(summary.Length > 0 ? ", " : "").Append(item);
                            }
                            Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sourceText, destinationText, summary);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(" Make Routes from Terminal: {0}", e);
                    }
                    finally
                    {
                        // The debug name is cleared even if the loop throws, so the pooled thread
                        // does not keep it.
                        ThreadManager.ClearDebugName();
                    }
                }
            }
            catch (Exception e)
            {
                // Only exceptions thrown while parsing arguments reach this handler. Failures in
                // the background work are reported inside MakeCommand.
                Console.WriteLine(" Encountered an error making route: {0}", e.Message);
            }
        }
    }
}
