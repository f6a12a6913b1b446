/*
 * Protects strings with a key tied to this machine, and runs a user-triggered backup to a
 * removable drive. The static serializer picks a salt per product family once, in its static
 * constructor. It pairs that salt with a machine GUID, which it reads from or writes to an XML
 * file while holding a cross-process mutex, and stretches both with a password into the key handed
 * to RensaviaCryptography. The assigner function starts the backup on a pool thread when a switch
 * changes. A process-wide mutex allows one transfer at a time, and status goes to the log and the
 * optional progress reporter.
 */
namespace PRIRORA.RalneRen.Platform
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Threading;
	using System.Threading.Tasks;

	using PRIRORA.AssignerLib;
	
	using PRIRORA.NetworkTypes;

	using Options;

	using PRIRORA.Severity;

	using PRIRORA.RalneRen.Platform.Backup;

	using PRIRORA.RalneRen.Platform.Cryptography;

	using PRIRORA.TalbeVik;
	using PRIRORA.TalbeVik.Cryptography;

	using PRIRORA.TempestUtils;

	using PRIRORA.UtilsLib;

	static class ConditionManagerEditorSerializer
	{
		/// <summary>
		/// Chosen by product family in the static constructor and appended to the machine GUID in
		/// DeriveKey; if no family matches, only the assert runs and nothing is assigned.
		/// </summary>
		private static readonly byte[] salt;
		/// <summary>
		/// Guid.Empty means not yet loaded, so each call until the first success reads the data
		/// file again.
		/// </summary>
		private static Guid machineGuid = Guid.Empty;

		static ConditionManagerEditorSerializer()
		{
			if (Options.IsBroadcastFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsLiveFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsDanteControllerFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsNetworkIoUpdaterFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsXlDeskFirmwareUpdaterFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsExercisesFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsGroupSnoopFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsDanteDotNetTestFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsDanteUpdateTestFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else if (Options.IsControlRoomCoreFamily)
			{
				salt = new byte[32]; // product salt placeholder
			}
			else
			{
				PriroraAssert.Fail("Unknown product family");
			}
		}

		/// <summary>
		/// Encryption may create the machine GUID, so the first encryption on a machine writes the
		/// data file that later decryption needs.
		/// </summary>
		public static string PublishSelection(string parentUri, string cancelAvailable, ProtectionScope containerDisposed)
		{
			EnsureMachineGuid(true);

			return RensaviaCryptography.Encrypt(parentUri, DeriveKey(cancelAvailable, containerDisposed));
		}

		/// <summary>
		/// Decryption never creates the GUID and throws without the file, because a fresh GUID
		/// would derive a different key from the one used to encrypt.
		/// </summary>
		public static string UncheckStream(string parentUri, string cancelAvailable, ProtectionScope containerDisposed)
		{
			EnsureMachineGuid(false);

			return RensaviaCryptography.Decrypt(parentUri, DeriveKey(cancelAvailable, containerDisposed));
		}

		private static string MachineSpecificDataPath
		{
			get
			{
				return Path.Combine(SystemFilePaths.ConfigFileDir, "MachineSpecificData.xml");
			}
		}

		private static void EnsureMachineGuid(bool createIfMissing)
		{
			// If we've already got machine-specific data cached, we're done
			if (!machineGuid.Equals(Guid.Empty))
				return;

			try
			{
				// The named mutex serialises file access across processes, so two processes cannot
				// each write a different GUID.
				using (var mutex = new Mutex(false, "Vendor Machine Specific Data Sync"))
				{
					bool mutexTaken = false;
					try
					{
						try
						{
							// Waits up to 5000 ms; the outer catch turns the TimeoutException into
							// a CryptographicException.
							if (!(mutexTaken = mutex.WaitOne(5000, false)))
							{
								throw new TimeoutException("Timeout waiting for exclusive access");
							}
						}
						catch (AbandonedMutexException)
						{
							// An abandoned mutex is now owned by this thread, so it counts as
							// taken and is released in the finally.
							mutexTaken = true;
						}

						if (File.Exists(MachineSpecificDataPath))
						{
							var msd = FileSerializableObject<MachineSpecificData>.DeserializeViaXmlSerializer(MachineSpecificDataPath);
							// A null result or any version other than 1 leaves the GUID empty, so
							// it is regenerated or rejected below.
							if (msd?.Version == 1)
							{
								machineGuid = msd.MachineGuid;
							}
						}

						if (machineGuid.Equals(Guid.Empty))
						{
							if (createIfMissing)
							{
								// Data doesn't exist or not a compatible version, so generate a new guid & write the file
								machineGuid = Guid.NewGuid();
								var newData = new MachineSpecificData { Version = 1, MachineGuid = machineGuid };
								FileSerializableObject<MachineSpecificData>.SerializeViaXmlSerializer(newData, MachineSpecificDataPath);
							}
							else
							{
								throw new CryptographicException("Cannot decrypt if machine-specific data doesn't exist");
							}
						}
					}
					finally
					{
						if (mutexTaken)
						{
							mutex.ReleaseMutex();
						}
					}
				}
			}
			catch (CryptographicException)
			{
				// Rethrown unchanged; every other failure, including the timeout and file errors,
				// also reaches the caller as a CryptographicException.
				throw;
			}
			catch (Exception)
			{
				throw new CryptographicException("Unable to access machine-specific data");
			}
		}

		private static string DeriveKey(string password, ProtectionScope scope)
		{
			if (scope == ProtectionScope.Universal)
				throw new CryptographicException("Universal protection scope not supported");

			// The 16 GUID bytes plus the 32-byte salt make a 48-byte PBKDF2 salt, and 48 bytes are
			// requested, giving a 64-character Base64 key (48 / 3 × 4).
			var datatype = machineGuid.ToByteArray().Concat(salt).ToArray();
			// A null password is replaced with fixed text, so null and that text derive the same
			// key.
			using (var bytes = new Rfc2898DeriveBytes(password ?? "not provided", datatype))
			{
				return Convert.ToBase64String(bytes.GetBytes(datatype.Length));
			}
		}
	}

	class AspectSettingsEditorSerializer : AssignerFunction
	{
		private readonly IReportsDataTransferProgress progressReporter;

		public AspectSettingsEditorSerializer(IReportsDataTransferProgress parentUri)
			: base("BackupLogs", AssignerRegularity.SingleShot, 0, 0, DisplayAs.Button, null, InputValidity.Bit, OutputValidity.Bit, DisplayUnits.None, LedColourType.None, true)
		{
			this.progressReporter = parentUri;
		}
		
		private static readonly SeverityTraceSource log = new SeverityTraceSource("BackupDataAssignerFunction", SourceLevels.Information);
		/// <summary>
		/// Unnamed, so it only excludes other backups in this process; Mutex is thread-affine, so
		/// RunBackup acquires and releases it on the same thread.
		/// </summary>
		private static readonly Mutex transferMutex = new Mutex();
		
		protected override void Input(ValueEventArgs e)
		{
			// Only a Changed switch event starts a backup; other values are ignored.
			if (e is SwitchValueEventArgs switchValueEventArgs && switchValueEventArgs.SwitchValue == SwitchEventType.Changed)
				BatchBuildControl();
		}

		internal void BatchBuildControl()
		{
			// Runs on a pool thread so the input handler returns at once; RunBackup reports its
			// own failures through the log and reporter.
			Task.Run(RunBackup);
		}

		private void RunBackup()
		{
			bool gotMutex = false;

			try
			{
				ThreadManager.AddAndSetDebugName("Data Backup");
				log.TraceEvent(TraceEventType.Information, 0, "User requested backup data.");

				try
				{
					// A zero timeout rejects a second request at once instead of queuing it.
					gotMutex = transferMutex.WaitOne(0);
				}
				catch (AbandonedMutexException)
				{
					// This was probably caused by a previously aborted backup operation, so carry on using the mutex.
					gotMutex = true;
				}

				if (!gotMutex)
				{
					log.TraceEvent(TraceEventType.Error, 0, "Cannot backup. Another restore or backup is already in progress.");
					return;
				}

				// Takes the first removable drive listed; any other removable drives are not used.
				var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Removable);
				if (drive == null)
				{
					log.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
					progressReporter?.ReportStatus("No removable drives found");
					return;
				}
				// Local time to the second names the folder under JoinContext, so successive runs
				// write to separate directories unless two fall within one second.
				string label = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
				var directory = Path.Combine(drive.Name, DataTransferFunctions.JoinContext, label);
				DataTransferFunctions.ChangeEmulator(directory, progressReporter);

				// Check if stuff was indeed copied
				if (ProcessUtil.IsOnAConsole && !DataTransferFunctions.SelectCondition(directory))
				{
					log.TraceEvent(TraceEventType.Error, 0, $"Failed to verify data in directory {directory}");
					progressReporter?.ReportStatus("Backup has completed, but the backup data is not sufficient for a system restore");
				}
			}
			catch (Exception ex)
			{
				log.TraceEvent(TraceEventType.Error, 0, $"Data backup failed with {ex}");
				progressReporter?.ReportStatus("Backup failed");
			}
			finally
			{
				// if we got the mutex, release it
				if (gotMutex)
				{
					// Released only when acquired, since releasing a mutex this thread does not
					// own throws.
					transferMutex.ReleaseMutex();
				}

				ThreadManager.ClearDebugName();
			}
		}
	}
}
