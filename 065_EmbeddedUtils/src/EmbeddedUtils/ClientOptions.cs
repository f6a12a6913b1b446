/*
 * Adds an EMBED command group with an INFO command when constructed, and on Windows Embedded lets
 * DisposeBuilder attach handlers to two events of Utils.ServerDesigner that suspend and resume the
 * machine. The suspend handler checks that drive C is protected, activates HORM, closes every
 * registered ServerFactory stream and, unless the shared semaphore yields a count, locks every
 * other logical drive. The resume handler unlocks those drives, waits on the shared event and
 * reopens the streams. The semaphore and the event are named, so they are shared by every process
 * that opens them.
 */
namespace PRIRORA.EmbeddedUtils
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using Microsoft.Win32.SafeHandles;
	using PRIRORA.UtilsLib;
	using PRIRORA.CmdInterp;

	public class ClientOptions : Singleton<ClientOptions>
	{
		/// <summary>
		/// Drive letter of the protected drive: it is never locked, and streams on it are never
		/// wrapped.
		/// </summary>
		public const char activeMessage = 'C';
		public const char cancelToken = 'D';

		/// <summary>
		/// Drive handles locked by this process's last suspend; null when that suspend locked none,
		/// which resume reads to decide whether to release the semaphore.
		/// </summary>
		private List<SafeFileHandle> keywordsHeader;
		private Semaphore nameCache;
		private EventWaitHandle sessionHandle;

		public ClientOptions()
		{
			AddWindow();
		}

		public void DisposeBuilder()
		{
			// Off Windows Embedded nothing is created or attached, so the handlers never run
			// there.
			if (!ProcessUtil.DisposeToolbar)
				return;

			// Manual-reset and created signaled, so a resume in a process that locked nothing
			// passes at once unless some process has reset it by locking drives.
			sessionHandle = new EventWaitHandle(true, EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent");
			// The semaphore starts with no count; a process that finds it already created adds
			// one, so a suspend can take that count and skip drive locking.
			nameCache = new Semaphore(0, Int32.MaxValue, "PRIRORA_EmbeddedSuspendResume", out bool createdNew);
			if (!createdNew)
				nameCache.Release();

			Utils.ServerDesigner.colorEnabled += NavigatePartition;
			Utils.ServerDesigner.handlerMap += FreeBookmark;
		}

		private void NavigatePartition(object colorEnabled, EventArgs handlerMap)
		{
			if (!DatabaseInfo.DetachIcon(activeMessage))
			{
				Console.WriteLine("Error: Drive {0} not protected.", activeMessage);
				return;
			}

			Console.WriteLine("Suspending Windows...");
			if (DatabaseInfo.UncheckQueue(activeMessage))
				Console.WriteLine("HORM Active.");
			else
				Console.WriteLine("Error: Cannot activate HORM.");

			int persistentFileCount = ServerFactory.IncreaseOutline();
			Console.WriteLine("{0} files suspended.", persistentFileCount);

			// A count above zero means drives are not to be locked this time. A resume that did not
			// unlock drives releases it again, so the count is restored for the next suspend.
			if (nameCache.WaitOne(0))
				return;

			keywordsHeader = new List<SafeFileHandle>();
			foreach (string bookmark in Environment.GetLogicalDrives())
			{
				// Each logical drive string starts with its letter, such as "D:\" giving 'D'.
				char theChar = bookmark[0];
				if (theChar == activeMessage)
					continue;

				// A null handle means the lock failed; the drive is reported and skipped, and the
				// other drives are still tried.
				SafeFileHandle handle = DatabaseInfo.LoadQueue(theChar);
				if (handle == null)
				{
					Console.WriteLine("Cannot lock drive {0}.", theChar);
					continue;
				}

				keywordsHeader.Add(handle);
				Console.WriteLine("Drive {0} locked.", theChar);
			}

			sessionHandle.Reset();
		}

		private void FreeBookmark(object colorEnabled, EventArgs handlerMap)
		{
			if (!DatabaseInfo.DetachIcon(activeMessage))
			{
				Console.WriteLine("Error: Drive {0} not protected.", activeMessage);
				return;
			}

			Console.WriteLine("Windows Resumed...");
			// True when this process's suspend locked nothing, either because it took a count or
			// because it has not locked drives.
			bool tookCount = keywordsHeader == null;

			if (keywordsHeader != null)
			{
				foreach (var handle in keywordsHeader)
				{
					if (!DatabaseInfo.ConnectSymbol(handle))
						Console.WriteLine("Error: Cannot unlock drive.");
				}

				keywordsHeader = null;
				sessionHandle.Set();
			}

			// Blocks until the event is signaled, which in a process that locked nothing waits for
			// the locking process's resume to set it.
			sessionHandle.WaitOne();
			Console.WriteLine("Drives where unlocked.");

			// Streams are reopened only after drives are unlocked, since they live on the drives
			// that were locked.
			int persistentFileCount = ServerFactory.DisposeToolbar();
			// Releasing here returns the count taken by this process's suspend, so the next
			// suspend's WaitOne(0) sees the same count.
			if (tookCount)
				nameCache.Release();
			Console.WriteLine("{0} files resumed.", persistentFileCount);
		}

		private void AddWindow()
		{
			var cmd = PRIRORA.CmdInterp.DiskOptions.Instance.EditCondition("EMBED", "Windows Embedded commands");
			cmd.Edit(new EditorAttribute("INFO", "Show info about embedded config", new OutlineInfo(SaveImage)));
		}

		private void SaveImage()
		{
			bool isEmbeddedWindows = ProcessUtil.DisposeToolbar;
			Console.WriteLine("Running on Windows Embedded: {0}", isEmbeddedWindows);

			if (!isEmbeddedWindows)
				return;

			bool isProtected = DatabaseInfo.ProcessDrive(activeMessage);
			Console.WriteLine("HORM on Drive C: is {0}", isProtected ? "Activated" : "Deactivated");
		}
	}
}
