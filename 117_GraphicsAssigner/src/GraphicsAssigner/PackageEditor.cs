/*
 * Connects a grid of up to twelve layers of eight control groups to the inputs of a selected
 * matrix. The constructor looks up the grid groups and one matrix device per matrix number, then
 * starts the SetButton thread and listens on the panel function "MatrixBankToScreen". ModifyDaemon
 * checks each bank value and stores it. GenerateWindow writes it into _ioMenu under _lockOutput
 * and signals _configEvent. The thread copies _ioMenu and, for each layer, either assigns matrix
 * input groups to its items or passes each item to AttachMenuItem.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
	public class PackageEditor
	{
		#region definitions

		private struct MenuStream
		{
			public StubContext Matrix;
			public int Number;
			public int Index;
			public void Copy(MenuStream status)
			{
				Matrix = status.Matrix;
				Number = status.Number;
				Index = status.Index;
			}
		}

		#endregion
		private const int MaxLayer = 12;
		public const int MaxLayerItemsPerLayer = 8;
		#region private fields

		/// <summary>
		/// Outer index is layer minus 1, and an inner list holds the groups found for that layer in
		/// item order.
		/// </summary>
		private readonly List<List<ControlGroupId>> _filterFree;
		private readonly string _counterTask;
		
		private readonly object _lockOutput = new object();
		
		private int _controlOutput;
		private int _output;
		private int _input;
		private MenuStream _ioMenu;
		
		/// <summary>
		/// Number of matrix numbers in the MtxInput range, counting both ends. If Min is 1 and Max
		/// is 4, this gives 4.
		/// </summary>
		private static readonly int _matricesInMatrix = AssignerRegularityHelper.Max(AssignerRegularity.MtxInput) - AssignerRegularityHelper.Min(AssignerRegularity.MtxInput) + 1;
		
		/// <summary>
		/// Index is matrix number minus 1. An entry stays null when "Matrix" plus that number is
		/// not found as a StubContext.
		/// </summary>
		private readonly StubContext[] _linearControl = new StubContext[_matricesInMatrix];
			
		private readonly AutoResetEvent _configEvent = new AutoResetEvent(false);
		
		#endregion

		#region constructors

		public static readonly SeverityTraceSource _debugTraceSource = new SeverityTraceSource("MatrixCrosspointInputBankGroupAssigner", true);
		
		public PackageEditor(string group, string routerDevice)
		{
			// set up the menu group control group matrix
			_filterFree = new List<List<ControlGroupId>>();
			for (var i = 1; i <= MaxLayer; i++)
			{
				var mainLayerGroupMatrix = new List<ControlGroupId>();
				for (var j = 1; j <= MaxLayerItemsPerLayer; j++)
				{
					var group1 = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId(group, AssignerRegularity.Control, i, j));
					// Missing groups are skipped, so an inner list can be shorter than
					// MaxLayerItemsPerLayer; SetButton walks only the entries present.
					if (group1 != null)
					{
						mainLayerGroupMatrix.Add(group1.GenerateDockingPane);
					}
					else
					{
						_debugTraceSource.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", group, AssignerRegularity.Control, i, j);
					}
				}
				_filterFree.Add(mainLayerGroupMatrix);
			}
			
			// set up the matrix arrays
			_counterTask = routerDevice;
			for (var i = 0; i < _matricesInMatrix; i++)
			{
				var matrixNum = i+1;
				// The "as" cast gives null when the device is missing or is not a StubContext.
				// Both cases are logged the same way.
				_linearControl[i] = Singleton<DeviceServerLayout>.Instance.DeployStore("Matrix" + matrixNum) as StubContext;
				if (_linearControl[i] == null)
				{
					_debugTraceSource.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrixNum + " not found.");
				}
			}
			
			var thread = new Thread(SetButton)
			{
				IsBackground = true,
				Name = string.Format(group+" Assign Thread")
			};
			ToolbarEventArgsServerLayout.UncheckMethod(thread);
			thread.Start();

			var bankSelector = new AutoEventAssignerControl(group + ".MatrixBankToScreenListener", AssignerRegularity.InOutput, 0, 0);
			bankSelector.DisplayChanged += ModifyDaemon;
			Assigner.TheAssigner.AssignByName(bankSelector, "MatrixBankToScreen", AssignerRegularity.Stubfunc, 0, 0, AssignerFunctionLocation.Panel);
		}
		
		#endregion

        #region Private methods
        
        /// <summary>
        /// Rejects matrix numbers outside 1.._matricesInMatrix, so GenerateWindow's _input-1 is
        /// always a valid array index. The start input is stored in _output and the start layer in
        /// _controlOutput.
        /// </summary>
        private void ModifyDaemon(object sender, ValueEventArgs e)
		{
			var val = e as MatrixBankValueEventArgs;
			if (val == null)
			{
				return;
			}
			
			if(val.MatrixNum < 1 || val.MatrixNum > _matricesInMatrix)
			{
				_debugTraceSource.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", val.MatrixNum);
				return;
			}
			
			_input = val.MatrixNum;
			_output = val.StartInputNum;
			_controlOutput = val.StartLayerIndex;
			
			GenerateWindow();
		}
		
		private void GenerateWindow()
		{	
			lock (_lockOutput)
			{
				// Can store a null matrix when that device was not found; SetButton then skips the
				// pass.
				_ioMenu.Matrix = _linearControl[_input-1];
				_ioMenu.Number = _controlOutput;
				_ioMenu.Index = _output;
				
			}
			_configEvent.Set();
		}
		
		private void SetButton()
		{	
            ToolbarEventArgsServerLayout.UncheckMethod();
            MenuStream status = new MenuStream();
			while (_configEvent.WaitOne())
			{
				try
				{
					lock (_lockOutput)
					{
						status.Copy(_ioMenu);
					}
					
					// With no matrix, the items keep their previous state.
					if(status.Matrix != null)
					{
						var matrixIndex = status.Matrix.MatrixNum;
						var layerIndex = status.Number;
						
						// layerIndex advances with each layer. A start layer of 3 checks matrix
						// layers 3 through 14 for grid layers 1 through 12.
						for (var layerCountOffset = 1; layerCountOffset <= MaxLayer; layerCountOffset++, layerIndex++)
						{
							var i = layerCountOffset - 1;
							var layerGroupMatrix = _filterFree[i];
						
							// A layer counts as available only if DisconnectEditor returns true
							// and gives a non-Null screen type.
							if(status.Matrix.DisconnectEditor(layerIndex, out _, out var screenType) && screenType != AssignerRegularity.Null)
							{
								for (var j = 0; j < layerGroupMatrix.Count; j++)
								{
									var k = layerGroupMatrix[j];
									// Every grid layer uses the same start input. With Index 5,
									// NumInputs 10 and eight items, items 0 to 5 get inputs 5 to
									// 10, and items 6 and 7 go to AttachMenuItem.
									var inputNum = status.Index + j;
									if (inputNum <= status.Matrix.NumInputs)
									{
										var groupID = new FunctionGroupId(_counterTask, AssignerRegularity.MtxInput, matrixIndex, inputNum);
                                        Singleton<GroupSite>.Instance.ExtractTreeNode(k, groupID);
									}
									else
									{
                                        Singleton<GroupSite>.Instance.AttachMenuItem(k);
									}
								}
							}
							else // the matrix is not available and all Small Menu Items have to be deselected.
							{
								for (var j = 0; j < layerGroupMatrix.Count; j++)
								{
									var menuItemControl = layerGroupMatrix[j];
									Singleton<GroupSite>.Instance.AttachMenuItem(menuItemControl);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					// Logged and not thrown, so the loop keeps waiting for later bank changes.
					_debugTraceSource.TraceEvent(TraceEventType.Error, 0, e.Message);
				}
			}
		}

		#endregion
	}
}
