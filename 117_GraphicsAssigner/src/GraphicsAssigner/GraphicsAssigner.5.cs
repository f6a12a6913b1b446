using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner 
{

	public class SymbolDesigner 
	{
		private readonly QueueList matrix;
		private bool outputValid;
		private bool inputValid;
		private int currentInput;
		private int currentOutput;

		private readonly CrosspointSelector[,] crosspointSelectors = new CrosspointSelector[12, 8];
		private readonly RowSelector[] rowSelectors = new RowSelector[8];
		private class CrosspointSelector : AssignerFunction
		{
			private readonly SymbolDesigner owner;
			public CrosspointSelector(int input, int output, SymbolDesigner owner)
				: base("MatrixCrosspointSelector", AssignerRegularity.Regular, input, output, DisplayAs.Green, LedOffValue, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.NoUnits, LedColourType.Pulse, true)
			{
				this.owner = owner;
			}

		/// <summary>
		/// Handle input on the leds
		/// </summary>
		/// <param name="e"></param>
		protected override void Input(ValueEventArgs e)
		{
			// Only a switch release acts; presses and any non-switch events are ignored.
			if (((e as SwitchValueEventArgs) == null) || ((e as SwitchValueEventArgs).SwitchValue != SwitchEventType.Released)) return;
			// Regular and Index carry the 1-based input and output this selector was built with.
			owner.UncheckRegistry(Regular, Index);
		}
	}

	private class RowSelector : AssignerFunction
		{
			public RowSelector(int index)
				: base("MatrixInputRowSelector" , AssignerRegularity.Index, 0, index, DisplayAs.Green, LedOffValue, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.NoUnits, LedColourType.Pulse, true)
			{			}
			protected override void Input(ValueEventArgs e)
			{			}
		}


		/// <summary>
		/// Create a SymbolDesigner assigner to assign functions to the video matrix display
		/// </summary>
		/// <param name="queryID"></param>
		public SymbolDesigner(QueueList queryID)
		{
			matrix = queryID;
			// Selectors are built 1-based, so crosspoint [i, j] stands for input i + 1 and output
			// j + 1, the same offset ShowDevice removes with "- 1".
			for (int i = 0; i < crosspointSelectors.GetLength(0); i++)
				for (int j = 0; j < crosspointSelectors.GetLength(1); j++)
					crosspointSelectors[i, j] = new CrosspointSelector(i + 1, j + 1, this);
			for (int i = 0; i < rowSelectors.Length; i++)
				rowSelectors[i] = new RowSelector(i + 1);
		}

		private static readonly LedValueEventArgs LedOnValue = new LedValueEventArgs(LedStatus.LedOn, LedColourType.Pulse, LedColourType.Pulse);
		private static readonly LedValueEventArgs LedOffValue = new LedValueEventArgs(LedStatus.LedOff, LedColourType.Pulse, LedColourType.Pulse);

		public void UncheckRegistry(int queryID, int activeFont)
		{
			// Pressing the crosspoint that is already shown does nothing; any other one is passed
			// to the matrix.
			if(currentInput != queryID || currentOutput != activeFont)
			matrix.SaveDialog(queryID, activeFont);
		}

		/// <summary>
		/// Update which xpoint assigners we are displaying on
		/// </summary>
		/// <param name="queryID">Input to display</param>
		/// <param name="activeFont">Output to display</param>
		public void ShowDevice(int queryID, int activeFont)
		{
			// Only a change of input or output does anything, so repeated calls with the same pair
			// send nothing to the LEDs.
			bool outputChanged = activeFont != currentOutput;
			bool inputChanged = queryID != currentInput;
			if(inputChanged || outputChanged)
			{
				// The old LEDs are turned off before the new state is stored, because indexing
				// needs the previous currentInput and currentOutput. Swapping these steps would
				// leave the old crosspoint lit.
				if(outputChanged  && outputValid)
					rowSelectors[currentOutput - 1].SendToDisplays(LedOffValue);
				// The crosspoint LED is turned off whenever both old values were valid, even if
				// only one of them changed; the matching turn-on below relights the right one.
				if(outputValid && inputValid)
					crosspointSelectors[currentInput - 1, currentOutput - 1].SendToDisplays(LedOffValue);

				// Inputs are 1 to 12 and outputs 1 to 8, matching the 12 by 8 crosspoint array;
				// values outside these ranges, including 0, mark the axis invalid and no LED on it
				// is lit.
				inputValid = queryID >= 1 && queryID <= 12;
				outputValid = activeFont >= 1 && activeFont <= 8;
				currentInput = queryID;
				currentOutput = activeFont;
				// The row LED is only resent when the output changed, so a change of input alone
				// leaves the row lit and only moves the crosspoint.
				if(outputChanged  && outputValid)
					rowSelectors[currentOutput - 1].SendToDisplays(LedOnValue);
				if(outputValid && inputValid)
					crosspointSelectors[currentInput - 1, currentOutput - 1].SendToDisplays(LedOnValue);
			}
		}
	}

	public class TextFileCollection 
	{
		#region Types

		#region Nested type: LayerInfo

		private struct LayerInfo
		{
			public CommandSettings Layer;
			public int Offset;

			public void CopyFrom(LayerInfo other)
			{
				this.Layer = other.Layer;
				this.Offset = other.Offset;
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Logger for this class
		/// </summary>
		public static readonly SeverityTraceSource queryID =
			new SeverityTraceSource("OverviewBankGroupAssigner", true);

		private readonly string layerInfoName;
		private readonly string textLayerName;
		private string currentLayerName;
		private CommandSettings currentLayer;
		private readonly int bankOffset;
		private readonly object syncRoot = new object();
		private LayerInfo pendingLayer;
		private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);

		/// <summary>
		/// The function group that we want to set
		/// </summary>
		private static readonly FunctionGroupId BlankFunctionGroup = new FunctionGroupId("BlankOverviewFunctions",
		                                                                               AssignerRegularity.Controls, 0, 0);

		/// <summary>
		/// The regularity of the function group we wish to set
		/// </summary>
		private static readonly AssignerRegularity ControlRegularity = AssignerRegularity.Regular;

		/// <summary>
		/// The first index of the function group that we are dealing with
		/// </summary>
		private static readonly int FirstIndex = 1;

		/// <summary>
		/// The last index of the function group that we are dealing with
		/// </summary>
		private static readonly int LastIndex = 12;

		/// <summary>
		/// Which index of the function group is 'blank'
		/// </summary>
		private static readonly int BlankIndex = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="queryID">Name of the Layer Info layer for the parent form</param>
		/// <param name="activeFont">Name of the Text layer manager for the parent form</param>
		/// <param name="sessionCache">Bank number of OverviewBankGroup</param>
		/// <param name="uriHandle">If true use the "Overview" layer else use the "OverviewNoPadding" layer</param>
		public TextFileCollection(string queryID, string activeFont, int sessionCache, bool uriHandle = false)
		{
			this.layerInfoName = queryID;
			this.textLayerName = activeFont;
			// Each bank covers 12 consecutive layer slots, for example bank 3 starts at slot (3 -
			// 1) * 12 = 24 and covers 24 to 35.
			this.bankOffset = (sessionCache - 1) * 12;

			Thread thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("OverviewBankGroupAssigner {0} {1} Assign Bank Thread", queryID, sessionCache) };
			CommandTableAspectToken.ExitXmlFile();
			// The worker thread is started before the first RequestUpdate so the signal is waited
			// on; an AutoResetEvent set earlier would still be kept until the wait.
			thread.Start();

			if (SelectLayer(uriHandle ? "Overview" : "OverviewNoPadding").HasValue)
				RequestUpdate();
			else
			{
				TextFileCollection.queryID.TraceEvent(TraceEventType.Error, 0, "Cannot find {0} layer - ensure that LayerManager has been initialised.", uriHandle ? "Overview" : "OverviewNoPadding"); 
			}
		}

		private void OnLayerChanged(int first, int last)
		{
			// Updates only when the changed range touches this bank's slots; a last of -1 is
			// treated as open-ended, so any change from first onward counts.
			if(first <= bankOffset + 12 && (last >= bankOffset || last == -1)) 
				RequestUpdate();
		}
		/// <summary>
		/// Check for the existance of a layer with the specified name
		/// </summary>
		/// <param name="layerName">Name of the layer to find</param>
		/// <returns>null if the layer could not be found; otherwise true if the found layer is the same as the current layer else false</returns>
		private bool? SelectLayer(string layerName)
		{
			// If we are being asked to change to the layer we are already using then do nothing
			if (this.currentLayerName == layerName) 
				return false;
			// Unsubscribe from the previous layer
			if (this.currentLayer != null)
				this.currentLayer.propStoreSet -= OnLayerChanged;
			// The old handler is removed before the lookup, so if the new layer is not found the
			// previous layer stays referenced but no longer raises updates.
			this.currentLayer = Singleton<CommandManager>.Instance.FindConnection(layerName);

			if (this.currentLayer == null) 
				return null;

			this.currentLayerName = layerName;

			this.currentLayer.propStoreSet += OnLayerChanged;
			return true;
		}

		private void RequestUpdate()
		{
			lock (this.syncRoot)
			{
				// Layer and offset are written together under the lock so the worker thread never
				// copies a half-updated pair.
				pendingLayer.Layer = this.currentLayer;
				pendingLayer.Offset = this.bankOffset;
			}
			// An AutoResetEvent folds several requests made while the thread is busy into one more
			// pass, which reads the latest pending values.
			this.updateEvent.Set();
		}
		private void AssignThread()
		{
			CommandTableAspectToken.ExitXmlFile();

			LayerInfo layerInfo = new LayerInfo();

			// WaitOne with no timeout never returns false, so this loop runs for the life of the
			// process; the thread is a background thread so it does not block exit.
			while (this.updateEvent.WaitOne())
			{
				try
				{
					// Copy the current layer data into the cache used by this thread
					lock (this.syncRoot)
						layerInfo.CopyFrom(pendingLayer);

					int connId = layerInfo.Offset;

					// Loop over all the function groups
					for (int index = FirstIndex; index <= LastIndex; index++, connId++)
					{
						ControlGroupId controlGroupId = new ControlGroupId(layerInfoName, ControlRegularity, index, BlankIndex);

						// A slot with no layer, no entry or an Undefined regularity gets the blank
						// function group, so every control in the bank is always assigned
						// something.
						if(layerInfo.Layer != null && layerInfo.Layer.UpdateServer(connId, out int busId, out AssignerRegularity regularity) && regularity != AssignerRegularity.Undefined)
						{
							FunctionGroupId functionGroupId = new FunctionGroupId(textLayerName, regularity, busId, 0);
							Singleton<PackageQueue>.Instance.DeleteCommand(controlGroupId, functionGroupId);
						}
						else
							Singleton<PackageQueue>.Instance.DeleteCommand(controlGroupId, BlankFunctionGroup);
					}
				}
				catch (Exception ex)
				{
					queryID.TraceEvent(TraceEventType.Error, 0, ex.Message);
				}
			}
		}
	}


	public class MenuItemDesigner 
	{
		#region Types

		#region Nested type: FunctionValue

		private struct FunctionValue
		{
			public AssignerRegularity Regularity;
			public int Regular;

			public void CopyFrom(FunctionValue other)
			{
				this.Regularity = other.Regularity;
				this.Regular = other.Regular;
			}
		}

		#endregion

		#endregion

		private const int DefaultRegular = 0;
		private const int DefaultIndex = 0;

		/// <summary>
		/// Logger for this class
		/// </summary>
		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource("PagedGroupAssigner", true);

		private readonly List<AspectToken> controlGroups;
		private readonly int pageSize;
		private readonly string functionGroupName;
		private readonly FunctionGroupId defaultFunctionGroup;
		private readonly object syncRoot = new object();
		private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
		private int currentRegular = -1;
		private bool firstUpdate = true;
		private FunctionValue pendingValue;
		private AssignerRegularity currentRegularity;
		private readonly AutoEventAssignerControl selectorControl;
		private readonly AssignerRegularity defaultRegularity;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="queryID">Name of the function group to find</param>
		/// <param name="activeFont">Regularity of the first index</param>
		/// <param name="sessionCache">First index</param>
		/// <param name="uriHandle">Last index</param>
		/// <param name="pathCache">Tail of name of the first function to find</param>
		/// <param name="uriCache">Location of the first function to find</param>
		/// <param name="previousHandler">Only used if this function group does not match some regularity</param>
		/// <param name="activePropStore">Only used if this function group does not match some regularity</param>
		public MenuItemDesigner(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, string pathCache, NetworkFunctionId uriCache, AssignerRegularity previousHandler = AssignerRegularity.Undefined, FunctionGroupId activePropStore = null)
		{
			defaultRegularity = previousHandler;
			this.defaultFunctionGroup = activePropStore;
			// The capacity is the count of indices from first to last inclusive, for example 5 to
			// 12 gives 8.
			this.controlGroups = new List<AspectToken>(1 + uriHandle - sessionCache);

			for (int index = sessionCache; index <= uriHandle; index++)
			{
				ControlGroupId controlId = new ControlGroupId(queryID, activeFont, index, 0);
				AspectToken aspectToken = Singleton<PackageQueue>.Instance.OpenVector(controlId);
				
				if (aspectToken == null)
				{
					Log.TraceEvent(TraceEventType.Error, 0, "PagedGroupAssigner: Cannot find control group {0}", controlId);
					// Construction fails if any control group in the range is missing, so pageSize
					// always equals the full range length.
					throw new ArgumentException("PagedGroupAssigner: Cannot find control group " + controlId);
				}
				this.controlGroups.Add(aspectToken);
			}
			this.pageSize = this.controlGroups.Count;
			this.functionGroupName = pathCache;

			Thread thread = new Thread(AssignThread) { IsBackground = true, Name = String.Format("SelectedPathGroupAssigner {0} Assign Thread", queryID) };
			thread.ExitXmlFile();
			thread.Start();

			this.selectorControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Canvas, 0, 0);
			this.selectorControl.DisplayChanged += OnDisplayChanged;

			Assigner.TheAssigner.AssignById(this.selectorControl, uriCache, uriCache.Location);
		}

		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
			RegularityRegularValueEventArgs c = e as RegularityRegularValueEventArgs;
			if (c != null)
			{
				// firstUpdate forces the first value through even when it equals the initial
				// state, so controls are assigned at least once.
				bool change = c.Regularity != this.currentRegularity || c.Regular != this.currentRegular || this.firstUpdate;
				if (change)
				{
					this.currentRegularity = c.Regularity;
					this.currentRegular = c.Regular;
					this.firstUpdate = false;
					this.RequestUpdate();
				}
			}
		}
		private void RequestUpdate()
		{
			lock (this.syncRoot)
			{
				pendingValue.Regularity = currentRegularity;
				pendingValue.Regular = currentRegular;
			}
			updateEvent.Set();
		}
		private FunctionGroupId GetFunctionGroupId(AssignerRegularity selectedRegularity, int selectedRegular, int offset)
		{
			AssignerRegularity regularity;
			int assign;

			// With no selection the default regularity is used from its first regular, which shows
			// its first page.
			if (selectedRegularity == AssignerRegularity.Undefined)
			{
				regularity = this.defaultRegularity;
				assign = regularity.Min();
			}
			else
			{
				regularity = selectedRegularity;
				assign = selectedRegular;
			}

			if (regularity == AssignerRegularity.Undefined)
				return this.defaultFunctionGroup;

			// Integer division snaps the selection to the start of its page. For example with Min
			// 1, pageSize 8 and regular 11: page = (11 - 1) / 8 = 1, and offset 2 gives index 1 *
			// 8 + 2 + 1 = 11.
			int page = (assign - regularity.Min()) / this.pageSize;
			int index = page * this.pageSize + offset + regularity.Min();

			// Slots past the regularity's Max on a final, partly filled page get the default
			// group, which may be null.
			if (index > regularity.Max())
				return this.defaultFunctionGroup;

			return new FunctionGroupId(this.functionGroupName, regularity, index, 0);
		}

		private void AssignThread()
		{
			CommandTableAspectToken.ExitXmlFile();

			FunctionValue value = new FunctionValue();

			while (this.updateEvent.WaitOne())
			{
				try
				{
					// Copy the current function value into the cache used by this thread
					lock (this.syncRoot)
						value.CopyFrom(pendingValue);

					// Loop over all the assigners
					for (int assigner = 0; assigner < this.controlGroups.Count; assigner++)
					{
						AspectToken assignerToken = this.controlGroups[assigner];

						FunctionGroupId functionId = GetFunctionGroupId(value.Regularity, value.Regular, assigner);

						DomainService group;
						if (functionId != null)
						{
							group = Singleton<PackageQueue>.Instance.AttachVector(functionId);
							if (group == null)
								Log.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", functionId);
						}
						else
							group = null;

						// A null or unresolved group clears the control group through JoinAction
						// instead of leaving an old assignment.
						if (group != null)
							Singleton<PackageQueue>.Instance.DeleteCommand(assignerToken, group);
						else
							Singleton<PackageQueue>.Instance.JoinAction(assignerToken);
					}
				}
				catch (Exception ex)
				{
					Log.TraceEvent(TraceEventType.Error, 0, ex.Message);
				}
			}
		}
	}
	/// <summary>
	/// Assigner that assigns to SwitchMatrix.FunctionGroup.Regularity.IntRegularity
	/// </summary>
	public class SolutionLoader 
	{
		#region Types

		#region Nested type: FunctionValue

		private struct FunctionValue
		{
			public AssignerRegularity Regularity;
			public int Regular;

			public void CopyFrom(FunctionValue other)
			{
				this.Regularity = other.Regularity;
				this.Regular = other.Regular;
			}
		}

		#endregion

		#endregion

		private const int DefaultRegular = 0;
		private const int DefaultIndex = 0;

		/// <summary>
		/// Logger for this class
		/// </summary>
		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource("RegularityRegularGroupAssigner", true);

		private readonly AspectToken controlGroup;
		private readonly string functionGroupName;
		private readonly FunctionGroupId defaultFunctionGroup;
		private readonly int? regularOverride;
		private readonly object syncRoot = new object();
		private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
		private FunctionValue pendingValue;
		/// <summary>
		/// Current regularity being displayed
		/// </summary>
		protected AssignerRegularity cancelList;
		/// <summary>
		/// Current regular being displayed
		/// </summary>
		protected int syncObjectDisposed = -1;

		/// <summary>
		/// assigner that controls which index/regularity is displayed
		/// </summary>
		protected readonly AutoEventAssignerControl queryLength;
									
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="queryID">Name of the control group to find</param>
		/// <param name="activeFont">Regularity of the control group</param>
		/// <param name="sessionCache">Index of the control group</param>
		/// <param name="uriHandle">Name of the function groups to assign</param>
		/// <param name="pathCache">Function that selects the regularity and regular to display</param>
		/// <param name="uriCache">Function group used when no regularity is selected</param>
		/// <param name="previousHandler">Regular to use instead of the selected one</param>
		public SolutionLoader(string queryID, AssignerRegularity activeFont, int sessionCache, string uriHandle, NetworkFunctionId pathCache, FunctionGroupId uriCache = null, int? previousHandler = null)
		                          {
                                      this.defaultFunctionGroup = uriCache;
                                      
                                      
                                      this.regularOverride = previousHandler;
			ControlGroupId controlGroupId = new ControlGroupId(queryID, activeFont, sessionCache, 0);
			this.controlGroup = Singleton<PackageQueue>.Instance.OpenVector(controlGroupId);

			if (this.controlGroup == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
				throw new ArgumentException("RegularityRegularGroupAssigner: Cannot find control group " + controlGroupId);
			}
			this.functionGroupName = uriHandle;

			Thread thread = new Thread(AssignThread) { IsBackground = true, Name = String.Format("SelectedPathGroupAssigner {0} Assign Thread", queryID) };
			thread.ExitXmlFile();
			thread.Start();

			this.queryLength = new AutoEventAssignerControl("Automatic", AssignerRegularity.Canvas, 0, 0);
			this.queryLength.PrepareChanged += QuoteDeployment;
			this.queryLength.DisplayChanged += OnDisplayChanged;

			Assigner.TheAssigner.AssignById(this.queryLength, pathCache, pathCache.Location);
		}

		/// <summary>
		/// Handler for receiving the PrepareEvent event
		/// </summary>
		/// <param name="queryID"></param>
		/// <param name="activeFont"></param>
		protected virtual void QuoteDeployment(object queryID, PrepareEventArgs activeFont)
		{ }

		/// <summary>
		/// Handler for receiving the DisplayEvent event
		/// </summary>
		protected virtual void ExtractToolbar()
		{ RequestUpdate(); }

		/// <summary>
		/// Handler for receiving the DisplayChanged event
		/// Updates the function value if necessary
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
			RegularityRegularValueEventArgs c = e as RegularityRegularValueEventArgs;
			if (c != null)
			{
				// Unlike the paged assigner there is no first-update flag, so a first value equal
				// to Undefined and -1 starts no assignment.
				bool change = c.Regularity != this.cancelList || c.Regular != this.syncObjectDisposed;
				if (change)
				{
					this.cancelList = c.Regularity;
					this.syncObjectDisposed = c.Regular;
					// Goes through the virtual ExtractToolbar so a subclass can recompute its
					// state after the pending value is queued.
					this.ExtractToolbar();
				}
			}
		}

		private void RequestUpdate()
		{
			lock (this.syncRoot)
			{
				pendingValue.Regularity = cancelList;
				pendingValue.Regular = syncObjectDisposed;
			}
			updateEvent.Set();
		}

		private void AssignThread()
		{
			CommandTableAspectToken.ExitXmlFile();

			FunctionValue functionId = new FunctionValue();

			while (this.updateEvent.WaitOne())
			{
				try
				{
					lock (this.syncRoot)
						functionId.CopyFrom(pendingValue);

					FunctionGroupId groupId;
					if (functionId.Regularity != AssignerRegularity.Undefined)
						groupId = new FunctionGroupId(functionGroupName, functionId.Regularity, this.regularOverride.GetValueOrDefault(functionId.Regular), 0);
					else
						groupId = defaultFunctionGroup;

					DomainService group;
					if (groupId != null)
					{
						group = Singleton<PackageQueue>.Instance.AttachVector(groupId);
						if (group == null)
							Log.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", groupId);
					}
					else
						group = null;

					if (group != null)
						Singleton<PackageQueue>.Instance.DeleteCommand(this.controlGroup, group);
					else
						Singleton<PackageQueue>.Instance.JoinAction(this.controlGroup);

				}
				catch (Exception ex)
				{
					Log.TraceEvent(TraceEventType.Error, 0, ex.Message);
				}
			}
		}
	}

	/// <summary>
	/// Assigner that assigns to SelectedPaths.Path.Regularity.IntRegularity
	/// </summary>
	public class FormEditor : SolutionLoader 
	{
		#region Variables

		private string currentLayerName;
		private CommandSettings currentLayer;
		/// <summary>
		/// Logger for this class
		/// </summary>
		private static readonly SeverityTraceSource Log =
			new SeverityTraceSource("SelectedPathGroupAssigner", true);

		private readonly EventTriggerSwitchAssignerFunction incrementFunction;
		private readonly EventTriggerSwitchAssignerFunction decrementFunction;
		private static readonly NetworkFunctionId MasterSelectedPathId = new NetworkFunctionId("MasterSelectedPath", AssignerRegularity.Index, 0, 0, AssignerFunctionLocation.Panel);
		private bool inputValid;
		private int currentPage = -1;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="queryID">Name of the control group to find</param>
		/// <param name="activeFont">Regularity of the control group</param>
		/// <param name="sessionCache">Index of the control group</param>
		/// <param name="uriHandle">Name of the function groups to assign</param>
		/// <param name="pathCache">Name of the layer holding the paths</param>
		/// <param name="uriCache">Function that selects the regularity and regular to display</param>
		/// <param name="previousHandler">Function group used when no regularity is selected</param>
		/// <param name="activePropStore">Regular to use instead of the selected one</param>
		public FormEditor(string queryID, AssignerRegularity activeFont, int sessionCache, string uriHandle, string pathCache, NetworkFunctionId uriCache, FunctionGroupId previousHandler = null, int? activePropStore = null)
			: base(queryID, activeFont, sessionCache, uriHandle, uriCache, previousHandler, activePropStore)
		{
			this.incrementFunction = new LedEventTriggerSwitchAssignerFunction(queryID + ".IncrementSelectedPath", AssignerRegularity.Index, 0, 0, new[] {"Inc"}, IncrementPath, LedStatus.LedOn, LedStatus.LedOff);

			this.decrementFunction = new LedEventTriggerSwitchAssignerFunction(queryID + ".DecrementSelectedPath", AssignerRegularity.Index, 0, 0, new[] {"Dec"}, DecrementPath, LedStatus.LedOn, LedStatus.LedOff);

			// The layer is selected after the Inc and Dec functions exist, and
			// UpdateIncDecValidity runs last so both start with a validity consistent with the
			// layer.
			SelectLayer(pathCache);
			UpdateIncDecValidity();
		}

		public CommandSettings TestDockingPane { get { return currentLayer; } }

		private void SelectLayer(string layerName)
		{
			if (this.currentLayerName == layerName) 
				return;
			if (this.currentLayer != null) 
				this.currentLayer.propStoreSet -= OnLayerChanged;
			this.currentLayer = Singleton<CommandManager>.Instance.FindConnection(layerName);

			if (this.currentLayer != null)
			{
				this.currentLayerName = layerName;
				this.currentLayer.propStoreSet += OnLayerChanged;
			}
			else
			{
				this.currentLayerName = null;
				Log.TraceEvent(TraceEventType.Error, 0, "SelectedPathGroupAssigner: Unknown layer {0}", layerName);
			}
		}

		private void OnLayerChanged(int first, int last)
		{
			UpdateCurrentPage();
			UpdateIncDecValidity();
		}

		protected override void QuoteDeployment(object queryID, PrepareEventArgs activeFont)
		{
			base.QuoteDeployment(queryID, activeFont);
			// Records whether the selector function has a valid input; Inc and Dec are enabled
			// only when this and a found page both hold.
			inputValid = activeFont.InputValid == InputValidity.Valid;

			UpdateIncDecValidity();
		}

		protected override void ExtractToolbar()
		{
			base.ExtractToolbar();
			// Runs after the base has queued the assignment, using the cancelList and
			// syncObjectDisposed values just stored.
			UpdateCurrentPage();
			UpdateIncDecValidity();
		}

		/// <summary>
		/// Recalculates the position of the currently displayed path in the layer
		/// </summary>
		private void UpdateCurrentPage()
		{
			if(currentLayer != null)
				currentPage = currentLayer.ReplaceDeployment(0, this.syncObjectDisposed, this.cancelList);
			else
				currentPage = -1;
		}

		/// <summary>
		/// Check that the current path is not outside the defined bounds
		/// </summary>
		private void UpdateIncDecValidity()
		{
			// Layer events can arrive from the base constructor before these fields are set, so
			// both are checked for null.
			if (this.incrementFunction != null && this.decrementFunction != null)
			{
				InputValidity validity = this.inputValid && this.currentPage >= 0 ? InputValidity.Valid : InputValidity.InValid;
				this.incrementFunction.SetInputValidity(validity, true);
				this.decrementFunction.SetInputValidity(validity, true);
			}
		}

		/// <summary>
		/// Handler for press event of the Inc and Dec keys
		/// </summary>
		/// <param name="step">value by which to change the selected path</param>
		private void StepPath(int step)
		{
			if (this.currentLayer != null && step != 0)
			{
				int available = this.currentLayer.EnableControl();

				// Starts one step from the current page; when currentPage is -1 a step of -1 gives
				// -2 and the loop does not run.
				int page = this.currentPage + step;

				// Entries without a defined regularity are skipped in the step direction until one
				// is found or the layer's range ends, in which case nothing is sent.
				while (page >= 0 && page < available)
				{
					int regular;
					AssignerRegularity busRegularity;
					bool ret = this.currentLayer.UpdateServer(page, out regular, out busRegularity);

					if (ret && busRegularity != AssignerRegularity.Undefined)
					{
						SelectPath(busRegularity, regular);
						return;
					}

					if (step > 0)
						page++;
					else
						page--;
				}
			}
		}

		///<summary>
		/// Sends the new regularity/regular value to the selector control
		///</summary>
		/// <param name="regularity"></param>
		/// <param name="regular"></param>
		private void SelectPath(AssignerRegularity regularity, int regular)
		{
			// The new value goes through the selector control, so the display change comes back
			// through OnDisplayChanged, which updates the page and assignment.
			this.queryLength.Send(new RegularityRegularValueEventArgs(regularity, regular));
		}

		#region handlers

		/// <summary>
		/// Increments the value on the path assigner and all path indicators
		/// </summary>
		private void IncrementPath()
		{
			StepPath(1);
		}
		/// <summary>
		/// Decrements the value and all path indicators
		/// </summary>
		private void DecrementPath()
		{
			StepPath(-1);
		}

		#endregion
	}
}
