/*
 * Sets up an audio server assigner that runs on this device and sends its status messages to the
 * status bar. The base constructor gets its control and function dictionary sizes from the ini
 * file. It gets a permissive latency manager only when the process is on a console or pretending
 * to be one, and null otherwise. The constructor then registers obsolete snapshot mementos and
 * deprecates old function names before calling the boot trigger. Two public methods report the
 * current dictionary sizes.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.StatusBarLib;
using PRIRORA.RalneRen;
using PRIRORA.NetworkSetupFunctionsLib;

using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveAudioServer
{
	/// <summary>
	/// A local implementation of the audio server assigner.
	/// </summary>
	public class FileStreamDriveConverter : ConnectedAssigner, IReportsAssignerDictionarySizes
	{
		/// <summary>
		/// Built from this instance once the base constructor has finished, because it needs the
		/// fully constructed assigner.
		/// </summary>
		private readonly AssignerDictionarySizeManager lastValues;

		private AudioServerConnectivityFunctions masterConnectivity;

		/// <summary>
		/// Constructor
		/// </summary>
		public FileStreamDriveConverter(ComponentType thisLocationToken)
			: base( ServerLocation.ThisDevice,
					thisLocationToken,
					Singleton<HostNetworkInfo>.Instance,
					AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
					AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
					(ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) ? new AssignerLatencyManager(AssignerLatencyMode.Permissive) : null)
		{
			lastValues = new AssignerDictionarySizeManager(this);

			// Sets the process-wide default message display for assigner controls, not just a
			// setting for this instance.
			AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

			// Subscribed before the registration and boot steps, so status messages raised from
			// here on reach the status bar.
			AssignerStatusEvent += new EventHandler<MsgEventArgs>(OnAssignerStatus);

			LoadDictionaryFunctions();

			DeprecateFunctions();

			// Called last, after the mementos and deprecated names are in place.
			AssignerGlobal.BootTrigger();
		}

		private void LoadDictionaryFunctions()
		{
			// Each name is registered with a null second argument, so these mementos get no
			// upgrader object.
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

		private void DeprecateFunctions()
		{
			// These calls go to the shared assigner instance rather than to this object.
			Assigner.TheAssigner.DeprecateFunctionName("MicGain");

			Assigner.TheAssigner.DeprecateFunctionName("LineGain");

			Assigner.TheAssigner.DeprecateFunctionName("AnalogueInputMode");
		}


		/// <summary>
		/// Only stores the reference; nothing in this class reads it.
		/// </summary>
		public AudioServerConnectivityFunctions MasterConnectivity
		{
			set
			{
				masterConnectivity = value;
			}
			get
			{
				return masterConnectivity;
			}
		}


		/// <summary>
		/// Static, so the handler holds no reference to the assigner and only forwards each
		/// message.
		/// </summary>
		private static void OnAssignerStatus(object sender, MsgEventArgs message)
		{
			StatusBar.SendMessage(message);
		}

		/// <summary>
		/// Return the internal control dictionary content size of the assigner
		/// </summary>
		public int GetControlDictionarySize()
		{
			// The cast calls the IAssignerInternals member of the assigner, which this method
			// exposes through IReportsAssignerDictionarySizes.
			return ((IAssignerInternals)this).GetControlDictionarySize();
		}

		/// <summary>
		/// Return the internal control function size of the assigner.
		/// </summary>
		public int GetFunctionDictionarySize()
		{
			return ((IAssignerInternals)this).GetFunctionDictionarySize();
		}
	}
}
