using System;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// The process's one view of the Dante API: the runtime and the objects that work through it
    /// (the network browser, the domain handler, the routing devices), each built on first use
    /// over the process's Dante environment.
    /// </summary>
    public static class DanteAPI
    {
        private static readonly Lazy<BrowserConfig> browserConfig = new Lazy<BrowserConfig>(() => new BrowserConfig());

        private static readonly Lazy<Browser> browser = new Lazy<Browser>(() =>
            new Browser(DapiEnvironmentAccessor.Instance.DapiEnvironment, BrowserConfig.BrowseForSdps, DanteRuntime));

        private static readonly Lazy<DomainHandler> domainHandler = new Lazy<DomainHandler>(() =>
            new DomainHandler(DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteRuntime));

        private static readonly Lazy<Devices> devices = new Lazy<Devices>(() =>
            new Devices(DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteRuntime));

        public static DanteRuntime DanteRuntime => DanteRuntimeAccessor.Instance.DanteRuntime;

        /// <summary>
        /// The settings the browser is built with; set them before the browser is first used.
        /// </summary>
        public static BrowserConfig BrowserConfig => browserConfig.Value;

        public static Browser Browser => browser.Value;

        public static DomainHandler DomainHandler => domainHandler.Value;

        public static Devices Devices => devices.Value;

        /// <summary>
        /// Whether the routing devices have been built, that is, whether routing has been used.
        /// </summary>
        public static bool DevicesExists => devices.IsValueCreated;

        public static NetworkInterfaceManager NetworkInterfaceManager => NetworkInterfaceManager.Instance;

        private static readonly Lazy<ClientConfig> conMonClientConfig = new Lazy<ClientConfig>(() =>
            new ClientConfig(ProcessUtil.ExecutableName, VendorMessageHandlerCollection.Instance, null));

        private static readonly object conMonClientLock = new object();
        private static Client conMonClient;

        /// <summary>
        /// The settings the process's ConMon client is built with; set them before
        /// <see cref="StartConMonClient"/>.
        /// </summary>
        public static ClientConfig ConMonClientConfig => conMonClientConfig.Value;

        /// <summary>
        /// The process's ConMon client; null until <see cref="StartConMonClient"/> has built it.
        /// </summary>
        public static Client ConMonClient => conMonClient;

        public static bool ConMonClientExists => conMonClient != null;

        /// <summary>
        /// Builds the process's ConMon client on its first call and connects it.
        /// </summary>
        public static void StartConMonClient()
        {
            Client client;
            lock (conMonClientLock)
            {
                client = conMonClient ?? (conMonClient = new Client(ConMonClientConfig, DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteRuntime));
            }
            client.AutoConnect();
        }

        /// <summary>
        /// Starts the browser on the configured network interfaces.
        /// </summary>
        public static bool StartBrowsing() => Browser.Start(NetworkInterfaceManager.NetworkInterfaceIndices);

        public static bool StopBrowsing() => Browser.Stop();

        /// <summary>
        /// A new client of the ConMon manager, named after this process; the caller disposes it.
        /// </summary>
        public static ConMonManagerClient CreateConMonManagerClientInstance()
        {
            return new ConMonManagerClient(DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteRuntime, ProcessUtil.ExecutableName);
        }
    }
}
