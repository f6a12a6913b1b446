/*
 * Wraps a connected assigner for the local host so that its status messages reach the status bar,
 * its dictionary sizes come from ini-file settings, and its networking is set up through one
 * connectivity object. The constructor builds the base assigner, hooks the status event, and
 * registers obsolete memento names and deprecated function names. CloseServer is a separate call
 * that creates the connectivity object and the network setup objects. The two interface methods
 * pass the inherited dictionary sizes through unchanged.
 */
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.TempestUtils;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    // NodeFactoryDirectoryManager is our wrapper round the Assigner, providing higher-level functions such as...
    // (1) decoupling the logic of what the wrapper does, from the underlying Assigner
    // (2) making it easy to set up an Assigner that automatically cooperates with the StatusBar
    // (3) providing a consistent mechanism for setting ConnectivityFunctions (used for correctly configuring networking)
    public class NodeFactoryDirectoryManager : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        /// <summary>
        /// Created in the constructor with this instance, after the base class has been built from
        /// the ini-file sizes.
        /// </summary>
        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        /// <summary>
        /// Stays null until CloseServer runs or a caller assigns MasterConnectivity.
        /// </summary>
        private AudioServerConnectivityFunctions masterConnectivity;

        /// <summary>
        /// The base receives an intensive latency manager only when the process is on a console or
        /// pretending to be; otherwise it receives null.
        /// </summary>
        public NodeFactoryDirectoryManager(ComponentType componentType)
            : base(ServerLocation.LocalHost, componentType, Singleton<HostNetworkInfo>.Instance,
                  AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                  AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                  latencyManager: ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.Intensive) : null)
        {
            dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // Called on the type rather than on this instance, so the status-bar display becomes
            // the default for assigner controls in general.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Every status event from the assigner is forwarded to the status bar; the handler is
            // static, so the subscription captures no state from this object.
            AssignerStatusEvent += OnAssignerStatus;

            // Each construction repeats these registrations after the event hook is attached.
            RegisterObsoleteMementos();

            DeprecateFunctionNames();
        }

        public void CloseServer()
        {
            // Replaces any existing connectivity object with a new one on each call.
            MasterConnectivity = new AudioServerConnectivityFunctions();

            // The setup object is created only for what its constructor does and is not kept; it
            // covers Eth1 and both internal adapters.
            new NetworkSetup(new[] { NetAdapterId.Eth1, NetAdapterId.Internal1, NetAdapterId.Internal2 });

            // Subnet validation is added only for the two internal adapters, and only when the
            // process has embedded network hardware.
            if (ProcessUtil.HasEmbeddedNetworkHardware)
            {
                new IpSubnetValidationSetup(NetAdapterId.Internal1);
                new IpSubnetValidationSetup(NetAdapterId.Internal2);
            }

            // The interface name is passed as a full type name string, so renaming that interface
            // will not update this registration.
            NetworkSetupFunctions.FixedPortFunctions.AddPortAssignerFunction("PRIRORA.NetworkDatabaseLib.IInformationService");
        }

        /// <summary>
        /// Adding or removing a name here changes which stored mementos the snapshot upgrader
        /// treats as obsolete.
        /// </summary>
        private void RegisterObsoleteMementos()
        {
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

        /// <summary>
        /// The names are deprecated on the global assigner instance rather than through this
        /// object.
        /// </summary>
        private void DeprecateFunctionNames()
        {
            Assigner.TheAssigner.DeprecateFunctionName("MicGain");

            Assigner.TheAssigner.DeprecateFunctionName("LineGain");

            Assigner.TheAssigner.DeprecateFunctionName("AnalogueInputMode");
        }

        public AudioServerConnectivityFunctions MasterConnectivity
        {
            get { return masterConnectivity; }
            set { masterConnectivity = value; }
        }

        /// <summary>
        /// Passes the event arguments on to the status bar unchanged.
        /// </summary>
        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        /// <summary>
        /// Both explicit interface methods forward to the inherited size getters.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            return GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return GetFunctionDictionarySize();
        }
    }
}
