/*
 * Configures the Live Audio Server's connected assigner. The constructor passes fixed settings to
 * the base class (this box as the server location, the shared host network info and low-latency
 * mode), installs a status-bar message display and forwards every assigner status event to the
 * status bar. It then registers a fixed list of obsolete memento names and deprecates three
 * function names. RegisterEmulator is a separate step that creates the connectivity functions and
 * sets up network adapters.
 */
using System.Windows.Forms;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.ModalDialogLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkAdapterSetup;

namespace LiveAudioServer {
    /// <summary>
    /// Assigner for Live Audio Server
    /// </summary>
    public class QueueStreamGroupAttribute : ConnectedAssigner {
        /// <summary>
        /// The caller supplies only the component type; every other base argument is fixed here.
        /// </summary>
        public QueueStreamGroupAttribute(ComponentType componentType)
            : base(ServerLocation.ThisBox, componentType, Singleton<HostNetworkInfo>.Instance, AssignerLatencyMode.LowLatency, true, true, true, null) {
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            AssignerStatusEvent += OnAssignerStatus;
            RegisterObsoleteMementos();

            DeprecateFunctionNames();
        }
        
        /// <summary>
        /// Nothing in the constructor calls this, so MasterConnectivity stays null until it runs.
        /// </summary>
        public void RegisterEmulator() {
            MasterConnectivity = new AudioServerConnectivityFunctions();
            
            new NetworkSetup(new NetAdapterId[] { NetAdapterId.Primary,
                                                 NetAdapterId.Secondary,
                                                 NetAdapterId.Radio});
            // Subnet validation is added only for the secondary and radio adapters, and only when
            // the process reports embedded network hardware; the primary adapter never gets one
            // here.
            if (ProcessUtil.HasEmbeddedNetworkHardware) new IpSubnetValidationSetup(NetAdapterId.Secondary);
            if (ProcessUtil.HasEmbeddedNetworkHardware) new IpSubnetValidationSetup(NetAdapterId.Radio);
        }

        // register obsolete mementos to allow upgrade
        void RegisterObsoleteMementos() {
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

        void DeprecateFunctionNames() {
            // All three calls go through the shared Assigner.TheAssigner instance rather than this
            // object.
            Assigner.TheAssigner.DepricateFunctionName("MicGain");
            Assigner.TheAssigner.DepricateFunctionName("LineGain");
            Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
        }

        public AudioServerConnectivityFunctions MasterConnectivity {
            get { return masterConnectivity; }
            set { masterConnectivity = value; }
        }

        AudioServerConnectivityFunctions masterConnectivity;

        /// <summary>
        /// This handler is static, so the event subscription holds no reference to the instance;
        /// each message reaches the status bar unchanged.
        /// </summary>
        static void OnAssignerStatus(object sender, MsgEventArgs message) {
            StatusBar.SendMessage(message);
        }
    }
}
