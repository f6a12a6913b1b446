/*
 * Acts as the audio server's assigner: a ConnectedAssigner on the local machine in low latency
 * mode. Its constructor sets the status bar as the default message display, forwards every
 * assigner status event to the status bar, and registers obsolete memento names and deprecated
 * function names. ReduceOutline is called later and separately; it creates the connectivity
 * functions object exposed through MasterConnectivity and runs network setup for two adapters.
 */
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
	/// Assigner component class for the LiveAudioServer Application.
	/// </summary>
	public class DeploymentDesignerConditionInfo : ConnectedAssigner
	{
		/// <summary>
		/// Null until ReduceOutline or the MasterConnectivity setter assigns it.
		/// </summary>
		private AudioServerConnectivityFunctions _masterConnectivity;

		public DeploymentDesignerConditionInfo(ComponentType componentType)
			: base(ServerLocation.LocalMachine, componentType, Singleton<HostNetworkInfo>.Instance, AssignerLatencyMode.Low, true, true, true, null)
		{
			AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

			// The handler is static, so the subscription keeps no reference to this instance.
			AssignerStatusEvent += OnAssignerStatus;

			RegisterObsoleteMementos();
			DeprecateFunctionNames();
		}

		public AudioServerConnectivityFunctions MasterConnectivity
		{
			get { return _masterConnectivity; }
			set { _masterConnectivity = value; }
		}

		private static void OnAssignerStatus(object sender, MsgEventArgs e)
		{
			StatusBar.SendMessage(e);
		}
		
		/// <summary>
		/// Setup networking connectivity module has to be explicitly created after ForceAssignerCreationOnConstruction is set to false to avoid MasterController not found assigner error during construction of ConnectivityDiscoveryLib.AudioServerConnectivityFunctions
		/// </summary>
		public void ReduceOutline()
		{
			_masterConnectivity = new AudioServerConnectivityFunctions();//MasterController is not created yet
			new NetworkSetup(new[]
			{
				NetAdapterId.OSComm3,     NetAdapterId.OSComm4,        //Tempest Next >=0.27
			});
		}

		private void RegisterObsoleteMementos()
		{
			// Each name is registered as obsolete with the snapshot memento upgrader; this happens
			// once every time an instance is constructed.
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
			// Runs from the constructor, so it acts on whatever instance Assigner.TheAssigner
			// refers to at that moment.
			Assigner.TheAssigner.DepricateFunctionName("MicGain");
			Assigner.TheAssigner.DepricateFunctionName("LineGain");
			Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
		}
	}
}
