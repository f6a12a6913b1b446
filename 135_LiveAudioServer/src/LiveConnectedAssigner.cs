/*
 * Sets up the live server's connected assigner. The constructor installs a status-bar message
 * display, forwards assigner status events to the status bar, and registers obsolete memento and
 * deprecated function names with shared upgrader and assigner objects. SetupNetwork is a separate
 * call that creates the connectivity functions and configures three network adapters, adding
 * subnet validation for two of them only when embedded network hardware is present.
 */
namespace LiveAudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.ConnectivityDiscoveryLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkAdapterSetup;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;

    public class LiveConnectedAssigner : ConnectedAssigner
    {
        private AudioServerConnectivityFunctions masterConnectivity;

        /// <summary>
        /// The base assigner is created for the live location with the shared host network info and
        /// minimum latency mode.
        /// </summary>
        public LiveConnectedAssigner(ComponentType componentType)
            : base(ServerLocation.Live, componentType, Singleton<HostNetworkInfo>.Instance, AssignerLatencyMode.Minimum)
        {
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // The handler is static, so the subscription captures no reference to this instance.
            AssignerStatusEvent += OnAssignerStatus;

            RegisterObsoleteMementos();
            DeprecateFunctionNames();
        }

        public void SetupNetwork()
        {
            // MasterConnectivity stays null until SetupNetwork has been called.
            MasterConnectivity = new AudioServerConnectivityFunctions();

            // Adapters 0, 2 and 3 are configured; adapter 1 is not in the list.
            new NetworkSetup(new[] { NetAdapterId.NetAdapter0Id, NetAdapterId.NetAdapter2Id, NetAdapterId.NetAdapter3Id });

            // Subnet validation is only added for adapters 2 and 3, and only on embedded network
            // hardware.
            if (ProcessUtil.HasEmbeddedNetworkHardware)
            {
                new IpSubnetValidationSetup(NetAdapterId.NetAdapter2Id);
                new IpSubnetValidationSetup(NetAdapterId.NetAdapter3Id);
            }
        }
        private void RegisterObsoleteMementos()
        {
            // Each name is registered with the snapshot storage upgrader, one call per name.
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("SimpleDelayFirInterp");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir1");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir2");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir3");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir1");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir2");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir3");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("Level");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("On");

            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ8BandIsActive");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ16BandIsActive");
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ24BandIsActive");
        }

        private void DeprecateFunctionNames()
        {
            // Analogue Inputs

            Assigner.TheAssigner.DepricateFunctionName("MicGain");
            Assigner.TheAssigner.DepricateFunctionName("LineGain");
            Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
        }

        public AudioServerConnectivityFunctions MasterConnectivity
        {
            get { return masterConnectivity; }
            // The public setter lets callers replace the object SetupNetwork created.
            set { masterConnectivity = value; }
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            // Passes the status event arguments straight to the status bar without inspecting
            // them.
            StatusBar.SendMessage(e);
        }
    }
}
