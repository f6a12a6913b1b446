/*
 * Handles browsed network devices by reconciling them with device drivers.
 * SelectionSiteEditorSerializer is the entry point: it turns a browsed device into
 * BrowsedDeviceProperties and queues the work on DriverOperationQueue.
 * GroupManagerEditorSerializer then deletes or reports incompatible drivers, refreshes the
 * existing ones, and says whether new drivers may be built. SelectionSiteEditorSerializer then
 * asks QueueInfoEditorSerializer to build only the driver types that are still missing.
 * MemoryDictionaryEditorSerializer integrates or updates a single driver through short-lived
 * nested helpers. Those helpers use the shared environment, gateway and client held by
 * DeploymentSetEditorSerializer, so ConnectDatabase must supply a client before channel
 * subscriptions can be made.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// DeploymentSetEditorSerializer
    /// </summary>
    [Export(typeof(ClientCollectionEditorSerializer))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeploymentSetEditorSerializer : IPartImportsSatisfiedNotification, ClientCollectionEditorSerializer
    {
        #region Fields

        /// <summary>
        /// Filled in by MEF before OnImportsSatisfied runs. Every use of the environment in this
        /// file goes through OrderAssistant, which asserts that this import has been set.
        /// </summary>
        [Import]
        private IEnvironment generatorInstance;
        /// <summary>
        /// Stays null until ConnectDatabase is called.
        /// BuilderServiceEditorSerializer.InsertIconAndReplaceBuilder dereferences it whenever
        /// QuoteTreeNode is true.
        /// </summary>
        private Client queryHeader;

        /// <summary>
        /// Both objects are created once in the constructor. Because the part is Shared, every
        /// importer in the same container sees the same gateway and the same
        /// ReferenceScopeEditorSerializer.
        /// </summary>
        private readonly RenraTroMessagingGateway valuesPosition;
        private readonly ReferenceScopeEditorSerializer uriCache;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentSetEditorSerializer"/> class.
        /// </summary>
        private DeploymentSetEditorSerializer()
        {
            // The gateway exists before MEF satisfies imports, so OnImportsSatisfied can register
            // it straight away.
            valuesPosition = new RenraTroMessagingGateway();
            uriCache = new ReferenceScopeEditorSerializer();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter is private, so the only way to change the client from outside is the explicit
        /// ConnectDatabase implementation.
        /// </summary>
        public Client ConMonClient
        {
            get { return queryHeader; }
            private set { queryHeader = value; }
        }

        /// <summary>
        /// Gets a value indicating whether QuoteTreeNode.
        /// </summary>
        public bool QuoteTreeNode
        {
            // This is the inverse of uriCache.LoadAssistant. It decides whether a newly integrated
            // driver gets a channel subscription through ConMonClient.
            get { return !uriCache.LoadAssistant; }
        }

        public RenraTroMessagingGateway QuoteResource
        {
            get
            {
                RenraTroMessagingGateway lQuoteResource = valuesPosition;
                // valuesPosition is readonly and set in the constructor, so this assert can only
                // fail if construction was bypassed.
                PriroraAssert.Assert(lQuoteResource != null);

                return lQuoteResource;
            }
        }

        public IEnvironment OrderAssistant
        {
            get
            {
                IEnvironment lOrderAssistant = generatorInstance;
                // This fails if the part is used before MEF has satisfied its imports, for example
                // if a constructor read this property.
                PriroraAssert.Assert(lOrderAssistant != null);

                return lOrderAssistant;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Called when [imports satisfied].
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Registration happens here rather than in the constructor because it needs the
            // imported environment, which is only available after composition.
            OrderAssistant.Services.Register(QuoteResource);
        }


        /// <summary>
        /// This is an explicit interface implementation. It can only be reached through a
        /// ClientCollectionEditorSerializer reference, which is one of the two contracts this part
        /// is exported under.
        /// </summary>
        void ClientCollectionEditorSerializer.ConnectDatabase(Client parentUri)
        {
            // The client is stored first so that the forwarded call and any later subscriptions in
            // InsertIconAndReplaceBuilder all use the same client instance.
            ConMonClient = parentUri;
            ((ClientCollectionEditorSerializer)uriCache)?.ConnectDatabase(ConMonClient);
            // The client is added to the environment services so that other parts resolving
            // services from the environment can obtain it.
            OrderAssistant.Services.Register(parentUri);
        }

        #endregion
    }

    /// <summary>
    /// Encapsulates a factory for creating device drivers for specifically-designated device drivers.
    /// A factory is defined per derived DeviceDriver class; all of a device driver's dependencies
    /// are loaded as services in the composition container. A factory is also defined for state
    /// wherein a device driver cannot be used but nonetheless needs to be represented. If
    /// the integration environment does not contain a factory for a particular device type,
    /// it assumes that the device driver cannot be used and need not be represented.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MemoryDictionaryEditorSerializer
    {
        #region Fields

        /// <summary>
        /// This shared environment is passed to every BuilderServiceEditorSerializer and
        /// EmulatorInvokerEditorSerializer this class creates.
        /// </summary>
        private readonly DeploymentSetEditorSerializer cancelAvailable;

        private static readonly System.Diagnostics.TraceSource Logger =
            new SeverityTraceSource("TempestDante.IODevice.Construction.DeviceDriverIntegrator");

        #endregion

        #region Constructors

        /// <summary>
        /// MEF supplies the shared DeploymentSetEditorSerializer instance, so every integration
        /// uses the same environment and client.
        /// </summary>
        [ImportingConstructor]
        private MemoryDictionaryEditorSerializer(DeploymentSetEditorSerializer parentUri)
        {
            cancelAvailable = parentUri;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Registers all services required for a DeviceDriver.
        /// </summary>
        /// <param name="parentUri">Device driver.</param>
        /// <param name="cancelAvailable">Device origin.</param>
        /// <returns>
        ///   <see langword="true"/> if device driver integrates into the integration environment;
        ///   otherwise, <see langword="false"/>.
        /// </returns>
        public bool PublishSelection(DanteDeviceDriver parentUri, DeviceOrigin cancelAvailable)
        {
            // The null check is reported twice, by assert and by error trace.
            PriroraAssert.Assert(parentUri != null, "deviceDriver != null");
            
            if (parentUri == null)
            {
                Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device Driver is Null.");
            }
            
            // A new builder is created for each call. Disposing it only drops its references to
            // the driver and environment after the integration result has been read.
            using (var buildProcess = new BuilderServiceEditorSerializer(parentUri, cancelAvailable, this.cancelAvailable))
            {
                return buildProcess.AllocateTreeNodeAndReplaceBuilder();
            }
        }

        /// <summary>
        /// Update an existing device driver.
        /// </summary>
        /// <param name="parentUri">Dante device driver.</param>
        /// <param name="cancelAvailable">Browsed device properties.</param>
        /// <returns><see langword="true"/> if successful; <see langword="false"/> otherwise.</returns>
        public bool UncheckStream(DanteDeviceDriver parentUri, BrowsedDeviceProperties cancelAvailable)
        {
            PriroraAssert.Assert(parentUri != null, "deviceDriver != null");
            PriroraAssert.Assert(cancelAvailable != null, "browsedDeviceProperties != null");

            // The browsed properties are applied to the driver before metering is attempted, so
            // the metering client is built from the updated driver state.
            parentUri.FindPageAndReplaceBuilder(cancelAvailable);

            // The result is false only when the driver has not been browsed. A metering failure is
            // only traced and still returns true.
            using (var invokeUpdate = new EmulatorInvokerEditorSerializer(parentUri, this.cancelAvailable))
            {
                return invokeUpdate.JoinStubAndReplaceBuilder();
            }
        }
        #endregion

        #region BuilderServiceEditorSerializer
        /// <summary>
        /// A one-shot helper that holds one driver, its origin and the environment for a single
        /// integration run.
        /// </summary>
        private sealed class BuilderServiceEditorSerializer : DisposableObject
        {
            #region Fields

            private DanteDeviceDriver filterCountAndsessionPosition;

            private readonly DeviceOrigin previousSyncObjectAndsessionPosition;

            private DeploymentSetEditorSerializer wrapperInitializedAndcontainerDisposed;
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="BuilderServiceEditorSerializer"/> class.
            /// </summary>
            /// <param name="parentUri">Device driver.</param>
            /// <param name="cancelAvailable">Device origin.</param>
            /// <param name="containerDisposed">Integration environment.</param>
            public BuilderServiceEditorSerializer(DanteDeviceDriver parentUri, DeviceOrigin cancelAvailable, DeploymentSetEditorSerializer containerDisposed)
            {
                PriroraAssert.Assert(parentUri != null, "deviceDriver != null");
                PriroraAssert.Assert(containerDisposed != null, "environment != null");
                if (parentUri == null)
                {
                    Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device Driver is Null.");
                }
                if (containerDisposed == null)
                {
                    Logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Integration Environment is Null.");
                }
                filterCountAndsessionPosition = parentUri;
                previousSyncObjectAndsessionPosition = cancelAvailable;
                wrapperInitializedAndcontainerDisposed = containerDisposed;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Builds things the device driver needs in the environment. This method should be called before
            /// any device driver-specific services are registered.
            /// </summary>
            /// <returns><see langword="true"/> if successful; <see langword="false"/> otherwise.</returns>
            public bool AllocateTreeNodeAndReplaceBuilder()
            {
                // If integration fails, the error is traced and false is returned, and none of the
                // grouping, subscription or metering steps run.
                if (!filterCountAndsessionPosition.IntegrateIntoEnvironment(wrapperInitializedAndcontainerDisposed.OrderAssistant))
                {
                    Logger.
                        TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Device driver for {0} failed to integrate into environment.",
                                   filterCountAndsessionPosition.Name);
                    return false;
                }
                // Order matters: the group assignment and subscription run only after
                // IntegrateIntoEnvironment has succeeded, and metering comes last.
                BatchBuildViewAndReplaceBuilder();
                InsertIconAndReplaceBuilder();

                using (var invokeUpdate = new EmulatorInvokerEditorSerializer(filterCountAndsessionPosition, wrapperInitializedAndcontainerDisposed))
                {
                    // The metering result is ignored, so integration reports true even for a
                    // driver that has not been browsed yet.
                    invokeUpdate.JoinStubAndReplaceBuilder();
                }

                return true;
            }

            private void BatchBuildViewAndReplaceBuilder()
            {
                // The grouping id comes from the device origin. The driver's host address is then
                // placed in that group through the NetManager service, which must already be
                // registered in the environment.
                var groupingId = GroupingIdsProvider.Instance.GetGroupingId(previousSyncObjectAndsessionPosition);
                wrapperInitializedAndcontainerDisposed.OrderAssistant.Services.Get<NetManager>().Domains.AssignToGroup(filterCountAndsessionPosition.NetHost.Address, groupingId);
            }

            private void InsertIconAndReplaceBuilder()
            {
                // When QuoteTreeNode is true, this requires ConMonClient to have been set by
                // ConnectDatabase beforehand. The subscription covers both channel directions for
                // the driver's name.
                if (wrapperInitializedAndcontainerDisposed.QuoteTreeNode)
                {
                    wrapperInitializedAndcontainerDisposed.ConMonClient.DeviceChannelSubscriber.Subscribe(
                        new SubscriptionRequest(SolteRen.ConMon.ChannelType.Both, filterCountAndsessionPosition.Name));
                }
            }

            #endregion

            #region Overrides

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    // Only the managed path clears the references. The finally block makes sure
                    // the base class disposal still runs if clearing throws.
                    if (canDisposeManagedResources)
                    {
                        filterCountAndsessionPosition = null;
                        wrapperInitializedAndcontainerDisposed = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
            #endregion
        }
        #endregion
        #region EmulatorInvokerEditorSerializer
        /// <summary>
        /// A one-shot helper that connects a browsed driver to the metering server.
        /// </summary>
        private sealed class EmulatorInvokerEditorSerializer : DisposableObject
        {
            #region Fields

            private DanteDeviceDriver filterCountAndsessionPosition;
            
            private DeploymentSetEditorSerializer wrapperInitializedAndcontainerDisposed;
            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="EmulatorInvokerEditorSerializer"/> class.
            /// </summary>
            /// <param name="parentUri">Dante device driver.</param>
            /// <param name="cancelAvailable">Integration environment.</param>
            public EmulatorInvokerEditorSerializer(DanteDeviceDriver parentUri, DeploymentSetEditorSerializer cancelAvailable)
            {
                PriroraAssert.Assert(parentUri != null, "deviceDriver != null");
                PriroraAssert.Assert(cancelAvailable != null, "environment != null");

                filterCountAndsessionPosition = parentUri;
                wrapperInitializedAndcontainerDisposed = cancelAvailable;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Updates the device driver in the environment.
            /// </summary>
            /// <returns><see langword="true"/> if successful; <see langword="false"/> otherwise.</returns>
            public bool JoinStubAndReplaceBuilder()
            {
                // A driver that has not been browsed is skipped, with no metering, and the method
                // returns false.
                if (!filterCountAndsessionPosition.HasBeenBrowsed)
                {
                    return false;
                }

                UncheckTextFileAndReplaceBuilder();

                return true;
            }

            private void UncheckTextFileAndReplaceBuilder()
            {
                // If the metering server has not started, metering is skipped silently and
                // JoinStubAndReplaceBuilder still returns true.
                if (!PRIRORA.TempestDante.Metering.MeteringServer.Instance.IsStarted)
                {
                    return;
                }
                DeviceId danteDeviceId = filterCountAndsessionPosition.DanteDeviceId;
                PriroraAssert.Assert(danteDeviceId != null, "danteDeviceId != null");

                // The metering client is built from the driver, its device id and its channel
                // ranges. A refused connection is only traced and does not change the caller's
                // result.
                if (!PRIRORA.TempestDante.Metering.MeteringServer.Instance.ConnectClient(new SelectionEditorEditorSerializer(filterCountAndsessionPosition, danteDeviceId, filterCountAndsessionPosition.DanteChannelRanges)))
                {
                    Logger.
                        TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                   "Failed to configure channel metering for Dante device \"{0}\".",
                                   filterCountAndsessionPosition.Name);
                }
            }
            #endregion

            #region Overrides

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        filterCountAndsessionPosition = null;
                        wrapperInitializedAndcontainerDisposed = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Sits between Browsing and DeviceDrivers.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupManagerEditorSerializer
    {
        #region Fields

        /// <summary>
        /// Both fields are filled through the private [Import] properties below, not through a
        /// constructor.
        /// </summary>
        private MemoryDictionaryEditorSerializer cancelAvailable;
        private ConfigResolverEditorSerializer containerDisposed;

        /// <summary>
        /// The source is created at Warning level, which matches the Warning and Error events this
        /// class writes.
        /// </summary>
        private static readonly System.Diagnostics.TraceSource Logger =
            new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater",
                                    System.Diagnostics.SourceLevels.Warning);

        #endregion

        #region Properties

        [Import]
        private MemoryDictionaryEditorSerializer DeviceDriverIntegrator
        {
            get { return cancelAvailable; }
            set { cancelAvailable = value; }
        }

        [Import]
        private ConfigResolverEditorSerializer DeviceDriverDestroyer
        {
            get { return containerDisposed; }
            set { containerDisposed = value; }
        }

        #endregion

        /// <summary>
        /// Updates or builds device drivers based on the specified browsed device properties.
        /// </summary>
        /// <param name="parentUri">Properties for existing or new device driver instances (must not be null).</param>
        /// <returns>The existing device drivers for the browsed device.</returns>
        public HashSet<DanteDeviceDriver> UncheckStream(BrowsedDeviceProperties parentUri, out bool cancelAvailable)
        {
            // The out flag means new drivers may be built. It starts true and is only cleared when
            // an incompatible driver has already been browsed.
            cancelAvailable = true;
            HashSet<DanteDeviceDriver> incompatibleDeviceDrivers;
            // The lookup returns the compatible drivers and passes the incompatible ones back
            // through the out parameter, which may be null.
            var existingDeviceDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(parentUri, out incompatibleDeviceDrivers);
            if (incompatibleDeviceDrivers != null)
            {
                foreach (DanteDeviceDriver danteDeviceDriver in incompatibleDeviceDrivers)
                {
                    // For example, with two incompatible drivers where only one has been browsed,
                    // the unbrowsed one is destroyed, the browsed one stays, and the flag becomes
                    // false.
                    if (danteDeviceDriver.HasBeenBrowsed)
                    {
                        Logger.
                            TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                       "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, " +
                                       "so can not be removed; it's not safe to create new drivers.", parentUri, danteDeviceDriver);
                        cancelAvailable = false;
                    }
                    else
                    {
                        Logger.
                            TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                       "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", parentUri,
                                       danteDeviceDriver);
                        // Only unbrowsed incompatible drivers are handed to the destroyer.
                        DeviceDriverDestroyer.PublishSelection(danteDeviceDriver);
                    }
                }
            }
            // Existing drivers are refreshed even when the flag is false. Only the building of new
            // drivers is blocked.
            LoadMenu(existingDeviceDrivers, parentUri);
            return existingDeviceDrivers;
        }

        private void LoadMenu(IEnumerable<DanteDeviceDriver> parentUri, BrowsedDeviceProperties cancelAvailable)
        {
            // If the device cannot be found, every driver below is given this default status.
            PRIRORA.DanteDotNet.Browsing.NodeNetworkStatus lDanteNetworkStatus = default(PRIRORA.DanteDotNet.Browsing.NodeNetworkStatus);

            SolteRen.Browsing.Device device = PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(cancelAvailable.DeviceId);

            if (device != null)
            {
                lDanteNetworkStatus = PRIRORA.DanteDotNet.DanteAPI.Browser.GetNetworkNodeNetworkStatus(device);
            }

            foreach (var danteDeviceDriver in parentUri)
            {
                // The rename decision is taken before the driver is updated, comparing the
                // driver's current name with the browsed name.
                bool renameDeviceDriver = !danteDeviceDriver.Name.Equals(cancelAvailable.Name);

                // Note: When upgrading badly configured devices we can get an existing driver that does not like the browsed device properties.
                if (danteDeviceDriver.HasBeenBrowsed)
                {
                    // A browsed driver applies the properties itself. An unbrowsed driver goes
                    // through the integrator, which also attempts metering.
                    danteDeviceDriver.UncheckProcessAndReplaceBuilder(cancelAvailable);
                }
                else
                {
                    DeviceDriverIntegrator.UncheckStream(danteDeviceDriver, cancelAvailable);
                }
                // For example, with a driver named "A", a browsed name "B", and the driver not
                // applying "A", the driver is renamed to "B". If the driver is currently applying
                // its own name "A", the rename is skipped.
                if (renameDeviceDriver
                    && !danteDeviceDriver.IsApplyingName(danteDeviceDriver.Name))
                {
                    danteDeviceDriver.Name = cancelAvailable.Name;
                }
                //Handle possible resume after failure
                if (danteDeviceDriver.IsApplyingName(cancelAvailable.Name))
                {
                    danteDeviceDriver.ClearApplyingName();
                }

                // Every driver is given the same status, whether or not it was renamed.
                danteDeviceDriver.NodeNetworkStatus = lDanteNetworkStatus;
            }
        }
    }

    /// <summary>
    /// Handles updating or building device drivers as a diagnostic name and device ID (IP address) are available.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectionSiteEditorSerializer
    {
        #region Fields

        /// <summary>
        /// cancelAvailable reconciles existing drivers, and containerDisposed builds new drivers
        /// for the types that are missing.
        /// </summary>
        private readonly GroupManagerEditorSerializer cancelAvailable;
        private readonly QueueInfoEditorSerializer containerDisposed;

        /// <summary>
        /// The source is created at Information level, while every event this class writes is
        /// Verbose.
        /// </summary>
        private static readonly System.Diagnostics.TraceSource Logger =
            new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler",
                                    System.Diagnostics.SourceLevels.Information);
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionSiteEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">The device driver updater.</param>
        /// <param name="cancelAvailable">Device driver destroyer.</param>
        [ImportingConstructor]
        internal SelectionSiteEditorSerializer(GroupManagerEditorSerializer parentUri, QueueInfoEditorSerializer cancelAvailable)
        {
            this.cancelAvailable = parentUri;
            containerDisposed = cancelAvailable;
        }

        #endregion

        /// <summary>
        /// Handles a browsed device by updating or building device drivers.
        /// </summary>
        /// <param name="parentUri">Browsed device.</param>
        public void UncheckStream(SolteRen.Browsing.Device parentUri)
        {
            PriroraAssert.Assert(parentUri != null, "browsedDevice != null");

            // Null means browsing has not yet provided all the required properties. Nothing is
            // queued, and a later browse event can retry.
            BrowsedDeviceProperties properties = BrowsedDeviceProperties.LoadMenu(parentUri);
            if (properties == null)
            {
                Logger.
                    TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                               "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.",
                               parentUri);
                return;
            }

            // The work is deferred to DriverOperationQueue. The delegate captures the browsed
            // device and its properties, and runs when the queue executes it, not during this
            // call.
            DriverOperationQueue.Instance.EnqueueAction(delegate
                                                                         {
                                                                             Logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                                                                               0,
                                                                                               "UpdateOrBuildDeviceDrivers({0})", parentUri);
                                                                             bool lError;
                                                                             // lError receives GroupManagerEditorSerializer's
                                                                             // "may build" flag: it is true when building is
                                                                             // allowed.
                                                                             var updatedDrivers =
                                                                                 cancelAvailable.UncheckStream(properties, out lError);
                                                                             // False means a browsed incompatible driver still
                                                                             // exists, so no new drivers are built for this
                                                                             // device.
                                                                             if (!lError)
                                                                             {
                                                                                 Logger.
                                                                                     TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                                                                                "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", parentUri,
                                                                                                properties);
                                                                                 return;
                                                                             }
                                                                             // The drivers that were already updated are passed
                                                                             // in so that only the missing driver types get
                                                                             // built.
                                                                             var builtDrivers =
                                                                                 GenerateAssembly(properties,
                                                                                                             updatedDrivers);
                                                                             Logger.
                                                                                 TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                                                                            "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", parentUri, builtDrivers.Count,
                                                                                            properties);
                                                                         });
        }

        /// <summary>
        /// Updates only the network status of the drivers found by device name. It does not build,
        /// rename or delete anything.
        /// </summary>
        public void LoadMenu(SolteRen.Browsing.Device parentUri, PRIRORA.DanteDotNet.Browsing.NodeNetworkStatus cancelAvailable)
        {
            foreach (DanteDeviceDriver danteDeviceDriver in
                DeviceDriverLookup.Instance.GetDeviceDrivers(parentUri.Name, false))
            {
                Logger.
                    TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Updating device driver {0} with device network status {1}",
                               danteDeviceDriver, cancelAvailable);
                danteDeviceDriver.NodeNetworkStatus = cancelAvailable;
            }
        }

        private HashSet<DanteDeviceDriver> GenerateAssembly(
            BrowsedDeviceProperties parentUri,
            HashSet<DanteDeviceDriver> cancelAvailable)
        {
            PriroraAssert.Assert(parentUri != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(cancelAvailable != null, "existingDeviceDrivers != null");

            // The set is keyed on each driver's runtime type. For example, with existing drivers
            // of types X and X, the set is {X}, so the predicate rejects X and accepts any other
            // type Y.
            var existingTypes = new HashSet<Type>(cancelAvailable.Select(driver => driver.GetType()));
            // The builder receives the properties and the predicate, and the set it returns is
            // what the caller counts in its trace.
            return containerDisposed.UncheckStream(parentUri, type => !existingTypes.Contains(type));
        }
    }
}
