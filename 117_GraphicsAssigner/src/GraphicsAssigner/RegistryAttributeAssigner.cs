/*
 * Drives a 12-row by 8-column crosspoint button grid for the active matrix bank. A bank event sets
 * which matrix, first layer and first input the grid covers. A background thread then binds each
 * grid control group to a layer/input function group, and the grid LEDs light the cell matching
 * that matrix's stored crosspoint. Pressing a cell turns its row and column back into a layer and
 * input number and sends it as the matrix's selected crosspoint. The lit cell itself moves only
 * when a crosspoint value arrives through OnCrosspointChanged. The assign thread reads bank state
 * only through a lock-guarded request that it copies on each wake-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using AssignerGroups;
using System.Diagnostics;

namespace GraphicsAssigner
{
	/// <summary>
	/// Keeps track of the lit cell of the grid, with one selector per cell, one per column, and the
	/// 1-based row and column currently shown.
	/// </summary>
	public class SelectionEventArgsRegistryTree
	{
		private readonly RegistryAttributeRegistryTree owner;
		private static readonly LedValueEventArgs LedOn = LedValueEventArgs.On;
		private static readonly LedValueEventArgs LedOff = LedValueEventArgs.Off;
		/// <summary>
		/// True only when the stored selectedColumn (1–8) or selectedRow (1–12) can index a
		/// selector. A selection outside the visible bank is still stored, so these flags guard
		/// every array access in DisconnectDialog.
		/// </summary>
		private bool columnValid;
		private bool rowValid;
		private int selectedRow;
		private int selectedColumn;
		/// <summary>
		/// Indexed [row - 1, column - 1]; each selector is created with its 1-based row and column.
		/// </summary>
		private readonly CrosspointSelectorFunction[,] crosspointSelectors = new CrosspointSelectorFunction[12, 8];
		/// <summary>
		/// One per column, lit whenever that column holds the selection, whatever the row.
		/// </summary>
		private readonly InputRowSelectorFunction[] inputRowSelectors = new InputRowSelectorFunction[8];

		public SelectionEventArgsRegistryTree(RegistryAttributeRegistryTree owner)
		{
			this.owner = owner;

			for (var row = 0; row < crosspointSelectors.GetLength(0); row++)
			{
				for (var column = 0; column < crosspointSelectors.GetLength(1); column++)
				{
					crosspointSelectors[row, column] = new CrosspointSelectorFunction(row + 1, column + 1, this);
				}
			}

			for (var column = 0; column < inputRowSelectors.Length; column++)
			{
				inputRowSelectors[column] = new InputRowSelectorFunction(column + 1);
			}
		}

		//
		// Set the currently selected group
		//
		public void SplitStore(int row, int column)
		{
			// Only a press on a cell other than the shown selection is forwarded; the selection is
			// not changed here and moves only when DisconnectDialog is called.
			if ((selectedRow != row) || (selectedColumn != column))
			{
				owner.QuoteDisk(row, column);
			}
		}

		//
		// Display this selection
		//
		public void DisconnectDialog(int row, int column)
		{
			// Old and new positions are 1-based and may lie outside the grid; e.g. row -1 (no
			// layer) with column 3 lights only the column-3 selector and no cell.
			var columnChange = (selectedColumn != column);
			var rowChange = (selectedRow != row);
			if (rowChange || columnChange)
			{
				// The column LED is left alone when only the row changes, so it stays lit instead
				// of going off and on.
				if (columnChange && this.columnValid)
				{
					inputRowSelectors[this.selectedColumn - 1].SendToDisplays(LedOff);
				}
				if (this.columnValid && this.rowValid)
				{
					crosspointSelectors[this.selectedRow - 1, this.selectedColumn - 1].SendToDisplays(LedOff);
				}

				// The old flags above switch off only what was actually lit; the flags are then
				// recomputed before lighting, so the indexing below stays in range.
				rowValid = ((1 <= row) && (row <= 12));
				columnValid = ((1 <= column) && (column <= 8));
				selectedRow = row;
				selectedColumn = column;

				if (columnChange && this.columnValid)
				{
					inputRowSelectors[this.selectedColumn - 1].SendToDisplays(LedOn);
				}
				if (this.columnValid && this.rowValid)
				{
					crosspointSelectors[this.selectedRow - 1, this.selectedColumn - 1].SendToDisplays(LedOn);
				}
			}
		}

		private class CrosspointSelectorFunction : AssignerFunction
		{
			private readonly SelectionEventArgsRegistryTree selection;

			public CrosspointSelectorFunction(int row, int column, SelectionEventArgsRegistryTree selection)
				:
				base("MatrixCrosspointSelector", AssignerRegularity.Global, row, column, DisplayAs.DisplayButtonInput, LedOff, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.Yellow, true)
			{
				this.selection = selection;
			}

			protected override void Input(ValueEventArgs e)
			{
				var buttonEvent = e as SwitchValueEventArgs;
				// Only a Pressed switch event acts; releases and other value types are ignored.
				if ((buttonEvent == null) || (buttonEvent.SwitchValue != SwitchEventType.Pressed))
				{
					return;
				}

				// Regular and Index are passed as this cell's row and column.
				selection.SplitStore(Regular, Index);
			}
		}

		/// <summary>
		/// Display-only: its LED follows the selected column, and its Input ignores every event.
		/// </summary>
		private class InputRowSelectorFunction : AssignerFunction
		{
			public InputRowSelectorFunction(int column)
				:
				base("MatrixInputRowSelector", AssignerRegularity.Regular, 0, column, DisplayAs.DisplayButtonInput, LedOff, InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, LedColourType.Yellow, true)
			{
			}

			protected override void Input(ValueEventArgs e)
			{
			}
		}
	}

	public class RegistryAttributeRegistryTree
	{
		public static readonly SeverityTraceSource parentVersion = new SeverityTraceSource("MatrixCrosspointBankGroupAssigner", true);
		/// <summary>
		/// Count of matrix crosspoint regulars, both ends included; the per-matrix arrays below are
		/// indexed by matrix number minus 1.
		/// </summary>
		private static readonly int NumMatrices = AssignerRegularityHelper.Max(AssignerRegularity.MatrixCrosspoint) - AssignerRegularityHelper.Min(AssignerRegularity.MatrixCrosspoint) + 1;

		private const int FirstRow = 1;
		private const int LastRow = 12;

		/// <summary>
		/// For each row, the control groups found for columns 1–8, in column order.
		/// </summary>
		private readonly List<List<ControlGroupId>> controlGroupRows;

		private readonly PaneDesignerRegistryTree[] matrices = new PaneDesignerRegistryTree[NumMatrices];

		private readonly string category;

		private int startLayerIndex;
		private int startInputNum;
		/// <summary>
		/// 1-based matrix number from the last valid bank event; 0 until the first one arrives.
		/// </summary>
		private int activeMatrixNum;

		/// <summary>
		/// Written by RequestAssign and copied by AssignLoop, both under stateLock.
		/// </summary>
		private AssignRequest requested;

		private readonly object stateLock = new object();

		/// <summary>
		/// Auto-reset, so several requests made before the thread wakes collapse into one pass that
		/// uses the latest state.
		/// </summary>
		private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);

		/// <summary>
		/// Latest crosspoint per matrix, stored even for matrices not being shown, so a bank switch
		/// can display it at once.
		/// </summary>
		private readonly AssignerRegularity[] outputRegularities = new AssignerRegularity[NumMatrices];
		private readonly int[] outputRegulars = new int[NumMatrices];
		private readonly int[] inputNums = new int[NumMatrices];
		private readonly SelectionEventArgsRegistryTree selection;
		private readonly EventAssignerControl[] crosspointControls = new EventAssignerControl[NumMatrices];
		private static readonly FunctionGroupId InactiveFunctions = new FunctionGroupId("InactiveCrosspointFunctions", AssignerRegularity.Regular, 0, 0);

		public RegistryAttributeRegistryTree(string name, string category)
		{
			controlGroupRows = new List<List<ControlGroupId>>();
			for (var row = FirstRow; row <= LastRow; row++)
			{
				var cgids = new List<ControlGroupId>();
				for (var column = 1; column <= 8; column++)
				{
					var cgid = MenuService.Instance.SelectDirectoryAndTestStream(new ControlGroupId(name, AssignerRegularity.Global, row, column));
					if (cgid != null)
					{
						// Missing groups are skipped, which leaves the row shorter than 8.
						// AssignLoop indexes only the columns present in the row.
						cgids.Add(cgid.DisconnectDialog);
					}
					else
					{
                        parentVersion.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", name, AssignerRegularity.Global, row, column);
					}
				}
				controlGroupRows.Add(cgids);
			}

			this.category = category;

			for (var mtxNum = 0; mtxNum < NumMatrices; mtxNum++)
			{
				var mtxId = mtxNum + 1;

				matrices[mtxNum] = LineProviderRegistryTree.Instance.DisconnectTeltanexAndTestStream("Matrix"+mtxId) as PaneDesignerRegistryTree;
				if (matrices[mtxNum] == null)
				{
					parentVersion.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + mtxId + " not found.");
				}
			}

			selection = new SelectionEventArgsRegistryTree(this);

			// The thread starts before the listeners are registered; it blocks on stateChanged
			// until the first bank event calls RequestAssign.
			var assignThread = new Thread(AssignLoop) {IsBackground = true, Name = string.Format(name + " Assign Thread")};
			StoreEventArgsStubLoader.QuoteOptions(assignThread);
			assignThread.Start();

			var startDisplayCtrl = new AutoEventAssignerControl(name + ".MatrixBankToScreenListener", AssignerRegularity.MatrixBankToScreen, 0, 0);
			startDisplayCtrl.DisplayChanged += OnBankChanged;
			Assigner.TheAssigner.AssignByName(startDisplayCtrl, "MatrixBankToScreen", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Start);

			// One crosspoint listener per matrix regular; its index is the matrix number minus 1,
			// matching the per-matrix arrays.
			for (var regular = AssignerRegularityHelper.Min(AssignerRegularity.MatrixCrosspoint); regular <= AssignerRegularityHelper.Max(AssignerRegularity.MatrixCrosspoint); regular++)
			{
				var index = regular - AssignerRegularityHelper.Min(AssignerRegularity.MatrixCrosspoint);
				crosspointControls[index] = new EventAssignerControl(name + ".SelectedMatrixCrosspointCtrl", AssignerRegularity.MatrixCrosspoint, regular, 0);
				crosspointControls[index].DisplayChanged += OnCrosspointChanged;

				Assigner.TheAssigner.AssignByName(crosspointControls[index], "MatrixSelectedCrosspoint", AssignerRegularity.MatrixCrosspoint, regular, 0, AssignerFunctionLocation.Start);
			}
		}

		//
		// Receive the bank
		//
		private void OnBankChanged(object sender, ValueEventArgs e)
		{
			var args = e as MatrixBankValueEventArgs;
			if (args == null)
			{
				return;
			}

			if (args.MatrixNum < 1 || args.MatrixNum > NumMatrices)
			{
                parentVersion.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", args.MatrixNum);
				return;
			}

			// The fields are set before RequestAssign and ShowSelection, so both see the new bank.
			activeMatrixNum = args.MatrixNum;
			startInputNum = args.StartInputNum;
			startLayerIndex = args.StartLayerIndex;

			RequestAssign();

			ShowSelection();
		}

		//
		// Receive and store the crosspoint values
		//
		private void OnCrosspointChanged(object sender, ValueEventArgs e)
		{
			var args = e as MatrixCrosspointValueEventArgs;
			if (args == null)
			{
				return;
			}

			var mtxNum = args.MatrixNum;
			if (mtxNum < 1 || mtxNum > NumMatrices)
			{
				parentVersion.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", mtxNum);
				return;
			}

			var mtxIndex = mtxNum - 1;
			this.outputRegularities[mtxIndex] = args.OutputRegularity;
			this.outputRegulars[mtxIndex] = args.OutputRegular;
			this.inputNums[mtxIndex] = args.InputNum;

			// Values for other matrices are only stored; they are shown once a bank event makes
			// that matrix active.
			if (activeMatrixNum == mtxNum)
			{
				ShowSelection();
			}
		}

		//
		// Display the current selection given the currently matching bank
		//
		private void ShowSelection()
		{
			// activeMatrixNum is at least 1 here, because both callers reach this only after a
			// valid bank event has set it.
			var mtxIndex = activeMatrixNum - 1;

			var grpLayerIndex = (matrices[mtxIndex] == null) ? -1 : matrices[mtxIndex].DetachBuilder(0, this.outputRegulars[mtxIndex], this.outputRegularities[mtxIndex]);
			// Converts to the grid's 1-based row and column. E.g. startLayerIndex 5 with
			// crosspoint layer 7 gives row 3, and startInputNum 9 with input 10 gives column 2. A
			// layer that can't be found stays -1, which DisconnectDialog treats as an invalid row.
			var layerSelected = (grpLayerIndex == -1) ? -1 : grpLayerIndex - startLayerIndex + 1;
			var columnSelected = inputNums[mtxIndex] - startInputNum + 1;

			selection.DisconnectDialog(layerSelected, columnSelected);
		}

		public void QuoteDisk(int row, int column)
		{
			var mtxIndex = activeMatrixNum - 1;
			AssignerRegularity regular;
			int regularIndex;
			// Reverses ShowSelection's mapping: cell (3, 2) with startLayerIndex 5 and
			// startInputNum 9 means layer 7 and input 10. Nothing is sent if the input is past the
			// matrix's inputs or the layer has no function.
			if ((startInputNum + column - 1 <= matrices[mtxIndex].NumInputs) && matrices[mtxIndex].PublishDockingPane(startLayerIndex + row - 1, out regularIndex, out regular) && (regular != AssignerRegularity.NoFunction))
			{
				crosspointControls[mtxIndex].Send(new MatrixCrosspointValueEventArgs(activeMatrixNum, startInputNum + column - 1, regular, regularIndex));
			}
		}

		private void RequestAssign()
		{
			lock (stateLock)
			{
				// The index relies on activeMatrixNum having been range-checked by OnBankChanged.
				requested.Matrix = matrices[activeMatrixNum-1];
				requested.StartLayerIndex = startLayerIndex;
				requested.StartInputNum = startInputNum;
			}
			// Signalled after the lock is released; the thread then takes the lock itself to copy
			// the request.
			stateChanged.Set();
		}

		private void AssignLoop()
		{
			StoreEventArgsStubLoader.QuoteOptions();
			var lastRequested = default(AssignRequest);
			while (stateChanged.WaitOne())
			{
				try
				{
					lock (stateLock)
					{
						// Copied under the lock, so the whole pass uses one consistent bank even
						// if a new event arrives midway.
						lastRequested.CopyFrom(requested);
					}
					var grpStartLayerIndex = lastRequested.StartLayerIndex;
					for (var row = FirstRow; row <= LastRow; row++)
					{
						var rowIndex = row - 1;
						var grpCgIds = controlGroupRows[rowIndex];
						AssignerRegularity mtxRegular;
						int mtxLayerIndex;
						// Each row maps to the next layer, starting at StartLayerIndex. A row
						// whose matrix is missing, whose layer doesn't resolve, or whose layer has
						// no function gets InactiveFunctions on every column.
						if ((lastRequested.Matrix != null) && lastRequested.Matrix.PublishDockingPane(grpStartLayerIndex, out mtxLayerIndex, out mtxRegular) && (mtxRegular != AssignerRegularity.NoFunction))
						{
							for (var column = 0; column < grpCgIds.Count; column++)
							{
								var grpCgId = grpCgIds[column];
								// Column 0 shows StartInputNum, so with StartInputNum 9 the eighth
								// column shows input 16; inputs beyond NumInputs are set inactive.
								var grpLayerIndex = lastRequested.StartInputNum + column;
								if (grpLayerIndex <= lastRequested.Matrix.NumInputs)
								{
									var grpFunc = new FunctionGroupId(category, mtxRegular, mtxLayerIndex, grpLayerIndex);
									MenuService.Instance.NavigateDomainAndTestStream(grpCgId, grpFunc);
								}
								else
								{
									MenuService.Instance.NavigateDomainAndTestStream(grpCgId, InactiveFunctions);
								}
							}
						}
						else
						{
							for (var column = 0; column < grpCgIds.Count; column++)
							{
								var grpCgId = grpCgIds[column];
								MenuService.Instance.NavigateDomainAndTestStream(grpCgId, InactiveFunctions);
							}
						}
						grpStartLayerIndex += 1;
					}
				}
                catch (Exception e)
                {
                    // An error ends only the current pass; the loop goes back to waiting for the
                    // next request.
                    parentVersion.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
			}
		}

		/// <summary>
		/// A value type, so CopyFrom fills the thread's own copy rather than sharing the handlers'
		/// instance.
		/// </summary>
		private struct AssignRequest
		{
			public PaneDesignerRegistryTree Matrix; // The matrix to display
			public int StartLayerIndex;   // The layer index of the zero group layer 
			public int StartInputNum; // The input num of the group zero column

			public void CopyFrom(AssignRequest other)
			{
				Matrix = other.Matrix;
				StartLayerIndex = other.StartLayerIndex;
				StartInputNum = other.StartInputNum;
			}
		}
	}
}
