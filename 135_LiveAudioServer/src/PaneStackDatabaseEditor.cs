/*
 * Sets up the embedded audio server's connected assigner. The constructor fixes the base options:
 * embedded location, low latency, target port, broadcast resolution, UDP and no client creation
 * info. It then routes assigner status messages to the status bar, registers obsolete memento
 * names and deprecates old function names. DeleteForm later builds the connectivity functions and
 * the network setup.
 */
using System.Linq;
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
	public class PaneStackDatabaseEditor : ConnectedAssigner
	{
		#region Fields

		private AudioServerConnectivityFunctions masterConnectivity;

		#endregion

		#region Constructors

		/// <summary>
		///     Constructor.
		/// </summary>
		public PaneStackDatabaseEditor(ComponentType componentType)
			: base(
				ServerLocation.Embedded,
				componentType,
				Singleton<HostNetworkInfo>.Instance,
				AssignerLatencyMode.LowLatency,
				useTargetPort: true,
				usingBroadcastResolution: true,
				useUdp: true,
				clientCreationInfo: null)
		{
			// Makes the status bar the default display for assigner control messages.
			AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

			// Each status event is passed unchanged to StatusBar.SendMessage.
			AssignerStatusEvent += OnAssignerStatus;

			RegisterObsoleteMementos();
			DeprecateFunctions();
		}

		#endregion

		#region Other Methods

		public void DeleteForm()
		{
			// Replaces any earlier connectivity instance, so a second call drops the first one
			// from the property.
			MasterConnectivity = new AudioServerConnectivityFunctions();

			// The setup objects are created only for their construction and are not kept.
			new NetworkSetup(new[] {NetAdapterId.First, NetAdapterId.Second, NetAdapterId.Third});

			// Subnet validation covers only the second and third adapters, and only when the
			// process has embedded network hardware. The first adapter never gets it.
			if (ProcessUtil.HasEmbeddedNetworkHardware)
			{
				new IpSubnetValidationSetup(NetAdapterId.Second);
				new IpSubnetValidationSetup(NetAdapterId.Third);
			}
		}

		private void RegisterObsoleteMementos()
		{
			// Register format renames.
			SnapshotStorageObsoleteMementoUpgrader.RegisterObsoleteMemento("SimpleDelayFirInterp", null);

			// Every name is registered with a null second argument.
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

		private void DeprecateFunctions()
		{
			// Deprecate functions
			Assigner.TheAssigner.DepricateFunctionName("MicGain");
			Assigner.TheAssigner.DepricateFunctionName("LineGain");
			Assigner.TheAssigner.DepricateFunctionName("AnalogueInputMode");
		}

		#endregion

		public AudioServerConnectivityFunctions MasterConnectivity
		{
			get { return masterConnectivity; }
			set { masterConnectivity = value; }
		}

		private static void OnAssignerStatus(object sender, MsgEventArgs e)
		{
			StatusBar.SendMessage(e);
		}
	}
}
