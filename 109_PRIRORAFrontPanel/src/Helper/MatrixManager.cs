/*
 * Keeps the screen and selection state of a set of routing matrices for a front panel. It tracks
 * which matrix is on screen, each matrix's selected crosspoint (an input number plus an output
 * regularity and regular), and each matrix's bank scroll position. Button functions pass presses
 * and crosspoint requests into the manager. The manager clamps them against the matrix layer's
 * input and output counts, then pushes the results to displays through bank, routing point,
 * crosspoint and text readout functions. All arrays are indexed by matrix number minus one, with
 * matrix numbers running from 1 to s_numMatrices.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using System.Diagnostics;

namespace PRIRORA.FrontPanel.Helper
{
    /// <summary>
    /// Methods that index with m_matrixOnScreen - 1 require a matrix to be on screen.
    /// m_matrixOnScreen stays 0 until CallMatrixToScreen succeeds, so those methods must not run
    /// before that.
    /// </summary>
    public class MatrixManager
    {
        /// <summary>
        /// Sends the on-screen matrix number together with its start input number and start output
        /// index, so screens know which part of which matrix to draw.
        /// </summary>
        private readonly MatrixBankToScreenFunction m_matrixBankToScreenFn;
        /// <summary>
        /// Carries the matrix and input of the selected crosspoint on the on-screen matrix, or an
        /// all-console value when that matrix is empty.
        /// </summary>
        private readonly MatrixRoutingPointFunction m_matrixRoutingPointFn;

        /// <summary>
        /// One select button per matrix. Each one's regular is its matrix number, and its LED shows
        /// which matrix is on screen.
        /// </summary>
        private readonly MatrixSelectionFunction[] m_selectedMatrixFn = new MatrixSelectionFunction[s_numMatrices];
        /// <summary>
        /// One per matrix. It receives crosspoint requests through Input and broadcasts the
        /// selection that was accepted.
        /// </summary>
        private readonly MatrixSelectedCrosspointFunction[] m_selectedCrosspointFn = new MatrixSelectedCrosspointFunction[s_numMatrices];
        /// <summary>
        /// Each list holds two readouts, one with a text prefix and one without, and both get the
        /// same value.
        /// </summary>
        private readonly List<MatrixSelectedInputDisplayFunction> m_selectedInputDisplayFns = new List<MatrixSelectedInputDisplayFunction>();
        private readonly List<MatrixSelectedOutputDisplayFunction> m_selectedOutputDisplayFns = new List<MatrixSelectedOutputDisplayFunction>();

        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MatrixManager");
        /// <summary>
        /// Inclusive count of PerMatrix regulars. For example, a minimum of 1 and a maximum of 4
        /// gives 4 matrices. Being static, it is set before the instance array initializers that
        /// use it for their sizes.
        /// </summary>
        private static readonly int s_numMatrices = AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix) -
                                                    AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix) + 1;

        /// <summary>
        /// Matrix number currently on screen, or 0 for none. It is assigned only in
        /// CallMatrixToScreen, and only for a matrix whose layer exists.
        /// </summary>
        private int m_matrixOnScreen;
        /// <summary>
        /// The selected crosspoint is stored in three parallel arrays. Input 0 with PerConsole
        /// output regularity and regular 0 is the "no crosspoint" state that empty layers get.
        /// </summary>
        private readonly AssignerRegularity[] m_selectedCrosspointOutputRegularity = new AssignerRegularity[s_numMatrices];
        private readonly int[] m_selectedCrosspointOutputRegular = new int[s_numMatrices];
        private readonly int[] m_selectedCrosspointInputNum = new int[s_numMatrices];

        /// <summary>
        /// The first input row shown in the bank is 1-based, while m_startLayerIndex is a 0-based
        /// position in the layer's output list. Both reset to 1 and 0 whenever the layer is
        /// reconfigured.
        /// </summary>
        private readonly int[] m_startInputNum = new int[s_numMatrices];
        private readonly int[] m_startLayerIndex = new int[s_numMatrices];
        private readonly MatrixLayer[] m_matrixLayer = new MatrixLayer[s_numMatrices];

        /// <summary>
        /// These triggers move the selected crosspoint by one input (up and down) or by one output
        /// position (left and right) on the on-screen matrix.
        /// </summary>
        private readonly EventTriggerSwitchAssignerFunction m_selectedCrosspointUpFn;
        private readonly EventTriggerSwitchAssignerFunction m_selectedCrosspointDownFn;
        private readonly EventTriggerSwitchAssignerFunction m_selectedCrosspointLeftFn;
        private readonly EventTriggerSwitchAssignerFunction m_selectedCrosspointRightFn;

        /// <summary>
        /// Page steps for the navigate triggers. UpdateNavigateButtons judges the last page with
        /// separate window sizes of 8 inputs and 12 outputs, not with these step sizes.
        /// </summary>
        private static readonly int s_inputNavigationSize = 4;
        private static readonly int s_outputNavigationSize = 6;
        private readonly EventTriggerSwitchAssignerFunction m_navigateUpFn;
        private readonly EventTriggerSwitchAssignerFunction m_navigateDownFn;
        private readonly EventTriggerSwitchAssignerFunction m_navigateLeftFn;
        private readonly EventTriggerSwitchAssignerFunction m_navigateRightFn;

        public MatrixManager()
        {
            // Matrix numbers start at 1, and each number is also passed as the function's regular.
            for (int matrixNum = 1; matrixNum <= s_numMatrices; matrixNum++)
            {
                m_selectedMatrixFn[matrixNum - 1] = new MatrixSelectionFunction(matrixNum, this);
                m_selectedCrosspointFn[matrixNum - 1] = new MatrixSelectedCrosspointFunction(matrixNum, this);
                m_startInputNum[matrixNum - 1] = 1;
                m_startLayerIndex[matrixNum - 1] = 0;
            }

            m_matrixBankToScreenFn = new MatrixBankToScreenFunction();
            m_matrixRoutingPointFn = new MatrixRoutingPointFunction();

            // The "00" format pads to two digits and "-" is shown when nothing is selected. For
            // example, input 7 reads "IN 07" on the first readout and "07" on the second.
            m_selectedInputDisplayFns.Add(new MatrixSelectedInputDisplayFunction("MatrixSelectedInputFormat2", "IN ", "00", "-"));
            m_selectedInputDisplayFns.Add(new MatrixSelectedInputDisplayFunction("MatrixSelectedInputFormat1", "", "00", "-"));
            
            m_selectedOutputDisplayFns.Add(new MatrixSelectedOutputDisplayFunction("MatrixSelectedOutputFormat2", "OUT ", "00", "-"));
            m_selectedOutputDisplayFns.Add(new MatrixSelectedOutputDisplayFunction("MatrixSelectedOutputFormat1", "", "00", "-"));

            // Up lowers the selected input number by one, and down raises it. Left and right step
            // through the output list.
            m_selectedCrosspointUpFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.SelectedCrosspointUp", AssignerRegularity.PerConsole, 0, 0, new string[]{"Up"},
                () => MoveOnScreenSelectedCrosspointInput(-1));

            m_selectedCrosspointDownFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.SelectedCrosspointDown", AssignerRegularity.PerConsole, 0, 0, new string[]{"Dn"},
                () => MoveOnScreenSelectedCrosspointInput(1));

            m_selectedCrosspointLeftFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.SelectedCrosspointLeft", AssignerRegularity.PerConsole, 0, 0, new string[]{"L"},
                () => MoveOnScreenSelectedCrosspointOutput(-1));

            m_selectedCrosspointRightFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.SelectedCrosspointRight", AssignerRegularity.PerConsole, 0, 0, new string[]{"R"},
                () => MoveOnScreenSelectedCrosspointOutput(1));

            // These triggers page the bank view rather than the selection: 4 inputs for up and
            // down, 6 outputs for left and right.
            m_navigateUpFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.NavigateUp", AssignerRegularity.PerConsole, 0, 0, new string[]{"Up"} ,
                () => NavigateInputs(-s_inputNavigationSize));

            m_navigateDownFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.NavigateDown", AssignerRegularity.PerConsole, 0, 0, new string[]{"Dn"},
                () => NavigateInputs(s_inputNavigationSize));

            m_navigateLeftFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.NavigateLeft", AssignerRegularity.PerConsole, 0, 0, new string[]{"L"},
                () => NavigateOutputs(-s_outputNavigationSize));

            m_navigateRightFn = new EventTriggerSwitchAssignerFunction(
                "Matrix.NavigateRight", AssignerRegularity.PerConsole, 0, 0, new string[]{"R"},
                () => NavigateOutputs(s_outputNavigationSize));

            // Runs last because Init sends to, and enables, every function created above. Calling
            // it earlier would use null fields.
            Init();
        }

        /// <summary>
        /// Initializes the MatrixPanel by grabbing the layers.
        /// Also initializes the selected crosspoint info, this will enable mapping crosspoints.
        /// </summary>
        private void Init()
        {
            // Stays true until the first non-empty layer is found. That lowest-numbered non-empty
            // matrix is the one called to the screen.
            bool firstMatrix = true;

            for (int matrixNum = 1; matrixNum <= s_numMatrices; matrixNum++)
            {
                int iMatrix = matrixNum - 1;
                
                // Looks up the layer named "Matrix" plus the number, for example "Matrix2". The as
                // cast also yields null if the layer is not a MatrixLayer.
                m_matrixLayer[iMatrix] = LayerManager.Instance.GetLayer("Matrix" + matrixNum) as MatrixLayer;

                if (m_matrixLayer[iMatrix] == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Matrix layer {0} doesn't exist", matrixNum);
                    // A missing layer is left null in m_matrixLayer. Most later methods index into
                    // it without a null check.
                    continue;
                }

                // when the layer is reconfigured, probably made non-empty, we want to get the new configuration
                m_matrixLayer[iMatrix].OnMatrixReconfigured += OnMatrixReconfigured;

                // An empty layer disables its select button and clears its crosspoint. Because it
                // is not on screen, SelectCrosspoint here only broadcasts the cleared value.
                if (m_matrixLayer[iMatrix].IsEmpty)
                {
                    // other layers need to respond to first one not being valid
                    m_selectedMatrixFn[iMatrix].SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                    SelectCrosspoint(matrixNum, 0, AssignerRegularity.PerConsole, 0);
                }
                else
                {
                    m_selectedMatrixFn[iMatrix].SetInputValidity(InputValidity.InputValid, prepareAgain: true);

                    if (firstMatrix)
                    {
                        firstMatrix = false;
                        // The matrix goes to the screen before its crosspoint is set, so it first
                        // shows the default stored values. The SelectCrosspoint call below then
                        // sees it on screen and refreshes the routing point, scroll buttons and
                        // readouts.
                        CallMatrixToScreen(matrixNum);
                    }

                    int outputRegular;
                    AssignerRegularity outputRegularity;

                    // The default crosspoint is input 1 on the first output in the layer's list
                    // (position 0). The bool result of GetRegular is not checked here.
                    m_matrixLayer[iMatrix].GetRegular(0, out outputRegular, out outputRegularity);
                    SelectCrosspoint(matrixNum, 1, outputRegularity, outputRegular);
                }
            }

            // If no layer is non-empty, matrix 1 is still shown, with its navigation and
            // crosspoint buttons disabled. If matrix 1's layer is missing, CallMatrixToScreen
            // returns early and nothing is on screen.
            if (firstMatrix) // no non-empty layers
            {
                CallMatrixToScreen(1);
            }
        }

        /// <summary>
        /// Runs when a layer reports a new configuration. It resets that matrix's scroll to the
        /// top-left, resets its validity and crosspoint, and may move the screen to another matrix.
        /// </summary>
        private void OnMatrixReconfigured(int matrixNum)
        {
            int index = matrixNum - 1;
            m_startInputNum[index] = 1;
            m_startLayerIndex[index] = 0;

            if (m_matrixOnScreen == matrixNum)
	        {
                // The reset scroll position is resent first, so an on-screen matrix drops its old
                // offsets before the crosspoint and screen updates below.
                m_matrixBankToScreenFn.SendToDisplays(new MatrixBankValueEventArgs(m_matrixOnScreen, m_startInputNum[index], m_startLayerIndex[index]));
                UpdateNavigateButtons();
	        }

            // The layer here is non-null, because Init subscribes this handler only on layers it
            // found.
            if (m_matrixLayer[index].IsEmpty)
            {
                m_selectedMatrixFn[index].SendToDisplays(LedValueEventArgs.Off);
                m_selectedMatrixFn[index].SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                SelectCrosspoint(matrixNum, 0, AssignerRegularity.PerConsole, 0);

                if (m_matrixOnScreen == matrixNum)
                {
                    // Picks the lowest-numbered non-empty matrix, falling back to 1. For example,
                    // if matrix 2 on screen becomes empty, matrix 1 is empty and matrix 3 is not,
                    // the screen moves to matrix 3.
                    int newMatrixOnScreen = 0;
                    for (int i = 0; i < s_numMatrices; i++)
                    {
                        // A matrix whose layer Init did not find is skipped.
                        if (m_matrixLayer[i] != null && !m_matrixLayer[i].IsEmpty)
                        {
                            newMatrixOnScreen = i + 1;
                            break;
                        }
                    }

                    CallMatrixToScreen(newMatrixOnScreen != 0 ? newMatrixOnScreen : 1);
                }
            }
            else
            {
                m_selectedMatrixFn[index].SetInputValidity(InputValidity.InputValid, prepareAgain: true);

                int outputRegular;
                AssignerRegularity outputRegularity;

                m_matrixLayer[index].GetRegular(0, out outputRegular, out outputRegularity);
                SelectCrosspoint(matrixNum, 1, outputRegularity, outputRegular);

                // If the matrix on screen is empty, the matrix that just became non-empty takes
                // over the screen. That layer is non-null because only existing layers are ever
                // put on screen.
                bool showLeftMatrix = m_matrixOnScreen > 0 && m_matrixLayer[m_matrixOnScreen - 1].IsEmpty; 

                if (m_matrixOnScreen == matrixNum || showLeftMatrix)
                {
                    CallMatrixToScreen(matrixNum);
                }
            }
        }

        /// <summary>
        /// Calls the given matrix to the screen displaying its current inputs on the encoders on the screen
        /// and highlighting its selected crosspoint in green.
        /// </summary>
        /// <param name="matrixNum"></param>
        public void CallMatrixToScreen(int matrixNum)
        {
            if (matrixNum < 1 || matrixNum > s_numMatrices)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Can't call matrix {0}, number out of range.", matrixNum);
                return;
            }

            if (m_matrixLayer[matrixNum - 1] == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Can't call matrix {0}, layer doesn't exist.", matrixNum);
                return;
            }

            // Turns off the previous matrix's LED. When the same matrix is called again, its LED
            // goes off and then back on below.
            if (m_matrixOnScreen > 0)
            {
                m_selectedMatrixFn[m_matrixOnScreen - 1].SendToDisplays(LedValueEventArgs.Off);
            }

            // light up matrix button if there are assigned inputs (layer not empty)
            if (!m_matrixLayer[matrixNum - 1].IsEmpty)
            {
                m_selectedMatrixFn[matrixNum - 1].SendToDisplays(LedValueEventArgs.On);
            }

            m_matrixOnScreen = matrixNum;
            int index = m_matrixOnScreen - 1;

            // Each matrix keeps its own scroll offsets, so returning to a matrix restores the view
            // it had before.
            m_matrixBankToScreenFn.SendToDisplays(
                new MatrixBankValueEventArgs(m_matrixOnScreen, m_startInputNum[index], m_startLayerIndex[index]));

            // These refreshes all read state for the new m_matrixOnScreen, so it must be assigned
            // before they run.
            UpdateRoutingPoint();
            UpdateSelectedCrosspointScrollButtons();
            UpdateNavigateButtons();

            DisplaySelectedInputOutputNums(m_selectedCrosspointInputNum[index], m_selectedCrosspointOutputRegularity[index], m_selectedCrosspointOutputRegular[index]);
        }

        /// <summary>
        /// Displays the input and output of the current-selected cross points on their respected displays
        /// </summary>
        /// <param name="inputNum">Int selected input</param>
        /// <param name="outputRegularity">Outputs specific regularity channel</param>
        /// <param name="outputRegular">Selected outputs</param>
        private void DisplaySelectedInputOutputNums(int inputNum, AssignerRegularity outputRegularity, int outputRegular)
        {
            // Every readout gets the same number and applies its own prefix and format.
            foreach (MatrixSelectedInputDisplayFunction d in m_selectedInputDisplayFns)
            {
                d.Display(inputNum);
            }

            foreach (MatrixSelectedOutputDisplayFunction d in m_selectedOutputDisplayFns)
            {
                d.Display(outputRegularity, outputRegular);
            }
        }

        /// <summary>
        /// Signal the routing point that the selected input has been updated.
        /// </summary>
        private void UpdateRoutingPoint()
        {
            // Guards against no matrix being on screen (0), which would otherwise index -1.
            if (m_matrixOnScreen < 1 || m_matrixOnScreen > s_numMatrices)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Matrix num {0} out of range.", m_matrixOnScreen);
                return;
            }

            int index = m_matrixOnScreen - 1;

            MatrixInputValueEventArgs selected;

            // An empty on-screen matrix reports no routing point (console, 0, 0). Otherwise it
            // reports a PerMatrix value whose regular is the matrix number and whose extra value
            // is the selected input.
            if (m_matrixLayer[index].IsEmpty)
            {
                selected = new MatrixInputValueEventArgs(AssignerRegularity.PerConsole, 0, 0);
            }
            else
            {
                selected = new MatrixInputValueEventArgs(AssignerRegularity.PerMatrix, m_matrixOnScreen,
                                                         m_selectedCrosspointInputNum[m_matrixOnScreen - 1]);
            }

            m_matrixRoutingPointFn.SendToDisplays(selected);
        }

        /// <summary>
        /// When a screen calls a matrix to the screen this method should be called.
        /// It updates the state of the screen to show matrixNum.
        /// </summary>
        public void MatrixToScreenButtonPressed(int matrixNum)
        {
            // Pressing the button of the matrix already on screen does nothing, including any LED
            // refresh.
            if (m_matrixOnScreen != matrixNum)
            {
                CallMatrixToScreen(matrixNum);
            }
        }

        /// <summary>
        /// Validates the Crosspoint before posting it back to the LiveEngine.
        /// </summary>
        /// <param name="matrixNum"></param>
        /// <param name="inputNum"></param>
        /// <param name="outputRegularity"></param>
        /// <param name="outputRegular"></param>
        public void TrySelectCrosspoint(int matrixNum, int inputNum, AssignerRegularity outputRegularity, int outputRegular)
        {
            // Only outputs of PerMatrixChan regularity are accepted, and any other kind is traced
            // and dropped.
            if (outputRegularity != AssignerRegularity.PerMatrixChan)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received non-MatrixChan output {0} {1}", outputRegularity, outputRegular);
                return;
            }

            // matrixNum is not range-checked here, so the caller must supply a number in range
            // whose layer exists.
            int index = matrixNum - 1;

            // The request is applied only if the input lies in 1..NumInputs and the output is
            // found in the layer's list. Otherwise it is silently ignored and the previous
            // selection stays.
            if (1 <= inputNum && inputNum <= m_matrixLayer[index].NumInputs)
            {
                if (m_matrixLayer[index].IndexOfRegular(0, outputRegular, outputRegularity) != -1)
                {
                    SelectCrosspoint(matrixNum, inputNum, outputRegularity, outputRegular);
                }
            }
        }

        /// <summary>
        /// Tells the displays showing the given matrix to highlight the given cross point and posts
        /// the value to the responder.
        /// </summary>
        /// <param name="matrixNum"></param>
        /// <param name="inputNum"></param>
        /// <param name="outputRegularity"></param>
        /// <param name="outputRegular"></param>
        private void SelectCrosspoint(int matrixNum, int inputNum, AssignerRegularity outputRegularity, int outputRegular)
        {
            // The new values are stored before the on-screen refresh below, because that refresh
            // reads them back from the arrays.
            int index = matrixNum - 1;
            m_selectedCrosspointOutputRegularity[index] = outputRegularity;
            m_selectedCrosspointOutputRegular[index] = outputRegular;
            m_selectedCrosspointInputNum[index] = inputNum;

            // The crosspoint is broadcast whether or not the matrix is on screen, so displays for
            // off-screen matrices also stay current.
            m_selectedCrosspointFn[index].SendToDisplays(new MatrixCrosspointValueEventArgs(matrixNum, inputNum,
                                                                                            outputRegularity, outputRegular));

            if (m_matrixOnScreen == matrixNum) // update display and scrollers when this matrix is on the screen
            {
                UpdateRoutingPoint();
                UpdateSelectedCrosspointScrollButtons();
                DisplaySelectedInputOutputNums(m_selectedCrosspointInputNum[index], m_selectedCrosspointOutputRegularity[index], m_selectedCrosspointOutputRegular[index]);
            }
        }

        /// <summary>
        /// Moves the selected crosspoint for the matrix on screen by some number of outputs left or right
        /// </summary>
        /// <param name="delta"></param>
        private void MoveOnScreenSelectedCrosspointOutput(int delta)
        {
            // Acts on the on-screen matrix only. Outputs move by position in the layer's output
            // list, not by regular number.
            int index = m_matrixOnScreen - 1;

            if (m_matrixLayer[index].NumOutputs == 0)
            {
                return;
            }

            // The current position is recovered by looking up the stored output in the list. An
            // output no longer in the list (-1) blocks the move.
            int currentIndex = m_matrixLayer[index].IndexOfRegular(0, m_selectedCrosspointOutputRegular[index] , m_selectedCrosspointOutputRegularity[index]);

            if (currentIndex == -1)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot move crosspoint output, current crosspoint output not found");
                return;
            }

            // The move is clamped to the list. For example, at position 0 a step of -1 stays at 0
            // and reselects the same output, which still refreshes the displays.
            int newIndex = currentIndex + delta;

            if (newIndex < 0)
            {
                newIndex = 0;
            }

            if (newIndex >= m_matrixLayer[index].NumOutputs)
            {
                newIndex = m_matrixLayer[index].NumOutputs - 1;
            }

            int outputRegular;
            AssignerRegularity outputRegularity;

            // If GetRegular fails for the clamped position, the selection is left unchanged.
            if (m_matrixLayer[index].GetRegular(newIndex, out outputRegular, out outputRegularity))
            {
                SelectCrosspoint(m_matrixOnScreen, m_selectedCrosspointInputNum[index], outputRegularity, outputRegular);
            }
        }

        /// <summary>
        /// Moves the selected crosspoint for the matrix on screen by some number of inputs up or down
        /// </summary>
        /// <param name="delta"></param>
        private void MoveOnScreenSelectedCrosspointInput(int delta)
        {
            int index = m_matrixOnScreen - 1;
            
            if (m_matrixLayer[index].NumInputs == 0)
            {
                return;
            }
            
            // The move is clamped to 1..NumInputs. For example, with 16 inputs and input 16
            // selected, a step of +1 stays at 16.
            int newNum = m_selectedCrosspointInputNum[index] + delta;

            if (newNum < 1)
            {
                newNum = 1;
            }

            if (newNum > m_matrixLayer[index].NumInputs)
            {
                newNum = m_matrixLayer[index].NumInputs;
            }

            m_selectedCrosspointInputNum[index] = newNum;
            SelectCrosspoint(m_matrixOnScreen, m_selectedCrosspointInputNum[index], m_selectedCrosspointOutputRegularity[index], m_selectedCrosspointOutputRegular[index]);
        }

        /// <summary>
        /// Sets the crosspoint arrow buttons for the on-screen matrix. Each arrow is disabled when
        /// there is nothing to move or the selection already sits at that edge.
        /// </summary>
        private void UpdateSelectedCrosspointScrollButtons()
        {
            int index = m_matrixOnScreen - 1;

            // A PerConsole output regularity marks "no crosspoint selected", so both input arrows
            // are disabled even if the layer has inputs.
            if (m_matrixLayer[index].NumInputs == 0 || m_selectedCrosspointOutputRegularity[index] == AssignerRegularity.PerConsole)
            {
                m_selectedCrosspointUpFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                m_selectedCrosspointDownFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
            }
            else
            {
                // For example, input 1 selected disables Up, and input NumInputs selected disables
                // Down.
                m_selectedCrosspointUpFn.SetInputValidity(
                    m_selectedCrosspointInputNum[index] == 1 ? InputValidity.InputInvalid
                                                             : InputValidity.InputValid, prepareAgain: true);
                m_selectedCrosspointDownFn.SetInputValidity(
                    m_selectedCrosspointInputNum[index] == m_matrixLayer[index].NumInputs ? InputValidity.InputInvalid
                                                                                          : InputValidity.InputValid, prepareAgain: true);   
            }

            if (m_matrixLayer[index].NumOutputs == 0 || m_selectedCrosspointOutputRegularity[index] == AssignerRegularity.PerConsole)
            {
                m_selectedCrosspointLeftFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                m_selectedCrosspointRightFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
            }
            else
            {
                AssignerRegularity outputRegularity;
                int outputRegular;

                // The edges are found by comparing the selected output, by both regularity and
                // regular, against the first and last entries in the layer's output list.
                m_matrixLayer[index].GetRegular(0, out outputRegular, out outputRegularity);

                bool outputFirstRegular = m_selectedCrosspointOutputRegularity[index] == outputRegularity && m_selectedCrosspointOutputRegular[index] == outputRegular;

                m_selectedCrosspointLeftFn.SetInputValidity(
                    outputFirstRegular ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);

                m_matrixLayer[index].GetLastRegular(out outputRegular, out outputRegularity);
                bool outputLastRegular = m_selectedCrosspointOutputRegularity[index] == outputRegularity && m_selectedCrosspointOutputRegular[index] == outputRegular;

                m_selectedCrosspointRightFn.SetInputValidity(outputLastRegular ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);
            }
        }

        /// <summary>
        /// Navigates by some number of inputs up or down
        /// </summary>
        /// <param name="delta">Int value to specify how many inputs to go up or down</param>
        private void NavigateInputs(int delta)
        {
            int index = m_matrixOnScreen - 1;
            
            if (m_matrixLayer[index].NumInputs == 0)
            {
                return;
            }

            // The start input is clamped to 1..NumInputs. For example, with 20 inputs, starting at
            // 17 and paging by +4 gives 21, which clamps to 20.
            int newNum = m_startInputNum[index] + delta;
            
            if (newNum < 1)
            {
                newNum = 1;
            }

            if (newNum > m_matrixLayer[index].NumInputs)
            {
                newNum = m_matrixLayer[index].NumInputs;
            }

            m_startInputNum[index] = newNum;

            // The buttons are refreshed from the new start before the bank is sent.
            UpdateNavigateButtons();

            m_matrixBankToScreenFn.SendToDisplays(
                new MatrixBankValueEventArgs(m_matrixOnScreen, m_startInputNum[index], m_startLayerIndex[index]));
        }

        /// <summary>
        /// Navigates by some number of outputs left or right
        /// </summary>
        /// <param name="delta">Int value to specify how many outputs to go left or right</param>
        private void NavigateOutputs(int delta)
        {
            int index = m_matrixOnScreen - 1;
            
            if (m_matrixLayer[index].NumOutputs == 0)
            {
                return;
            }

            // The start index is clamped to 0..NumOutputs - 1. For example, with 10 outputs,
            // starting at 6 and paging by +6 gives 12, which clamps to 9.
            int newIndex = m_startLayerIndex[index] + delta;

            if (newIndex < 0)
            {
                newIndex = 0;
            }

            if (newIndex >= m_matrixLayer[index].NumOutputs)
            {
                newIndex = m_matrixLayer[index].NumOutputs - 1;
            }

            m_startLayerIndex[index] = newIndex;

            UpdateNavigateButtons();

            m_matrixBankToScreenFn.SendToDisplays(
                new MatrixBankValueEventArgs(m_matrixOnScreen, m_startInputNum[index], m_startLayerIndex[index]));
        }

        private void UpdateNavigateButtons()
        {
            int index = m_matrixOnScreen - 1;

            // An empty layer disables all four navigate buttons, whatever its stored offsets are.
            if (m_matrixLayer[index].IsEmpty)
            {
                m_navigateUpFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                m_navigateDownFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                m_navigateLeftFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                m_navigateRightFn.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
                return;
            }

            m_navigateUpFn.SetInputValidity(m_startInputNum[index] == 1 ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);
            // Down is disabled once the start passes NumInputs - 8. For example, with 20 inputs, a
            // start of 12 is still valid, while 13 is not (13 > 12).
            m_navigateDownFn.SetInputValidity(m_startInputNum[index] > m_matrixLayer[index].NumInputs - 8 ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);
            m_navigateLeftFn.SetInputValidity(m_startLayerIndex[index] == 0 ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);
            // Right is disabled once start + 12 reaches NumOutputs. For example, with 18 outputs,
            // a start of 0 is valid and a start of 6 is not (18 >= 18).
            m_navigateRightFn.SetInputValidity(m_startLayerIndex[index] + 12 >= m_matrixLayer[index].NumOutputs ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);
        }

        /// <summary>
        /// Represents a button on the front panel that allows the user to call a matrix to the screen.
        /// </summary>
        private class MatrixSelectionFunction : AssignerFunction
        {
            private readonly MatrixManager m_matrixManager;

            public MatrixSelectionFunction(int matrixNum, MatrixManager matrixManager)
                : base("SelectMatrix", AssignerRegularity.PerMatrix, matrixNum, 0,
                       DisplayAs.DisplayAsFunctionId, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
            {
                m_matrixManager = matrixManager;
            }

            /// <summary>
            /// Any value that is not a switch press is ignored, so one press gives exactly one
            /// call.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;

                // Only want to set on SwitchPressed - not SwitchUp
                if (switchArgs == null || switchArgs.SwitchValue != SwitchEventType.Press)
                {
                    return;
                }

                // Regular holds the matrix number given to the constructor.
                m_matrixManager.MatrixToScreenButtonPressed(Regular);
            }
        }

        /// <summary>
        /// Effectively a disabled assignable, used to specify which matrix is currently being displayed.
        /// </summary>
        private class MatrixBankToScreenFunction : AssignerFunction
        {
            public MatrixBankToScreenFunction()
                : base("MatrixBankToScreen", AssignerRegularity.PerConsole, 0, 0,
                       DisplayAs.DisplayAsFunctionId, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
            {
            }

            /// <summary>
            /// Incoming values are ignored. This function is only used to send the bank value out.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Represents a button on the front panel that allows the user to select a new crosspoint for
        /// a particular matrix.
        /// </summary>
        private class MatrixSelectedCrosspointFunction : AssignerFunction
        {
            private readonly MatrixManager m_matrixManager;

            public MatrixSelectedCrosspointFunction(int matrixNum, MatrixManager matrixManager)
                : base("MatrixSelectedCrosspoint", AssignerRegularity.PerMatrix, matrixNum, 0,
                       DisplayAs.DisplayAsFunctionId, null, InputValidity.InputValid, OutputValidity.OutputValid,
                       DisplayUnits.DisplayUnitsUnknown)
            {
                m_matrixManager = matrixManager;
            }

            /// <summary>
            /// Values of any other type are dropped. Valid requests go to TrySelectCrosspoint,
            /// which decides whether the selection changes.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                MatrixCrosspointValueEventArgs args = e as MatrixCrosspointValueEventArgs;

                if (args == null)
                {
                    return;
                }
                
                m_matrixManager.TrySelectCrosspoint(args.MatrixNum, args.InputNum, args.OutputRegularity, args.OutputRegular);
            }
        }

        /// <summary>
        /// Displays the output of the selected crosspoint.
        /// </summary>
        private class MatrixSelectedOutputDisplayFunction : AssignerFunction
        {
            /// <summary>
            /// The last output shown is remembered so that a later map change can redraw it.
            /// </summary>
            private int m_outputRegular;
            private AssignerRegularity m_outputRegularity;

            private readonly string m_displayPrefix;
            private readonly string m_displayFormat;
            private readonly string m_noSelectedOutputDisplay;

            public MatrixSelectedOutputDisplayFunction(string name, string displayPrefix, string displayFormat, string noSelectedOutputDisplay)
                : base(name, AssignerRegularity.PerConsole, 0, 0,
                       DisplayAs.DisplayAsFunctionId, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
            {
                // Subscribes at construction, so the readout follows changes to the path number
                // map for as long as the function exists.
                PathNumMapViewer.TheViewer.MapChanged += OnPathNumMapChanged;

                m_displayPrefix = displayPrefix;
                m_displayFormat = displayFormat;
                m_noSelectedOutputDisplay = noSelectedOutputDisplay;
            }

            protected override void Input(ValueEventArgs e)
            {
            }

            private void OnPathNumMapChanged(object sender, AssignerRegularityEventArgs args)
            {
                // Redraws only when the changed regularity is the one being shown, and only when
                // an output is shown at all (not PerConsole).
                if (args.Regularity == m_outputRegularity && m_outputRegularity != AssignerRegularity.PerConsole)
                {
                    // The text shows the display number from the path number map, not the raw
                    // regular, padded by the format.
                    int displayNum = PathNumMapViewer.TheViewer.GetDisplayNumber(m_outputRegularity, m_outputRegular);
                    SendToDisplays(new TextValueEventArgs(m_displayPrefix + displayNum.ToString(m_displayFormat)));
                }
            }

            public void Display(AssignerRegularity outputRegularity, int outputRegular)
            {
                m_outputRegularity = outputRegularity;
                m_outputRegular = outputRegular;

                // A PerConsole output means no crosspoint, so the prefix is followed by the
                // placeholder, for example "OUT -".
                if (m_outputRegularity == AssignerRegularity.PerConsole)
                {
                    SendToDisplays(new TextValueEventArgs(m_displayPrefix + m_noSelectedOutputDisplay));
                    return;
                }

                int displayNum = PathNumMapViewer.TheViewer.GetDisplayNumber(outputRegularity, outputRegular);
                SendToDisplays(new TextValueEventArgs(m_displayPrefix + displayNum.ToString(m_displayFormat)));
            }
        }

        private class MatrixSelectedInputDisplayFunction : AssignerFunction
        {
            private readonly string m_displayPrefix;
            private readonly string m_displayFormat;
            private readonly string m_noSelectedInputDisplay;

            public MatrixSelectedInputDisplayFunction(string name, string displayPrefix, string displayFormat, string noSelectedInputDisplay)
                : base(name, AssignerRegularity.PerConsole, 0, 0,
                       DisplayAs.DisplayAsFunctionId, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
            {
                m_displayPrefix = displayPrefix;
                m_displayFormat = displayFormat;
                m_noSelectedInputDisplay = noSelectedInputDisplay;
            }

            protected override void Input(ValueEventArgs e)
            {
            }

            public void Display(int inputNum)
            {
                // Input 0 means no crosspoint and shows the placeholder, for example "IN -". Any
                // other number is padded, for example 3 reads "IN 03".
                SendToDisplays(inputNum == 0
                               ? new TextValueEventArgs(m_displayPrefix + m_noSelectedInputDisplay)
                               : new TextValueEventArgs(m_displayPrefix +
                                                        inputNum.ToString(m_displayFormat)));
            }
        }

        /// <summary>
        /// Represents a disabled assignable, used to specify the MatrixInput and MatrixChan of the routing point
        /// currently on the screen.
        /// </summary>
        private class MatrixRoutingPointFunction : AssignerFunction
        {
            /// <summary>
            /// Like the bank function, it only sends values. Its Input ignores anything it
            /// receives.
            /// </summary>
            public MatrixRoutingPointFunction()
                : base("MatrixRoutingPoint", AssignerRegularity.PerConsole, 0, 0,
                       DisplayAs.DisplayAsFunctionId, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
