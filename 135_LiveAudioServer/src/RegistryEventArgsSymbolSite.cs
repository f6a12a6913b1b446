/*
 * Builds the live audio server's assigner, a ConnectedAssigner, and configures it in its
 * constructor. The base constructor takes control and function dictionary sizes read from the ini
 * file, and gets a low-latency manager only on a real or pretended console. The constructor then
 * routes assigner status messages to the status bar, registers obsolete snapshot mementos and
 * deprecates old function names. Network adapters, subnet validation and a fixed port are set up
 * only when ConnectAssistant is called.
 */
namespace LiveAudioServer {
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLatencyManagerLib;
    using PRIRORA.AssignerNetworked;
    using PRIRORA.ConnectivityDiscoveryLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkAdapterSetup;
    using PRIRORA.NetworkDatabaseLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.TalbeVik;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    public class RegistryEventArgsSymbolSite : ConnectedAssigner, IReportsAssignerDictionarySizes {
        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        private AudioServerConnectivityFunctions masterConnectivity;

        /// <summary>
        /// The latency manager argument is null unless IsOnAConsole or PretendOnAConsole is true,
        /// in which case a LowLatency manager is created.
        /// </summary>
        public RegistryEventArgsSymbolSite(ComponentType componentType) : base(default, componentType, Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(), AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.LowLatency) : null, true, true, true, null) {
            // Runs after the base constructor, so the size manager receives a fully built
            // assigner.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // The handler is static and forwards each status message unchanged to
            // StatusBar.SendMessage.
            AssignerStatusEvent += OnAssignerStatus;
            RegisterObsoleteMementos();
            DeprecateFunctionNames();
        }

        /// <summary>
        /// MasterConnectivity is set before any network objects are created. NetworkSetup is given
        /// three adapter ids, the first being default, followed by LeftPort and CenterPort.
        /// </summary>
        public void ConnectAssistant() {
            MasterConnectivity = new AudioServerConnectivityFunctions();
            _ = new NetworkSetup(new NetAdapterId[]
            {
                default,
                NetAdapterId.LeftPort,
                NetAdapterId.CenterPort
            });

            _ = new AdapterConfigurationChangeFunctions();
            // Both validation functions are always created, but they are bound to
            // IpSubnetValidationSetup only when the process has embedded network hardware.
            AdapterSubnetValidationAssignerFunction poll = new AdapterSubnetValidationAssignerFunction(NetAdapterId.LeftPort);
            AdapterSubnetValidationAssignerFunction poll2 = new AdapterSubnetValidationAssignerFunction(NetAdapterId.CenterPort);
            if (ProcessUtil.HasEmbeddedNetworkHardware) {
                _ = new IpSubnetValidationSetup(NetAdapterId.LeftPort, poll);
                _ = new IpSubnetValidationSetup(NetAdapterId.CenterPort, poll2);
            }

            // The fixed port function is keyed by the full type name of IInformationService, with
            // null as its second argument.
            NetworkSetupFunctions.FixedPortFunctions.AddPortAssignerFunction(typeof(IInformationService).FullName, null);
        }

        private void RegisterObsoleteMementos() {
            // Each obsolete memento name is registered with the default value as its second
            // argument.
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("SimpleDelayFirInterp", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir1", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir2", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir3", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir1", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir2", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir3", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("Level", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("On", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ8BandIsActive", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ16BandIsActive", default);
            SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ24BandIsActive", default);
        }

        private void DeprecateFunctionNames() {
            // These calls go through the static Assigner.TheAssigner, not through this instance.
            Assigner.TheAssigner.DeprecateFunctionName("MicGain");
            Assigner.TheAssigner.DeprecateFunctionName("LineGain");
            Assigner.TheAssigner.DeprecateFunctionName("AnalogueInputMode");
        }

        public AudioServerConnectivityFunctions MasterConnectivity {
            get {
                return masterConnectivity;
            }
            set {
                masterConnectivity = value;
            }
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e) {
            StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize() {
            // The cast is needed because this public method has the same name: an unqualified call
            // would resolve to itself and recurse, while the cast reaches the IAssignerInternals
            // implementation.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize() {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
