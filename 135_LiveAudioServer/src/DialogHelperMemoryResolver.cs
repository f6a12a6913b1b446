/*
 * Sets up the live audio server's assigner. The constructor configures the connected-assigner
 * base, sends its status events to the status bar, and registers retired snapshot controls and
 * function names. SortOptions is called separately to create the master connectivity functions and
 * set up the network adapters. MasterConnectivity holds the connectivity object, and each call to
 * SortOptions replaces it.
 */
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// The parameterless Export attribute offers this class to MEF composition under its own type.
    /// </summary>
    [Export]
    public class DialogHelperMemoryResolver : ConnectedAssigner
    {
        private AudioServerConnectivityFunctions masterConnectivity;

        public DialogHelperMemoryResolver(ComponentType componentType)
            : base(ServerLocation.Any, componentType, Singleton<HostNetworkInfo>.Instance, AssignerLatencyMode.Fast,
                enableDualDomain:true, enableLogging:true, enableComponentTypeRouting:true)
        {
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Each status message from the base is passed unchanged to the status bar through
            // OnAssignerStatus.
            AssignerStatusEvent += OnAssignerStatus;
            RegisterObsoleteMementos();
            DeprecateFunctionNames();
        }

        public void SortOptions()
        {
            MasterConnectivity = new AudioServerConnectivityFunctions();
            // Adapters ZERO, CARD_1 and CARD_2 are set up together, and only the two cards may get
            // subnet validation below.
            new NetworkSetup(new[]
            {
                NetAdapterId.ZERO, NetAdapterId.CARD_1, NetAdapterId.CARD_2
            });
            // Subnet validation is added only when embedded network hardware is present, and never
            // for adapter ZERO.
            if (ProcessUtil.HasEmbeddedNetworkHardware) //Only live has this hardware
            {
                new IpSubnetValidationSetup(NetAdapterId.CARD_1);
                new IpSubnetValidationSetup(NetAdapterId.CARD_2);
            }
        }

        /// <summary>
        /// Each name is registered with the snapshot storage upgrader as an obsolete memento.
        /// </summary>
        private void RegisterObsoleteMementos()
        {
            //Obsolete controls that we no longer use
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
        /// Marks these three function names as deprecated on the shared assigner instance.
        /// </summary>
        private void DeprecateFunctionNames()
        {
            //Obsolete controls that can still be passed on from a remote (ICS/Automation) client
            Assigner.TheAssigner.DepricateFunctionName("MicGain");
            Assigner.TheAssigner.DepricateFunctionName("LineGain");
            Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
        }

        /// <summary>
        /// Stays null until SortOptions or a caller sets it.
        /// </summary>
        public AudioServerConnectivityFunctions MasterConnectivity
        {
            get { return masterConnectivity; }
            set { masterConnectivity = value; }
        }

        #region Status Messages
        private static void OnAssignerStatus(object sender, MsgEventArgs message)
        {
            StatusBar.SendMessage(message);
        }
        #endregion Status Messages
    }
}
