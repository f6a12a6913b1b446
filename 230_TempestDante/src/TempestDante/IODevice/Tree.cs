/*
 * Holds value-equal pairs of two items, stubs device interfaces, hands out meter slot numbers,
 * links Dante drivers to routing devices and publishes the ConMon client.
 * TemplateSerializerConditionSet reads its components through IProvidesMeteredComponents, sizes a
 * SlotRange from their count, and writes the range's numbers into each component's meter slot
 * parameter whenever either side changes, pairing them with ResourceQueueConditionSet.
 * RoutingDeviceAssigner listens both to the routing device registry and to driver integration and
 * renames, so a driver's Name is matched against a routing device's provisional name in whichever
 * order the two arrive. MenuScopeConditionSet is built once through MEF and records itself as the
 * shared instance. On each ConMon client change it passes the client to every imported consumer
 * before raising ClientAvailable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Immutable pair whose equality and hash depend on both items, so instances can serve as
    /// dictionary or set keys or in distinct and grouping queries; both fields are readonly and set
    /// only by the constructor.
    /// </summary>
    internal sealed class FormLayoutConditionSet<T0, T1>
{
        /// <summary>
        /// Hidden from debugger variable views; the value is shown through the property below
        /// instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T1 second;

        [DebuggerHidden]
        public FormLayoutConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 channelParamIdAndParamDriver
        {
            get
            {
                return this.first;
            }
        }

        public T1 renraTroParamIdAttribute
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var item = value as FormLayoutConditionSet<T0, T1>;
            // Returns false for null or for any other type, including a pair with different type
            // arguments; otherwise each item is compared with its type's default comparer, so two
            // null items compare equal.
            return item != null && EqualityComparer<T0>.Default.Equals(this.first, item.first) && EqualityComparer<T1>.Default.Equals(this.second, item.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a per-class seed, then for each item multiplies the running value by the
            // same factor and adds the item's default hash (zero for null). Equal pairs therefore
            // always hash alike, and swapping the items generally changes the hash. Only the seed
            // product is wrapped in unchecked; the later steps follow the project's overflow
            // setting.
            return ((unchecked(-2106197627 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // The null provider means items format with the current culture, and doubled braces
            // produce literal braces; for example, items 3 and "x" give "{
            // channelParamIdAndParamDriver = 3, renraTroParamIdAttribute = x }".
            return string.Format(null, "{{ channelParamIdAndParamDriver = {0}, renraTroParamIdAttribute = {1} }}", new object[] { this.first, this.second });
        }
}


    /// <summary>
    /// Same pair pattern with its own hash seed, exposing its items as grp and componentId.
    /// </summary>
    internal sealed class OutlineTokenConditionSet<T0, T1>
{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T1 second;

        [DebuggerHidden]
        public OutlineTokenConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 grp
        {
            get
            {
                return this.first;
            }
        }

        public T1 componentId
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var item = value as OutlineTokenConditionSet<T0, T1>;
            return item != null && EqualityComparer<T0>.Default.Equals(this.first, item.first) && EqualityComparer<T1>.Default.Equals(this.second, item.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(992558743 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ grp = {0}, componentId = {1} }}", new object[] { this.first, this.second });
        }
}


    /// <summary>
    /// Same pair pattern, but its first item is read through the method at() rather than a
    /// property.
    /// </summary>
    internal sealed class MemoryFactoryConditionSet<T0, T1>
{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T1 second;

        [DebuggerHidden]
        public MemoryFactoryConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        /// <summary>
        /// Returns the first item unchanged.
        /// </summary>
        public T0 at()
        {
            return this.first;
        }

        public T1 paramDrivers
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var item = value as MemoryFactoryConditionSet<T0, T1>;
            return item != null && EqualityComparer<T0>.Default.Equals(this.first, item.first) && EqualityComparer<T1>.Default.Equals(this.second, item.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(1580477706 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ <>h__TransparentIdentifier1 = {0}, paramDrivers = {1} }}", new object[] { this.first, this.second });
        }
}


    /// <summary>
    /// Same shape as MemoryFactoryConditionSet, with au() returning the first item and
    /// paramVersionActionHistory the second.
    /// </summary>
    internal sealed class StreamLoaderConditionSet<T0, T1>
{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T1 second;

        [DebuggerHidden]
        public StreamLoaderConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 au()
        {
            return this.first;
        }

        public T1 paramVersionActionHistory
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var item = value as StreamLoaderConditionSet<T0, T1>;
            return item != null && EqualityComparer<T0>.Default.Equals(this.first, item.first) && EqualityComparer<T1>.Default.Equals(this.second, item.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-1413259768 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ <>h__TransparentIdentifier2 = {0}, paramVersionActionHistory = {1} }}", new object[] { this.first, this.second });
        }
}


    /// <summary>
    /// Shaped like FormLayoutConditionSet but a distinct type with its own seed, so a
    /// SolutionConditionSet never equals a FormLayoutConditionSet holding the same items.
    /// </summary>
    internal sealed class SolutionConditionSet<T0, T1>
{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T1 second;

        [DebuggerHidden]
        public SolutionConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 deviceParamIdAndParamDriver
        {
            get
            {
                return this.first;
            }
        }

        public T1 renraTroParamIdAttribute
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var item = value as SolutionConditionSet<T0, T1>;
            return item != null && EqualityComparer<T0>.Default.Equals(this.first, item.first) && EqualityComparer<T1>.Default.Equals(this.second, item.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-1814385066 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ deviceParamIdAndParamDriver = {0}, renraTroParamIdAttribute = {1} }}", new object[] { this.first, this.second });
        }
}


    /// <summary>
    /// Pair of a meter slot parameter and the slot number to write to it; AssignSlotNumbers builds
    /// one for each zipped element.
    /// </summary>
    internal sealed class ResourceQueueConditionSet<T0, T1>
{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T1 second;

        [DebuggerHidden]
        public ResourceQueueConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 signalLevelParameter
        {
            get
            {
                return this.first;
            }
        }

        public T1 slotNumber
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var item = value as ResourceQueueConditionSet<T0, T1>;
            return item != null && EqualityComparer<T0>.Default.Equals(this.first, item.first) && EqualityComparer<T1>.Default.Equals(this.second, item.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(-936846134 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ signalLevelParameter = {0}, slotNumber = {1} }}", new object[] { this.first, this.second });
        }
}


    /// <summary>
    /// Pair of a routing channel and a channel driver, with the same value equality as the other
    /// pairs.
    /// </summary>
    internal sealed class WindowSerializerConditionSet<T0, T1>
{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]

        readonly T1 second;

        [DebuggerHidden]
        public WindowSerializerConditionSet(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 routingChannel
        {
            get
            {
                return this.first;
            }
        }

        public T1 channelDriver
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var item = value as WindowSerializerConditionSet<T0, T1>;
            return item != null && EqualityComparer<T0>.Default.Equals(this.first, item.first) && EqualityComparer<T1>.Default.Equals(this.second, item.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return ((unchecked(1491576540 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, "{{ routingChannel = {0}, channelDriver = {1} }}", new object[] { this.first, this.second });
        }
}


    /// <summary>
    /// Base for types that must be disposable and declare IProvidesAudioChannelDrivers. Both
    /// channel lists are implemented explicitly and throw, so a subclass has to re-implement the
    /// interface for them to work through an interface reference.
    /// </summary>
    internal abstract class TreeNodeProviderConditionSet : IProvidesAudioChannelDrivers, IDisposable
    {
        /// <summary>
        /// Each subclass decides what is released; the base holds nothing of its own.
        /// </summary>
        public abstract void Dispose();

        protected TreeNodeProviderConditionSet()
        {
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Same stub arrangement for IHostsDanteDeviceIO: reading DanteDeviceIO through the interface
    /// throws NotSupportedException unless a subclass re-implements the interface.
    /// </summary>
    internal abstract class ActivityStackConditionSet : IHostsDanteDeviceIO
    {
        protected ActivityStackConditionSet()
        {
        }

        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Metering client that owns one slot range and keeps each metered component's meter slot
    /// parameter set to a number from that range.
    /// </summary>
    internal class TemplateSerializerConditionSet : MeteringClient
    {
        private readonly IProvidesMeteredComponents meteredComponentsProvider;

        private readonly SlotRange slotRange;

        public TemplateSerializerConditionSet(IProvidesMeteredComponents meteredComponentsProvider, SolteRen.DeviceId deviceId, DanteChannelRanges channelRanges) : base(deviceId, channelRanges)
        {
            this.meteredComponentsProvider = meteredComponentsProvider;
            this.meteredComponentsProvider.MeteredComponentsUpdated += new EventHandler(HandleMeteredComponentsUpdated);
            // The range is sized once from this count, which also includes components whose
            // MeterSlotParameter is null; later MeteredComponentsUpdated events reassign numbers
            // without resizing the range.
            int num = this.meteredComponentsProvider.MeteredComponents.Count<IMeterable>();
            this.slotRange = new SlotRange((uint)num);
            // Subscribed after the range exists; from here on any renumbering is pushed to the
            // parameters.
            this.slotRange.NumbersChanged += new EventHandler(HandleSlotNumbersChanged);
        }

        public override SlotRange SlotRange
        {
            get
            {
                return slotRange;
            }
        }

        /// <summary>
        /// Calls the base first, then removes both handlers so neither the range nor the provider
        /// keeps calling this client. The new delegates match the ones added earlier because
        /// delegate equality compares target and method.
        /// </summary>
        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();
            this.slotRange.NumbersChanged -= new EventHandler(HandleSlotNumbersChanged);
            this.meteredComponentsProvider.MeteredComponentsUpdated -= new EventHandler(HandleMeteredComponentsUpdated);
        }

        /// <summary>
        /// Pairs parameters with numbers in order and asks each parameter to take its number.
        /// </summary>
        private void AssignSlotNumbers(IEnumerable<int> slotNumbers)
        {
            // A lazy query, so each call sees the provider's current components; null parameters
            // are dropped before pairing.
            IEnumerable<MeterSlotDeviceParameter> parameters = this.meteredComponentsProvider.MeteredComponents.Select((IMeterable component) => component.MeterSlotParameter).WhereNotNull<MeterSlotDeviceParameter>();
            // Zip stops at the shorter sequence. Example: four components, one with a null
            // parameter, and a range of four numbers give three pairs using the first three
            // numbers, and the fourth number goes unused.
            foreach (ResourceQueueConditionSet<MeterSlotDeviceParameter, int> current in parameters.Zip(slotNumbers, (parameter, slotNumber) => new ResourceQueueConditionSet<MeterSlotDeviceParameter, int>(parameter, slotNumber)))
            {
                // RequestSet is issued for every pair on each call, even when a parameter already
                // holds that number.
                current.signalLevelParameter.RequestSet(current.slotNumber);
            }
        }

        /// <summary>
        /// A renumbered range triggers a full reassignment from its current numbers.
        /// </summary>
        private void HandleSlotNumbersChanged(object sender, EventArgs e)
        {
            this.AssignSlotNumbers(this.slotRange.Numbers);
        }

        /// <summary>
        /// A change in the component list goes through the same full reassignment, using the
        /// existing range.
        /// </summary>
        private void HandleMeteredComponentsUpdated(object sender, EventArgs e)
        {
            this.AssignSlotNumbers(this.slotRange.Numbers);
        }
}


    /// <summary>
    /// Shared MEF part that gives each hosted Dante device driver the routing device whose
    /// provisional name equals the driver's name, whichever of the two appears first.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceAssigner : DeviceComponentBuilder
    {
        public RoutingDeviceAssigner()
        {
            // Subscribes to the process-wide registry so that routing devices registered after
            // their drivers are still matched.
            RoutingDeviceRegistry.Instance.RegisteredDevice += this.HandleRegisteredDevice;
            RoutingDeviceRegistry.Instance.DeregisteredDevice += this.HandleDeregisteredDevice;
        }

        /// <summary>
        /// Trace source for the assignment messages below, all of which are written at Verbose
        /// level.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);

        /// <summary>
        /// Runs for a newly integrated or renamed driver: looks the driver's name up as a
        /// provisional name and, if one is found, sets that device on the driver's routing host.
        /// </summary>
        private void AssignRoutingDevice(DanteDeviceDriver driver)
        {
            RoutingDevice routingDeviceByProvisionalName = RoutingDeviceRegistry.Instance.GetDeviceByProvisionalName(driver.Name);
            // With no match, the host's current routing device is left untouched and the miss is
            // only logged.
            if (routingDeviceByProvisionalName == null)
            {
                RoutingDeviceAssigner.Trace.TraceEvent(TraceEventType.Verbose, 0, "Found no routing device to assign {0} to.", new object[]
                {
                    driver
                });
                return;
            }
            driver.DanteRoutingDeviceHost.RoutingDevice = routingDeviceByProvisionalName;
            RoutingDeviceAssigner.Trace.TraceEvent(TraceEventType.Verbose, 0, "Assigned existing Dante routing device [{0}] to new driver [{1}].", new object[]
            {
                routingDeviceByProvisionalName,
                driver
            });
        }

        /// <summary>
        /// Runs when a routing device is registered: gives it to every hosted driver whose name
        /// equals its provisional name, replacing any device those drivers already had.
        /// </summary>
        private void AssignToExistingDrivers(RoutingDevice routingDevice)
        {
            string provisionalName = routingDevice.Names.ProvisionalName;
            DanteDeviceDriver[] array = this.FindDriversNamed(provisionalName);
            if (array.Length == 0)
            {
                RoutingDeviceAssigner.Trace.TraceEvent(TraceEventType.Verbose, 0, "Found no existing drivers to assign {0} to.", new object[]
                {
                    provisionalName
                });
                return;
            }
            DanteDeviceDriver[] array2 = array;
            // Every matching driver receives the same routing device object, so several drivers
            // sharing one name share one device.
            for (int i = 0; i < array2.Length; i++)
            {
                DanteDeviceDriver danteDeviceDriver = array2[i];
                danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
                RoutingDeviceAssigner.Trace.TraceEvent(TraceEventType.Verbose, 0, "Assigned new Dante routing device [{0}] to existing driver [{1}].", new object[]
                {
                    routingDevice,
                    danteDeviceDriver
                });
            }
        }

        /// <summary>
        /// Clears the routing device on each driver holding exactly this instance; matching is by
        /// reference, so a distinct but equal device is not cleared.
        /// </summary>
        private void UnassignRoutingDevice(RoutingDevice routingDevice)
        {
            foreach (DanteDeviceDriver current in this.FindDriversAssignedTo(routingDevice))
            {
                current.DanteRoutingDeviceHost.RoutingDevice = null;
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive string comparison. The result is materialised into an array
        /// so the caller can test its length and iterate without querying again.
        /// </summary>
        private DanteDeviceDriver[] FindDriversNamed(string name)
        {
            return DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(driver => driver.Name == name).ToArray<DanteDeviceDriver>();
        }

        /// <summary>
        /// Returns a lazy query that is evaluated against the host's device list only when the
        /// caller iterates it.
        /// </summary>
        private IEnumerable<DanteDeviceDriver> FindDriversAssignedTo(RoutingDevice routingDevice)
        {
            return DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(driver => ReferenceEquals(driver.DanteRoutingDeviceHost.RoutingDevice, routingDevice));
        }

        /// <summary>
        /// Base handling runs before the routing device is looked up.
        /// </summary>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            this.AssignRoutingDevice(danteDeviceDriver);
        }

        /// <summary>
        /// Only a driver that has a host but no routing device is matched again, so renaming an
        /// already assigned driver keeps its earlier device; a null driver reaches the base and is
        /// then skipped.
        /// </summary>
        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged(danteDeviceDriver);
            if (danteDeviceDriver?.DanteRoutingDeviceHost != null && danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null)
            {
                this.AssignRoutingDevice(danteDeviceDriver);
            }
        }

        /// <summary>
        /// Each newly registered routing device is pushed to the drivers that already exist.
        /// </summary>
        private void HandleRegisteredDevice(object sender, RoutingDeviceEventArgs e)
        {
            this.AssignToExistingDrivers(e.RoutingDevice);
        }

        /// <summary>
        /// Deregistration detaches the device from every driver that referenced it.
        /// </summary>
        private void HandleDeregisteredDevice(object sender, RoutingDeviceEventArgs e)
        {
            this.UnassignRoutingDevice(e.RoutingDevice);
        }
    }

    /// <summary>
    /// Shared MEF export of the environment, meant to exist once per process. It limits the network
    /// view to Dante-enabled nodes and forwards each ConMon client change to the imported
    /// consumers.
    /// </summary>
    [Export(typeof(PRIRORA.TempestDante.TempestDanteEnvironment))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuScopeConditionSet : TempestDanteEnvironment, IProvidesConMonClient
    {
        /// <summary>
        /// Filled by MEF import after construction and returned through NetworkActivityHandler.
        /// </summary>
        [Import] private AssemblyOptionsConditionSet networkActivityHandler;
        /// <summary>
        /// Every exported ReferenceFactoryConditionSet; each one is handed the client on every
        /// change.
        /// </summary>
        [ImportMany] private IEnumerable<ReferenceFactoryConditionSet> conMonClientConsumers;

        /// <summary>
        /// Passes the metering server singleton to the base.
        /// </summary>
        private MenuScopeConditionSet() : base(MeteringServer.Instance)
        {
            // This registration happens before the singleton check below.
            ConMonClientProvider.Instance.RegisterProvider(this);
            lock(instanceLock)
            {
                // A second construction throws here, and the first instance stays recorded.
                if (instance != null)
                {
                    throw new InvalidOperationException($"{GetType()} has already been initialised");
                }
                instance = this;
            }
        }

        private static readonly object instanceLock = new object();
        private static MenuScopeConditionSet instance;

        /// <summary>
        /// Returns the single constructed instance under the same lock; the assertion flags reads
        /// made before the constructor has run.
        /// </summary>
        internal static MenuScopeConditionSet ListPackage
        {
            get
            {
                lock(instanceLock)
                {
                    PriroraAssert.Assert(instance != null, "TempestDanteEnvironment Instance used before construction.");
                    return instance;
                }
            }
        }

        public override string Name => "Tempest Dante I/O device client";
        /// <summary>
        /// Both the configuration flag and the base setting must be true; when the configuration
        /// flag is false the base property is not read at all.
        /// </summary>
        public override bool MeteringIsEnabled => EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled && base.MeteringIsEnabled;

        /// <summary>
        /// One filter that keeps only nodes whose device is Dante-enabled, built once per instance.
        /// </summary>
        private readonly NodeFilterSpecification nodeFilters = new NodeFilterSpecification(
            new NodeFilter(node => node.Device.IsDanteEnabled));

        public override NodeFilterSpecification NodeFilters
        {
            get
            {
                return nodeFilters;
            }
        }

        protected override IHandlesNetworkActivity NetworkActivityHandler => networkActivityHandler;

        /// <summary>
        /// The base runs first so that ConMonClient holds the new value. Every consumer then
        /// receives it, even when it is null, and ClientAvailable is raised only for a non-null
        /// client.
        /// </summary>
        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();
            foreach (ReferenceFactoryConditionSet consumer in conMonClientConsumers)
            {
                consumer.ClosePage(base.ConMonClient);
            }
            if (base.ConMonClient != null)
            {
                OnClientAvailable();
            }
        }
        /// <summary>
        /// Explicit interface members expose the base's client and availability flag without adding
        /// them to this class's public surface.
        /// </summary>
        Client IProvidesConMonClient.Client => base.ConMonClient;

        private EventHandler clientAvailable;

        /// <summary>
        /// Lock-free add and remove: each takes a snapshot of the handler list, builds the combined
        /// list, and stores it only if the field still holds that snapshot. If another thread
        /// changed the field in the meantime, the loop retries with the newer value.
        /// </summary>
        public event EventHandler ClientAvailable
        {
            add
            {
                EventHandler eventHandler = this.clientAvailable;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler combined = (EventHandler) Delegate.Combine(eventHandler2, value);
                    // CompareExchange returns the value it found, so a result equal to the
                    // snapshot means the swap took effect.
                    eventHandler = Interlocked.CompareExchange(ref this.clientAvailable, combined, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler eventHandler = this.clientAvailable;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler combined = (EventHandler) Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref this.clientAvailable, combined, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        private void OnClientAvailable()
        {
            // The field is read once, so a handler removed on another thread after that read may
            // still be called this time; nothing happens when no handler is attached.
            this.clientAvailable?.Invoke(this, EventArgs.Empty);
        }
        bool IProvidesConMonClient.ClientIsAvailable => base.ClientIsAvailable;
    }
}
