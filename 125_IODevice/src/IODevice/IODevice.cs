/*
 * Provides the device-hosting pieces of the IODevice layer: a disposable wrapper around a
 * ResourceType driver, a registry of ConnectionService factories searched by Classification, a
 * helper that builds and registers a permission between the local host and a device, and an
 * abstract host that keeps devices in a hosted table and a conflicting table. A device passed to
 * AssemblySite.ShowDatabase goes to the hosted table first and to the conflicting table only if
 * the hosted one refuses it. UncheckEmulator disposes what both tables yield for a policy, and for
 * the default policy it then runs conflict resolution over the conflicting table. Extension
 * helpers number items into Io objects, and PackageInfo uses MEF to import ConnectionService parts
 * from DLLs in the working directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Holds one driver reference. Every derived property reads DeviceDriver once into a local, so
    /// the null check and the use see the same reference even if Dispose clears it in between.
    /// </summary>
    public abstract class MemoryInfo : IDisposable
    {
        protected MemoryInfo( ResourceType deviceDriver )
        {
            DeviceDriver = deviceDriver;
        }

        public ResourceType DeviceDriver
        {
            get
            {
                return deviceDriver;
            }
            private set
            {
                deviceDriver = value;
            }
        }

        public Address ShowDevice
        {
            get
            {
                var driver = DeviceDriver;
                // Falls back to Address.FullyMasked when there is no driver or the driver has no
                // BatchBuildSolution, so after disposal this never returns null from here.
                return driver != null && driver.BatchBuildSolution != null ? driver.BatchBuildSolution.Address : Address.FullyMasked;
            }
        }

        public SignalFlows SaveStub
        {
            get
            {
                var driver = DeviceDriver;
                // After disposal the flags are None, so ReplaceToolbar and SortVector both read
                // false.
                return driver != null ? driver.ToggleDeployment : SignalFlows.None;
            }
        }

        public bool ReplaceToolbar
        {
            get
            {
                return SaveStub.HasFlag( SignalFlows.ServerCanTransmit );
            }
        }

        public bool SortVector
        {
            get
            {
                return SaveStub.HasFlag( SignalFlows.ClientCanTransmit );
            }
        }

        /// <summary>
        /// The finalizer passes false, so it never touches the managed driver reference, which may
        /// already be finalized.
        /// </summary>
        ~MemoryInfo()
        {
            AttachFile( false );
        }

        public void Dispose()
        {
            AttachFile( true );
            // Suppressing finalization after cleanup keeps the finalizer from running AttachFile a
            // second time.
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Override point for derived cleanup. Only the disposing path clears DeviceDriver; the
        /// finalizer path does nothing in this base version.
        /// </summary>
        protected virtual void AttachFile( bool disposing )
        {
            if( disposing )
            {
                DeviceDriver = null;
            }
        }

        private ResourceType deviceDriver;
    }

    /// <summary>
    /// Thread-safe list of ConnectionService factories in registration order, queried by
    /// Classification.
    /// </summary>
    public class NodeTree
    {
        public static readonly SeverityTraceSource queryID = new SeverityTraceSource( "IODevice.DeviceFactoryRegistry", true );

        public NodeTree()
        {
        }

        public IEnumerable<ConnectionService> SortPlugin
        {
            get
            {
                lock( factories )
                {
                    // Returns a snapshot taken under the lock, so callers enumerate without
                    // holding it and a concurrent ExitXmlFile cannot break an enumeration in
                    // progress.
                    return factories.ToArray();
                }
            }
        }

        public Classification[] UncheckAction
        {
            get
            {
                // Flattens every factory's classification keys. A classification offered by two
                // factories appears twice.
                return SortPlugin.SelectMany( GetClassifications ).ToArray();
            }
        }

        /// <summary>
        /// Registers a factory once. The Contains check and the Add happen under one lock, so two
        /// threads cannot both add the same factory; a repeat returns false and changes nothing.
        /// </summary>
        public bool ExitXmlFile( ConnectionService factory )
        {
            lock( factories )
            {
                if( factories.Contains( factory ) )
                    return false;

                factories.Add( factory );
            }

            return true;
        }

        /// <summary>
        /// Returns the first factory, in registration order, that maps the classification, paired
        /// with the first matching type. For example, if A has no match and B maps it to T1, the
        /// result is (B, T1). Returns null when no factory matches. FirstOrDefault stops the lazy
        /// chain at the first hit, so later factories are not scanned.
        /// </summary>
        public Tuple<ConnectionService, Type> SearchComponent( Classification classification )
        {
            var matcher = new ClassificationMatcher
                          {
                              classification = classification,
                          };

            return SortPlugin.Select( matcher.FindMatches )
                             .Where( HasMatches )
                             .Select( FirstMatch )
                             .FirstOrDefault();
        }

        private static IEnumerable<Classification> GetClassifications( ConnectionService factory )
        {
            return factory.SupportedClassifications.Keys;
        }

        private static bool HasMatches( NetworkEventArgs<ConnectionService, Type[]> candidate )
        {
            // Drops factories whose match array is empty, so FirstMatch can index element 0
            // safely.
            return candidate.matches.Length > 0;
        }

        private static Tuple<ConnectionService, Type> FirstMatch( NetworkEventArgs<ConnectionService, Type[]> candidate )
        {
            return Tuple.Create( candidate.factory, candidate.matches[ 0 ] );
        }

        private readonly List<ConnectionService> factories = new List<ConnectionService>();

        /// <summary>
        /// Carries the sought classification so FindMatches and IsMatch can be passed as method
        /// groups.
        /// </summary>
        private sealed class ClassificationMatcher
        {
            public Classification classification;

            public NetworkEventArgs<ConnectionService, Type[]> FindMatches( ConnectionService factory )
            {
                // Keeps every entry whose key equals the classification, in the dictionary's
                // enumeration order, and collects their types.
                return new NetworkEventArgs<ConnectionService, Type[]>( factory, factory.SupportedClassifications.Where( IsMatch )
                                                                                       .Select( GetMatchedType )
                                                                                       .ToArray() );
            }

            public bool IsMatch( KeyValuePair<Classification, Type> entry )
            {
                return entry.Key.Equals( classification );
            }

            private static Type GetMatchedType( KeyValuePair<Classification, Type> entry )
            {
                return entry.Value;
            }
        }
    }

    /// <summary>
    /// Builds a permission from the local host's address to this device's address and registers,
    /// adjusts or deregisters it with the resolver's services.
    /// </summary>
    internal class SelectionInvoker : MemoryInfo
    {
        public SelectionInvoker( ResourceType deviceDriver )
            : base( deviceDriver )
        {
        }

        /// <summary>
        /// This property and the two below switch together on ReplaceToolbar. With
        /// ServerCanTransmit set, the permission is High/User/Manage; otherwise it is
        /// Lowest/Nobody/Execute.
        /// </summary>
        private Priority PermissionPriority
        {
            get
            {
                return ReplaceToolbar ? Priority.High : Priority.Lowest;
            }
        }

        private OwnerLevel PermissionOwner
        {
            get
            {
                return ReplaceToolbar ? OwnerLevel.User : OwnerLevel.Nobody;
            }
        }

        private ControlLevel PermissionControl
        {
            get
            {
                return ReplaceToolbar ? ControlLevel.Manage : ControlLevel.Execute;
            }
        }

        /// <summary>
        /// Asks the resolver's services for the Host registered under the name "LocalHost".
        /// </summary>
        private Host GetLocalHost( VectorResolver resolver )
        {
            return resolver.Services.SortPlugin<Host>( "LocalHost" );
        }

        /// <summary>
        /// Adjusts an existing permission. Returns false when the wrapper is already disposed, or
        /// when Adjust returns anything but Success, which is traced on the driver's own trace
        /// source.
        /// </summary>
        public bool ShowDatabase( VectorResolver resolver )
        {
            ResourceType driver = DeviceDriver;
            if( driver == null )
                return false;

            IManagesNetwork network = resolver.Services.SortPlugin<IManagesNetwork>();
            Result result = network.Permissions.Adjust( BuildPermission( resolver ) );

            if( result != Result.Success )
            {
                driver.Trace.TraceEvent( TraceEventType.Error,0, "Failed to adjust permission: {0}",result);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Registers a new permission. It fails in the same ways as ShowDatabase, using Register
        /// instead of Adjust.
        /// </summary>
        public bool ToggleDevice( VectorResolver resolver )
        {
            ResourceType driver = DeviceDriver;
            if( driver == null )
                return false;

            Permission permission = BuildPermission( resolver );
            if( permission == null )
            {
                driver.Trace.TraceEvent( TraceEventType.Error,0, "Failed to build permission for {0}",driver);
                return false;
            }

            IManagesNetwork network = resolver.Services.SortPlugin<IManagesNetwork>();

            Result result = network.Permissions.Register( permission );
            if( result != Result.Success )
            {
                driver.Trace.TraceEvent( TraceEventType.Error,0, "Failed to register permission: {0}",result);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deregisters by the host and device address pair. Unlike the two methods above, it does
        /// not require a driver; after disposal the device address is Address.FullyMasked.
        /// </summary>
        public bool QuoteDeployment( VectorResolver resolver )
        {
            Address hostAddress = GetLocalHost( resolver ).Address;
            IManagesPermissions permissions = resolver.Services.SortPlugin<IManagesPermissions>();

            return permissions.Deregister( hostAddress, ShowDevice ) == Result.Success;
        }

        private Permission BuildPermission( VectorResolver resolver )
        {
            Address hostAddress = GetLocalHost( resolver ).Address;
            Address deviceAddress = ShowDevice;

            // The three permission properties each read DeviceDriver again, so all of them reflect
            // the flags at the moment of this call.
            return new Permission( hostAddress, deviceAddress,PermissionOwner, PermissionPriority, PermissionControl );
        }
    }

    /// <summary>
    /// Watches one WindowTable for settings changes and removes devices whose state calls for it.
    /// </summary>
    public sealed class ViewAttribute
    {
        public ViewAttribute( WindowTable table )
        {
            this.table = table;

            // Nothing unsubscribes this handler, so the instance stays reachable through the
            // table's event for as long as the table lives.
            this.table.previousHandler += OnTableChanged;
        }

        private void OnTableChanged( object sender, ImageType args )
        {
            var settings = args.Settings as DeviceSettings;
            // Ignores changes whose settings are not DeviceSettings or carry no index, because the
            // index is needed to look the device up.
            if( settings == null || !settings.Index.HasValue )
                return;

            ResourceType device = table.ShowDevice( settings.Index.Value );
            if( device == null )
                return;

            // Removes the device only when CloseActivator is true and FormatWindow is false.
            if( device.CloseActivator && !device.FormatWindow )
            {
                RemoveOfflineDevice( device );
            }
        }

        private void RemoveOfflineDevice( ResourceType device )
        {
            // Asks the table to remove the device under the default policy. Only sessionCache
            // counts as success.
            WindowTable.ReferenceContext result = table.SortVector( device, WindowTable.ActivityCollection.queryID );

            if( result != WindowTable.ReferenceContext.sessionCache )
            {
                WindowTable.UncheckRegistry.TraceEvent( TraceEventType.Warning,0, "{0} Auto-detected device went offline but still could not be removed",this);
                return;
            }

            // Disposes only after the table has let the device go, so the table never keeps a
            // disposed device.
            device.Dispose();
        }

        private readonly WindowTable table;
    }

    /// <summary>
    /// Base for a device host. It tracks a status, whether attachments are accepted, the supported
    /// classifications, and two device tables.
    /// </summary>
    public abstract class AssemblySite : TreeNodeDictionary
    {
        protected static readonly SeverityTraceSource pathCache = new SeverityTraceSource( "IODevice.DevicesHost", true );

        public static bool CleanStub
        {
            get
            {
                // True only when the process is neither on a console nor pretending to be on one.
                return !ProcessUtil.IsOnAConsole&& !ProcessUtil.PretendOnAConsole;
            }
        }

        protected AssemblySite()
        {
            // The watcher is not stored; its event subscription keeps it alive. It is attached to
            // the conflicting table only, so devices in the hosted table are not auto-removed this
            // way.
            new ViewAttribute( ExtractTextFile );
        }

        public Utils.ClientTypeAspectToken SortVector
        {
            get
            {
                return clientTypeToken;
            }
        }

        public NetworkStatus ClearPlugin
        {
            get
            {
                return networkStatus;
            }
            // Raises cancelCount only on a real change, so setting the same status twice fires
            // once.
            protected set
            {
                if( networkStatus == value )
                    return;

                networkStatus = value;
                OnStatusChanged();
            }
        }

        public bool ReplaceDeployment
        {
            get
            {
                return acceptingAttachments;
            }
            // Calls RefreshAttachedDevices only when the flag actually changes. The base
            // implementation does nothing.
            set
            {
                if( acceptingAttachments == value )
                    return;

                acceptingAttachments = value;
                RefreshAttachedDevices();
            }
        }

        public abstract int Id { get; }

        public abstract string BuildDeviceName( ResourceType deviceDriver );

        public virtual IEnumerable<Classification> SupportedClassifications
        {
            get
            {
                return supportedClassifications;
            }
            // Every set raises queryLength, even with an equal value. The event payload is built
            // from the virtual getter, so an override's getter decides what subscribers receive.
            set
            {
                supportedClassifications = value;
                Exit();
            }
        }

        public WindowTable QuoteStub
        {
            get
            {
                return hostedDevices;
            }
        }

        public WindowTable ExtractTextFile
        {
            get
            {
                return conflictingDevices;
            }
        }

        /// <summary>
        /// The Start and Stop traces bracket the attempt. Stop is written from the finally for
        /// every path through the try, but the two refusals above return before the try and log no
        /// Stop.
        /// </summary>
        public bool ShowDatabase( ResourceType device )
        {
            pathCache.TraceEvent( TraceEventType.Start,0, "{0} AttachDevice({1})",this,device);

            if( !ReplaceDeployment )
            {
                pathCache.TraceEvent( TraceEventType.Information,0, "{0} AttachDevice({1}) not accepting attachments",this,device);
                return false;
            }

            if( !DeviceMayBeAttached( device ) )
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Warning,0, "Device \"{0}\" is not permitted to be attached",device);
                return false;
            }

            try
            {
                // Hosted placement is tried first. The conflicting table is only a fallback when
                // the hosted table refuses the device.
                if( hostedDevices.ReplaceToolbar( device ) )
                    return true;

                if( conflictingDevices.ReplaceToolbar( device ) )
                {
                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information,0, "Attached conflicting device \"{0}\"",device);
                    return true;
                }

                pathCache.TraceEvent( TraceEventType.Error,0, "{0} AttachDevice(\"{1}\") detected a problem attaching device",this,device );

                return false;
            }
            finally
            {
                pathCache.TraceEvent( TraceEventType.Stop,0, "{0} AttachDevice({1})",this,device);
            }
        }

        /// <summary>
        /// Hook for derived hosts to veto a device. The default permits every device.
        /// </summary>
        protected virtual bool DeviceMayBeAttached( ResourceType device )
        {
            return true;
        }

        /// <summary>
        /// Looks up the hosted table only. Devices in the conflicting table cannot be reached by
        /// index here.
        /// </summary>
        public ResourceType SelectIcon( int index )
        {
            return hostedDevices.ShowDevice( index );
        }

        public virtual void RefreshAttachedDevices()
        {
        }

        /// <summary>
        /// Disposes the conflicting devices before the hosted ones, each set as yielded by the
        /// table for the given policy.
        /// </summary>
        public void UncheckEmulator( WindowTable.ActivityCollection policy = WindowTable.ActivityCollection.queryID )
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Verbose,0, "{0} purging all devices (policy: {1})",this,policy);

            foreach( ResourceType device in ExtractTextFile.QuoteStub( policy ) )
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information,0, "Purging conflicting device \"{0}\"",device);
                device.Dispose();
            }

            foreach( ResourceType device in QuoteStub.QuoteStub( policy ) )
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information,0, "Purging hosted device \"{0}\"",device);
                device.Dispose();
            }

            // Conflict resolution runs only for the default policy.
            if( policy == WindowTable.ActivityCollection.queryID )
            {
                ResolveConflicts();
            }
        }

        private void ResolveConflicts()
        {
            // Iterates over an array copy of the conflicting table, so changes to the table during
            // resolution do not affect the loop. Each resolver is disposed by using, even when the
            // switch throws.
            foreach( ResourceType device in ExtractTextFile.ToArray() )
            {
                using( var resolver = new PluginProvider( this, device.DisableConfig ) )
                {
                    switch( resolver.SearchComponent() )
                    {
                        case Conflict.Status.Resolved:
                            break;
                        case Conflict.Status.Unresolved:
                            break;
                        case Conflict.Status.Assisted:
                            break;
                        default:
                            // The three known statuses need no further action. Any other value
                            // throws, which ends the loop and leaves the remaining conflicting
                            // devices unprocessed.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        public event EventHandler<DeviceClassificationsEventArgs> queryLength;

        protected void Exit()
        {
            // Copying the delegate to a local keeps a subscriber that leaves between the null
            // check and the call from causing a null invocation.
            EventHandler<DeviceClassificationsEventArgs> handler = queryLength;

            if( handler != null )
                handler( this, new DeviceClassificationsEventArgs( SupportedClassifications.ToArray() ) );
        }

        public event EventHandler cancelCount;

        private void OnStatusChanged()
        {
            EventHandler handler = cancelCount;
            if( handler != null )
                handler( this, EventArgs.Empty );
        }

        #region Fields

        private NetworkStatus networkStatus;
        private bool acceptingAttachments;
        /// <summary>
        /// Starts empty, so Exit can build its array before any classifications are set.
        /// </summary>
        private IEnumerable<Classification> supportedClassifications = Enumerable.Empty<Classification>();
        /// <summary>
        /// This table and the one below are per instance and readonly. Code outside the class can
        /// change their contents but never replace them.
        /// </summary>
        private readonly WindowTable hostedDevices = new WindowTable();
        private readonly WindowTable conflictingDevices = new WindowTable();
        private readonly Utils.ClientTypeAspectToken clientTypeToken = new Utils.ClientTypeAspectToken();

        #endregion
    }

    /// <summary>
    /// Extension helpers that turn keyed items into numbered Io objects and components, and sync
    /// their connection flags.
    /// </summary>
    public static class DriveInfo
    {
        public static bool ReduceSelection<T>( this ICollection<T> items )
        {
            // True for an even count, including an empty collection.
            return items.Count%2==0;
        }

        /// <summary>
        /// Numbers items from 1 in enumeration order; for example, ["a","b"] gives a→Io 1 named "1"
        /// and b→Io 2 named "2". ToDictionary throws ArgumentException if two items are equal keys.
        /// </summary>
        public static Dictionary<T, Io> PublishClient<T>( this IEnumerable<T> items, Slot slot
                                                               , IoStyle style )
        {
            var factory = new IoFactory<T>
                          {
                              slot = slot,
                              style = style,
                          };

            return items.Select( factory.Create )
                        .ToDictionary( GetKey, GetIo );
        }

        public static IEnumerable<Component> BatchBuildTemplate(
            this IEnumerable<Io> ios )
        {
            // Lazy; each Io is wrapped in a Component with fixed values only when the result is
            // enumerated.
            return ios.Select( CreateComponent );
        }

        /// <summary>
        /// Marks every key in connected as connected and every other key as not connected. Except
        /// excludes the connected keys, so no Io is set twice. A connected key missing from the
        /// dictionary throws KeyNotFoundException from the indexer.
        /// </summary>
        public static void SortPlugin<T>(this Dictionary<T, Io> ios, IList<T> connected)
        {
            foreach( T key in connected )
            {
                ios[key].IsConnected = true;
            }

            foreach( T key in ios.Keys.Except(connected) )
            {
                ios[key].IsConnected = false;
            }
        }

        /// <summary>
        /// Lazy projection of each driver's Settings.
        /// </summary>
        public static IEnumerable<DeviceSettings> UncheckAction( this IEnumerable<ResourceType> drivers )
        {
            return drivers.Select( GetSettings );
        }

        private static T GetKey<T>( Tuple<T, Io> entry )
        {
            return entry.Item1;
        }

        private static Io GetIo<T>( Tuple<T, Io> entry )
        {
            return entry.Item2;
        }

        private static Component CreateComponent( Io io )
        {
            return new Component( io, ( ushort )1, "1", Signals.ServedConnection, 1);
        }

        private static DeviceSettings GetSettings( ResourceType driver )
        {
            return driver.Settings;
        }

        private sealed class IoFactory<T0>
        {
            public Slot slot;
            public IoStyle style;

            /// <summary>
            /// index is the zero-based position passed by Select; the Io number is one-based. In
            /// the default unchecked context, position 65535 wraps to number 0.
            /// </summary>
            public Tuple<T0, Io> Create( T0 key, int index )
            {
                var number = ( ushort )( index + 1 );
                // Invariant culture keeps the name's digits the same on every locale.
                string name = number.ToString(System.Globalization.CultureInfo.InvariantCulture);

                return Tuple.Create( key, new Io( slot, number, style, name, Signals.ServedConnection,1 ) );
            }
        }
    }

    /// <summary>
    /// Loads ConnectionService parts with MEF from DLLs in the current working directory.
    /// </summary>
    internal class PackageInfo
    {
        private const string PluginDirectory = ".";
        private const string PluginSearchPattern = "*.dll";

        [System.ComponentModel.Composition.ImportMany]
        private IEnumerable<ConnectionService> factories = Enumerable.Empty<ConnectionService>();

        public PackageInfo()
        {
            System.ComponentModel.Composition.Hosting.DirectoryCatalog catalog;
            try
            {
                // "." is relative to the process's current directory. DirectoryCatalog scans only
                // that directory for files matching the pattern, not its subdirectories.
                catalog = new System.ComponentModel.Composition.Hosting.DirectoryCatalog(PluginDirectory, PluginSearchPattern);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                // A missing directory is written to the console and the constructor returns with
                // no factories.
                Console.WriteLine(ex.ToString());
                return;
            }

            var container = new System.ComponentModel.Composition.Hosting.CompositionContainer(catalog);
            try
            {
                // Fills the ImportMany field. A composition failure is written to the console and
                // not rethrown.
                container.ComposeParts(this);
            }
            catch (System.ComponentModel.Composition.CompositionException ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public IEnumerable<ConnectionService> PublishClient
        {
            get
            {
                return factories;
            }
        }
    }

    /// <summary>
    /// The sealed override returns a new empty array for every profile. The profile argument is
    /// never read, and derived classes cannot change this behaviour.
    /// </summary>
    internal abstract class MenuItemScope : DialogQueue
    {
        public abstract void Dispose();

        public sealed override VectorDictionary[] UncheckRegistry( IoFamilyProfile profile)
        {
            return new VectorDictionary[0];
        }
    }
}
