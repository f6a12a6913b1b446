/*
 * An audio-server assigner. The constructor gives the base class control and function dictionary
 * sizes from AssignerDictionarySizeManager, plus a latency manager only when running on a console
 * or pretending to. It then sends assigner status events to the status bar and registers obsolete
 * memento names and deprecated function names. DisableImage later builds the connectivity and
 * network adapter objects. The two size getters forward to the base assigner's internals.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.TalbeVik;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkAdapterSetup;

namespace LiveAudioServer
{
	public class AddinScopeActivityQueue : ConnectedAssigner, IReportsAssignerDictionarySizes
	{
		readonly AssignerDictionarySizeManager dictionarySizeManager;
		AudioServerConnectivityFunctions masterConnectivity;
		
		public AddinScopeActivityQueue(ComponentType componentType)
			: base(ServerLocation.AudioServer,
					componentType,
					Singleton<HostNetworkInfo>.Instance,
					AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
					AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
					ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole
						? new PRIRORA.AssignerLatencyManagerLib.AssignerLatencyManager(AssignerLatencyMode.SustainedLowWhenThingsChange)
						: null, true, true, true, null)
		{
			// Built in the body rather than in a field initializer, because it needs this and
			// field initializers cannot reference this.
			dictionarySizeManager = new AssignerDictionarySizeManager(this);
			AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Every status message the assigner raises is forwarded to the status bar by the
            // static handler below.
            AssignerStatusEvent += OnAssignerStatus;


            // These registrations run each time an instance is constructed.
            RegisterObsoleteMementos();
            DeprecateFunctionNames();
		}
        
        private void RegisterObsoleteMementos()
		{

			// Algorithm Blocks
			// Sim Delays
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("SimpleDelayFirInterp");

			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir1");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir2");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusVocalFir3");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir1");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir2");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("ChorusStereoFir3");

			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("Level");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("On");

			//MEQ's
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ8BandIsActive");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ16BandIsActive");
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("MEQ24BandIsActive");
		}
        private void DeprecateFunctionNames()
		{
			// The deprecations go to the static Assigner.TheAssigner, not necessarily to this
			// instance.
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
        /// The start's "Connectivity" step: the connectivity functions (whose name service the end
        /// section starts), then the network adapter settings functions and their diagnostics.
        /// </summary>
        public void DisableImage()
        {
            // The connectivity object is kept through MasterConnectivity, so later code can reach
            // it.
            MasterConnectivity = new AudioServerConnectivityFunctions();
            // The adapter config and diagnostics objects are used only for what their constructors
            // do; no references to them are kept.
            new NetworkAdapterConfig();

            new NetworkAdaptorConfigDiags();
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize()
        {
            // The interface cast reaches the IAssignerInternals implementation, which this public
            // method exposes through IReportsAssignerDictionarySizes.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
