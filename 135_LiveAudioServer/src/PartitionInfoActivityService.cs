/*
 * Sets up an assigner for the audio server. The constructor routes assigner status messages to the
 * status bar, registers a fixed list of obsolete memento names, and deprecates three function
 * names. ClearTextFile is called separately, after construction, to create the connectivity
 * functions and the network adapter setups. MasterConnectivity keeps the connectivity object that
 * ClearTextFile creates, for later callers to use.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.DualDomainRoutingLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.RoutingEngineLib;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class PartitionInfoActivityService : ConnectedAssigner
    {
        /// <summary>
        /// The base receives the HostNetworkInfo singleton, the given component type and the
        /// touch-responsiveness latency mode; the three boolean flags are passed on unchanged.
        /// </summary>
        public PartitionInfoActivityService(ComponentType componentType)
            : base(ServerLocation.ServerIgnore, componentType, Singleton<HostNetworkInfo>.Instance,
                                        AssignerLatencyMode.TouchResponsiveness, true, true, true)
        {
            // The default message display is set before the status handler is subscribed, so a
            // status-bar display is in place before any status event arrives through this class.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            // Hook up to detect assigner status events, and arrange for all
            // assigner status events to display their message in the status bar.
            AssignerStatusEvent += OnAssignerStatus;

            // Registering in the constructor means the names are known as soon as the assigner
            // exists, before later startup steps can load stored snapshots.
            RegisterObsoleteMementos();

            DeprecateFunctionNames();
        }

        /// <summary>
        /// Each call creates a new connectivity object and new setups, so calling it twice replaces
        /// MasterConnectivity.
        /// </summary>
        public void ClearTextFile()
        {
            MasterConnectivity = new AudioServerConnectivityFunctions();

            // The setup object is not stored, so any effect it has comes from its constructor.
            new NetworkSetup(new[] { NetAdapterId.Internal, NetAdapterId.Embedded1, NetAdapterId.Embedded2 });

            // Subnet validation is added only for the two embedded adapters and only when that
            // hardware is present; the internal adapter never gets it.
            if (ProcessUtil.HasEmbeddedNetworkHardware)
            {
                new IpSubnetValidationSetup(NetAdapterId.Embedded1);
                new IpSubnetValidationSetup(NetAdapterId.Embedded2);
            }
        }

        /// <summary>
        ///   To allow us to load scn files from 4.3.* or earler we need to register the obsolete memento classes.
        /// The must correspond exactly to the versions that were in the code.
        /// </summary>
        private void RegisterObsoleteMementos()
        {
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("SimpleDelayFirInterp", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir1", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir2", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir3", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir1", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir2", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir3", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("Level", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("On", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ8BandIsActive", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ16BandIsActive", null);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ24BandIsActive", null);
        }

        private void DeprecateFunctionNames()
        {
            // The names are deprecated on the shared Assigner.TheAssigner instance, not on this
            // object directly.
            Assigner.TheAssigner.DepricateFunctionName("MicGain");
            Assigner.TheAssigner.DepricateFunctionName("LineGain");
            Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
        }

        /// <summary>
        /// Stays null until ClearTextFile runs.
        /// </summary>
        public AudioServerConnectivityFunctions MasterConnectivity { get; set; }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }
    }
}
