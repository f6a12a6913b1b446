/*
 * Offline device configuration changes are kept in step with routing and device grouping by shared
 * composition parts. Each part subscribes in its constructor to ConfigurationAdded,
 * ConfigurationUpdated or ConfigurationDeleted on the injected IConfiguresOfflineDevices and turns
 * each event into calls on the Router or DomainsManager, keyed by the device's Domain address.
 * NetworkListStubLoader finds or builds device drivers, including freshly named ones.
 * StubInfoStubLoader holds one offline device's uid and link and raises LinkedDeviceChanged
 * whenever its linked driver reference changes. The abstract classes at the end give interface
 * members fixed defaults: they throw NotSupportedException, return null or false, or do nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// With CreationPolicy.Shared the container makes one instance, so the delete handler is
    /// subscribed once per container. On each deleted configuration it passes the local host ID and
    /// the device's address to ResolveDockingPane.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class DiskListStubLoader : IOfflineSetupInitComponent
    {
        /// <summary>
        /// The router is also the source of LocalID, which is read again on every call rather than
        /// cached.
        /// </summary>
        readonly Router cacheStoreToPutInto;

        [ImportingConstructor]
        DiskListStubLoader(
            IConfiguresOfflineDevices configurations,
            Router eventSwitch)
        {
            // Create references to our parameters
            this.cacheStoreToPutInto = eventSwitch;

            // Hook on event
            configurations.ConfigurationDeleted += OnDeleted;
        }


        // An easier way to access the local host ID
        HostID LocalID => cacheStoreToPutInto.NavigateSolution.LocalID;

        /// <summary>
        /// Unlike AssociateDevice further down, there is no null check here, so args.Device must be
        /// non-null and its TestComponentAndTestStream must be a Domain or the cast throws.
        /// </summary>
        void OnDeleted(object _, ConfigurationEventArgs args)
        {
            DisassociateDevice(args.Device);
        }

        void DisassociateDevice(DanteDeviceDriver device)
        {
            cacheStoreToPutInto.QuoteOptions.ResolveDockingPane(LocalID, ((Domain)device.TestComponentAndTestStream).Address);
        }
    }

    /// <summary>
    /// Moves devices between two groups as configurations change: added devices join the offline
    /// group, deleted devices go to the legacy group, and an update does both, old device first.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class StreamTypeStubLoader : IOfflineSetupInitComponent
    {
        /// <summary>
        /// Both groups are mapped to concrete grouping IDs by idProvider at each call, not once at
        /// construction.
        /// </summary>
        const global::IODevice.ContextContextRegistryTree OfflineGroup = global::IODevice.ContextContextRegistryTree.Offline;
        const global::IODevice.ContextContextRegistryTree LegacyGroup = global::IODevice.ContextContextRegistryTree.Legacy;

        readonly IProvidesGroupingIds idProvider;
        readonly DomainsManager domainsManager;

        [ImportingConstructor]
        StreamTypeStubLoader(
            IConfiguresOfflineDevices configs,
            IProvidesGroupingIds IDProvider,
            DomainsManager domainsManager)
        {
            // Create references to our parameters
            this.idProvider = IDProvider;
            this.domainsManager = domainsManager;

            // Configuration events
            configs.ConfigurationAdded += OnConfigurationAdded;
            configs.ConfigurationUpdated += OnConfigurationUpdated;
            configs.ConfigurationDeleted += OnConfigurationDeleted;
        }


        /// <summary>
        /// A null device is ignored, so an update with no old or no new device still handles the
        /// side that exists.
        /// </summary>
        void AssociateDevice(DanteDeviceDriver device, global::IODevice.ContextContextRegistryTree type)
        {
            if (device == null)
                return;

            domainsManager.AssignToGroup(
                ((Domain)device.TestComponentAndTestStream).Address,
                idProvider.GetGroupingId(type));
        }


        void OnConfigurationAdded(object _, ConfigurationEventArgs args)
        {
            AssociateDevice(args.Device, OfflineGroup);
        }

        void OnConfigurationUpdated(object _, ConfigurationChangeEventArgs args)
        {
            // The old device is handled before the new one, so when both share an address the last
            // assignment for it is the offline group.
            AssociateDevice(args.OldDevice, LegacyGroup);
            AssociateDevice(args.Device, OfflineGroup);
        }

        void OnConfigurationDeleted(object _, ConfigurationEventArgs args)
        {
            AssociateDevice(args.Device, LegacyGroup);
        }
    }

    /// <summary>
    /// Exported under its own type rather than as IOfflineSetupInitComponent, so it is only
    /// obtained where it is imported directly.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class NetworkListStubLoader
    {
        readonly DeviceDriverLookup devices;
        readonly IBuildsDeviceDriversFromSettings ddFactory;

        [ImportingConstructor]
        NetworkListStubLoader(
            DeviceDriverLookup devices,
            IBuildsDeviceDriversFromSettings ddFactory)
        {
            // Create references to our parameters
            this.ddFactory = ddFactory;
            this.devices = devices;
        }

        /// <summary>
        /// Given device settings, try to find an existing device driver for them. If one
        /// can't be found, this method will try to create one
        /// </summary>
        public DanteDeviceDriver JoinAspect(DeviceSettings settings)
        {
            // The factory is used only when the lookup returns null; an existing driver is
            // returned as is.
            return devices.GetDeviceDriver(settings)
                ?? ddFactory.BuildDeviceDriverFromSettings(settings);
        }

        /// <summary>
        /// Builds a new driver whose name is the classification's UserFriendlyName plus the lowest
        /// free counter. For example, with "Amp 1" and "Amp 2" already present, "Amp " is tried
        /// with 1, 2 and then 3, and "Amp 3" is used.
        /// </summary>
        public DanteDeviceDriver UnregisterEditor(Classification deviceClassification)
        {
            // The existing names are copied to an array once, and each candidate is then checked
            // against it with case-sensitive string equality.
            var existingNames =
                (from dd in devices.AllDevices
                 select dd.addressPosition)
                .ToArray();

            var defaultName = deviceClassification.UserFriendlyName + " ";
            // Enumerable.Range is lazy, so only as many candidates are made as First needs before
            // it finds a free name.
            var suggestNewName =
                from newIndex in Enumerable.Range(1, int.MaxValue)
                select defaultName + newIndex;

            var uniqueName =
                (from newName in suggestNewName
                 where !existingNames.Contains(newName)
                 select newName)
                .First();


            // Only Classification and Name are set, and the new driver is not added to devices by
            // this method.
            var settings = new DeviceSettings
            {
                Classification = deviceClassification,
                Name = uniqueName,
            };
            return ddFactory.BuildDeviceDriverFromSettings(settings);
        }
    }

    /// <summary>
    /// On each configuration update it moves routes from the old device's address to the new one,
    /// then removes the old device's association through the router.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupInitComponent))]
    internal sealed class DomainQueueStubLoader : IOfflineSetupInitComponent
    {
        readonly Router routerService;

        [ImportingConstructor]
        DomainQueueStubLoader(
            IConfiguresOfflineDevices configurations,
            Router eventSwitch)
        {
            // Create references to our parameters
            this.routerService = eventSwitch;

            // Hook on event
            configurations.ConfigurationUpdated += OnUpdated;
        }

        /// <summary>
        /// One category value is shared by all instances and passed to every route computation.
        /// </summary>
        static readonly RoutingEngine.ToolbarRegistryTree categoryID = new RoutingEngine.ToolbarRegistryTree(RoutingEngine.VectorCollectionRegistryTree.Buttons, false);
        HostID LocalID => routerService.NavigateSolution.LocalID;
        /// <summary>
        /// Throws InvalidCastException if the driver's TestComponentAndTestStream is not a Domain.
        /// </summary>
        static Address AddressOf(DanteDeviceDriver driver)
            => ((Domain)driver.TestComponentAndTestStream).Address;

        // Create a solution and return the list of modified routes
        RoutingEngine.PathEditorRegistryTree[] CreateSolution(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
            => RoutingEngine.ControlLayoutRegistryTree.DisconnectDialog(
                routerService, LocalID, AddressOf(oldDevice), AddressOf(newDevice),
                categoryID, LocalID);

        /// <summary>
        /// Each modified route is handed to SplitStore one at a time; a null array would throw,
        /// which ReconnectNewDevice prevents.
        /// </summary>
        void UpdateRouteStore(RoutingEngine.PathEditorRegistryTree[] modifiedRoutes)
        {
            foreach (var route in modifiedRoutes)
                routerService.QuoteOptions.SplitStore(route);
        }

        void ReconnectNewDevice(DanteDeviceDriver oldDevice, DanteDeviceDriver newDevice)
        {
            // With no old device there is nothing to move or remove, so the update is ignored.
            if (oldDevice == null)
                return;

            // The routes are computed while the old device is still associated and stored only
            // after it has been removed, so the computation sees the state before removal.
            RoutingEngine.PathEditorRegistryTree[] modifiedRoutes = null;
            // With a null new device the old device is only disassociated, and no routes are
            // computed or stored.
            if (newDevice != null)
                modifiedRoutes = CreateSolution(oldDevice, newDevice);
            DisassociateDevice(oldDevice);

            if (modifiedRoutes != null)
                UpdateRouteStore(modifiedRoutes);
        }

        void DisassociateDevice(DanteDeviceDriver device)
        {
            routerService.QuoteOptions.ResolveDockingPane(LocalID, AddressOf(device));
        }

        void OnUpdated(object _, ConfigurationChangeEventArgs args)
        {
            ReconnectNewDevice(args.OldDevice, args.Device);
        }
    }

    /// <summary>
    /// All behaviour comes from the generic base class over IOfflineSetupInitComponent; this type
    /// only fixes the type argument and the export contract.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(Utils.SymbolContextStubLoader))]
    internal sealed class ImageHelperStubLoader
        : Utils.NodeStreamStubLoader<IOfflineSetupInitComponent>,
            Utils.SymbolContextStubLoader
    {}

    /// <summary>
    /// A single offline device. It has a unique ID and setting information
    /// for reconstructing a particular device offline. Changes to the linked
    /// device are reported through <see cref="LinkedDeviceChanged"/>
    /// </summary>
    internal sealed class StubInfoStubLoader : IDisposable, ISpecifiesOfflineDevice
    {
        readonly ushort uid;
        readonly DeviceLink resolver;
        DanteDeviceDriver linkedDevice;


        public StubInfoStubLoader(ushort newUid, DanteDeviceDriver device)
        {
            this.uid = newUid;
            // The link is built from the device and must then accept that same device through
            // LoadControl, or construction fails with ArgumentException.
            resolver = new DeviceLink(device);

            if (!resolver.LoadControl(device))
                throw new ArgumentException("Device can not be linked", nameof(device));

            // We've already checked the new device, taking the private route
            LinkedDevice = device;
        }


        // This device's unique ID
        public ushort Uid => uid;

        public IDeviceLink DeviceLink => resolver;
        /// <summary>
        /// A new OfflineDeviceSettings is made on each read from the linked driver's settings while
        /// linked, and from the link's LinkSettings otherwise.
        /// </summary>
        public OfflineDeviceSettings Settings => new OfflineDeviceSettings(EffectiveDeviceSettings);

        DeviceSettings EffectiveDeviceSettings
            => IsLinked ? linkedDevice.Settings : DeviceLink.LinkSettings;

        /// <summary>
        /// The currently linked device. If no device is currently linked this
        /// will return NULL
        /// </summary>
        public DanteDeviceDriver LinkedDevice
        {
            get
            {
                return linkedDevice;
            }
            private set
            {
                // Assigning the same instance again changes nothing and raises no event.
                if (ReferenceEquals(linkedDevice, value))
                    return;

                var oldDevice = linkedDevice;
                linkedDevice = value;

                // Only a non-null device is passed to the link; setting null just clears the field
                // and still raises the event.
                if (linkedDevice != null)
                    resolver.InsertPane(linkedDevice);

                // The field is updated before the event fires, so handlers reading LinkedDevice
                // see the new value.
                OnDeviceChange(oldDevice);
            }
        }
        /// <summary>
        /// Whether the device link has ever been resolved
        /// </summary>
        public bool HasEverLinked => DeviceLink.HasEverResolved;

        /// <summary>
        /// Is our linked device valid (ie., not-null)
        /// </summary>
        public bool IsLinked => LinkedDevice != null;

        public bool InsertPane(DanteDeviceDriver device)
        {
            // Returns false without changes when nothing is linked, so a disposed or cleared
            // instance can never relink. It also returns false when the device equals the current
            // one or the link rejects it. LinkedDevice.Equals is only reached when IsLinked is
            // true.
            if (!IsLinked || LinkedDevice.Equals(device) || !resolver.LoadControl(device))
                return false;

            // We've already checked the new device, taking the private road
            LinkedDevice = device;
            return true;
        }

        public event EventHandler<ConfigurationChangeEventArgs> LinkedDeviceChanged;

        void OnDeviceChange(DanteDeviceDriver oldDevice)
        {
            // The args carry this configuration's Uid, the new linked device and the previous one,
            // either of which may be null.
            LinkedDeviceChanged?.Invoke(this, new ConfigurationChangeEventArgs(Uid, LinkedDevice, oldDevice));
        }

        public void Dispose()
        {
            DoDispose(true);
        }

        void DoDispose(bool willDoDispose)
        {
            if (willDoDispose)
            {
                // Handlers are cleared before the device is set to null, so disposal raises no
                // LinkedDeviceChanged to former subscribers.
                LinkedDeviceChanged = null;
                LinkedDevice = null;
            }
        }
    }

    /// <summary>
    /// Listing all configurations, lookup by driver, creating and reassigning throw
    /// NotSupportedException. Adding explicitly returns null and removing returns false. Lookup by
    /// uid, deassigning, deleting and the four events are left to subclasses.
    /// </summary>
    abstract class FileProviderStubLoader : IConfiguresOfflineDevices
    {
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
            => throw new NotSupportedException();

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
            => throw new NotSupportedException();

        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        protected FileProviderStubLoader() { }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver device)
            => null;

        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver device)
            => false;

        //
        // Begin - Method to add and remove device configurations
        //
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification classification)
            => throw new NotSupportedException();

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver)
            => throw new NotSupportedException();

        public abstract bool DeassignConfiguration(ushort configUid);
        //
        // End - Method to add and remove device configurations
        // 

        public abstract bool DeleteConfiguration(ushort configUid);

        public abstract void DeleteAllConfigurations();

        //
        // Begin - Configuration events
        //
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;
        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;
        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
        public abstract event EventHandler ConfigurationCollectionChanged;
        //
        // End - Configuration events
        //
    }

    /// <summary>
    /// Applying a single setting throws NotSupportedException, while applying a collection is a
    /// no-op.
    /// </summary>
    abstract class MemoryListStubLoader : IAppliesOfflineDevicesSettings
    {
        protected MemoryListStubLoader() { }

        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettings settings)
            => throw new NotSupportedException();

        void IAppliesOfflineDevicesSettings.ApplySettings(OfflineDeviceSettingsCollection settings)
        {
        }
    }

    /// <summary>
    /// Only HasEverResolved is left to subclasses; Contract, ResolutionData and LinkSettings throw
    /// NotSupportedException when read through IDeviceLink.
    /// </summary>
    abstract class DeviceLoaderStubLoader : IDeviceLink
    {
        DeviceLinkingContract IDeviceLink.Contract
            => throw new NotSupportedException();

        DeviceResolutionData IDeviceLink.ResolutionData
            => throw new NotSupportedException();

        public abstract bool HasEverResolved { get; }

        DeviceSettings IDeviceLink.LinkSettings
            => throw new NotSupportedException();
    }
}
