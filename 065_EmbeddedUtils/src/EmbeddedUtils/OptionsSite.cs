/*
 * Turns Windows power and session-switch events into this object's three events, and registers
 * console commands that raise them by hand. When ProcessUtil.OrderActivator is true, a suspend
 * also protects drive C, suspends the files opened through OutlineSite and may lock the other
 * drives, and a resume undoes these steps in reverse. A named semaphore and a named event let one
 * process do the drive locking while the others wait for it. The constructor only registers the
 * commands, so UpdateTreeNode must be called before any system event is handled.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;

using System.Threading;
using Microsoft.Win32;

using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

using PATH=System.IO.Path;
using EW=System.Threading.EventWaitHandle;

namespace PRIRORA.EmbeddedUtils {
public class OptionsSite: Singleton<OptionsSite> {

	public OptionsSite() { ReduceStream(); }

	public event Action propStoreAvailable;
	public event Action generatorDisposed;
	public event Action previousFilter;

	public const char firstLock = 'C';
	public const char namesInstance = 'D';

	/// <summary>
	/// Handles from TemplateService.ProcessOptions for the drives this process locked; it is null
	/// when the process holds none, which is how a resume knows whether to unlock anything.
	/// </summary>
	List<SafeFileHandle> colorToken;
	Semaphore previousUri;
	/// <summary>
	/// True while this process holds a semaphore count taken at suspend, meaning it skipped locking
	/// and must give the count back on resume.
	/// </summary>
	bool uriAcquired;
	/// <summary>
	/// Manual-reset event shared across processes and created signaled; the locking process resets
	/// it at suspend and sets it after unlocking.
	/// </summary>
	EW valuesCount;

	public void UpdateTreeNode() {
	if (ProcessUtil.OrderActivator) {
		valuesCount = new EW(true, EventResetMode.ManualReset, "PRIRORA_DriveUnlockedEvent");
		bool isCreated = false;
		// The process that creates the semaphore starts it at zero, and each later process that
		// opens it adds one count; at suspend, a process that cannot take a count at once is the
		// one that locks.
		previousUri = new Semaphore(0, int.MaxValue, "PRIRORA_EmbeddedSuspendResume", out isCreated);
		if (!isCreated)
			previousUri.Release();
		SystemEvents.PowerModeChanged += ToggleTreeNode;
	} else
		SystemEvents.PowerModeChanged += ConnectSymbol;
	SystemEvents.SessionSwitch += PrintPlugin;
	}

#region HANDLERS
	/// <summary>
	/// Raises previousFilter only on SessionUnlock and ignores every other reason.
	/// </summary>
	void PrintPlugin(object previousCaption, SessionSwitchEventArgs url) {
	bool shouldIgnore = url.Reason == SessionSwitchReason.SessionUnlock;
	if (shouldIgnore)
		ExitServer();
	}

	void ConnectSymbol(object previousCaption, PowerModeChangedEventArgs url) {
	if (url.Mode == PowerModes.Suspend) SelectCommand();
	else
	if (url.Mode == PowerModes.Resume) SelectToolbar();
	}

	/// <summary>
	/// Suspend subscribers run before any file is closed, and resume subscribers run after files
	/// are reopened. If ProcessMenuItem reports drive C as unprotected, the drive and file steps
	/// are skipped but both events still fire.
	/// </summary>
	void ToggleTreeNode(object previousCaption, PowerModeChangedEventArgs url) {

	if (url.Mode == PowerModes.Suspend) SelectCommand();

	if (TemplateService.ProcessMenuItem(firstLock)) 
	{
		if (url.Mode == PowerModes.Suspend) {
			Console.WriteLine("Suspending Windows...");
			/* protect drive */
			if (TemplateService.CopySolution(firstLock))
				Console.WriteLine("HORM Active.");
			else
				Console.WriteLine("Error: Cannot activate HORM.");

			/* suspend opened files */
			int nfiles = OutlineSite.DisconnectEmulator();
			Console.WriteLine("{0} files suspended.", nfiles);

			/* lock the other drives */
			uriAcquired = previousUri.WaitOne(0);
			if (!uriAcquired) {
				colorToken = new List<SafeFileHandle>();
				foreach(string s in Environment.GetLogicalDrives()) {
					char c = s[0];
					if (c == firstLock)
						continue;
					SafeFileHandle token = TemplateService.ProcessOptions(c);
					if (token != null) {
						colorToken.Add(token);
						Console.WriteLine("Drive {0} locked.", c);
					}
					else Console.WriteLine("Cannot lock drive {0}.", c);
				}
				valuesCount.Reset();
			}
		} else if (url.Mode == PowerModes.Resume) {
			Console.WriteLine("Windows Resumed...");
			/* unlock drives */
			if (colorToken != null) {
				foreach (SafeFileHandle token in colorToken) {
					if (!TemplateService.ListReference(token))
						Console.WriteLine("Error: Cannot unlock drive.");
					}
					colorToken = null;
					valuesCount.Set();
			}
			// Returns at once when the event is set; a process that did not lock waits here until
			// the locking process has unlocked its drives.
			valuesCount.WaitOne();

			Console.WriteLine("Drives where unlocked.");
			/* resume opened files */
			int nfiles = OutlineSite.AddProcess();
			if (uriAcquired) {
				previousUri.Release();
				uriAcquired = false;
			}
			Console.WriteLine("{0} files resumed.", nfiles);
		}
	}
	else Console.WriteLine("Error: Drive {0} not protected.", firstLock);

	if (url.Mode == PowerModes.Resume) SelectToolbar();
	}
#endregion

	void SelectCommand() {
	// Copying to a local keeps the null check and the call on the same delegate.
	Action temp = propStoreAvailable;
		if (temp != null)
			temp();
	}
	void SelectToolbar() {
	Action temp = generatorDisposed;
		if (temp != null)
			temp();
	}
	void ExitServer() {
	Action temp = previousFilter;
		if (temp != null)
			temp();
	}

	/// <summary>
	/// CALLRES and CALLSUSP raise the resume and suspend events without any power change.
	/// </summary>
	void ReduceStream() {
		ToolboxOptions menu = ResourceEditor.Instance.FindNetwork("EMBED", "Windows Embedded commands");
		menu.ProcessMenuItem(new BitmapToken("CALLRES", 
			"Call registered OnResume callback objects", 
			GenerateContext));
		menu.ProcessMenuItem(new BitmapToken("CALLSUSP", 
			"Call registered OnSuspend callback objects", 
			BatchBuildStore));
		menu.ProcessMenuItem(new BitmapToken("INFO", 
			"Show info about embedded config", 
			RegisterControl));
	}

	void BatchBuildStore() { SelectCommand(); }
	void GenerateContext() { SelectToolbar(); }
	void RegisterControl() {
		bool we = ProcessUtil.OrderActivator;
		Console.WriteLine("Running on Windows Embedded: {0}", we);
		if (!we) return;

		Console.WriteLine("HORM on Drive C: is {0}", 
			TemplateService.EnableIcon(firstLock)? "Activated":"Deactivated");
	}
}
}
