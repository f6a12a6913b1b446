using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
    public class AspectOptions
    {
        /// <summary>
        /// Network aggregate.
        /// </summary>
        readonly IManagesNetwork network;

        /// <summary>
        /// Server bridge aggregate.
        /// </summary>
        readonly MethodDesigner serverBridge;

        readonly AssignerRegularity regularity;

        /// <summary>
        /// Domains, keyed by domain index.
        /// </summary>
        readonly Dictionary<int, DomainDevice> domains =
            new Dictionary<int, DomainDevice>();


        #region Constructors

        /// <summary>
        /// Initialises a new instance of the AspectOptions class.
        /// </summary>
        /// <param name="network">Network aggregate.</param>
        /// <param name="deviceDatabase">Device database.</param>
        /// <param name="serverBridge">Server bridge aggregate.</param>
        /// <param name="regularity">Network level.</param>
        public AspectOptions(IManagesNetwork network,
            TreeNodeDictionary deviceDatabase,
            MethodDesigner serverBridge,
            AssignerRegularity regularity)
        {
            this.network = network;
            this.serverBridge = serverBridge;

            this.regularity = regularity;

            // The functions are created here and no reference is kept to them. They are expected
            // to stay alive through the subscriptions they make to the device table or database.
            AspectOptions.CreateFunctions(deviceDatabase);

            // Handlers are hooked up before existing devices are connected. A device added in
            // between may be connected by both paths; the equality check in DomainDevice.Device
            // makes that harmless.
            deviceDatabase.QuoteStub.uriHandle +=
                OnDeviceAdded;
            deviceDatabase.QuoteStub.pathCache +=
                OnDeviceRemoved;

            foreach (ResourceType device in deviceDatabase.QuoteStub)
            {
                ConnectDevice(device);
            }
        }

        /// <summary>
        /// Trace source of this class.
        /// </summary>
        static readonly SeverityTraceSource ClassificationsTrace =
            SeverityTraceSource.AttachFile<AspectOptions>();

        #endregion

        #region Assigner Functions

        /// <summary>
        /// Allocates assigner functions.
        /// </summary>
        static void CreateFunctions(TreeNodeDictionary deviceDatabase)
        {
            new CommandOptions(
                AssignerRegularity.Device,
                0,
                0,
                deviceDatabase.QuoteStub);
            new LineType(
                AssignerRegularity.Device,
                0,
                0,
                deviceDatabase);
            new DeploymentService(
                AssignerRegularity.Device,
                0,
                0,
                deviceDatabase.QuoteStub);
        }

        #endregion

        #region Domain Handling Methods

        /// <summary>
        /// Attaches a device to its domain.
        /// </summary>
        /// <param name="device">The device.</param>
        void ConnectDevice(ResourceType device)
        {
            // The device's domain id picks which domain it goes into; one domain holds only one
            // device at a time.
            ushort domainId = device.DisableConfig;

            DomainDevice domain;

            lock (this.domains)
            {
                if (!this.domains.TryGetValue(
                    domainId, out domain))
                {
                    // Domains are created on first use and never removed, so a domain id keeps its
                    // function index across reconnects.
                    domain = this.CreateDomain(domainId);
                    this.domains[domainId] = domain;
                }

                // A second device with the same domain id takes the place of the first one, whose
                // parameters and channels are removed.
                domain.Device = device;
            }
        }

        /// <summary>
        /// Detaches a device from its domain.
        /// </summary>
        /// <param name="device">The device.</param>
        void DisconnectDevice(ResourceType device)
        {
            ushort domainId = device.DisableConfig;

            DomainDevice domain;

            lock (this.domains)
            {
                if (!this.domains.TryGetValue(
                    domainId, out domain))
                {
                    // Removing a device whose domain was never created is traced as an error and
                    // otherwise ignored.
                    AspectOptions.ClassificationsTrace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Attempted to disconnect unknown device");

                    return;
                }

                // The domain is cleared even if a different device with the same domain id has
                // taken it over since.
                domain.Device = null;
            }
        }

        /// <summary>
        /// Creates a domain.
        /// </summary>
        /// <param name="domainId">The domain index.</param>
        /// <returns>The new domain.</returns>
        DomainDevice CreateDomain(ushort domainId)
        {
            return new DomainDevice(
                this.network,
                this.regularity,
                domainId,
                this.serverBridge);
        }

        #endregion

        #region Device Handling Methods

        /// <summary>
        /// A device has been added.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            AspectOptions.ClassificationsTrace.TraceEvent(
              TraceEventType.Information,
              0, "{0} added", e.AttachFile.Rebuild);
            // An added device is not connected here. It is connected only when its database
            // changes, through OnDeviceDatabaseChanged.
            e.AttachFile.previousUri
                += OnDeviceDatabaseChanged;
        }

        /// <summary>
        /// A device has been removed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            AspectOptions.ClassificationsTrace.TraceEvent(
              TraceEventType.Information,
              0,
              "{0} removed", e.AttachFile.Rebuild);
            // Unsubscribes before disconnecting, so a late database change can't connect the
            // device again.
            e.AttachFile.previousUri
                -= OnDeviceDatabaseChanged;
            this.DisconnectDevice(e.AttachFile);
        }

        /// <summary>
        /// Device has a new custom database.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void OnDeviceDatabaseChanged(object sender, DeviceEventArgs e)
        {
            // Each database change reconnects the device; if it is already in its domain this does
            // nothing.
            ConnectDevice(e.AttachFile);
        }

        #endregion

    }
}
