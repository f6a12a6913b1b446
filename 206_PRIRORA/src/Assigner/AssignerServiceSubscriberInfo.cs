namespace PRIRORA.Assigner
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;

	using PRIRORA.AssignerLib;

	using PRIRORA.CmdInterp;

	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;

	using global::AssignerService;

	/// <summary>
	/// Subscriber info object which will be save in the dictionary against the subscriber ID.
	/// </summary>
	/// <remarks>Note, the access to proxy control list and proxy control index queue should be controlled.</remarks>
	internal class PathLoaderServerLayout
	{
		#region Constants
		/// <summary>
		/// Handle of the first proxy control.
		/// </summary>
		public const int nextPropStore = 101;
		#endregion

		#region Private fields
		/// <summary>
		/// Diagnostic trace source.
		/// </summary>
		static readonly SeverityTraceSource TraceSource = new ("AssignerSubscriberInfo", true);

		/// <summary>
		/// Service info.
		/// </summary>
		DirectoryType serviceInfo;

		/// <summary>
		/// Whether this object is still valid.
		/// </summary>
		bool isValid = true;

		/// <summary>
		/// First part of trace output.
		/// </summary>
		readonly string firstTraceWord;

		/// <summary>
		/// Logging endpoint.
		/// </summary>
		readonly PartitionSerializer endpoint;

		/// <summary>
		/// Logging endpoint's menu item.
		/// </summary>
		PartitionSerializer menuItem;

		/// <summary>
		/// Proxy control list.
		/// </summary>
		readonly List<ContextHelperServerLayout> proxyControlList;

		/// <summary>
		/// Proxy control dictionary.
		/// </summary>
		readonly Dictionary<ulong, ContextHelperServerLayout> proxyControlDictionary;

		/// <summary>
		/// Proxy control index queue.
		/// </summary>
		readonly Queue<int> proxyControlIndexQueue;

		/// <summary>
		/// Retire control list.
		/// </summary>
		readonly List<ContextHelperServerLayout> retireList;

		/// <summary>
		/// General lock.
		/// </summary>
		readonly object syncObject = new();

		/// <summary>
		/// Predicate matching a present proxy control.
		/// </summary>
		static readonly Func<ContextHelperServerLayout, bool> ExistenceLock = controlObject => controlObject != null;
		#endregion

		#region Construction
		/// <summary>
		/// Initialise a new instance.
		/// </summary>
		/// <param name="serviceInfo">Subscriber service info.</param>
		/// <param name="endpoint">Where to log to.</param>
		public PathLoaderServerLayout(DirectoryType serviceInfo, PartitionSerializer endpoint)
		{
			this.serviceInfo = serviceInfo;
			// The trace prefix is taken once here because serviceInfo is set to null on disposal
			// while the prefix is still used afterwards.
			this.firstTraceWord = ((EndpointConnectionData)this.serviceInfo.ConnectionData).DiagName();
			this.proxyControlList = new List<ContextHelperServerLayout>();
			this.proxyControlDictionary = new Dictionary<ulong, ContextHelperServerLayout>();
			this.proxyControlIndexQueue = new Queue<int>();
			this.retireList = new List<ContextHelperServerLayout>();
			this.endpoint = endpoint;
			CreateMenu(endpoint);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Check if service info is valid.
		/// </summary>
		public bool SortReference => this.isValid;

		/// <summary>
		/// Get subscriber service info.
		/// </summary>
		public DirectoryType CleanAddin => this.serviceInfo;
		#endregion

		#region Public methods
		/// <summary>
		/// Dispose all resources.
		/// </summary>
		public void AttachNode()
		{
			// Controls are deactivated before the collections are cleared, because deactivation
			// walks the list.
			DeactivateProxyControls();
			lock (this.syncObject)
			{
				this.proxyControlDictionary.Clear();
				this.proxyControlList.Clear();
				this.retireList.Clear();
				this.proxyControlIndexQueue.Clear();
			}

			// After this the object is marked invalid, and members that read serviceInfo must not
			// be used.
			this.serviceInfo = null!;
			this.isValid = false;
			// The diagnostics menu added in the constructor is removed last, so its commands stay
			// attached until teardown is done.
			RemoveMenu();
		}

		/// <summary>
		/// Find a proxy control corresponding to a control handle.
		/// </summary>
		/// <param name="fhandle">Control handle.</param>
		/// <returns>Proxy control or null.</returns>
		public ContextHelperServerLayout? InsertSymbol(int fhandle)
		{
			ContextHelperServerLayout? found;
			lock (this.syncObject)
			{
				// Handles start at nextPropStore, so the list index is the handle minus 101:
				// handle 101 is slot 0 and handle 104 is slot 3. Handles below 101 give a negative
				// index and are rejected with the out-of-range handles. The traces below report
				// this index, not the handle the caller passed.
				fhandle -= PathLoaderServerLayout.nextPropStore;
				if (fhandle >= 0 && fhandle < this.proxyControlList.Count)
				{
					if (this.proxyControlList[fhandle] != null)
					{
						found = this.proxyControlList[fhandle];
					}
					else
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "FindProxyControl: Proxy control for client {0}({1}) control handle {2} is null.", this.serviceInfo.CopyEmulator, this.serviceInfo.NavigateDialog, fhandle);
						found = null;
					}
				}
				else
				{
					TraceSource.TraceEvent(TraceEventType.Error, 0, "FindProxyControl: Proxy control handle for client {0}({1}) is out or range at {2}.", this.serviceInfo.CopyEmulator, this.serviceInfo.NavigateDialog, fhandle);
					found = null;
				}
			}

			return found;
		}

		/// <summary>
		/// Create a new proxy control or return an existing one.
		/// </summary>
		/// <param name="functionId">Function ID we want a proxy control for.</param>
		/// <param name="handle">Client NI application handle.</param>
		/// <param name="fhandle">Function handle.</param>
		/// <returns>New or existing proxy control.</returns>
		/// <remarks>
		/// Function ID must contain only valid data for the object constructor to be successful.
		/// </remarks>
		public ContextHelperServerLayout? CheckMenuItem(FunctionId functionId, int handle, out int fhandle)
		{
			ContextHelperServerLayout proxyControl;
			lock (this.syncObject)
			{
				// The dictionary is keyed on the function ID's 64-bit hash, so at most one current
				// control exists per hash for this subscriber.
				_ = this.proxyControlDictionary.TryGetValue(functionId.HashU64, out proxyControl);
				if (proxyControl != null)
				{
					// Now have to verify that proxy control really belongs to correct client.                    
					if (proxyControl.EnableGroup != handle)
					{
						// Don't allow a proxy control to be taken from one client and given to another when the handle changes.
						TraceSource.TraceEvent(TraceEventType.Information, 0, "DIFFERENT FHANDLE Reconnect to existing proxy control for client {0}({1}) function {2}", this.serviceInfo.CopyEmulator, this.serviceInfo.NavigateDialog, functionId);
						// The old control leaves the dictionary but keeps its list slot and handle
						// until the client expires it. The retire list is how NavigateDialog still
						// finds it, while a new control for the same function ID is created below.
						_ = this.proxyControlDictionary.Remove(functionId.HashU64);
						this.retireList.Add(proxyControl);
					}
					else
					{
						// An existing control for the same client is reused with its handle
						// unchanged, so the caller's handle stays valid across a reconnect.
						proxyControl.SearchAddin();
						if (PathLoaderServerLayout.TraceSource.Switch.ShouldTrace(TraceEventType.Information))
						{
							PathLoaderServerLayout.TraceSource.TraceEvent(TraceEventType.Information, 0, "Reconnect to existing proxy control for client {0}({1}) function {2}", this.serviceInfo.CopyEmulator, this.serviceInfo.NavigateDialog, functionId);
						}

						fhandle = proxyControl.CloseAssistant;
						return proxyControl;
					}
				}

				// Get next available proxy control index.
				var found = false;
				if (this.proxyControlIndexQueue.Count == 0)
				{
					// With no free slots the new control goes at the end. With 3 slots in use it
					// gets handle 3 + 101 = 104.
					fhandle = this.proxyControlList.Count + PathLoaderServerLayout.nextPropStore;
				}
				else
				{
					// The queue holds list indices freed by expiry, not handles, so 101 is added
					// back here. A reused index keeps handles small and fills slots left null.
					fhandle = this.proxyControlIndexQueue.Dequeue() + PathLoaderServerLayout.nextPropStore;
					found = true;
				}

				// Construct proxy control.
				proxyControl = new ContextHelperServerLayout(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, fhandle, handle, this);

				// Add to list.
				if (found)
				{
					// A dequeued index always points at a slot that expiry set to null, so it is
					// overwritten in place rather than appended.
					this.proxyControlList[fhandle - PathLoaderServerLayout.nextPropStore] = proxyControl;
				}
				else
				{
					this.proxyControlList.Add(proxyControl);
				}

				// Add to dictionary.
				this.proxyControlDictionary.Add(functionId.HashU64, proxyControl);
			}

			return proxyControl;
		}

		/// <summary>
		/// Expire a proxy control from the list of availables.
		/// </summary>
		/// <param name="fhandle">Control handle.</param>
		/// <param name="handle">Client application handle.</param>
		/// <param name="functionId">Function ID.</param>
		public void NavigateDialog(int fhandle, int handle, FunctionId functionId)
		{
			var expiry = false;
			lock (this.syncObject)
			{
				// Find proxy control for removal.
				_ = this.proxyControlDictionary.TryGetValue(functionId.HashU64, out var proxyControl);
				if (proxyControl != null)
				{
					// A dictionary hit only counts when both the client handle and the control
					// handle match. A stale request must not expire the control that replaced a
					// retired one.
					if (proxyControl.EnableGroup == handle && proxyControl.CloseAssistant == fhandle)
					{
						_ = this.proxyControlDictionary.Remove(functionId.HashU64);
					}
					else
					{
						proxyControl = null!;
					}
				}

				if (proxyControl == null)
				{
					// Try retire list.
					proxyControl = this.retireList.Find(controlObject => controlObject.EnableGroup == handle && controlObject.CloseAssistant == fhandle);
					if (proxyControl != null)
					{
						_ = this.retireList.Remove(proxyControl);
						expiry = true;
					}
				}

				// Check control handle is valid, and proxy control is present.
				if (proxyControl != null)
				{
					proxyControl.SearchAddin();

					// Check proxy control is in correct place.
					if (ReferenceEquals(this.proxyControlList[proxyControl.CloseAssistant - PathLoaderServerLayout.nextPropStore], proxyControl))
					{
						// Remove from list.

						this.proxyControlList[proxyControl.CloseAssistant - PathLoaderServerLayout.nextPropStore] = null!;

						// Return control handle to available queue.
						this.proxyControlIndexQueue.Enqueue(proxyControl.CloseAssistant - PathLoaderServerLayout.nextPropStore);

						// Unregister function
						if (this.serviceInfo.EditDrive() >= 4)
						{
							this.serviceInfo.ExitPlugin(proxyControl.EnableGroup, proxyControl.CloseAssistant);
						}

						// Release any resources it's using.
						proxyControl.HideStore();
					}
					else
					{
						TraceSource.TraceEvent(TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control ({0}) for expiry in control list for subscriber {1}.", expiry ? "found in retire list" : "found in dictionary", this.firstTraceWord);
					}
				}
				else
				{
					TraceSource.TraceEvent(TraceEventType.Error, 0, "ExpireProxyControl: Failed to find control for function ID {0} for subscriber {1} control handle {2} function handle {3}", functionId, this.firstTraceWord, fhandle, handle);
				}
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Deactivate all proxy controls.
		/// </summary>
		/// <remarks>
		/// This method does not unregister any functions they are supplying. That should be done
		/// by the owner of the subscriber info object.
		/// </remarks>
		private void DeactivateProxyControls()
		{
			lock (this.syncObject)
			{
				foreach (var proxyControl in this.proxyControlList)
				{
					// Slots freed by expiry hold null until they are reused, so they are skipped.
					if (proxyControl is not null)
					{
						proxyControl.SearchAddin();
						proxyControl.HideStore();
					}
				}
			}
		}

		/// <summary>
		/// Get the proxy controls in an array, optionally filtered.
		/// </summary>
		internal AssignableControl[] UpdateDisk(ComponentProvider.WindowResolver<AssignableControl>? predicate)
		{
			IEnumerable<AssignableControl> list;
			lock (this.syncObject)
			{
				list = this.proxyControlList.AsEnumerable<AssignableControl>();
				// The array is built inside the lock so callers get a snapshot, not a live view of
				// the list. It includes null slots, so any predicate has to allow for them.
				return predicate == null ? list.ToArray() : predicate(list).ToArray();
			}
		}
		#endregion

		#region Handlers
		private void CreateMenu(PartitionSerializer endpoint)
		{
			// Set up a menu for me.
			var menuName = "Sub_" + ((EndpointConnectionData)this.serviceInfo.ConnectionData).EndpointMachineName.ToLower() + "_" + ((EndpointConnectionData)this.serviceInfo.ConnectionData).EndpointType.ShortEnumName() + "_" + ((EndpointConnectionData)this.serviceInfo.ConnectionData).InstanceId;
			this.menuItem = new (menuName, "Assigner subscriber diagnostics");
			this.menuItem.CheckMenuItem(new TreeNodeSerializer("Show", "Show infomation on this subscriber", new SymbolOptions(this.ShowInfo)));
			// The command object is handed this subscriber so its listing can read this object's
			// controls.
			this.menuItem.CheckMenuItem(new BitmapListServerLayout("LPCons", "[options] List proxy controls (case sensitive). Help for options.", null, this).Cmd);
			endpoint.CheckMenuItem(this.menuItem);
		}

		private void RemoveMenu()
		{
			this.endpoint.NavigateDialog(this.menuItem);
		}

		private void ShowInfo()
		{
			Console.WriteLine("Subscriber info for {0}", this.firstTraceWord);
			CloseFunction(" ");
			Console.WriteLine();
			return;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Show information about this object.
		/// </summary>
		/// <param name="indent">Indent per line.</param>
		public void CloseFunction(string indent)
		{
			// Thread safety.
			int dictionaryCount;
			int listCount;
			int listLength;
			int indexQueueCount;
			int retireListCount;
			// The counts are copied under the lock, and the console writes happen after it is
			// released so slow output does not block control handling.
			lock (this.syncObject)
			{
				dictionaryCount = this.proxyControlDictionary.Count;
				listCount = this.proxyControlList.Count;
				// This count covers only occupied slots. The gap to the list length is the number
				// of slots freed and not yet reused.
				listLength = this.proxyControlList.Count(ExistenceLock);

				indexQueueCount = this.proxyControlIndexQueue.Count;
				retireListCount = this.retireList.Count;
			}

			Console.WriteLine("{0}Proxy control dictionary count [{1}]", indent, dictionaryCount);
			Console.WriteLine("{0}Proxy control list length [{1}]", indent, listCount);
			Console.WriteLine("{0}Proxy control list locations which have a control [{1}]", indent, listLength);
			Console.WriteLine("{0}Spare proxy control index queue length [{1}]", indent, indexQueueCount);
			Console.WriteLine("{0}Retire list length [{1}]", indent, retireListCount);
			Console.WriteLine("{0}Info on AssignerServiceSubscriberInfo:", indent);
			this.serviceInfo?.BatchBuildIcon(indent + "  ");
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Show a short description of this object.
		/// </summary>
		/// <returns>Short description of this object.</returns>
		public override string ToString()
		{
			return this.firstTraceWord + " Pctrls=" + this.proxyControlDictionary.Count + " ServiceInfo=" + this.serviceInfo;
		}
		#endregion
	}

	/// <summary>
	/// Base for commands that list and filter proxy controls.
	/// </summary>
	internal abstract class SolutionDictionaryServerLayout
	{
		#region Constants
		/// <summary>
		/// Control name.
		/// </summary>
		const string NameOption = "name";

		/// <summary>
		/// Control regularity.
		/// </summary>
		const string RegularityOption = "regularity";

		/// <summary>
		/// Control regular.
		/// </summary>
		const string RegularOption = "regular";

		/// <summary>
		/// Control index.
		/// </summary>
		const string IndexOption = "index";
		#endregion

		#region Readonly fields
		/// <summary>
		/// Control name option.
		/// </summary>
		protected static readonly BuilderStack ControlName = new PartitionScope('n', SolutionDictionaryServerLayout.NameOption, "Control name enclosed in quotes.");
		/// <summary>
		/// Control regularity option.
		/// </summary>
		protected static readonly BuilderStack ControlRegularity = new PartitionScope('a', SolutionDictionaryServerLayout.RegularityOption, "Control AssignerRegularity.");
		/// <summary>
		/// Control regular option.
		/// </summary>
		protected static readonly BuilderStack ControlRegular = new PartitionScope('r', SolutionDictionaryServerLayout.RegularOption, "Control regular.");

		/// <summary>
		/// Control index option.
		/// </summary>
		protected static readonly BuilderStack ControlIndex = new PartitionScope('i', SolutionDictionaryServerLayout.IndexOption, "Control index.");
		#endregion

		#region Readonly fields
		/// <summary>
		/// All command options.
		/// </summary>
		protected static BuilderStack[] ShowXmlFile => [ControlName, ControlRegularity, ControlRegular, ControlIndex, Diagnostics.DriveAttribute.activeManager];
		#endregion

		#region Locals
		private TreeNodeSerializer outputLength;
		#endregion

		#region Public properties
		/// <summary>
		/// Command.
		/// </summary>
		public TreeNodeSerializer Cmd
		{
			get => this.outputLength;
			protected set => this.outputLength = value;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Get information about a proxy control collection.
		/// </summary>
		/// <remarks>
		/// When filtering the interface to use a C# predicate, bear in mind that there is likely
		/// to be a null proxy control wherever one has been closed.
		/// </remarks>
		protected virtual Diagnostics.ToolbarToken<AssignableControl> UpdateDisk(DriveInfo values, Diagnostics.ToolbarToken<AssignableControl> contextData)
		{
			// Check per-client interface name filter.
			if (values.UncheckMethod(SolutionDictionaryServerLayout.NameOption, out string name))
			{
				// Each filter that is present narrows the result of the previous one, so options
				// combine as a logical AND. The name match is a case-sensitive substring test.
				contextData.DisconnectAspect(proxyControls => proxyControls.Where(ctrl => ctrl != null && ctrl.Id.Name.Contains(name)));
			}

			// Check per-client interface regularity filter.
			if (values.GenerateDockingPane<AssignerRegularity>(SolutionDictionaryServerLayout.RegularityOption, out AssignerRegularity regularity))
			{
				contextData.DisconnectAspect(proxyControls => proxyControls.Where(ctrl => ctrl != null && ctrl.Id.Regularity == regularity));
			}

			// Check per-client interface regular filter.
			if (values.ExitActivator(SolutionDictionaryServerLayout.RegularOption, out int regular))
			{
				contextData.DisconnectAspect(proxyControls => proxyControls.Where(ctrl => ctrl != null && ctrl.Id.Regular == regular));
			}

			// Check per-client interface index filter.
			if (values.ExitActivator(SolutionDictionaryServerLayout.IndexOption, out int index))
			{
				contextData.DisconnectAspect(proxyControls => proxyControls.Where(ctrl => ctrl != null && ctrl.Id.Index == index));
			}

			return contextData;
		}

		/// <summary>
		/// Handle the summary command.
		/// </summary>
		/// <param name="values">Command values.</param>
		/// <param name="theProxyControls">Array of proxy control arrays.</param>
		public void EditDrive(DriveInfo values, params Diagnostics.ToolbarToken<AssignableControl>[] theProxyControls)
		{
			// Concatenate control arrays and apply the given filter set.
			var proxyControls = theProxyControls.SelectMany(CloseFunction);

			// When this returns true nothing is listed and the command ends here.
			if (Diagnostics.DriveAttribute.DisconnectAspect(proxyControls, values))
			{
				return;
			}

			// The joined controls are printed in pages, each control through AttachContext.
			ComponentProvider.LoadPage(proxyControls.ToArray(), AttachContext, 100);
		}

		/// <summary>
		/// Print a control in a standard way.
		/// </summary>
		/// <param name="control">Control to dump.</param>
		protected static void AttachContext(AssignableControl control)
		{
			if (control == null)
			{
				return;
			}

			Console.WriteLine("{0}", control);
			Console.WriteLine("{0}", control.EnableForm());
		}
		#endregion

		#region Helpers
		private static IEnumerable<AssignableControl> CloseFunction(Diagnostics.ToolbarToken<AssignableControl> contextData)
		{
			return contextData.QuoteReference();
		}
		#endregion
	}
}
