/*
 * Serves as the IProjectClient that loads, saves, clears and reports on named project items, all
 * held by an IconLayout and looked up by name. Items are registered while the client is not yet
 * ready; ExtractToolbar then marks it ready, passes the names cached by SaveDialog to the item
 * manager and raises StateChanged. After that, NotifyCommandModeChange moves the client between
 * Idle, Load and Save. Load, wait and clear calls require Load mode, and save calls require Save
 * mode. Item work runs under itemLock, and the mode is read and written under modeLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	// Common interface for clients to access. This handles requests to load and save Project Items.
	public class ToolbarScope : IProjectClient
	{
		// Logging
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProjectClient", SourceLevels.Warning, true, false);

		/// <summary>
		/// Guarded by modeLock; it starts Idle, so load and save calls are refused until a mode
		/// change arrives.
		/// </summary>
		private CommandMode commandMode = CommandMode.Idle;
		private ClientDetails details;


		/// <summary>
		/// Only ExtractToolbar assigns this, setting it to ReadyForLoadOrSave; nothing in this
		/// class resets it.
		/// </summary>
		private ClientState clientState;

		// Lock objects
		private readonly object itemLock = new object();

		/// <summary>
		/// Protects commandMode alone; NotifyCommandModeChange can take itemLock (through
		/// FreeItems) while holding this lock, so itemLock is acquired inside modeLock.
		/// </summary>
		private readonly object modeLock = new object();

		// List of Items we need to manage
		private List<IProjectItem> projectItems = new List<IProjectItem>();
		// Cancel queues for individual items
		private readonly IconLayout itemManager = new IconLayout();

		/// <summary>
		/// Starts empty, so ExtractToolbar passes an empty sequence to the item manager unless
		/// SaveDialog ran first.
		/// </summary>
		private IEnumerable<string> requestedItemNames = new List<string>();

		public ToolbarScope(ComponentType componentType)
		{
			string macAddress;

			try
			{
				// The MAC address, machine name and process value gathered here make up the
				// Details that identify this client.
				macAddress = Singleton<PRIRORA.TalbeVik.Networking.HostNetworkInfo>.Instance.GetMainMacAddress();
			}
			catch (Exception ex)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Cannot get MAC address with: {0}", ex);
				// The fallback keeps construction from failing when the main MAC address lookup
				// throws; an exception here is not caught.
				macAddress = Singleton<PRIRORA.TalbeVik.Networking.HostNetworkInfo>.Instance.GetFallbackMacAddress();
			}

			var pid = ProcessUtil.ExitXmlFile();
			var machineName = Environment.MachineName;

			Details = new ClientDetails(componentType, machineName, macAddress, pid);
		}

		// The Client's details
		public ClientDetails Details
		{
			get { return details; }
			private set { details = value; }
		}

		// The current state of the Client
		private ClientState CurrentClientState
		{
			get { return clientState; }
			set { clientState = value; }
		}

		// Client uses this event to push down Commands to the Project Items
		public event EventHandler<CommandModeChangedEventArgs> CommandModeChanged;

		public event EventHandler StateChanged;

		// Defines if the Client is ready to Save/Load
		public bool ReadyForLoadOrSave
		{
			// Becomes true once ExtractToolbar has run, and stays true from then on.
			get { return CurrentClientState == ClientState.ReadyForLoadOrSave; }
		}

		// Current mode the Client is in
		public CommandMode QuoteDeployment
		{
			get
			{
				// lockTaken makes the finally block release modeLock only if Monitor.Enter
				// actually acquired it.
				bool lockTaken = false;
				CommandMode ret;
				try
				{
					Monitor.Enter(this.modeLock, ref lockTaken);
					ret = this.commandMode;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.modeLock);
					}
				}
				return ret;
			}
		}

		// Change state to start exchanging information
		public void ExtractToolbar()
		{
			// Any exception from the ready sequence is logged and swallowed. The state may already
			// be ReadyForLoadOrSave when a later step throws.
			try
			{
				EventHandler stateChangedCopy;
				// Lock all Project Items
				var lockTaken = false;
				try
				{
					Monitor.Enter(itemLock, ref lockTaken);
					// Set before the requested names are sent and the event is raised. From this
					// point AddProjectItem throws, and StateChanged subscribers see
					// ReadyForLoadOrSave as true.
					CurrentClientState = ClientState.ReadyForLoadOrSave;
					// SendRequestedItems takes itemLock again; Monitor is re-entrant for the same
					// thread, so this does not block.
					SendRequestedItems();
					// The delegate is copied so a subscriber removed on another thread cannot null
					// it between the check and the call; handlers run while itemLock is still
					// held.
					stateChangedCopy = StateChanged;
					if (stateChangedCopy != null)
						stateChangedCopy(this, new EventArgs());
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(itemLock);
				}
			}
			catch (Exception ex)
			{
				Log.TraceEvent(
					TraceEventType.Error, 0,
				                "SetReadyForLoad: exception {0}", ex);
			}
		}

		public void AddProjectItem(IProjectItem projectItem)
		{
			var lockTaken = false;

			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				// Registration is closed once the client is ready, so every item must be added
				// before ExtractToolbar.
				if (ReadyForLoadOrSave)
					throw new InvalidOperationException("Cannot add IProjectItem to Client at this point");

				itemManager.ExitXmlFile(projectItem);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		/// <summary>
		/// Unlike AddProjectItem, this has no readiness check, so it works before and after
		/// ExtractToolbar; it passes the item with SolutionScope.queryID.
		/// </summary>
		public void RequestAddIndexedProjectItem(IProjectItem indexedItem)
		{
			var lockTaken = false;
			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				itemManager.SearchComponent(indexedItem, SolutionScope.queryID);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		/// <summary>
		/// The counterpart of the add request, passing the item with SolutionScope.activeFont
		/// instead.
		/// </summary>
		public void RequestRemoveIndexedProjectItem(IProjectItem indexedItem)
		{
			var lockTaken = false;
			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				itemManager.SearchComponent(indexedItem, SolutionScope.activeFont);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		IEnumerable<string> IProjectClient.GetPermanentProjectItemsNames()
		{
			lock (itemLock)
			{
				// Names are only available after ExtractToolbar; an earlier call throws.
				if (!ReadyForLoadOrSave)
				{
					throw new InvalidOperationException("Cannot run operation on non-ready Client");
				}

				return itemManager.ReplaceToolbar();
			}
		}

		void IProjectClient.LoadProjectItem(string itemName, byte[] data)
		{
			// The mode is checked before itemLock is taken; an unknown itemName only logs a
			// warning in GetProjectItem and nothing is loaded.
			if (this.QuoteDeployment != CommandMode.Load)
				throw new InvalidOperationException("LoadProjectItem: bad command mode!");
			lock (this.itemLock)
			{
				Log.TraceEvent(TraceEventType.Information, 0, "LoadProjectItem started for {0}.", itemName);

				// The elapsed time is the difference of two TickCount readings, in milliseconds.
				int enterTime = Environment.TickCount;

				IProjectItem callback = GetProjectItem(itemName);

				if (null != callback)
				{
					callback.Load(data);
				}
				int exitTime = Environment.TickCount;
				Log.TraceEvent(TraceEventType.Information, 0, 
				                               "LoadProjectItem finished for {0} after {1}ms.", 
				                               itemName, 
				                               exitTime - enterTime);
			}
		}

		void IProjectClient.WaitForLoadCompletion(string itemName)
		{
			// Needs Load mode like LoadProjectItem, and a missing item is likewise skipped without
			// an error.
			if (this.QuoteDeployment != CommandMode.Load)
				throw new InvalidOperationException("WaitForLoadCompletion: bad command mode!");

			lock (this.itemLock)
			{
				Log.TraceEvent(TraceEventType.Information, 0, "WaitForLoadCompletion started for {0}.", itemName);
				int enterTime = Environment.TickCount;

				IProjectItem callback = GetProjectItem(itemName);

				if (null != callback)
				{
					callback.WaitForLoadCompletion();
				}
				int exitTime = Environment.TickCount;
				Log.TraceEvent(TraceEventType.Information, 0,
				                               "WaitForLoadCompletion finished for {0} after {1}ms.", 
				                               itemName, 
				                               exitTime - enterTime);
			}
		}

		byte[] IProjectClient.SaveProjectItem(string itemName, SaveRequestDataMode mode)
		{
			if (this.QuoteDeployment != CommandMode.Save)
				throw new InvalidOperationException("SaveProjectItem: bad command mode!");
			lock (this.itemLock)
			{
				IProjectItem callback = GetProjectItem(itemName);
				byte[] dataBytes = null;
				if (null != callback)
				{
					Log.TraceEvent(TraceEventType.Information, 0, 
					                               "SaveProjectItem started for {0}, mode={1}.", 
					                               itemName, 
					                               mode);
					int enterTime = Environment.TickCount;
					// The unsaved flag is read before any save so ChangesOnly can decide whether
					// to save at all.
					bool usavedStatus = callback.UnsavedData();
					switch (mode)
					{
						// Complete saves but leaves the unsaved flag as it was.
						case SaveRequestDataMode.Complete:
							// Always do a full save
							callback.Save(out dataBytes);
							break;
						// ChangesOnly returns null when the item has no unsaved data. For example,
						// with UnsavedData() false nothing is saved, and the caller gets null
						// bytes.
						case SaveRequestDataMode.ChangesOnly:
							// Only save if we have changes
							if (usavedStatus)
							{
								callback.ClearUnsavedDataFlag();
								callback.Save(out dataBytes);
							}
							break;
						// Clears the flag and saves whether or not there were changes.
						case SaveRequestDataMode.ChangesOnlyClearAll:
							// Deal with unsaved changes
							callback.ClearUnsavedDataFlag();
							// Always do a full save
							callback.Save(out dataBytes);
							break;
						default:
							// An unrecognised mode only logs, and the method returns null.
							Log.TraceEvent(TraceEventType.Error, 0, 
							                               "SaveProjectItem: unknown save mode {0}", 
							                               mode);
							break;
					}
					int exitTime = Environment.TickCount;
					Log.TraceEvent(TraceEventType.Information, 0, 
					                               "SaveProjectItem finished for {0}, incremental={1} after {2}.", 
					                               itemName, 
					                               mode,
					                               exitTime - enterTime);
				}
				else
				{
					// Unlike the load, wait and clear calls, a missing item here is an error
					// rather than a skip.
					throw new InvalidOperationException("SaveProjectItem: missing Project item: " + itemName);
				}
				return dataBytes;
			}
		}

		void IProjectClient.ClearProjectItem(string itemName)
		{
			// Clearing counts as part of loading, so it needs Load mode, not Save.
			if (this.QuoteDeployment != CommandMode.Load)
				throw new InvalidOperationException("ClearProjectItem: bad command mode!");

			lock (this.itemLock)
			{
				Log.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem started for {0}.", itemName);

				IProjectItem callback = this.GetProjectItem(itemName);

				if (null != callback)
				{
					callback.Clear();
				}
				Log.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem finished for {0}.", itemName);
			}
		}

		void IProjectClient.NotifyCommandModeChange(CommandMode newMode)
		{
			Log.TraceEvent(TraceEventType.Information, 0, 
			                               "NotifyCommandModeChange to {0} called for client {1}.", 
			                               newMode,
			                               Details);
			// The readiness check runs before modeLock is taken and throws, so no mode change or
			// event happens on a client that is not ready.
			if (!ReadyForLoadOrSave)
			{
				Log.TraceEvent(TraceEventType.Error, 0,
				                "GetProjectItem: Cannot process if not ready");
				throw new InvalidOperationException("Cannot run operation on non-ready Client");
			}

			bool lockTaken = false;
			CommandMode oldMode;
			try
			{
				Monitor.Enter(this.modeLock, ref lockTaken);
				// Repeating the current mode returns without raising CommandModeChanged. Idle to
				// Idle is silent; a repeated Load or Save also logs a warning.
				if (commandMode == newMode)
				{
					// Already in this mode
					// - just exit
					if (commandMode != CommandMode.Idle)
					{
						Log.TraceEvent(TraceEventType.Warning, 0, 
						                               "NotifyCommandModeChange called with {0}, but already in this mode!", 
						                               newMode);
					}
					return;
				}

				oldMode = commandMode;
				// Do mode-specific events
				switch (newMode)
				{
					case CommandMode.Load:
						// Entering Load calls BatchBuildTemplate on the shared TreeNodeManager's
						// GcModeControl.
						Singleton<TreeNodeManager>.Instance.GcModeControl.BatchBuildTemplate();

						break;
					case CommandMode.Idle:
						// SortPlugin runs only on a Load to Idle change, not on Save to Idle.
						// FreeItems runs on every change to Idle.
						if (oldMode == CommandMode.Load)
						{
							Singleton<TreeNodeManager>.Instance.GcModeControl.SortPlugin();
						}
						FreeItems();
						break;
					case CommandMode.Save:
						// Nothing to do
						break;
				}
				// Assigned only after the mode-specific steps; if one of them throws, the old mode
				// is kept and no event is raised.
				commandMode = newMode;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(this.modeLock);
			}
			// Raised after modeLock is released, so handlers that read QuoteDeployment see the new
			// mode without contending for the lock. For example, Load to Idle yields OldMode Load
			// and NewMode Idle.
			EventHandler<CommandModeChangedEventArgs> localCopy = this.CommandModeChanged;
			if (null != localCopy)
				localCopy(this, 
				          new CommandModeChangedEventArgs {OldMode = oldMode, NewMode = newMode});
		}

		public void CheckProjectItemDataVersion(string projectItemName, byte[] dataBytes)
		{
			Log.TraceEvent(TraceEventType.Information, 0, "CheckProjectItemDataVersion called for {0}.", projectItemName);

			// Does not check against command mode as should only be
			// called from IProjectItem::Load for now

			// Lock all Project Items
			var lockTaken = false;
			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				IProjectItem callback = GetProjectItem(projectItemName);

				// An unknown item name passes without error; only a found item whose check does
				// not return true causes the throw.
				if ((null != callback) &&
				     (callback.CheckValidDataVersion(dataBytes) != true))
				{
					throw new InvalidDataException("Bad data version for " + projectItemName);
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		void IProjectClient.ClearUnsavedStatusFlag(string itemName)
		{
			var lockTaken = false;
			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				Log.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedStatusFlag called for {0}.", itemName);
				IProjectItem callback = GetProjectItem(itemName);
				if (null != callback)
				{
					callback.ClearUnsavedDataFlag();
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		bool IProjectClient.GetUnsavedStatus(string itemName)
		{
			var lockTaken = false;
			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				// A missing item reports false, the same as an item with no unsaved data.
				Boolean retValue = false;
				Log.TraceEvent(TraceEventType.Information, 0, "GetUnsavedStatus called for {0}.", itemName);
				IProjectItem callback = GetProjectItem(itemName);
				if (null != callback)
				{
					retValue = callback.UnsavedData();
				}
				return retValue;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		IEnumerable<ProjectItemStatusData> IProjectClient.GetAllProjectItemsStatus(bool freeItems)
		{
			var lockTaken = false;
			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				// The status is requested before FreeItems runs, so it is gathered from the items
				// as they were before freeing.
				var allItemStatus = itemManager.SaveStub();

				if (freeItems)
				{
					FreeItems();
				}

				return allItemStatus;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		public void SaveDialog(IEnumerable<string> itemNames)
		{
			var lockTaken = false;

			try
			{
				// The sequence is stored as given and is passed to the item manager only when
				// ExtractToolbar runs, so this call belongs before ExtractToolbar.
				Monitor.Enter(itemLock, ref lockTaken);
				// Lock all Item
				// Cache passed original request
				requestedItemNames = itemNames;
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		// Tell the Project to free all Items
		private void FreeItems()
		{
			var lockTaken = false;

			try
			{
				Monitor.Enter(itemLock, ref lockTaken);

				// Also reached from NotifyCommandModeChange while modeLock is held, which is why
				// itemLock is taken here as well.
				itemManager.ShowDevice();
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		// Gets the Project Item and checks that it exists
		private IProjectItem GetProjectItem(string itemName)
		{
			// Find the Project Item
			IProjectItem callback = itemManager.UncheckRegistry(itemName);
			// A missing name is only logged here. Each caller decides whether to skip, return a
			// default or throw.
			if (null == callback)
			{
				Log.TraceEvent(TraceEventType.Warning, 0, "GetProjectItem: Cannot find Project Item " + itemName);
			}

			return callback;
		}

		// Send the requested Items to the Project to handle
		private void SendRequestedItems()
		{
			var lockTaken = false;

			try
			{
				Monitor.Enter(itemLock, ref lockTaken);
				// Called only from ExtractToolbar, which already holds itemLock.
				itemManager.SortVector(requestedItemNames);
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(itemLock);
			}
		}

		public override string ToString()
		{
			// The client's text form is its Details text.
			return Details.ToString();
		}
	}
}
