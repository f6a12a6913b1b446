/*
 * Keeps one control group linked to a function group chosen from live selections, and does the
 * linking on its own background thread. Listener controls registered in the constructor feed the
 * selected path, the matrix bank, each matrix's crosspoint and matrix visibility into fields. Each
 * relevant change calls UpdateRequest, which builds the wanted target under requestLock and
 * signals requestEvent. AssignThread wakes on that event, copies the target under the same lock
 * and applies it through GroupSite. A fixed regularity passed to the constructor replaces the
 * selection-driven values, and then only the visibility listener is registered, and only when
 * matrices exist.
 */
using System;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Options;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner to link a Context to a group of Functions
    /// </summary>
    public class MenuItemProvider
    {
        public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("ContextGroupAssigner", true);

        /// <summary>
        /// Matrix count from the inclusive Xmatrix range: a minimum of 1 and a maximum of 4 give 4
        /// + 1 - 1 = 4. Without matrices it is 0, so the per-matrix arrays are empty and every
        /// matrix number fails the 1..MatrixCount checks.
        /// </summary>
        private static readonly int MatrixCount = Options.Options.HasMatrices
            ? AssignerRegularityHelper.Max(AssignerRegularity.Xmatrix) + 1 -
              AssignerRegularityHelper.Min(AssignerRegularity.Xmatrix)
            : 0;

        /// <summary>
        /// Per-matrix output regularity, output regular and input number from the last crosspoint
        /// event, indexed by matrix number minus one.
        /// </summary>
        private readonly AssignerRegularity[] matrixOutputRegularities = new AssignerRegularity[MatrixCount];
        private readonly int[] matrixOutputRegulars = new int[MatrixCount];
        private readonly int[] matrixInputNums = new int[MatrixCount];

        /// <summary>
        /// Guards request, which listener callbacks write and the worker thread reads.
        /// </summary>
        private readonly object requestLock = new object();
        /// <summary>
        /// The event resets automatically, so several Set calls before the worker waits again wake
        /// it only once, and the worker then applies just the latest request.
        /// </summary>
        private readonly AutoResetEvent requestEvent = new AutoResetEvent(false);
        private readonly ServerLayout controlGroup;
        private readonly string pathGroupName;
        private readonly string matrixGroupName;
        /// <summary>
        /// Last selected path, which is used only while the matrix is hidden.
        /// </summary>
        private AssignerRegularity selectedRegularity;
        private int selectedRegular;
        private bool matrixVisible;
        private int currentMatrixNum;
        /// <summary>
        /// Fixed target values. A default regularity means there is no fixed target, so selection
        /// events decide the target.
        /// </summary>
        private readonly AssignerRegularity fixedRegularity;
        private readonly int fixedRegular;
        private readonly int fixedNum;
        private AssignRequest request;

        public MenuItemProvider(string nextPropStore, string syncObjectCache, string activeManager, AssignerRegularity wrapperDisposed = default(AssignerRegularity), int firstName = 0,
            int filterInitialized = 0)
        {
            MenuItemProvider.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Deprecated ContextGroupAssigner constructor used for control group: " + nextPropStore); 
        }

        /// <summary>
        /// Throws ArgumentException when the control group id cannot be resolved, before any thread
        /// or listener is created. The closing UpdateRequest queues a first request, so the group
        /// is handled without waiting for a listener event.
        /// </summary>
        public MenuItemProvider(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName, string filterInitialized, AssignerRegularity timerInstance = default(AssignerRegularity), int firstKeywords = 0, int outputLength = 0)
        {
            ControlGroupId id = new ControlGroupId(nextPropStore, syncObjectCache, activeManager, wrapperDisposed);
            controlGroup = Singleton<GroupSite>.Instance.ExtractProject(id);
            if (controlGroup == null)
            {
                MenuItemProvider.nextPropStore.TraceEvent(TraceEventType.Error, 0, "ContextGroupAssigner: Cannot find control group {0}", id);
                throw new ArgumentException("ContextGroupAssigner: Cannot find control group " + id);
            }

            pathGroupName = firstName;
            matrixGroupName = filterInitialized;
            // A background thread, so it does not hold the process open. Its loop has no exit.
            Thread thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("ContextGroupAssigner {0} Assign Thread", nextPropStore) };
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            fixedRegularity = timerInstance;
            fixedRegular = firstKeywords;
            fixedNum = outputLength;

            if (fixedRegularity == default(AssignerRegularity))
            {
                // The path, bank and per-matrix crosspoint listeners are needed only when the
                // target comes from selections.
                EventAssignerControl listener = new AutoEventAssignerControl(nextPropStore + ".SelectedPathListener", AssignerRegularity.CrossPoint, 0, 0);
                listener.DisplayChanged += OnSelectedPathChanged;
                Assigner.TheAssigner.AssignByName(listener, "MasterSelectedPath", AssignerRegularity.Ainput, 0, 0, AssignerFunctionLocation.Local);
                if (Options.Options.HasMatrices)
                {
                    listener = new AutoEventAssignerControl(nextPropStore + ".MatrixBankToScreenListener", AssignerRegularity.CrossPoint, 0, 0);
                    listener.DisplayChanged += OnMatrixBankChanged;
                    Assigner.TheAssigner.AssignByName(listener, "MatrixBankToScreen", AssignerRegularity.Ainput, 0, 0, AssignerFunctionLocation.Local);
                    // Registers one crosspoint listener per matrix in the Xmatrix range, each
                    // assigned by name with its matrix number i.
                    for (var i = AssignerRegularityHelper.Min(AssignerRegularity.Xmatrix); i <= AssignerRegularityHelper.Max(AssignerRegularity.Xmatrix); ++i)
                    {
                        listener = new EventAssignerControl(nextPropStore + ".SelectedMatrixCrosspointListener", AssignerRegularity.Xmatrix, i, 0);
                        listener.DisplayChanged += OnMatrixCrosspointChanged;
                        Assigner.TheAssigner.AssignByName(listener, "MatrixSelectedCrosspoint", AssignerRegularity.Xmatrix, i, 0, AssignerFunctionLocation.Local);
                    }
                }
            }
            // Registered in both modes, because visibility picks between the path group name and
            // the matrix group name even when the target is fixed.
            if (Options.Options.HasMatrices)
            {
                EventAssignerControl listener = new AutoEventAssignerControl(nextPropStore + ".MatrixVisibleListener", AssignerRegularity.CrossPoint, 0, 0);
                listener.DisplayChanged += OnMatrixVisibleChanged;
                Assigner.TheAssigner.AssignByName(listener, "Matrix.Visible", AssignerRegularity.Selected, 0, 0, AssignerFunctionLocation.Local);
            }
            UpdateRequest();
        }

        /// <summary>
        /// A value type, so the worker's copy is a snapshot that later writes to request do not
        /// alter.
        /// </summary>
        private struct AssignRequest
        {
            public string GroupName;
            public AssignerRegularity Regularity;
            public int Regular;
            public int Num;

            public void CopyFrom(AssignRequest other)
            {
                GroupName = other.GroupName;
                Regularity = other.Regularity;
                Regular = other.Regular;
                Num = other.Num;
            }
        }

        /// <summary>
        /// Stores the selected regularity and regular. Because they matter only while the matrix is
        /// hidden, no update is queued otherwise. Other event types are ignored.
        /// </summary>
        private void OnSelectedPathChanged(object sender, ValueEventArgs value)
        {
            RegularityRegularValueEventArgs eventArgs = value as RegularityRegularValueEventArgs;
            if (eventArgs == null)
                return;

            selectedRegularity = eventArgs.Regularity;
            selectedRegular = eventArgs.Regular;
            if (!matrixVisible)
                UpdateRequest();
        }

        /// <summary>
        /// Ignores a repeat of the current bank and logs and drops numbers outside 1..MatrixCount;
        /// with MatrixCount 4, a value of 5 is dropped. A new bank rebuilds the request only while
        /// the matrix is visible.
        /// </summary>
        private void OnMatrixBankChanged(object sender, ValueEventArgs value)
        {
            MatrixBankValueEventArgs eventArgs = value as MatrixBankValueEventArgs;
            if (eventArgs == null || currentMatrixNum == eventArgs.MatrixNum)
                return;
            if (eventArgs.MatrixNum < 1 || eventArgs.MatrixNum > MatrixCount)
            {
                MenuItemProvider.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", eventArgs.MatrixNum);
                return;
            }
            currentMatrixNum = eventArgs.MatrixNum;
            if (matrixVisible)
                UpdateRequest();
        }

        /// <summary>
        /// Stores the crosspoint for its matrix even when that matrix is not current, so a later
        /// bank switch uses the stored values. An update is queued only for the current matrix
        /// while it is visible.
        /// </summary>
        private void OnMatrixCrosspointChanged(object sender, ValueEventArgs value)
        {
            MatrixCrosspointValueEventArgs eventArgs = value as MatrixCrosspointValueEventArgs;
            if (eventArgs == null)
                return;
            int matrixNum = eventArgs.MatrixNum;
            if (matrixNum < 1 || matrixNum > MatrixCount)
            {
                MenuItemProvider.nextPropStore.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }
            int index = matrixNum - 1;
            matrixOutputRegularities[index] = eventArgs.OutputRegularity;
            matrixOutputRegulars[index] = eventArgs.OutputRegular;
            matrixInputNums[index] = eventArgs.InputNum;
            if (currentMatrixNum == matrixNum && matrixVisible)
                UpdateRequest();
        }

        /// <summary>
        /// Visible means a Steady LED, and any other status counts as hidden. An unchanged state
        /// returns early, so no redundant request is queued.
        /// </summary>
        private void OnMatrixVisibleChanged(object sender, ValueEventArgs value)
        {
            LedValueEventArgs eventArgs = value as LedValueEventArgs;
            if (eventArgs == null)
                return;
            bool flag = eventArgs.LedStatus == LedStatus.Steady;
            if (matrixVisible == flag)
                return;
            matrixVisible = flag;
            UpdateRequest();
        }

        /// <summary>
        /// While the matrix is visible, the target is the matrix group with either the current
        /// matrix's stored crosspoint or the fixed values. While it is hidden, the target is the
        /// path group with the selected regularity and regular and Num 0, or the fixed values.
        /// </summary>
        private void UpdateRequest()
        {
            lock (requestLock)
            {
                if (matrixVisible)
                {
                    request.GroupName = matrixGroupName;
                    if (fixedRegularity == default(AssignerRegularity))
                    {
                        // An out-of-range current matrix, such as the initial 0 before any bank
                        // event, is logged and returns without signalling the worker.
                        if (currentMatrixNum < 1 || currentMatrixNum > MatrixCount)
                        {
                            nextPropStore.TraceEvent(TraceEventType.Error, 0, "Tried to assign using matrix {0}", currentMatrixNum);
                            return;
                        }
                        int index = currentMatrixNum - 1;
                        request.Regularity = matrixOutputRegularities[index];
                        request.Regular = matrixOutputRegulars[index];
                        request.Num = matrixInputNums[index];
                    }
                    else
                    {
                        request.Regularity = fixedRegularity;
                        request.Regular = fixedRegular;
                        request.Num = fixedNum;
                    }
                }
                else
                {
                    request.GroupName = pathGroupName;
                    if (fixedRegularity == default(AssignerRegularity))
                    {
                        request.Regularity = selectedRegularity;
                        request.Regular = selectedRegular;
                        request.Num = 0;
                    }
                    else
                    {
                        request.Regularity = fixedRegularity;
                        request.Regular = fixedRegular;
                        request.Num = fixedNum;
                    }
                }
            }
            // Signalled outside the lock, since the worker takes the lock itself when it copies.
            requestEvent.Set();
        }

        private void AssignThread()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            AssignRequest rq = new AssignRequest();
            while (requestEvent.WaitOne())
            {
                try
                {
                    lock (requestLock)
                    {
                        // Copies under the lock and then does the GroupSite work without holding
                        // it, so listener callbacks are not blocked meanwhile.
                        rq.CopyFrom(request);
                    }
                    // A default regularity means there is no target, for example before any path
                    // is selected, and then the control group is passed to AttachMenuItem on its
                    // own.
                    if (rq.Regularity != default(AssignerRegularity))
                    {
                        FunctionGroupId id = new FunctionGroupId(rq.GroupName, rq.Regularity, rq.Regular, rq.Num);
                        // A null result is only logged, and no GroupSite call is made for the
                        // control group on that pass.
                        PartitionEventArgs fg = Singleton<GroupSite>.Instance.AllocatePlugin(id);
                        if (fg != null)
                            Singleton<GroupSite>.Instance.ExtractTreeNode(controlGroup, fg);
                        else
                            nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", id);
                    }
                    else
                        Singleton<GroupSite>.Instance.AttachMenuItem(controlGroup);
                }
                catch (Exception ex)
                {
                    // Only the message is traced, and the loop keeps serving later requests.
                    nextPropStore.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
