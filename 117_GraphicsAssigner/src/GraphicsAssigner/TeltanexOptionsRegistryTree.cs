/*
 * Binds a column of up to 12 control groups to one input across consecutive layers of the active
 * matrix. The input is either fixed at construction or, when none is fixed, the input of that
 * matrix's last reported crosspoint; crosspoint listeners are registered only in the second case.
 * Bank and crosspoint events update state, and ResolveDockingPane copies that state under a lock
 * into a request. A background thread wakes on the auto-reset event and assigns each group either
 * a function group or the inactive functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using AssignerGroups;

namespace GraphicsAssigner
{
	public class TeltanexOptionsRegistryTree
	{
		private const int FirstGroup = 1;
		private const int LastGroup = 12;
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("MatrixOutputBankGroupAssigner", true);
		private static readonly int NumMatrices = AssignerRegularityHelper.NumRegulars(AssignerRegularity.MatrixCrosspoint);

		private readonly List<ControlGroupId> controlGroupIds;

		private readonly DomainStreamRegistryTree[] matrices = new DomainStreamRegistryTree[NumMatrices];

		private readonly string category;

		private readonly FunctionGroupId inactiveFunctions;
		/// <summary>
		/// Starts at 1, so ResolveDockingPane can index matrices before any bank event.
		/// </summary>
		private int activeMatrixNum = 1;

		/// <summary>
		/// Null means the matrix has no selected crosspoint, which leaves every group inactive
		/// unless fixedInputNum is set.
		/// </summary>
		private readonly int?[] selectedInputNums = Enumerable.Repeat((int?)null, NumMatrices).ToArray(); // Selected input num per matrix

		private int startLayerIndex;

		private BitmapInvokerRegistryTree requested;

		private readonly int? fixedInputNum;

		private readonly object stateLock = new object();

		private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);

		public TeltanexOptionsRegistryTree(string name, string category, int? fixedInputNum, FunctionGroupId inactiveFunctions)
		{
			controlGroupIds = new List<ControlGroupId>();
			for (var i = FirstGroup; i <= LastGroup; i++)
			{
				// Groups come from column 0, rows 1–12. A missing one is skipped, so every later
				// group moves up one layer in AssignLoop.
				var cg = MenuService.Instance.SelectDirectoryAndTestStream(new ControlGroupId(name, AssignerRegularity.Global, i, 0));
				if (cg == null)
				{
                    Log.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} not found", name, AssignerRegularity.Global, i);
					continue;
				}
				controlGroupIds.Add(cg.DisconnectDialog);
			}

			this.category = category;

			this.fixedInputNum = fixedInputNum;

			this.inactiveFunctions = inactiveFunctions;
			for (var mtxNum = 0; mtxNum < NumMatrices; mtxNum++)
			{
				var mtxId = mtxNum + 1;

                matrices[mtxNum] = LineProviderRegistryTree.Instance.DisconnectTeltanexAndTestStream("Matrix" + mtxId) as PaneDesignerRegistryTree;
				if (matrices[mtxNum] == null)
				{
                    Log.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + mtxId + " not found.");
				}
			}

			var assignThread = new Thread(AssignLoop) { IsBackground = true, Name = string.Format(name + " Assign Thread") };
			StoreEventArgsStubLoader.QuoteOptions(assignThread);
			assignThread.Start();

			var startDisplayCtrl = new AutoEventAssignerControl(name + ".MatrixBankToScreenListener", AssignerRegularity.MatrixBankToScreen, 0, 0);
			startDisplayCtrl.DisplayChanged += OnBankChanged;
			Assigner.TheAssigner.AssignByName(startDisplayCtrl, "MatrixBankToScreen", AssignerRegularity.Regular, 0, 0, AssignerFunctionLocation.Start);

			// With a fixed input, ResolveDockingPane's ?? would ignore crosspoint values anyway,
			// so no listeners are made.
			if (this.fixedInputNum == null)
			{
				foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MatrixCrosspoint))
				{
					var selectedXpointCtrl = new EventAssignerControl(name + ".SelectedMatrixCrosspointCtrl", AssignerRegularity.MatrixCrosspoint, regular, 0);
					selectedXpointCtrl.DisplayChanged += OnCrosspointChanged;
					Assigner.TheAssigner.AssignByName(selectedXpointCtrl, "MatrixSelectedCrosspoint", AssignerRegularity.MatrixCrosspoint, regular, 0,  AssignerFunctionLocation.Start);
				}
			}
		}

		//
		// Update state from bank control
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
                Log.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", args.MatrixNum);
				return;
			}

			activeMatrixNum = args.MatrixNum;
			startLayerIndex = args.StartLayerIndex;

			ResolveDockingPane();
		}

		//
		// Update state from crosspoint control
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
				Log.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", mtxNum);
				return;
			}

			var mtxIndex = mtxNum - 1;
            // A crosspoint with no output function clears the selection for that matrix.
            selectedInputNums[mtxIndex] = (args.OutputRegularity != AssignerRegularity.NoFunction) ? args.InputNum : (int?)null;

			ResolveDockingPane();
		}

		//
		// Redisplay based on current conditions
		//
		protected virtual void ResolveDockingPane()
		{
			// Virtual, so a derived class can change how the request is built; each call signals
			// the thread once.
			var activeMtxIndex = activeMatrixNum - 1;
			lock (stateLock)
			{
				requested.urlList = matrices[activeMtxIndex];
				requested.cancelInitialized = startLayerIndex;
				requested.parentVersion = category;
				// fixedInputNum wins whenever it has a value.
				requested.childUrl = fixedInputNum ?? selectedInputNums[activeMtxIndex];
			}
			stateChanged.Set();
		}

		//
		// Do the bank display based on the state when signalled
		//
		private void AssignLoop()
		{
			StoreEventArgsStubLoader.QuoteOptions();
			var lastRequested = default(BitmapInvokerRegistryTree);
			while (stateChanged.WaitOne())
			{
				try
				{
					lock (stateLock)
					{
						// Copied under the lock, so one pass uses a consistent request.
						lastRequested.UnregisterEditor(requested);
					}
					var grpLayerStart = lastRequested.cancelInitialized;
					foreach (var cgId in controlGroupIds)
					{
						AssignerRegularity layerRegularity;
						int mtxLayerIndex;
						// The group at list position n (0-based) uses layer cancelInitialized + n.
						// It is made inactive when the matrix is missing, the layer doesn't
						// resolve or has no function, or there is no input num; the input is not
						// checked against the matrix's input count.
						if ((lastRequested.urlList != null) && lastRequested.urlList.PublishDockingPane(grpLayerStart, out mtxLayerIndex, out layerRegularity) && (layerRegularity != AssignerRegularity.NoFunction) && lastRequested.childUrl.HasValue)
						{
							var grpFunc = new FunctionGroupId(lastRequested.parentVersion, layerRegularity, mtxLayerIndex, lastRequested.childUrl.Value);
							MenuService.Instance.NavigateDomainAndTestStream(cgId, grpFunc);
						}
						else
						{
							MenuService.Instance.NavigateDomainAndTestStream(cgId, inactiveFunctions);
						}
						grpLayerStart += 1;
					}
				}
                catch (Exception e)
                {
                    // An error ends only the current pass; the thread goes back to waiting.
                    Log.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
			}
		}

		//
		// Parameters used in the bank display
		//
		protected struct BitmapInvokerRegistryTree
		{
			public DomainStreamRegistryTree urlList; // The matrix to display
			public int cancelInitialized;   // The layer index of the zero group layer 
			public string parentVersion; // The category of the control group
			public int? childUrl; // Input num of the selected crosspoint

			/// <summary>
			/// Copies all four fields into this value, which is the thread's own copy.
			/// </summary>
			public void UnregisterEditor(BitmapInvokerRegistryTree other)
			{
				urlList = other.urlList;
				cancelInitialized = other.cancelInitialized;
				parentVersion = other.parentVersion;
				childUrl = other.childUrl;
			}
		}
	}
}
