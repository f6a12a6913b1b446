/*
 * Keeps one control group bound to a function group chosen from the selected path, from the
 * selected crosspoint of the visible matrix bank, or from fixed values, and rebinds it whenever
 * these inputs change. The constructor finds the control group, starts a background thread and
 * subscribes listeners whose DisplayChanged handlers record the selection, bank, crosspoints and
 * matrix visibility. Handlers call UpdateAssignment, which fills pendingState under stateLock and
 * sets assignEvent. AssignLoop wakes, copies pendingState under the same lock, then looks up and
 * binds the function group, or hands the control group alone to AllocateToolboxAndTestStream when
 * the regularity is Undefined. Because the event is auto-reset and only the latest pendingState is
 * read, several quick changes can end in a single assignment.
 */
using System;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assign the functions in a registry group based on registry levels
    /// </summary>
    public class FileManagerRegistryTree
    {
        /// <summary>
        /// Static, so every instance writes to the same trace source; handler range errors, lookup
        /// failures and assign-thread exceptions are all reported here.
        /// </summary>
        public static readonly SeverityTraceSource TheTraceSource = new SeverityTraceSource("ContextGroupAssigner", true);

        //The path selected on the local registry, used while the matrix is not visible
        private AssignerRegularity selectedRegularity;
        /// <summary>
        /// Written by OnSelectedPathChanged even while the matrix is visible, so the last selection
        /// is ready when the matrix hides again; used with input 0.
        /// </summary>
        private int selectedRegular;

        //Matrix visibility and the selected matrix bank, used to assign from the selected crosspoint
        private bool matrixVisible;
        /// <summary>
        /// One-based bank number; it stays 0 until a valid bank event arrives, and UpdateAssignment
        /// refuses to assign from the matrix while it is 0.
        /// </summary>
        private int matrixNum;

        /// <summary>
        /// Which of the two names goes into pendingState depends only on matrixVisible, even when
        /// fixed values are used.
        /// </summary>
        private readonly string localFunctionGroupName;
        private readonly string matrixFunctionGroupName;

        /// <summary>
        /// Resolved once in the constructor; every bind or release in AssignLoop targets this same
        /// object.
        /// </summary>
        private readonly RegistryTree controlGroup;

        /// <summary>
        /// Last crosspoint seen per matrix, indexed by matrix number minus one; the three arrays
        /// share that index and have MatrixCount slots, none when there are no matrices.
        /// </summary>
        private readonly AssignerRegularity[] crosspointRegularities = new AssignerRegularity[MatrixCount];
        private readonly int[] crosspointRegulars = new int[MatrixCount];
        private readonly int[] crosspointInputs = new int[MatrixCount];

        /// <summary>
        /// When this is not Undefined, the fixed triple replaces both the path selection and the
        /// crosspoint, and the constructor skips the path, bank and crosspoint listeners.
        /// </summary>
        private readonly AssignerRegularity fixedRegularity;
        private readonly int fixedRegular;
        private readonly int fixedInput;

        //system objects for synchronizing access to shared state between threads
        private readonly object stateLock = new object();
        /// <summary>
        /// Auto-reset: each wait consumes one Set, and several Sets before the thread waits again
        /// count as one wake-up.
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);
        /// <summary>
        /// Only touched inside stateLock: written by UpdateAssignment, copied by AssignLoop.
        /// </summary>
        private AssignState pendingState;

        /// <summary>
        /// Identifies the function group to bind; a regularity of Undefined means the control group
        /// is released instead of bound.
        /// </summary>
        private struct AssignState
        {
            public string groupName;
            public AssignerRegularity regularity;
            public int regular;
            public int input;
            /// <summary>
            /// Overwrite our state with state from another instance
            /// </summary>
            /// <param name="other">Other state instance to copy from</param>
            public void CopyFrom(AssignState other)
            {
                groupName = other.groupName;
                regularity = other.regularity;
                regular = other.regular;
                input = other.input;
            }
        }

        public FileManagerRegistryTree(string controlGroupName, string localFunctionGroupName, string matrixFunctionGroupName,
                                AssignerRegularity fixedRegularity = AssignerRegularity.Undefined, int fixedRegular = 0, int fixedInput = 0)
        {
            TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Deprecated ContextGroupAssigner constructor used for control group: " +
                controlGroupName);
        }

        /// <summary>
        /// ContextGroupAssigner constructor. 
        /// Assigns the control group to the function group of the selected path, the selected matrix crosspoint or the fixed values.
        /// </summary>
        /// <param name="controlGroupName">The name of the control group that this class is assigning.</param>
        /// <param name="controlRegularity">The regularity of the control group.</param>
        /// <param name="controlRegular">The regular of the control group.</param>
        /// <param name="controlInput">The input of the control group.</param>
        /// <param name="localFunctionGroupName">The function group name used while the matrix is not visible.</param>
        /// <param name="matrixFunctionGroupName">The function group name used while the matrix is visible.</param>
        /// <param name="fixedRegularity">When set, the function group is always assigned using these fixed values.</param>
        /// <param name="fixedRegular">The fixed regular.</param>
        /// <param name="fixedInput">The fixed input.</param>
        public FileManagerRegistryTree(string controlGroupName, AssignerRegularity controlRegularity, int controlRegular,
            int controlInput, string localFunctionGroupName, string matrixFunctionGroupName,
            AssignerRegularity fixedRegularity = AssignerRegularity.Undefined, int fixedRegular = 0, int fixedInput = 0)
        {
            ControlGroupId controlGroupId = new ControlGroupId(controlGroupName, controlRegularity, controlRegular, controlInput);
            //find the control group on this registry
            controlGroup = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);
            // A control group that cannot be found is traced and then thrown as ArgumentException,
            // so no thread is started and no listener subscribed for it.
            if (controlGroup == null)
            {
                TheTraceSource.TraceEvent(TraceEventType.Error, 0, "ContextGroupAssigner: Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("ContextGroupAssigner: Cannot find control group " + controlGroupId);
            }

            this.localFunctionGroupName = localFunctionGroupName;
            this.matrixFunctionGroupName = matrixFunctionGroupName;

            //start the thread that will assign the selected function
            Thread assignThread = new Thread(AssignLoop) { IsBackground = true, Name = String.Format("ContextGroupAssigner {0} Assign Thread", controlGroupName) };
            StoreEventArgsStubLoader.QuoteOptions(assignThread);
            // AssignLoop blocks on assignEvent, so the thread does nothing until the first
            // UpdateAssignment call sets it.
            assignThread.Start();

            this.fixedRegularity = fixedRegularity;
            this.fixedRegular = fixedRegular;
            this.fixedInput = fixedInput;

            //assign to the selected path listener
            EventAssignerControl theListener;
            // Path, bank and crosspoint listeners are only needed when no fixed values were given,
            // since fixed values take their place.
            if (this.fixedRegularity == AssignerRegularity.Undefined)
            {
                theListener = new AutoEventAssignerControl(controlGroupName + ".SelectedPathListener", AssignerRegularity.SkaarhojPage, 0);
                theListener.DisplayChanged += OnSelectedPathChanged;
                Assigner.TheAssigner.AssignByName(theListener, "MasterSelectedPath",
                                            AssignerRegularity.SkaarhojChannel);
                // Bank and crosspoint listeners exist only with matrices; without them
                // matrixVisible is never set and the local group is always used.
                if (Options.Options.HasMatrices)
                {
                    theListener = new AutoEventAssignerControl(controlGroupName + ".MatrixBankToScreenListener", AssignerRegularity.SkaarhojPage, 0);
                    theListener.DisplayChanged += OnMatrixBankChanged;
                    Assigner.TheAssigner.AssignByName(theListener, "MatrixBankToScreen", AssignerRegularity.SkaarhojChannel);

                    //add a crosspoint listener for each matrix
                    int idx;
                    // Covers the same Min..Max range that sizes MatrixCount; for example Min 1 and
                    // Max 4 give four listeners and four crosspoint slots, while each handler
                    // takes the matrix number from the event, not from idx.
                    for (idx = AssignerRegularityHelper.Min(AssignerRegularity.SkaarhojScreenTouchButton);
                            idx <= AssignerRegularityHelper.Max(AssignerRegularity.SkaarhojScreenTouchButton);
                            ++idx)
                    {
                        theListener = new EventAssignerControl(controlGroupName + ".SelectedMatrixCrosspointListener",
                                AssignerRegularity.SkaarhojScreenTouchButton, idx);
                        theListener.DisplayChanged += OnMatrixCrosspointChanged;
                        Assigner.TheAssigner.AssignByName(theListener, "MatrixSelectedCrosspoint",
                            AssignerRegularity.SkaarhojScreenTouchButton, idx);
                    }
                }

            }
            // Subscribed even with fixed values, because visibility still chooses between the
            // local and the matrix function group names.
            if (Options.Options.HasMatrices)
            {
                theListener = new AutoEventAssignerControl(controlGroupName + ".MatrixVisibleListener", AssignerRegularity.SkaarhojPage, 0);
                theListener.DisplayChanged += OnMatrixVisibleChanged;
                Assigner.TheAssigner.AssignByName(theListener, "Matrix.Visible", AssignerRegularity.SkaarhojPageNumber, 0);
            }
            // Queues a first assignment from the state known so far, so the control group is bound
            // or released without waiting for a listener event.
            UpdateAssignment();
        }

        //Number of matrices; zero when matrices are not available, so the crosspoint arrays are empty
        private static readonly int MatrixCount = Options.Options.HasMatrices ? AssignerRegularityHelper.Max(AssignerRegularity.SkaarhojScreenTouchButton) - AssignerRegularityHelper.Min(AssignerRegularity.SkaarhojScreenTouchButton) + 1 : 0;

        /// <summary>
        /// Called when the selected path changes; reassigns while the matrix is not visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedPathChanged(object sender, ValueEventArgs e)
        {
            // Events of any other type are ignored.
            RegularityRegularValueEventArgs regularityRegularValuesEventArgs = e as RegularityRegularValueEventArgs;
            if (regularityRegularValuesEventArgs == null) return;
            selectedRegularity = regularityRegularValuesEventArgs.Regularity;
            selectedRegular = regularityRegularValuesEventArgs.Regular;
            // While the matrix is visible the new selection is only stored; OnMatrixVisibleChanged
            // reassigns from it when the matrix hides.
            if (matrixVisible == false) UpdateAssignment();
        }

        private void OnMatrixBankChanged(object sender, ValueEventArgs e)
        {
            MatrixBankValueEventArgs matrixBankValuesEventArgs = e as MatrixBankValueEventArgs;
            if (matrixBankValuesEventArgs == null) return;

            // An unchanged bank needs no reassignment. Out-of-range banks are traced and dropped,
            // keeping the previous one; with MatrixCount 4, bank 5 or 0 is rejected.
            if (matrixNum == matrixBankValuesEventArgs.MatrixNum) return;
            if (matrixBankValuesEventArgs.MatrixNum < 1 ||
                matrixBankValuesEventArgs.MatrixNum > MatrixCount)
            {
                TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixBankValuesEventArgs.MatrixNum);
                return;
            }
            matrixNum = matrixBankValuesEventArgs.MatrixNum;
            // The bank only affects the assignment while the matrix is visible.
            if (matrixVisible) UpdateAssignment();
        }

        private void OnMatrixCrosspointChanged(object sender, ValueEventArgs e)
        {
            MatrixCrosspointValueEventArgs matrixCrosspointValuesEventArgs =
                e as MatrixCrosspointValueEventArgs;
            if (matrixCrosspointValuesEventArgs == null) return;

            int crosspointMatrixNum = matrixCrosspointValuesEventArgs.MatrixNum;
            // Same 1..MatrixCount check as for the bank; a valid number maps to slot number minus
            // one, so matrix 2 uses slot 1.
            if ( crosspointMatrixNum < 1 || crosspointMatrixNum > MatrixCount)
            {
                TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", crosspointMatrixNum);
                return;
            }

            int matrixIdx = crosspointMatrixNum - 1;
            crosspointRegularities[matrixIdx] = matrixCrosspointValuesEventArgs.OutputRegularity;
            crosspointRegulars[matrixIdx] = matrixCrosspointValuesEventArgs.OutputRegular;
            crosspointInputs[matrixIdx] = matrixCrosspointValuesEventArgs.InputNum;

            // Crosspoints of every matrix are stored, but only a change on the shown bank with the
            // matrix visible triggers a reassignment.
            if (matrixNum == crosspointMatrixNum && matrixVisible) UpdateAssignment();
        }

        private void OnMatrixVisibleChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValuesEventArgs = e as LedValueEventArgs;
            if (ledValuesEventArgs == null) return;
            // Only LedStatus.On counts as visible; any other status is treated as hidden.
            bool visible = ledValuesEventArgs.LedStatus == LedStatus.On;
            if (matrixVisible == visible) return;

            matrixVisible = visible;
            // A visibility change always reassigns, because it switches both the group name and
            // the source of the regularity.
            UpdateAssignment();
        }

        /// <summary>
        /// Fixed values win in both modes; otherwise visible mode takes the current bank's
        /// crosspoint and hidden mode takes the selected path with input 0. The choice is made
        /// under stateLock and the loop is woken after the lock is released.
        /// </summary>
        private void UpdateAssignment()
        {

            lock (stateLock)
            {
                if (matrixVisible)
                {
                    pendingState.groupName = matrixFunctionGroupName;
                    if (fixedRegularity == AssignerRegularity.Undefined)
                    {
                        // An invalid bank, such as 0 before any bank event, returns before the Set
                        // below, so nothing is assigned until a valid bank arrives and triggers
                        // UpdateAssignment again.
                        if (matrixNum < 1 || matrixNum > MatrixCount)
                        {
                            TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Tried to assign using matrix {0}", matrixNum);
                            return;
                        }
                        int matrixIdx = matrixNum - 1;
                        pendingState.regularity = crosspointRegularities[matrixIdx];
                        pendingState.regular = crosspointRegulars[matrixIdx];
                        pendingState.input = crosspointInputs[matrixIdx];
                    }
                    else
                    {
                        pendingState.regularity = fixedRegularity;
                        pendingState.regular = fixedRegular;
                        pendingState.input = fixedInput;
                    }
                }
                else
                {
                    pendingState.groupName = localFunctionGroupName;
                    if (fixedRegularity == AssignerRegularity.Undefined)
                    {
                        pendingState.regularity = selectedRegularity;
                        pendingState.regular = selectedRegular;
                        // A path selection has no input of its own, so input is always 0 here.
                        pendingState.input = 0;
                    }
                    else
                    {
                        pendingState.regularity = fixedRegularity;
                        pendingState.regular = fixedRegular;
                        pendingState.input = fixedInput;
                    }
                }
            }
            // Setting the event outside the lock lets the woken thread take stateLock right away.
            assignEvent.Set();
        }

        /// <summary>
        /// Runs for the life of the process on the background thread, doing one assignment per
        /// wake-up from a snapshot of pendingState.
        /// </summary>
        private void AssignLoop()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            // Reused every pass; CopyFrom overwrites all four fields, so nothing carries over from
            // an earlier pass.
            AssignState localValues = new AssignState();
            //wait for a state change
            while (assignEvent.WaitOne())
            {
                try
                {
                    //copy the state needed for assigment locally
                    lock (stateLock)
                    {
                        // The lock is held only for the copy, so handlers calling UpdateAssignment
                        // are not held up while the lookup and binding run.
                        localValues.CopyFrom(pendingState);
                    }
                    // Undefined means there is nothing to bind, so the control group is passed
                    // alone to AllocateToolboxAndTestStream instead.
                    if (localValues.regularity != AssignerRegularity.Undefined)
                    {
                        FunctionGroupId functionGroupId =
                            new FunctionGroupId(localValues.groupName, localValues.regularity,
                                                localValues.regular, localValues.input);
                        // If the function group cannot be found, the failure is traced and the
                        // control group is left as it was.
                        MenuStream functionGroup = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(functionGroupId);
                        if (functionGroup != null)
                            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroup, functionGroup);
                        else
                            TheTraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}",
                                                      functionGroupId);
                    }
                    else
                        Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(controlGroup);
                }
                catch (Exception ex)
                {
                    // Only the message is traced and the loop carries on waiting, so one failed
                    // assignment does not stop later ones.
                    TheTraceSource.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
