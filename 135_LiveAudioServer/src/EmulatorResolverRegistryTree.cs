/*
 * Sets up the server-side connected assigner. The constructor installs a default message display,
 * forwards assigner status messages to ServerDictionaryRegistryTree, and registers a fixed list of
 * emulated function names. It also marks three legacy names as deprecated. DisposeDatabase is the
 * separate step that creates the master connectivity object and builds network setup and
 * diagnostics for the secondary and VAoIP adapters.
 */
using ConnectivityDiscovery;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;

namespace LiveAudioServer
{
    public class EmulatorResolverRegistryTree : ConnectedAssigner
    {
        /// <summary>
        /// The base is told it runs at the server location, uses the host network info singleton
        /// and collapses round trips; the three trailing flags are passed as they stand.
        /// </summary>
        public EmulatorResolverRegistryTree(ComponentType componentType)
            : base(ServerLocation.Server, componentType, Singleton<HostNetworkInfo>.Instance, AssignerLatencyMode.CollapseRoundTrips, true, true, true)
        {
            AssignerControl.SetDefaultDefaultMessageDisplay(new MenuItemSettingsRegistryTree());

            // The handler is static, so status forwarding does not depend on this instance's
            // state.
            AssignerStatusEvent += OnAssignerStatus;

            // Both registration steps run during construction, so they are done before any caller
            // can reach the assigner.
            RegisterEmulatedFunctions();
            DeprecateFunctionNames();
        }

        /// <summary>
        /// Creates the MasterConnectivity and sets up the secondary network adapters.
        /// </summary>
        public void DisposeDatabase()
        {
            // Each call replaces any earlier MasterConnectivity with a new instance.
            MasterConnectivity = new WindowSerializer();

            var networkAdapterIdsToConfigure = new[]
                                                   {
                                                       NetAdapterId.SecondaryAdapter,
                                                       NetAdapterId.VaoipAdapter
                                                   };
            // The NetworkSetup and NetworkAdaptorConfigDiags objects are not stored; only the work
            // done in their constructors matters here.
            new NetworkSetup(networkAdapterIdsToConfigure);

            new NetworkAdaptorConfigDiags();
        }

        /// <summary>
        /// One call per name; adding an emulated function means adding its name to this list.
        /// </summary>
        private void RegisterEmulatedFunctions()
        {
            EmulatorRegistryTree.TestStream("SimpleDelayFirInterp");
            EmulatorRegistryTree.TestStream("ChorusVocalFir1");
            EmulatorRegistryTree.TestStream("ChorusVocalFir2");
            EmulatorRegistryTree.TestStream("ChorusVocalFir3");
            EmulatorRegistryTree.TestStream("ChorusStereoFir1");
            EmulatorRegistryTree.TestStream("ChorusStereoFir2");
            EmulatorRegistryTree.TestStream("ChorusStereoFir3");
            EmulatorRegistryTree.TestStream("Level");
            EmulatorRegistryTree.TestStream("On");
            EmulatorRegistryTree.TestStream("MEQ8BandIsActive");
            EmulatorRegistryTree.TestStream("MEQ16BandIsActive");
            EmulatorRegistryTree.TestStream("MEQ24BandIsActive");
        }

        /// <summary>
        /// Each name is handed to the global assigner's DepricateFunctionName, the library's own
        /// spelling.
        /// </summary>
        private void DeprecateFunctionNames()
        {
            Assigner.TheAssigner.DepricateFunctionName("MicGain");
            Assigner.TheAssigner.DepricateFunctionName("LineGain");
            Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
        }

        /// <summary>
        /// This is the master connectivity.
        /// </summary>
        public WindowSerializer MasterConnectivity { get; set; }

        /// <summary>
        /// Passes the status event arguments through unchanged.
        /// </summary>
        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            ServerDictionaryRegistryTree.DeployDeviceAndTestStream(e);
        }
    }
}
