using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.EmbeddedUtils
{
	/// <summary>
	/// Configuration for Windows Embedded.
	/// </summary>
	public class EmbeddedConfig : Singleton<EmbeddedConfig>
	{
		/// <summary>
		/// The drive letter for the system drive.
		/// </summary>
		public const char SystemDrive = 'C';

		/// <summary>
		/// The drive letter for data.
		/// </summary>
		public const char DataDrive = 'D';

		/// <summary>
		/// Handles of the drives locked while the OS is suspended.
		/// </summary>
		List<SafeFileHandle> fileHandles;

		/// <summary>
		/// Holds one count for each other process, so that only one process locks the drives.
		/// </summary>
		Semaphore initialSemaphore;

		/// <summary>
		/// Set while the drives are unlocked.
		/// </summary>
		EventWaitHandle waitHandle;

		public EmbeddedConfig()
		{
			// Commands are registered even when not running on Windows Embedded; INFO then reports
			// only that fact.
			InsertCmdLater();
		}

		/// <summary>
		/// Initialize this class.
		/// </summary>
		public void Init()
		{
			if (ProcessUtil.IsRunningOnWindowsEmbedded) {
				// Starts signalled because the drives are unlocked at startup; the name makes the
				// event visible to other processes.
				waitHandle = new EventWaitHandle(true, EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent");
				bool createdNew;
				// A named semaphore is shared across processes. If it already exists, another
				// instance has passed this point, so one count is released so that the first
				// suspend below skips locking the drives.
				initialSemaphore = new Semaphore(0, Int32.MaxValue, "PRIRORA_EmbeddedSuspendResume", out createdNew);
				if (!createdNew) {
					initialSemaphore.Release();
				}
				LifetimeManagement.OnSuspend += Suspend;
				LifetimeManagement.OnResume += Resume;
			}
		}

		/// <summary>
		/// Called when the OS suspends.
		/// </summary>
		void Suspend(object sender, EventArgs e)
		{
			if (WindowsEmbedded.IsDriveProtected(SystemDrive)) {
				Console.WriteLine("Suspending Windows...");
				// Activate HORM if it is not enabled.
				if (WindowsEmbedded.EnsureHORMActivated(SystemDrive)) {
					Console.WriteLine("HORM Active.");
				} else {
					Console.WriteLine("Error: Cannot activate HORM.");
				}
				// Suspend persistent file operation.
				int suspendCount = PersistentFile.DeleteFunction();
				Console.WriteLine("{0} files suspended.", suspendCount);
				// Unmount drives
				if (!initialSemaphore.WaitOne(0)) {
					fileHandles = new List<SafeFileHandle>();
					foreach (string drive in Environment.GetLogicalDrives()) {
						char driveLetter = drive[0];
						// Every other logical drive, including removable ones, is tried; a drive
						// that cannot be locked is only reported and stays unlocked.
						if (driveLetter != SystemDrive /* system drive cannot be locked*/ ) {
							SafeFileHandle fileHandle = WindowsEmbedded.LockAndUnmountDrive(driveLetter);
							if (fileHandle != null) {
								fileHandles.Add(fileHandle);
								Console.WriteLine("Drive {0} locked.", driveLetter);
							} else {
								Console.WriteLine("Cannot lock drive {0}.", driveLetter);
							}
						}
					}
					// Tell the main DLL drives are locked.
					waitHandle.Reset();
				}
			} else {
				Console.WriteLine("Error: Drive {0} not protected.", SystemDrive);
			}
		}

		/// <summary>
		/// Called when the OS resumes.
		/// </summary>
		void Resume(object sender, EventArgs e)
		{
			if (WindowsEmbedded.IsDriveProtected(SystemDrive)) {
				Console.WriteLine("Windows Resumed...");
				bool lockedHere = fileHandles != null;
				// Unlock Drives.
				if (fileHandles != null) {
					foreach (SafeFileHandle fileHandle in fileHandles) {
						if (!WindowsEmbedded.UnlockDrive(fileHandle))
							Console.WriteLine("Error: Cannot unlock drive.");
					}
					fileHandles = null;
					// Tell the main DLL that drives were unlocked.
					waitHandle.Set();
				}

				// Wait until the drives are unlocked.
				waitHandle.WaitOne();
				Console.WriteLine("Drives where unlocked.");

				// Resume persistent file operation.
				int resumeCount = PersistentFile.BuildImage();

				// Give back the count taken on suspend; the process that locked the drives took none.
				if (!lockedHere)
					initialSemaphore.Release();
				Console.WriteLine("{0} files resumed.", resumeCount);
			} else {
				Console.WriteLine("Error: Drive {0} not protected.", SystemDrive);
			}
		}

		/// <summary>
		/// Register the embedded commands with the interpreter.
		/// </summary>
		void InsertCmdLater()
		{
			CmdLevel levelEmbedded = Interp.Instance.FindOrAddLevel("EMBED", "Windows Embedded commands");
			levelEmbedded.AddCmd(new Cmd("INFO", "Show info about embedded config", CmdEmbeddedInfo));
		}

		/// <summary>
		/// Show info about Windows Embeded.
		/// </summary>
		void CmdEmbeddedInfo()
		{
			bool isRunningOnWindowsEmbedded = ProcessUtil.IsRunningOnWindowsEmbedded;
			Console.WriteLine("Running on Windows Embedded: {0}", isRunningOnWindowsEmbedded);
			if (!isRunningOnWindowsEmbedded)
				return;
			Console.WriteLine("HORM on Drive C: is {0}", WindowsEmbedded.IsHORMActivated(SystemDrive) ? "Activated" : "Deactivated");
		}
	}
}
