using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>Provides information about a properties event.</summary>
    public class DirectoryManagerRegistryTree<T> : EventArgs
        where T : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="DirectoryManagerRegistryTree{T}" /> class.</summary>
        /// <param name="sourceLeg">Source leg.</param>
        /// <param name="destLeg">Destination leg.</param>
        /// <param name="activity">The activity.</param>
        public DirectoryManagerRegistryTree(int sourceLeg, int destLeg, T activity)
        {
            Activity = activity;
            DestLeg = destLeg;
            SourceLeg = sourceLeg;
        }
        /// <summary>Gets the source leg.</summary>
        public int SourceLeg {get; private set;}
        /// <summary>Gets the destination leg.</summary>
        public int DestLeg {get; private set;}
        /// <summary>Gets the activity.</summary>
        public T Activity {get; private set;}
    }

    public sealed class OptionsOptionsRegistryTree<T> : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int, T>>
        where T : RegistrySetStubLoader
    {
        /// <summary>Gets or sets the options registered for the specified key.</summary>
        /// <param name="routeProperty">Key.</param>
        [System.Runtime.CompilerServices.IndexerName("UnregisterEditor")]
        public T this[int routeProperty]
        {
            // Reading a key that is absent throws KeyNotFoundException, as in Dictionary. Use
            // DisconnectDialog first when absence is possible.
            get { return _properties[routeProperty]; }
            set { _properties[routeProperty] = value; }
        }

        /// <summary>Gets the count.</summary>
        public int InsertPane { get {return _properties.Count;} }

        /// <summary>Gets the values.</summary>
        public IEnumerable<T> LoadControl {get { return _properties.Values;}  }

        /// <summary>Adds options for the specified key.</summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Options.</param>
        public void QuoteOptions(int key, T value)
        {
            // Throws when the key already exists, unlike the indexer setter, which replaces the
            // existing value.
            _properties.Add(key,value);
        }

        /// <summary>Removes the options with the specified key.</summary>
        /// <param name="key">Key.</param>
        public bool NavigateSolution(int key)
        {
            return _properties.Remove(key);
        }

        private static int LoadWindow(KeyValuePair<int, T> optionKeyValuePair)
        {
            return optionKeyValuePair.Key;
        }

        private static T QuoteSymbol(KeyValuePair<int, T> optionKeyValuePair)
        {
            // Each value is cloned so that callers of SplitStore get options they can change
            // without affecting the stored ones.
            return (T)optionKeyValuePair.Value.DeepClone();
        }

        /// <summary>Gets a copy of the backing <see cref="System.Collections.Generic.Dictionary{TKey, TValue}" /> instance with cloned values.</summary>
        public Dictionary<int, T> SplitStore { get { return _properties.ToDictionary(LoadWindow, QuoteSymbol); } }

        /// <summary>Determines whether this instance contains the specified key.</summary>
        /// <param name="key">Key.</param>
        public bool DisconnectDialog(int key)
        {
            return _properties.ContainsKey(key);
        }

        /// <summary>Clears this instance.</summary>
        public void SortForm()
        {
            _properties.Clear();
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        public IEnumerator<KeyValuePair<int, T>> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly Dictionary<int, T> _properties = new Dictionary<int, T>();
    }

    /// <summary>List of device operation property lists, indexed by device.</summary>
    public sealed class PluginFactoryRegistryTree<TDevice, TOptions>
        where TOptions : RegistrySetStubLoader
    {
        /// <summary>Determines whether the indicated device is in this collection.</summary>
        /// <param name="routeDevice">Device.</param>
        public bool TestStream(TDevice routeDevice)
        {
            return _deviceProperties.ContainsKey(routeDevice);
        }

        public Dictionary<int, TOptions> DetachBookmark(TDevice routeDevice)
        {
            // Returns null for an unknown device, but an empty dictionary for a device whose
            // options were all removed one by one.
            return _deviceProperties.ContainsKey(routeDevice) ? _deviceProperties[routeDevice].SplitStore : null;
        }

        /// <summary>Gets the options by device and key.</summary>
        /// <param name="routeDevice">Device.</param>
        /// <param name="key">Key.</param>
        public TOptions DetachBookmark(TDevice routeDevice, int key)
        {
            // Returns null for reference-type options whenever the device or the key is unknown.
            // Unlike the whole-device overload, this value is the stored instance, not a clone.
            if (!_deviceProperties.ContainsKey(routeDevice)) return default(TOptions);

            OptionsOptionsRegistryTree<TOptions> optionsOptionsLamination = _deviceProperties[routeDevice];

            return (optionsOptionsLamination.DisconnectDialog(key))
                       ? optionsOptionsLamination[key]
                       : default(TOptions);
        }

        /// <summary>Registers operation properties for a device.</summary>
        /// <param name="routeDevice">Device.</param>
        /// <param name="key">Key.</param>
        /// <param name="value">Operation properties.</param>
        public void JoinAspect(TDevice routeDevice, int key, TOptions value)
        {
            OptionsOptionsRegistryTree<TOptions> options;

            // The per-device set is created on the first registration, so JoinAspect also covers
            // devices not yet seen.
            if (!_deviceProperties.ContainsKey(routeDevice))
            {
                options = new OptionsOptionsRegistryTree<TOptions>();
                _deviceProperties.Add(routeDevice,options);
            }
            else 
            {
                options = _deviceProperties[routeDevice];
            }
            
            // Uses the indexer, so registering the same key again replaces the earlier options
            // instead of throwing.
            options[key] = value ; 
        }

        /// <summary>Removes all operation properties registered for the specified device.</summary>
        /// <param name="routeDevice">Device.</param>
        public void UnregisterEditor(TDevice routeDevice)
        {
            _deviceProperties.Remove(routeDevice);
        }

        /// <summary>Removes operation properties for the specified key of a device.</summary>
        /// <param name="routeDevice">Device.</param>
        /// <param name="key">Key.</param>
        public void UnregisterEditor(TDevice routeDevice, int key)
        {
            // Removing from an unknown device does nothing. A device left with no keys keeps its
            // empty set until it is removed as a whole.
            if (!_deviceProperties.ContainsKey(routeDevice)) return;

            _deviceProperties[routeDevice].NavigateSolution(key);
        }

        private readonly Dictionary<TDevice, OptionsOptionsRegistryTree<TOptions>> 
            _deviceProperties = new Dictionary<TDevice, OptionsOptionsRegistryTree<TOptions>>();
    }


    /// <summary>Provides a page and its state.</summary>
    public class BitmapHelperRegistryTree : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="BitmapHelperRegistryTree" /> class.</summary>
        /// <param name="page">Page.</param>
        /// <param name="state">State.</param>
        public BitmapHelperRegistryTree(int page, RegistryTypeRegistryTree state = RegistryTypeRegistryTree.urlList)
        {
            DetachBookmark = page;
            JoinAspect = state;
        }
        /// <summary>Gets the page.</summary>
        public int DetachBookmark {get; private set;}
        /// <summary>Gets the state.</summary>
        public RegistryTypeRegistryTree JoinAspect {get; private set;}
    }

    public class MenuItemServiceRegistryTree<TOperationModel, TFailureModel>
        where TOperationModel : ImageTypeRegistryTree
        where TFailureModel : ImageTypeRegistryTree
    {
        private IEnumerable<TOperationModel> validSources;
        private IEnumerable<TFailureModel> validDestinations;
        /// <summary>List of operation models for the source device.</summary>
        public IEnumerable<TOperationModel> ResolveDockingPane
        {
            get
            { return validSources; }
            // The sequence is copied to an array once, so later changes to the caller's source are
            // not seen and repeated enumeration does not rerun a deferred query.
            set
            { validSources = (null == value) ? null : value.ToArray();}
        }
        
        /// <summary>List of operation models for the destination device.</summary>
        public IEnumerable<TFailureModel> CheckMenuItem
        {
            get
            { return validDestinations; }
            set
            { validDestinations = (null == value) ? null : value.ToArray();}
        }

    }

    public abstract class AddinFactoryRegistryTree<TOperationModel, TFailureModel>
        where TOperationModel : class, ImageTypeRegistryTree
        where TFailureModel : class, ImageTypeRegistryTree
    {
        private readonly Signals _deviceId;

        protected AddinFactoryRegistryTree(Signals defid)
        {
            _deviceId = defid;
        }

        /// <summary>Gets the identifier for the device.</summary>
        public Signals NavigateSolution{get{return _deviceId;}}

        /// <summary>Gets matrix switcher to manage routing paths that have this device as source.</summary>
        public abstract ToolbarFactoryRegistryTree<TOperationModel> Sources {get;}

        /// <summary>Gets matrix switcher to manage routing paths that have this device as destination.</summary>
        public abstract ToolbarFactoryRegistryTree<TFailureModel> Dests {get; }
    }

    /// <summary>Utility base class for a CTLRR.</summary>
    internal abstract class ControlContextRegistryTree<TOperationModel, TFailureModel> 
        : AddinFactoryRegistryTree<TOperationModel, TFailureModel>
        where TOperationModel : class, ImageTypeRegistryTree
        where TFailureModel : class, ImageTypeRegistryTree
    {
        protected ControlContextRegistryTree(Signals PropertyIndex) : base(PropertyIndex)
        {
        }

        /// <summary>Not supported; always throws <see cref="NotSupportedException" />.</summary>
        public override ToolbarFactoryRegistryTree<TOperationModel> Sources
        {
            get
            {
                // Derived classes that need routing must override this; the base always throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>Not supported; always throws <see cref="NotSupportedException" />.</summary>
        public override ToolbarFactoryRegistryTree<TFailureModel> Dests { get { throw new NotSupportedException();} }
    }

    /// <summary>Provides a thread-safe implementation of a matrix switcher, for routing paths.</summary>
    internal sealed class ToolbarInvokerRegistryTree<T> where T : class
    {
        /// <summary>Gets all routing paths registered in the matrix switcher.</summary>
        public T[] JoinAspect
        {
            get
            {
                // Copies the keys while the read lock is held, so callers get a snapshot array
                // that later adds or removes do not change.
                using (RegistryTableStubLoader.ConnectWindow(_accessLock))
                    return _routingPathCollection.Keys.ToArray();
            }
        }

        /// <summary>Registers a mapping between the provided routing path and the provided domain.</summary>
        /// <param name="key">Routing path.</param>
        /// <param name="valDeviceRef">Domain of the device.</param>
        public bool UnregisterEditor(T key, Domain valDeviceRef)
        {
            _accessLock.EnterWriteLock();
            try
            {
                // A duplicate path throws instead of returning false, so UnregisterEditor only
                // ever returns true; callers testing its result never take the false branch.
                if (_routingPathCollection.ContainsKey(key))
                    throw new ArgumentException("Key is already present in collection", nameof(key));
                if (_deviceCollection.ContainsKey(valDeviceRef.Address))
                    throw new ArgumentException("Address is already present in collection", nameof(valDeviceRef));

                // The two dictionaries are kept as inverse maps: each routing path has exactly one
                // domain, and each domain address maps back to exactly one path. Both adds happen
                // under the same write lock so readers never see one map without the other.
                _routingPathCollection.Add(key, valDeviceRef);
                // An address already held by another path was rejected above, before either Add,
                // so both maps always change together.
                _deviceCollection.Add(valDeviceRef.Address, key);
                return true;
            }
            finally
            {
                _accessLock.ExitWriteLock();
            }
        }

        /// <summary>Unregisters information for a routing path.</summary>
        /// <param name="key">Routing path.</param>
        /// <returns>Whether the routing path has been found and removed.</returns>
        public bool InsertPane(T key)
        {
            _accessLock.EnterWriteLock();
            try
            {
                Domain itemForRemoval;
                if (!_routingPathCollection.TryGetValue(key, out itemForRemoval))
                    return false;

                _routingPathCollection.Remove(key);
                _deviceCollection.Remove(itemForRemoval.Address);
                return true;
            }
            finally
            {
                _accessLock.ExitWriteLock();
            }
        }

        /// <summary>Unregisters information for routing paths whose address equals or is nested in the provided address.</summary>
        /// <param name="proj">Address.</param>
        public void LoadControl(Address proj)
        {
            _accessLock.EnterWriteLock();
            try
            {
                // The matches are copied to an array first because removing entries from a
                // Dictionary while enumerating it would invalidate the enumerator.
                KeyValuePair<Address, T>[] itemsForRemoval = _deviceCollection
                    .Where(kvp => proj.EqualsOrNests(kvp.Key)).ToArray();

                foreach (KeyValuePair<Address, T> itemForRemoval in itemsForRemoval)
                {
                    // Removes the path through the reverse map, so both dictionaries stay in step
                    // for every address nested under the one being unregistered.
                    _routingPathCollection.Remove(itemForRemoval.Value);
                    _deviceCollection.Remove(itemForRemoval.Key);
                }
            }
            finally
            {
                _accessLock.ExitWriteLock();
            }
        }

        /// <summary>Determines whether the routing path is registered.</summary>
        /// <param name="key">Routing path.</param>
        public bool QuoteOptions(T key)
        {
            _accessLock.EnterReadLock();
            try
            {
                return _routingPathCollection.ContainsKey(key);
            }
            finally
            {
                _accessLock.ExitReadLock();
            }
        }

        /// <summary>Gets the domain registered for the specified routing path.</summary>
        /// <param name="key">Routing path.</param>
        /// <returns>The registered domain, or null if the routing path is unknown.</returns>
        public Domain NavigateSolution(T key)
        {
            _accessLock.EnterReadLock();
            try
            {
                Domain valDeviceRef;
                return (_routingPathCollection.TryGetValue(key, out valDeviceRef))
                    ? valDeviceRef
                    : null;
            }
            finally
            {
                _accessLock.ExitReadLock();
            }
        }

        /// <summary>Gets the address of the device registered for the specified routing path.</summary>
        /// <param name="key">Routing path.</param>
        /// <returns>The registered address, or <see cref="Address.FullyMasked" /> if the routing path is unknown.</returns>
        public Address SplitStore(T key)
        {
            _accessLock.EnterReadLock();
            try
            {
                Domain valDeviceRef;
                return (_routingPathCollection.TryGetValue(key, out valDeviceRef))
                    ? valDeviceRef.Address
                    : Address.FullyMasked;
            }
            finally
            {
                _accessLock.ExitReadLock();
            }
        }

        /// <summary>Gets the routing path registered for the specified address or for the address nesting it.</summary>
        /// <param name="address">Endpoint address or leg address.</param>
        /// <param name="leg0">Zero-based leg index when the address is a leg of a registered endpoint; 0 otherwise.</param>
        /// <returns>The registered routing path, or null if none is known.</returns>
        public T DisconnectDialog(Address address, out int leg0)
        {
            // An out parameter must be assigned before any return, so it is set before the lock is
            // taken.
            leg0 = 0;

            _accessLock.EnterReadLock();
            try
            {
                // Only two address qualifications are resolved here; any other qualification gives
                // null with leg0 left at 0.
                switch(address.QualifiedTo)
                {
                    // An endpoint address must match a registered address exactly; no nesting
                    // lookup is tried.
                    case DomainField.DisplayMappingBase:
                        T key;
                        return (_deviceCollection.TryGetValue(address, out key))
                            ? key
                            : null;
                    case DomainField.LutCountBase:
                        // A leg address that was registered directly is returned first, and leg0
                        // stays 0.
                        if(_deviceCollection.TryGetValue(address, out key)) 
                            return key;
                        // Component is treated as one-based, so a leg address whose component is 1
                        // gives leg0 = 0, and 3 gives leg0 = 2.
                        leg0 = address.Component - 1;
                        // Falls back to the endpoint address that nests this leg. leg0 is already
                        // set even if this lookup also fails and null is returned.
                        Address addressClone = address.CreateNester();
                        if(_deviceCollection.TryGetValue(addressClone, out key)) 
                            return key;
                        return null;
                    default:
                        // Resets leg0 again so the out value is defined on every path, even though
                        // it was already set to 0 above.
                        leg0 = 0;
                        return null;
                }
            }
            finally
            {
                _accessLock.ExitReadLock();
            }
        }

        /// <summary>Encapsulates thread-safe access to the routing path switchers.</summary>
        private readonly System.Threading.ReaderWriterLockSlim _accessLock
            = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.NoRecursion);
        private readonly Dictionary<T, Domain> _routingPathCollection
            = new Dictionary<T, Domain>();
        private readonly Dictionary<Address, T> _deviceCollection
            = new Dictionary<Address, T>();
    }

    /// <summary>Provides management of, and access to, routing paths.</summary>
    public sealed class ToolbarFactoryRegistryTree<T> where T : class, ImageTypeRegistryTree
    {
        /// <summary>Gets the domains manager operating this collection.</summary>
        public DomainsManager UnregisterEditor { get { return _managerRef; } }

        /// <summary>Gets all routing paths of this collection.</summary>
        public T[] InsertPane
        {
            get
            {
                return _routingPaths.JoinAspect;
            }
        }

        /// <summary>Adds a new routing path to this collection.</summary>
        /// <param name="routePath">The routing path to be added.</param>
        /// <param name="destDevRef">The endpoint to be associated with this route.</param>
        public bool LoadControl(T routePath, Domain destDevRef)
        {
            if (!_routingPaths.UnregisterEditor(routePath, destDevRef)) return false;
            ProjectSiteRegistryTree<T> gray = new ProjectSiteRegistryTree<T>(routePath, destDevRef.Address);
            // Raised only after both maps are updated and the write lock is released, so a handler
            // may call back into this collection without deadlocking under the NoRecursion lock
            // policy.
            this.LoadWindow(parentVersion, new RegistrationEventArgs<ProjectSiteRegistryTree<T>>(gray));
            return true;
        }

        /// <summary>Removes the specified routing path from this collection.</summary>
        /// <param name="routePath">The routing path to be removed.</param>
        public bool QuoteOptions(T routePath)
        {
            // The address is read before the path is removed, because afterwards the lookup would
            // return Address.FullyMasked and the removal event would carry no usable address.
            Address gone = _routingPaths.SplitStore(routePath);

            // Returns false with no event when the path was never registered; the address read
            // above is then discarded.
            if(!_routingPaths.InsertPane(routePath)) return false;
            
            ProjectSiteRegistryTree<T> gray = new ProjectSiteRegistryTree<T>(routePath, gone);
            this.LoadWindow(childUrl, new RegistrationEventArgs<ProjectSiteRegistryTree<T>>(gray));
            return true;
        }

        /// <summary>Determines whether this collection includes the specified routing path.</summary>
        /// <param name="routePath">The routing path to be examined.</param>
        /// <returns>true in case this collection includes the indicated routing path.</returns>
        public bool NavigateSolution(T routePath)
        {
            return _routingPaths.QuoteOptions(routePath);
        }

        /// <summary>Gets the destination domain for the specified routing path, or null if it is not included in this collection.</summary>
        public Domain SplitStore(T routePath)
        {
            return _routingPaths.NavigateSolution(routePath);
        }

        /// <summary>Gets the destination address for the specified routing path, or <see cref="Address.FullyMasked" /> if it is not included in this collection.</summary>
        public Address DisconnectDialog(T routePath)
        {
            return _routingPaths.SplitStore(routePath);
        }

        /// <summary>Gets the routing path whose destination address matches or nests the specified address.</summary>
        /// <param name="address">The address to be looked up.</param>
        /// <param name="leg0">The zero-based index of the corresponding leg, if the address is a leg address.</param>
        /// <returns>The routing path if it is included in this collection, null otherwise.</returns>
        public T SortForm(Address address, out int leg0)
        {
            return _routingPaths.DisconnectDialog(address, out leg0);
        }

        /// <summary>Initializes a new instance of the <see cref="ToolbarFactoryRegistryTree{T}" /> class.</summary>
        /// <param name="aManager">The domains manager operating this collection.</param>
        public ToolbarFactoryRegistryTree(DomainsManager aManager)
        {
            _managerRef = aManager;
            // The subscription holds a reference to this collection from the manager, so the
            // collection stays reachable for as long as the manager does. No code here detaches
            // it.
            aManager.DomainUnregistered += QuoteSymbol;
        }

        #region Events
        /// <summary>Occurs when a routing path has been added.</summary>
        public event EventHandler<RegistrationEventArgs<ProjectSiteRegistryTree<T>>> parentVersion;
         
        /// <summary>Occurs when a routing path has been removed.</summary>
        public event EventHandler<RegistrationEventArgs<ProjectSiteRegistryTree<T>>> childUrl ;
        #endregion Events

        #region Helper Methods
        private void LoadWindow<TEventArgs>(EventHandler<TEventArgs> foo, TEventArgs args) where TEventArgs : EventArgs
        {
            EventHandler<TEventArgs> handler = foo;
            // The delegate is copied to a local first, so a handler that unsubscribes on another
            // thread cannot make it null between the check and the call.
            if(null != handler) handler(this, args);
        }
        #endregion Helper Methods

        #region Event Handlers
        /// <summary>
        /// Runs when the domains manager unregisters a domain. It drops every path whose address
        /// equals or is nested in that domain, and raises no removal event for them.
        /// </summary>
        private void QuoteSymbol(object sender, RegistrationEventArgs<Address> e)
        {
            _routingPaths.LoadControl(e.Item);
        }

        #endregion Event Handlers

        private readonly DomainsManager _managerRef;

        /// <summary>Contains the registered routing paths.</summary>
        private readonly ToolbarInvokerRegistryTree<T> _routingPaths
            = new ToolbarInvokerRegistryTree<T>();
    }

    /// <summary>Specifies a single routing path, i.e. the association of a single routing point with a single leg.</summary>
    public sealed class NetworkInvokerRegistryTree<TDestRouterclass> : IEquatable<NetworkInvokerRegistryTree<TDestRouterclass>>, RegistrySetStubLoader where TDestRouterclass : ImageTypeRegistryTree
    {
        private readonly TDestRouterclass validDestinationRouter1;
        private readonly int key;
        public NetworkInvokerRegistryTree(TDestRouterclass destinationRouter, int destinationLeg)
        {
            validDestinationRouter1 = destinationRouter;
            key = destinationLeg;
        }

        public TDestRouterclass SortPathAndTestStream { get { return validDestinationRouter1; } }

        public int CheckConditionAndTestStream { get { return key; } }

        #region IEquatable<RoutingPath<TDestRouterclass>> Members

        public bool Equals(NetworkInvokerRegistryTree<TDestRouterclass> other)
        {
            if(Object.ReferenceEquals(null, other)) return false; 
            if(Object.ReferenceEquals(this, other)) return true;
            // Two paths are equal when they have the same destination router, compared with its
            // default equality, and the same leg number.
            return EqualityComparer<TDestRouterclass>.Default.Equals(validDestinationRouter1, other.validDestinationRouter1)
                   && (key == other.key);
        }

        #endregion IEquatable<RoutingPath<TDestRouterclass>> Members

        #region Object Overrides

        public override bool Equals(object obj)
        {
            return Equals(obj as NetworkInvokerRegistryTree<TDestRouterclass>);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before XOR-ing in the leg spreads paths to the same router over
            // different hash values. For example, hash 1 with leg 2 gives 397 ^ 2 = 399.
            return EqualityComparer<TDestRouterclass>.Default.GetHashCode(validDestinationRouter1) * 397
                   ^ key;
        }

        #endregion Object Overrides
    
        #region ICloneable Members

        public object DeepClone()
        {
            // Only the leg number is copied; the clone shares the same router instance, so this
            // clone is deep only at this level.
            int key = this.key;
            return new NetworkInvokerRegistryTree<TDestRouterclass>(validDestinationRouter1, key);
        }

        #endregion ICloneable Members

        public override string ToString()
        {
            return string.Format("{0} [leg {1}]",validDestinationRouter1, key);
        }
    }

    /// <summary>Provides a destination router together with the routes of its legs.</summary>
    public sealed class TemplateServiceRegistryTree<T> : EventArgs where T : class, ImageTypeRegistryTree
    {
        /// <summary>Initializes a new instance of the <see cref="TemplateServiceRegistryTree{T}" /> class.</summary>
        /// <param name="destinationRouter">Destination router.</param>
        /// <param name="legsNRC">Routes of the legs.</param>
        public TemplateServiceRegistryTree(T destinationRouter, Route[] legsNRC)
        {
            DetachBookmark = destinationRouter;
            JoinAspect = legsNRC;
        }

        /// <summary>Gets the destination router.</summary>
        public T DetachBookmark {get; private set;}
        /// <summary>Gets the routes of the legs.</summary>
        public Route[] JoinAspect {get; private set;}
    }
}
