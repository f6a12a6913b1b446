/*
 * Binds banks of twelve hardware control groups to function groups, driven by the entries of named
 * layers. Each assigner gathers its control groups, starts a background worker thread and
 * subscribes to bank or layer changes. Event handlers record the new state, then call
 * RequestAssign. RequestAssign copies that state into `pending` under `syncLock` and signals an
 * AutoResetEvent. The worker copies `pending`, walks twelve consecutive layer indices and gives
 * each control group either a matching function group or a blank/inactive one.
 * CrosspointSelectorFunctions shows the selected crosspoint as LEDs and forwards presses back to
 * its assigner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Gives each found control group the layer entry at startLayerIndex plus its position in the
    /// list, using a function group built from that entry's regularity and regular plus one input
    /// number. The input number is fixed at construction, or else it is the last crosspoint
    /// selection for the current matrix.
    /// </summary>
    public class MatrixOutputBankGroupAssigner
    {
        /// <summary>
        /// Group numbers 1 to 12 inclusive, so at most twelve groups are looked up.
        /// </summary>
        private const int FirstControlGroup = 1;
        private const int LastControlGroup = 12;
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MatrixOutputBankGroupAssigner", true);
        /// <summary>
        /// Sizes matrixLayers and selectedInputs. Matrix numbers from events are 1-based and
        /// accepted only in 1..NumMatrices.
        /// </summary>
        private static readonly int NumMatrices = AssignerRegularityHelper.NumRegulars(AssignerRegularity.MatrixCrosspointCtrl);

        /// <summary>
        /// Holds only the groups whose site was found. If group 3 is missing, group 4 takes layer
        /// index start+2, because the worker advances one index per list entry.
        /// </summary>
        private readonly List<ControlGroupId> controlGroups = new List<ControlGroupId>();
        private readonly string functionGroupName;
        private readonly FunctionGroupId blankFunctionGroup;
        /// <summary>
        /// Indexed by matrix number minus one. An entry left null by a failed lookup makes every
        /// group of that matrix blank in the worker.
        /// </summary>
        private readonly FileEventArgs[] matrixLayers = new FileEventArgs[NumMatrices];

        private int startLayerIndex;
        /// <summary>
        /// 1-based and defaults to 1, so a request made before any bank event uses matrix 1.
        /// </summary>
        private int currentMatrix = 1;
        /// <summary>
        /// Written by RequestAssign and read by the worker, always under syncLock.
        /// </summary>
        private AssignState pending;

        /// <summary>
        /// A null entry means no input is selected for that matrix. All entries start null, so
        /// without fixedInputNum every group is blank until a crosspoint event arrives.
        /// </summary>
        private readonly int?[] selectedInputs = Enumerable.Repeat<int?>(null, NumMatrices).ToArray();
        private readonly int? fixedInputNum;
        private readonly object syncLock = new object();
        /// <summary>
        /// An AutoResetEvent merges requests. Several Set calls made before the worker wakes
        /// produce one pass, and that pass reads only the latest `pending`.
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        public MatrixOutputBankGroupAssigner(string controlName, string functionGroup, int? inputNum, FunctionGroupId blankFunctions)
        {
            for (int group = FirstControlGroup; group <= LastControlGroup; ++group)
            {
                // Each group is looked up with index 0. Missing sites are logged and left out of
                // controlGroups.
                PaneSite site = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId(controlName, AssignerRegularity.ControlGroupValue, group, 0));
                if (site == null)
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} not found", controlName, AssignerRegularity.ControlGroupValue, group);
                else
                    controlGroups.Add(site.CloseConfig);
            }

            functionGroupName = functionGroup;
            fixedInputNum = inputNum;
            blankFunctionGroup = blankFunctions;

            for (int index = 0; index < NumMatrices; ++index)
            {
                int matrixNum = index + 1;
                // The `as` cast yields null both for a missing layer and for one of another type.
                // Either case is only logged here.
                matrixLayers[index] = Singleton<ActivatorLoader>.Instance.FreeEmulator("Matrix" + matrixNum) as MenuEventArgs;
                if (matrixLayers[index] == null)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrixNum + " not found.");
                }
            }

            // Background, so the thread does not keep the process alive. A Set issued before the
            // thread first waits stays signalled, so an early request is not lost.
            Thread thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format(controlName + " Assign Thread") };
            Utils.ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();

            var bankListener = new AutoEventAssignerControl(controlName + ".MatrixBankToScreenListener", AssignerRegularity.SmallCentreTextLayerSelector, 0, 0);
            bankListener.DisplayChanged += OnMatrixBankChanged;
            // Each bank change picks the current matrix and the start layer index, then triggers a
            // reassign.
            Assigner.TheAssigner.AssignByName(bankListener, "MatrixBankToScreen", AssignerRegularity.AmMatrixClimate, 0, 0, AssignerFunctionLocation.Sent);

            // Crosspoint listeners are needed only without a fixed input, because fixedInputNum
            // overrides selectedInputs in RequestAssign.
            if (fixedInputNum == null)
            {
                foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MatrixCrosspointCtrl))
                {
                    var crosspointControl = new EventAssignerControl(controlName + ".SelectedMatrixCrosspointCtrl", AssignerRegularity.MatrixCrosspointCtrl, regular, 0);
                    crosspointControl.DisplayChanged += OnCrosspointSelected;
                    Assigner.TheAssigner.AssignByName(crosspointControl, "MatrixSelectedCrosspoint", AssignerRegularity.MatrixCrosspointCtrl, regular, 0, AssignerFunctionLocation.Sent);
                }
            }
        }

        /// <summary>
        /// The worker's private snapshot of one assign request. CopyFrom copies field by field, so
        /// later writes to `pending` do not change a pass in progress.
        /// </summary>
        protected struct AssignState
        {
            public FileEventArgs Layer;
            public int StartLayerIndex;
            public string FunctionGroupName;
            public int? InputNum;
            public void CopyFrom(AssignState other)
            {
                Layer = other.Layer;
                StartLayerIndex = other.StartLayerIndex;
                FunctionGroupName = other.FunctionGroupName;
                InputNum = other.InputNum;
            }
        }

        private void OnMatrixBankChanged(object sender, ValueEventArgs valueArgs)
        {
            var args = valueArgs as MatrixBankValueEventArgs;
            if (args == null) return;
            // Out-of-range numbers, for example 0, are logged and ignored, and the current matrix
            // and start index are left unchanged.
            if (args.MatrixNum < 1 || args.MatrixNum > NumMatrices)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", args.MatrixNum);
                return;
            }

            // These fields are written without the lock. RequestAssign then reads them under
            // syncLock and publishes them as one unit.
            currentMatrix = args.MatrixNum;
            startLayerIndex = args.StartLayerIndex;
            RequestAssign();
        }

        private void OnCrosspointSelected(object sender, ValueEventArgs valueArgs)
        {
            var args = valueArgs as MatrixCrosspointValueEventArgs;
            if (args == null) return;
            int matrixNum = args.MatrixNum;
            if (matrixNum < 1 || matrixNum > NumMatrices)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }
            int index = matrixNum - 1;
            // An OutputRegularity of None clears the selection, so that matrix's groups fall back
            // to the blank function group.
            selectedInputs[index] = (args.OutputRegularity == AssignerRegularity.None) ? (int?)null : args.InputNum;
            // A reassign is requested even for a matrix that is not current. That pass uses the
            // current matrix's layer and input.
            RequestAssign();
        }

        protected virtual void RequestAssign()
        {
            int index;
            lock (syncLock)
            {
                index = currentMatrix - 1;
                pending.Layer = matrixLayers[index];
                pending.StartLayerIndex = startLayerIndex;
                pending.FunctionGroupName = functionGroupName;
                // A fixed input wins. With fixedInputNum 5, every assignment uses input 5 whatever
                // crosspoint is selected.
                pending.InputNum = fixedInputNum ?? selectedInputs[index];
            }
            assignEvent.Set();
        }

        private void AssignThread()
        {
            Utils.ControlProviderPaneSite.DisconnectServer();

            AssignState state = new AssignState();

            // WaitOne without a timeout blocks until signalled, so the loop runs for the thread's
            // lifetime, one pass per wake.
            while (assignEvent.WaitOne())
            {
                try
                {
                    // Only the copy is taken under the lock, so handlers are never blocked while
                    // the slower CopyCommand calls run.
                    lock (syncLock) { state.CopyFrom(pending); }

                    int layerIndex = state.StartLayerIndex;
                    foreach (ControlGroupId controlGroup in controlGroups)
                    {
                        AssignerRegularity regularity;
                        int regular;

                        // All four conditions must hold for a real function group, otherwise the
                        // blank group is used. With StartLayerIndex 24, the first group reads
                        // entry 24 and the twelfth reads entry 35.
                        if (state.Layer != null
                            && state.Layer.HideMemory(layerIndex, out regular, out regularity)
                            && regularity != AssignerRegularity.None && state.InputNum != null)
                        {
                            FunctionGroupId functionGroup = new FunctionGroupId(state.FunctionGroupName, regularity, regular, state.InputNum.Value);
                            Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, functionGroup);
                        }
                        else
                        {
                            Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, blankFunctionGroup);
                        }

                        // Advances even after a blank assignment, so each group keeps its own
                        // entry.
                        ++layerIndex;
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. The loop continues and the next signal retries
                    // with fresh state.
                    Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

    }

    /// <summary>
    /// Drives a grid of twelve rows by eight columns. Each row maps to a layer entry from
    /// startLayerIndex, and each column to an input from startInputNum. Every cell is bound to a
    /// function group for that output and input, and the selected crosspoint is mirrored on the
    /// selector LEDs.
    /// </summary>
    public class MatrixCrosspointBankGroupAssigner
    {
        private const int FirstControlGroup = 1;
        private const int LastControlGroup = 12;
        /// <summary>
        /// Columns per group, matching the eight column LEDs in CrosspointSelectorFunctions.
        /// </summary>
        private const int ControlsPerGroup = 8;
        public static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MatrixCrosspointBankGroupAssigner", true);
        /// <summary>
        /// Counts every crosspoint regular from Min to Max. crosspointControls is indexed by
        /// regular minus Min.
        /// </summary>
        private static readonly int NumMatrices = AssignerRegularityHelper.Max(AssignerRegularity.MatrixCrosspointCtrl) - AssignerRegularityHelper.Min(AssignerRegularity.MatrixCrosspointCtrl) + 1;
        /// <summary>
        /// Used for cells whose input exceeds the layer's NumInputs and for whole rows with no
        /// usable entry.
        /// </summary>
        private static readonly FunctionGroupId InactiveFunctions = new FunctionGroupId("InactiveCrosspointFunctions", AssignerRegularity.AmMatrixClimate, 0, 0);

        /// <summary>
        /// One inner list per group. Columns whose site was not found are left out of the inner
        /// list.
        /// </summary>
        private readonly List<List<ControlGroupId>> controlGroups = new List<List<ControlGroupId>>();
        private readonly string functionGroupName;
        private readonly MenuEventArgs[] matrixLayers = new MenuEventArgs[NumMatrices];

        private int startLayerIndex;
        private int startInputNum;
        /// <summary>
        /// Starts at 0 until the first bank event. OnCrosspointSelected refreshes the LEDs only
        /// when this equals a valid matrix number.
        /// </summary>
        private int currentMatrix;
        private AssignState pending;

        private readonly CrosspointSelectorFunctions selectorFunctions;

        private readonly AssignerRegularity[] outputRegularities = new AssignerRegularity[NumMatrices];
        private readonly int[] outputRegulars = new int[NumMatrices];
        /// <summary>
        /// Default is 0, not nullable, so a matrix with no selection yet reports input 0.
        /// </summary>
        private readonly int[] selectedInputs = new int[NumMatrices];
        private readonly EventAssignerControl[] crosspointControls = new EventAssignerControl[NumMatrices];

        private readonly object syncLock = new object();
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        public MatrixCrosspointBankGroupAssigner(string controlName, string functionGroup)
        {
            for (int group = FirstControlGroup; group <= LastControlGroup; ++group)
            {
                List<ControlGroupId> groupControls = new List<ControlGroupId>();
                for (int column = 1; column <= ControlsPerGroup; ++column)
                {
                    PaneSite site = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId(controlName, AssignerRegularity.ControlGroupValue, group, column));
                    if (site != null)
                    {
                        groupControls.Add(site.CloseConfig);
                    }
                    else
                    {
                        Tracer.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", controlName, AssignerRegularity.ControlGroupValue, group, column);
                    }
                }
                controlGroups.Add(groupControls);
            }

            functionGroupName = functionGroup;

            for (int index = 0; index < NumMatrices; ++index)
            {
                int matrixNum = index + 1;
                matrixLayers[index] = Singleton<ActivatorLoader>.Instance.FreeEmulator("Matrix" + matrixNum) as MenuEventArgs;
                if (matrixLayers[index] == null)
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrixNum + " not found.");
            }

            // Created before the listeners are assigned, because both handlers reach ShowSelection
            // through UpdateLeds.
            selectorFunctions = new CrosspointSelectorFunctions(this);

            Thread thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format(controlName + " Assign Thread") };
            Utils.ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();

            var bankListener = new AutoEventAssignerControl(controlName + ".MatrixBankToScreenListener", AssignerRegularity.SmallCentreTextLayerSelector, 0, 0);
            bankListener.DisplayChanged += OnMatrixBankChanged;
            Assigner.TheAssigner.AssignByName(bankListener, "MatrixBankToScreen", AssignerRegularity.AmMatrixClimate, 0, 0, AssignerFunctionLocation.Sent);

            for (int regular = AssignerRegularityHelper.Min(AssignerRegularity.MatrixCrosspointCtrl); regular <= AssignerRegularityHelper.Max(AssignerRegularity.MatrixCrosspointCtrl); ++regular)
            {
                // If Min is 1, regular 1 maps to index 0. This matches the matrixNum - 1 indexing
                // used in the handlers.
                int index = regular - AssignerRegularityHelper.Min(AssignerRegularity.MatrixCrosspointCtrl);
                crosspointControls[index] = new EventAssignerControl(controlName + ".SelectedMatrixCrosspointCtrl", AssignerRegularity.MatrixCrosspointCtrl, regular, 0);
                crosspointControls[index].DisplayChanged += OnCrosspointSelected;
                Assigner.TheAssigner.AssignByName(crosspointControls[index], "MatrixSelectedCrosspoint", AssignerRegularity.MatrixCrosspointCtrl, regular, 0, AssignerFunctionLocation.Sent);
            }
        }

        private struct AssignState
        {
            public MenuEventArgs Layer;
            public int StartLayerIndex;
            public int StartInputNum;
            public void CopyFrom(AssignState other)
            {
                Layer = other.Layer;
                StartLayerIndex = other.StartLayerIndex;
                StartInputNum = other.StartInputNum;
            }
        }

        private void OnMatrixBankChanged(object sender, ValueEventArgs valueArgs)
        {
            var args = valueArgs as MatrixBankValueEventArgs;
            if (args == null) return;
            if (args.MatrixNum < 1 || args.MatrixNum > NumMatrices)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", args.MatrixNum);
                return;
            }

            currentMatrix = args.MatrixNum;
            startInputNum = args.StartInputNum;
            startLayerIndex = args.StartLayerIndex;
            RequestAssign();
            // A bank change moves the visible window, so the function groups and the LED position
            // both need refreshing.
            UpdateLeds();
        }

        private void OnCrosspointSelected(object sender, ValueEventArgs valueArgs)
        {
            var args = valueArgs as MatrixCrosspointValueEventArgs;
            if (args == null) return;
            int matrixNum = args.MatrixNum;
            if (matrixNum < 1 || matrixNum > NumMatrices)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }
            int index = matrixNum - 1;
            // Selections are stored for every matrix. No reassign follows, since the cell bindings
            // do not depend on the selection.
            outputRegularities[index] = args.OutputRegularity;
            outputRegulars[index] = args.OutputRegular;
            selectedInputs[index] = args.InputNum;
            if (currentMatrix == matrixNum) UpdateLeds();
        }

        private void UpdateLeds()
        {
            int index = currentMatrix - 1;
            // Gives the absolute layer index of the selected output, or -1 when it is not found.
            int layerIndex = matrixLayers[index].ShowDockingPane(0, outputRegulars[index], outputRegularities[index]);
            // Converts to a 1-based window row. With layerIndex 27 and startLayerIndex 24 the row
            // is 4. ShowSelection leaves rows outside 1..12 unlit.
            int row = (layerIndex == -1) ? -1 : layerIndex - startLayerIndex + 1;
            // With selected input 10 and startInputNum 9 the column is 2. Inputs left of the
            // window give 0 or less.
            int column = selectedInputs[index] - startInputNum + 1;
            selectorFunctions.ShowSelection(row, column);
        }

        /// <summary>
        /// Row and column are 1-based window positions. A crosspoint is sent only when the input is
        /// within NumInputs and the row's entry has a regularity. Row 1, column 1 targets layer
        /// index startLayerIndex and input startInputNum.
        /// </summary>
        public void SelectCrosspoint(int row, int column)
        {
            int index = currentMatrix - 1;
            AssignerRegularity regularity;
            int regular;
            if (startInputNum + column - 1 <= matrixLayers[index].NumInputs && matrixLayers[index].HideMemory(startLayerIndex + row - 1, out regular, out regularity) && regularity != AssignerRegularity.None)
            {
                crosspointControls[index].Send(new MatrixCrosspointValueEventArgs(currentMatrix, startInputNum + column - 1, regularity, regular));
            }
        }

        /// <summary>
        /// The request carries no input number, because each column derives its own input from
        /// StartInputNum.
        /// </summary>
        private void RequestAssign()
        {
            lock (syncLock)
            {
                pending.Layer = matrixLayers[currentMatrix - 1];
                pending.StartLayerIndex = startLayerIndex;
                pending.StartInputNum = startInputNum;
            }
            assignEvent.Set();
        }

        private void AssignThread()
        {
            Utils.ControlProviderPaneSite.DisconnectServer();

            AssignState state = new AssignState();

            while (assignEvent.WaitOne())
            {
                try
                {
                    lock (syncLock)
                    {
                        state.CopyFrom(pending);
                    }

                    int layerIndex = state.StartLayerIndex;
                    // Walks group numbers 1 to 12 and reads controlGroups by group minus one, one
                    // layer entry per group.
                    for (int group = FirstControlGroup; group <= LastControlGroup; ++group)
                    {
                        int groupIndex = group - 1;
                        List<ControlGroupId> groupControls = controlGroups[groupIndex];
                        if (state.Layer != null && state.Layer.HideMemory(layerIndex, out int regular, out AssignerRegularity regularity) && regularity != AssignerRegularity.None)
                        {
                            for (int column = 0; column < 8; ++column)
                            {
                                ControlGroupId controlGroup = groupControls[column];
                                // With StartInputNum 9, column 3 is input 12. If the layer has 10
                                // inputs, that cell gets InactiveFunctions.
                                int inputNum = state.StartInputNum + column;
                                if (inputNum <= state.Layer.NumInputs)
                                {
                                    FunctionGroupId functionGroup = new FunctionGroupId(functionGroupName, regularity, regular, inputNum);
                                    Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, functionGroup);
                                }
                                else
                                {
                                    Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, InactiveFunctions);
                                }
                            }
                        }
                        else
                        {
                            // A row with no layer, no entry or a None regularity has all eight
                            // cells made inactive.
                            for (int column = 0; column < 8; ++column)
                            {
                                ControlGroupId controlGroup = groupControls[column];
                                Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, InactiveFunctions);
                            }
                        }

                        // Advances per row in every case, so row n always shows entry
                        // StartLayerIndex + n - 1.
                        ++layerIndex;
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

    }

    /// <summary>
    /// Holds twelve by eight crosspoint LED functions and eight column LED functions, and tracks
    /// one selected cell. Presses go to the owning assigner. LEDs change only when the assigner
    /// calls ShowSelection.
    /// </summary>
    public class CrosspointSelectorFunctions
    {
        private static readonly LedValueEventArgs LedOn = new LedValueEventArgs(LedStatus.LedOn, LedColourType.Default, LedColourType.Default);
        private static readonly LedValueEventArgs LedOff = new LedValueEventArgs(LedStatus.LedOff, LedColourType.Default, LedColourType.Default);
        private readonly MatrixCrosspointBankGroupAssigner owner;
        /// <summary>
        /// The validity flags record whether the stored row and column lie in the grid, so only an
        /// in-range cell is indexed when turning its LEDs off.
        /// </summary>
        private bool columnValid;
        private bool rowValid;
        private int selectedRow;
        private int selectedColumn;
        /// <summary>
        /// Accessed at [row - 1, column - 1] for 1-based row and column.
        /// </summary>
        private readonly CrosspointSelector[,] crosspointSelectors = new CrosspointSelector[12, 8];
        private readonly InputRowSelector[] inputSelectors = new InputRowSelector[8];

        public CrosspointSelectorFunctions(MatrixCrosspointBankGroupAssigner assigner)
        {
            owner = assigner;
            for (int row = 0; row < crosspointSelectors.GetLength(0); ++row)
            {
                for (int column = 0; column < crosspointSelectors.GetLength(1); ++column)
                {
                    // Each function receives row then column. Input reports Regular and Index back
                    // as the row and column.
                    crosspointSelectors[row, column] = new CrosspointSelector(row + 1, column + 1, this);
                }
            }
            for (int column = 0; column < inputSelectors.Length; ++column)
            {
                inputSelectors[column] = new InputRowSelector(column + 1);
            }
        }

        private class CrosspointSelector : AssignerFunction
        {
            private readonly CrosspointSelectorFunctions owner;
            public CrosspointSelector(int row, int column, CrosspointSelectorFunctions selectorFunctions)
                : base("MatrixCrosspointSelector", AssignerRegularity.ControlGroupValue, row, column, DisplayAs.LedValue, LedOff, InputValidity.Simple, OutputValidity.Simple, DisplayUnits.NoUnits, LedColourType.Default, true)
            {
                owner = selectorFunctions;
            }
            protected override void Input(ValueEventArgs e)
            {
                var switchArgs = e as SwitchValueEventArgs;
                // Only presses act. Releases and other values are ignored.
                if (switchArgs == null || switchArgs.SwitchValue != SwitchEventType.SwitchWasPressed) return;
                owner.OnCrosspointPressed(Regular, Index);
            }
        }

        public void OnCrosspointPressed(int row, int column)
        {
            // Pressing the cell already shown as selected does nothing. Any other press asks the
            // owner to send a crosspoint, and the LEDs move only when the selection comes back
            // through ShowSelection.
            if (selectedRow != row || selectedColumn != column)
            {
                owner.SelectCrosspoint(row, column);
            }
        }

        /// <summary>
        /// Turns the old LEDs off using the old validity flags, stores the new cell, then lights
        /// it. The column LED toggles only on a column change, so moving from (3,2) to (5,2)
        /// switches crosspoint (3,2) off and (5,2) on while column 2 stays lit. The first call only
        /// lights, because both flags start false.
        /// </summary>
        public void ShowSelection(int row, int column)
        {
            bool columnChanged = selectedColumn != column;
            bool rowChanged = selectedRow != row;
            if (rowChanged || columnChanged)
            {
                if (columnChanged && columnValid) inputSelectors[selectedColumn - 1].SendToDisplays(LedOff);
                if (columnValid && rowValid) crosspointSelectors[selectedRow - 1, selectedColumn - 1].SendToDisplays(LedOff);

                rowValid = row >= 1 && row <= 12;
                columnValid = column >= 1 && column <= 8;
                selectedRow = row;
                selectedColumn = column;

                if (columnChanged && columnValid) inputSelectors[selectedColumn - 1].SendToDisplays(LedOn);
                if (columnValid && rowValid) crosspointSelectors[selectedRow - 1, selectedColumn - 1].SendToDisplays(LedOn);
            }
        }

        private class InputRowSelector : AssignerFunction
        {
            public InputRowSelector(int column)
                : base("MatrixInputRowSelector", AssignerRegularity.AmMatrixClimate, 0, column, DisplayAs.LedValue, LedOff, InputValidity.Simple, OutputValidity.Simple, DisplayUnits.NoUnits, LedColourType.Default, true)
            {
            }

            /// <summary>
            /// Empty, so the column LEDs are display-only and presses on them change nothing.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {

            }
        }
    }

    /// <summary>
    /// Binds twelve control groups to twelve consecutive entries of an overview layer and reassigns
    /// when those entries change.
    /// </summary>
    public class OverviewBankGroupAssigner
    {
        public static readonly SeverityTraceSource Tracer = new SeverityTraceSource("OverviewBankGroupAssigner", true);
        private static readonly FunctionGroupId BlankFunctions = new FunctionGroupId("BlankOverviewFunctions", AssignerRegularity.AAsControllerStatus, 0, 0);
        private static readonly AssignerRegularity ControlGroupRegularity = AssignerRegularity.ControlGroupValue;
        private static readonly int FirstGroup = 1;
        private static readonly int LastGroup = 12;
        private static readonly int GroupIndex = 0;
        private readonly string controlName;
        private readonly string functionGroupName;
        private string layerName;
        private FileEventArgs layer;
        private readonly int firstLayerIndex;
        private AssignState pending;
        private readonly object syncLock = new object();
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        public OverviewBankGroupAssigner(string control, string functionGroup, int bankNum, bool padded = false)
        {
            controlName = control;
            functionGroupName = functionGroup;
            // bankNum is 1-based. Bank 2 covers entries 12 to 23.
            firstLayerIndex = (bankNum - 1) * 12;

            Thread thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("OverviewBankGroupAssigner {0} {1} Assign Bank Thread", control, bankNum) };
            Utils.ControlProviderPaneSite.DisconnectServer();
            thread.Start();

            // Picks the "Overview" layer when padded, otherwise "OverviewNoPadding". Any non-null
            // result queues an initial assignment. Null means the layer was not found.
            bool? result = SetLayer(padded ? "Overview" : "OverviewNoPadding");
            if (result != null) RequestAssign();
            else Tracer.TraceEvent(TraceEventType.Error, 0, "Cannot find {0} layer - ensure that LayerManager has been initialised.", padded ? "Overview" : "OverviewNoPadding");
        }

        private struct AssignState
        {
            public FileEventArgs Layer;
            public int StartLayerIndex;
            public void CopyFrom(AssignState other)
            {
                Layer = other.Layer;
                StartLayerIndex = other.StartLayerIndex;
            }
        }

        /// <summary>
        /// Reassigns when the changed range reaches this bank. With firstLayerIndex 12, a change
        /// from 20 to 25 triggers it and one from 0 to 5 does not. An end of -1 counts as reaching
        /// the bank whenever the start passes.
        /// </summary>
        private void OnLayerChanged(int changedStart, int changedEnd)
        {
            if (changedStart <= firstLayerIndex + 12)
            {
                if (changedEnd >= firstLayerIndex || changedEnd == -1) RequestAssign();
            }
        }

        /// <summary>
        /// Returns false without doing anything when the name is unchanged, null when the layer is
        /// not found, and true after switching.
        /// </summary>
        private bool? SetLayer(string name)
        {
            if (layerName == name) return false;
            // Detaching first stops changes to the old layer from triggering reassigns. On a
            // failed lookup, layer becomes null while layerName keeps the old name.
            if (layer != null) layer.previousUserData -= OnLayerChanged;

            layer = Singleton<ActivatorLoader>.Instance.FreeEmulator(name);
            if (layer == null) return null;

            layerName = name;
            layer.previousUserData += OnLayerChanged;
            return true;
        }

        private void RequestAssign()
        {
            lock (syncLock)
            {
                pending.Layer = layer;
                pending.StartLayerIndex = firstLayerIndex;
            }
            assignEvent.Set();
        }

        private void AssignThread()
        {
            Utils.ControlProviderPaneSite.DisconnectServer();

            AssignState state = new AssignState();

            while (assignEvent.WaitOne())
            {
                try
                {
                    lock (syncLock) { state.CopyFrom(pending); }

                    int layerIndex = state.StartLayerIndex;
                    for (int group = FirstGroup; group <= LastGroup; group++)
                    {
                        // The control group id is built fresh on each pass with index 0, instead
                        // of being looked up once in the constructor.
                        ControlGroupId controlGroup = new ControlGroupId(controlName, ControlGroupRegularity, group, GroupIndex);
                        AssignerRegularity regularity;
                        int regular;

                        if (state.Layer != null && state.Layer.HideMemory(layerIndex, out regular, out regularity) && regularity != AssignerRegularity.None)
                        {
                            // Input number 0 is used, because overview groups are keyed only by
                            // the entry's regularity and regular.
                            FunctionGroupId functionGroup = new FunctionGroupId(functionGroupName, regularity, regular, 0);
                            Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, functionGroup);
                        }
                        else
                        {
                            Singleton<ToolbarStack>.Instance.CopyCommand(controlGroup, BlankFunctions);
                        }

                        ++layerIndex;
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }                
            }
        }
    }
}
