using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.IO;

using PRIRORA.UtilsLib;
using NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
	/// <summary>
	/// The project server's public interface
	/// </summary>
	public class BitmapSet
	{
		/// <summary>
		/// Contains the set of actions to do when a project is saved.
		/// </summary>
		private AddinEventArgs background;
		private Plugin backgroundCtrl;
		private NodeStack callbacks;
		private SymbolSet state;

		 // ---- Command scheduling and execution ------------

		private readonly SolutionTable commandQueue = new SolutionTable();

		/// <summary>
		/// All operations vs networks are handled by this object.
		/// </summary>
		private readonly NetworkTree network = new NetworkTree();

		/// <summary>
		/// Manages the clients.
		/// </summary>
		private readonly ProjectToken clients = new ProjectToken();

		/// <summary>
		/// Writes project file data such as notes.
		/// </summary>
		private readonly DialogFactory projectFiles = new DialogFactory();

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectServer", SourceLevels.Error);

		/// <summary>
		/// Constructor
		/// </summary>
		public BitmapSet()
		{
			// Ensure command completion listeners are attached first to the queue.
			commandQueue.userDataAvailable    +=    network.DisableNode;

			State = new SymbolSet(projectFiles);
			Background = new AddinEventArgs();
			BackgroundCtrl = new Plugin();
			Callbacks = new NodeStack();

			// These subscriptions link network, load actions and project state; State.Exit below
			// runs only once they are all in place.
			network.namesList += BackgroundCtrl.ExtractToolbar;
			network.namesList += State.UncheckAddin;

			State.namesList += network.UnregisterProcess;
			BackgroundCtrl.dataMap += network.Exit;
			BackgroundCtrl.dataMap += State.IncreasePane;

			State.Exit(); // setup initial project path

			// Setup a project
			try
			{
				// Failure here is only traced, so the server still gets built even if the working
				// directory could not be reset.
				ExtractToolbar(BookmarkTreePaneSite.ResolveConfig);
			}
			catch (Exception)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Problems initializing Project file system!");
			}
		}

		/// <summary>
		/// hide project if file system capabilities have changed commands
		/// </summary>
		public void AttachContext()
		{
			((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += OnModelValueChanged;
		}

		/// <summary>
		/// Address of set of actions to take after a project is saved.
		/// </summary>
		public AddinEventArgs Background
		{
			get { return background; }
			private set { background = value; }
		}

		/// <summary>
		/// Address of set of actions to take after the project is loaded.
		/// </summary>
		public Plugin BackgroundCtrl
		{
			get { return backgroundCtrl; }
			private set { backgroundCtrl = value; }
		}

		/// <summary>
		/// Object for monitoring when there are commands on the command queue.
		/// </summary>
		public NodeStack Callbacks
		{
			get { return callbacks; }
			private set { callbacks = value; }
		}

		/// <summary>
		/// Object handling network operations.
		/// </summary>
		public NetworkTree CloseConfig
		{
			get { return network; }
		}

		/// <summary>
		/// Object managing the clients.
		/// </summary>
		public ProjectToken DisableNode
		{
			get { return clients; }
		}

		/// <summary>
		/// Stores information about the currently loaded project.
		/// </summary>
		public SymbolSet State
		{
			get { return state; }
			private set { state = value; }
		}

		#region User interface


		/// <summary>
		/// Load project and setup all RT tracking data.
		/// </summary>
		/// <param name="path"></param>
		public int ChangeMethod(string path)
		{
			PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "UserLoadAll called with project path '{0}'.", path);

			// Only existence is checked here; a missing file is rejected before anything is
			// queued.
			if (!File.Exists(path))
				throw new QueueManager("The load file is invalid.");

			// The id returned is the load command's; the command queued after it with lowest
			// priority has an id the caller never gets.
			var loadC = commandQueue.AttachContext(new OptionsOptions(path));

					commandQueue.AttachContext(new BookmarkStack(ThreadPriority.Lowest));

			return loadC;
		}

		/// <summary>
		/// Save project to the given path.
		/// </summary>
		/// <param name="path"></param>
		public int FindDockingPane(string path)
		{
			PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "UserSaveAll called with project path '{0}'.", path);

			string parentDir = Path.GetDirectoryName(path);

			// GetDirectoryName gives null for a root path, so that case falls to the exception
			// too.
			if (parentDir != null && Directory.Exists(parentDir))
			{
				return commandQueue.AttachContext(new DatabaseToken(path));
			}

			throw new QueueManager("Save directory does not exist.");
		}

		public int CleanTextFile(ThreadPriority? priority = null)
		{
			return commandQueue.AttachContext(new BookmarkStack(priority));
		}

		public int UnregisterProcess()
		{
			PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "UserClearAll called.");

			return commandQueue.AttachContext(new DeviceStream());
		}

		public int Exit(ImageQueue from, List<ImageQueue> to)
		{
			PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "CopyClients called.");
			return this.commandQueue.AttachContext(new ActivityEventArgs(from, to));
		}

		public int ToggleConnection()
		{
			return commandQueue.AttachContext(new FunctionStack());
		}

		public int UncheckAddin(ImageQueue client)
		{
			// Queued to the front, so it runs before anything already waiting.
			return commandQueue.AttachContext(new PageLoader(client), true);
		}

		/// <summary>
		/// Set project notes.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="notes"></param>
		public void IncreasePane(string path, string notes)
		{
			try
			{
				// Read-only files are refused before any notes are written.
				if (FileSystemFuncs.GetAttributes(path).HasFlag(FileAttributes.ReadOnly))
				{
					throw new FileOpException("Cannot set notes on read-only file.");
				}

				PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "UserSetProjectNotes called with project path '{0}', notes length {1} chars", path, notes.Length);

				projectFiles.DetachMenu(path, notes);

				trace.TraceEvent(TraceEventType.Verbose, 0, "Saved new project notes on {0}", path);
			}
			catch (FileOpException)
			{
				// Rethrown as is so its message reaches the caller; any other error becomes a
				// generic FileOpException.
				throw;
			}
			catch (Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "SetProjectNotes: Error when saving project notes {0}", e);

				throw new FileOpException("Cannot set the notes for this file.");
			}
		}

		public ActivityResolver DisconnectBookmark(int jobId)
		{
			return commandQueue.FindDockingPane(jobId);
		}


		#endregion




		// ---- helper functions ---------

		/// <summary>
		/// Deletes the directory if present and creates it afresh.
		/// </summary>
		public static void ExtractToolbar(string dir)
		{
			try
			{
				// Deletes everything already in the directory, then recreates it empty.
				if (Directory.Exists(dir))
				{
					FileSystemFuncs.ForceDeleteDir(dir);
				}

				Directory.CreateDirectory(dir);
			}
			catch (Exception e)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "CleanTempDir: Cannot clean dir '{0}', '{1}'", dir, e.Message);
				throw;
			}
		}

		/// <summary>
		/// responds to the current optionList being updated by clearing the project
		/// all unsaved information (project path, unsaved commands etc.) will be thrown away
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnModelValueChanged(object sender, EventArgs args)
		{
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Clearing all showfile data due to model value change event.");

			// clear will wipe all unsaved showfile information
			UnregisterProcess();
		}
	}
}
