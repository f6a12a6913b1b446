/*
 * Implements a 32-band drawn equaliser: per-band gain and node controls feed a shared node state,
 * and that state is fitted with up to 16 biquads that are written to a pooled DSP process. Gain
 * edits, node toggles and states set on the state function each change currentState under
 * stateLock, publish a clone through the state function and call RequestFilterCalc.
 * RequestFilterCalc debounces bursts of requests onto one long-running background task. That task
 * fits one section between each pair of neighbouring nodes and writes the coefficients. It then
 * refreshes band gains, node LEDs, the response graph and the biquad-usage readout. Coefficients
 * reach the DSP only while a process is allocated, under the cancelList lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Bands without a node are display-only: UpdateDisplay overwrites their gain selectors with
    /// the response the fitted filters actually produce at that band.
    /// </summary>
    class DrawEQBlock : BitmapSettings
    {
        #region Constants and Fields

        /// <summary>
        /// Receives verbose traces of every coefficient and output gain written, and the errors
        /// caught in the background calculation tasks.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition =
            new SeverityTraceSource("DrawEQBlock", SourceLevels.Information);

        /// <summary>
        /// Band centre frequencies in Hz; the array index is the band number used by every per-band
        /// array and function, so its length must stay equal to NumBands.
        /// </summary>
        private static readonly double[] bandFrequencies =
        {
            16, 20, 25, 31.5, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600,
            2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000
        };

        private const int NumBands = 32;

        /// <summary>
        /// Number of biquad slots in the DSP process; a fit needing more is rejected, and slots a
        /// fit does not use are set to unity.
        /// </summary>
        private const int MaxBiquads = 16;

        /// <summary>
        /// Exponent paired with 0.75 in CalculateSections to place the two crossovers between
        /// neighbouring nodes.
        /// </summary>
        private const double CrossoverWeight = 0.25;

        /// <summary>
        /// Fitting stops early once every node is within this many dB of its requested gain.
        /// </summary>
        private const double ConvergenceThresholdDb = 0.1;

        /// <summary>
        /// A node LED shows the matched value when the applied response at its band is within this
        /// many dB of the node gain, and the deviation value otherwise.
        /// </summary>
        private const double MaxNodeDeviationDb = 0.5;

        /// <summary>
        /// Flashing red is given to every node indicator at construction; steady red (matched) and
        /// yellow (deviation) are chosen by UpdateDisplay.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue nodeFlashLed = 
                       new SwitchGenericAssignerFunction.LedValue(
                           LedStatus.FastFlash,
                           LedColourType.Red,
                           LedColourType.Black);

        private static readonly SwitchGenericAssignerFunction.LedValue nodeMatchedLed = 
                       new SwitchGenericAssignerFunction.LedValue(
                           LedStatus.On,
                           LedColourType.Red,
                           LedColourType.Black);

        private static readonly SwitchGenericAssignerFunction.LedValue nodeDeviationLed = 
                       new SwitchGenericAssignerFunction.LedValue(
                           LedStatus.On,
                           LedColourType.Yellow,
                           LedColourType.Black);

        /// <summary>
        /// Sections from the last fit, one per adjacent pair of nodes, each contributing
        /// ReplacePage biquads in order.
        /// </summary>
        private readonly List<DrawEQTreeNode> sections = new List<DrawEQTreeNode>();

        /// <summary>
        /// Coefficients last prepared for the DSP; GetAppliedGainAtBand and the graph read from
        /// here, so they keep the previous values when a fit is rejected.
        /// </summary>
        private readonly BiquadCoeffs[] biquadCoeffs = new BiquadCoeffs[MaxBiquads];

        /// <summary>
        /// Broadband gain in dB, set to the first node's corrected gain; added in dB while fitting
        /// and folded into slot 0's E coefficient when written.
        /// </summary>
        private double centreGainDb;

        /// <summary>
        /// Biquad count from the most recent fit; it can exceed MaxBiquads when that fit was
        /// rejected.
        /// </summary>
        private double biquadsUsed;

        private readonly DrawEQBandGainSelector[] bandGainSelectors = new DrawEQBandGainSelector[NumBands];

        private readonly DrawEQBandIsNodeGenericFunction[] bandIsNodeFunctions = new DrawEQBandIsNodeGenericFunction[NumBands];

        private readonly DrawEQStateGenericFunction stateFunction;

        private readonly DrawEQGainSelector outputGainSelector;

        private readonly ReadonlyRealAssignerFunction biquadUsageFunction;

        private readonly SymbolSerializer graphFunction;

        /// <summary>
        /// Node state the controls edit; it is replaced under stateLock and handed to other code
        /// only as clones.
        /// </summary>
        private DrawEQState currentState = new DrawEQState();

        private readonly object stateLock = new object();

        /// <summary>
        /// The background task keeps sleeping in steps of this length until a whole step passes
        /// with no new request.
        /// </summary>
        private const int FilterCalcDebounceMs = 100;

        /// <summary>
        /// True while a calculation task or its continuation chain is active; guarded by
        /// filterCalcLock, so at most one calculation task runs.
        /// </summary>
        private bool filterCalcRunning;

        /// <summary>
        /// Latest snapshot to calculate; each request overwrites it, so only the newest state of a
        /// burst is fitted.
        /// </summary>
        private DrawEQState pendingState;

        private readonly object filterCalcLock = new object();

        /// <summary>
        /// Signalled once per request; as an AutoResetEvent, WaitOne(0) both tests and consumes the
        /// signal.
        /// </summary>
        private readonly AutoResetEvent filterCalcRequested = new AutoResetEvent(false);

        private static readonly string[] bandLabels;

        private static readonly string[] usageLegends =
                       {
                           "DSP",
                           "DSP Usage"
                       };

        /// <summary>
        /// bandSinSquared holds sin²(ω/2) with ω = 2π·f/fs, the variable the magnitude formulas are
        /// written in; both arrays depend on the sample rate.
        /// </summary>
        private readonly double[] bandOmegas = new double[NumBands];

        private readonly double[] bandSinSquared = new double[NumBands];

        #endregion

        #region Constructor, Destructor
        /// <summary>
        /// Builds compact band labels: below 1 kHz the plain number (31.5, 500), whole kilohertz as
        /// 1k or 16k, and other values with 'k' in place of the decimal point.
        /// </summary>
        static DrawEQBlock()
        {
            //For the visualisation labels
            bandLabels = new string[bandFrequencies.Length];

            for (int i = 0; i < bandFrequencies.Length; i++)
            {
                string labelText;

                if (bandFrequencies[i] < 1e3)
                {
                    labelText = bandFrequencies[i].ToString(CultureInfo.InvariantCulture);
                }
                else if ((bandFrequencies[i] % 1e3).Equals(0))
                {
                    labelText = (bandFrequencies[i] * 1e-3).ToString() + "k";
                }
                else
                {
                    // Need to use a different set of separators for the 'k'
                    // We can't use the string from the invariant culture else the default separators will be used by the .ToString() method
                    var cultureInfo = (CultureInfo)(CultureInfo.InvariantCulture.Clone());
                    // The ',' before '.' in the format divides the value by 1000, and with 'k' as
                    // separator 1250 becomes 1k25, 2500 becomes 2k5 and 12500 becomes 12k5.
                    cultureInfo.NumberFormat.NumberDecimalSeparator = "k";

                    labelText = bandFrequencies[i].ToString("0,.0##", cultureInfo);
                }

                bandLabels[i] = labelText;
            }
        }

        /// <summary>
        /// For every band this registers a frequency label, a gain selector and a node indicator,
        /// then the output gain, DSP usage readout, state, input switch, reset and graph functions.
        /// </summary>
        public DrawEQBlock(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.NotSet) : base(regularity, regular, autoSection, ledColour, false, false)
        {
            //Gain levels ect
            for (int i = 0; i < NumBands; i++)
            {
                string labelText = bandLabels[i];

                StoreAssignerFunction(new DrawEQFreqLabelReadonlyRealAssignerFunction("DrawEQFreqLabel", regularity, regular, i, bandFrequencies[i]));
                StoreFunction(bandGainSelectors[i] = new DrawEQBandGainSelector("DrawEQGain", regular, regularity, i, i, labelText, this));

                StoreFunction(bandIsNodeFunctions[i] = new DrawEQBandIsNodeGenericFunction("DrawEQBandIsNode", regular, regularity, i, i, this));
                // The node indicator receives the flashing value through DetachImage and the
                // matched value through ToggleDisk; later code passes only ToggleDisk the matched
                // or deviation value.
                bandIsNodeFunctions[i].DetachImage(nodeFlashLed);
                bandIsNodeFunctions[i].ToggleDisk(nodeMatchedLed);
            }

            StoreFunction(outputGainSelector = new DrawEQGainSelector("DrawEQOutputGain", regular, regularity, 0, this));

            // DSP Usage - indicated as a percentage of the available biquads.
            StoreAssignerFunction(biquadUsageFunction = new ReadonlyRealAssignerFunction("DrawEQBiquadUsage", regularity, regular, 0, DisplayAs.DisplayAsPercent, 0, 0, 100, usageLegends, false));

            StoreFunction(stateFunction = new DrawEQStateGenericFunction("DrawEQState", regular, regularity, 0, this));
            SelectDrive("DrawEQIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            
            // Reset
            StoreFunction(new SelectiveResetGenericFunction("DrawEQReset", regularity, regular, 0, GetResettableFunctions()));
            
            StoreAssignerFunction(graphFunction = new SymbolSerializer("DrawEQGraph", regularity, regular, 0, MaxBiquads));

            // The frequency ratios depend on the sample rate, so a rate change recomputes them and
            // queues a refit.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;

            // Must run before any gain is evaluated, since both gain calculations read
            // bandSinSquared.
            UpdateBandFrequencyRatios();

            // Gives every slot its own object; UpdateCoeffs later writes the unused slots in
            // place.
            for (int i = 0; i < MaxBiquads; i++)
            {
                this.biquadCoeffs[i] = new BiquadCoeffs();
            }

            centreGainDb = 0;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Null whenever messageList does not hold a DrawEQProcess, including before DisposeMenu
        /// has run and after SaveFunction.
        /// </summary>
        private DrawEQProcess DrawEqProcess
        {
            get
            {
                return messageList as DrawEQProcess;
            }
            set
            {
                messageList = value;
            }
        }

        #endregion

        #region Public methods

        private IEnumerable<GenericFunction> GetResettableFunctions()
        {
            return this.AllGenericFunctions.Where(function => !(function is DrawEQBandIsNodeGenericFunction) && !(function is DrawEQBandGainSelector)).ToList();
        }

        /// <summary>
        /// Takes a DSP process from the shared pool under cancelList, the same lock every
        /// coefficient and gain write uses.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                DrawEqProcess = AddCommand.DrawEqs.Allocate();
            }
        }

        /// <summary>
        /// Returns the DSP process to the pool; from then on, the null checks skip writes to it.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (DrawEqProcess != null)
                {
                    AddCommand.DrawEqs.Free(DrawEqProcess);
                }

                DrawEqProcess = null;
            }
        }

        /// <summary>
        /// Converts to a 1-based display index, so 0 gives "1".
        /// </summary>
        public string SortTeltanex(int index)
        {
            return Convert.ToString(index + 1);
        }

        #endregion

        #region Private Methods

        private double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            // Need to recalculate cosine frequencies
            UpdateBandFrequencyRatios();
            RequestFilterCalc();
        }
        #endregion

        #region Featurising coefficient calculations
        /// <summary>
        /// This method updates the dsp block with the gain value held in the Output Gain function.
        /// </summary>
        public void DisposeMemory()
        {
            lock (cancelList)
            {
                if (DrawEqProcess != null)
                {
                    // The output gain is held in dB and converted to a linear factor before
                    // writing; nothing is written when no process is allocated.
                    double gainDB = outputGainSelector.CurrentRealValue.RealValue;
                    double gainLinear = ProcessingBlockUtils.DBToGain(gainDB);

                    DrawEqProcess.OutputGain = gainLinear;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "DrawEQProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, written DSP value {3}", Regularity, Regular, gainDB, gainLinear);
                }
            }
        }

        /// <summary>
        /// Handles a gain change on one band: an existing node takes the new gain and is marked
        /// pending, otherwise a new pending node is added. If the state had no nodes, 0 dB nodes
        /// are first placed three bands below and above where they fit. For example, +6 dB at band
        /// 10 (160 Hz) also creates nodes at bands 7 (80 Hz) and 13 (315 Hz). With these neighbours
        /// the fitted response returns to 0 dB around the edit; a lone node gives only a flat gain.
        /// </summary>
        public void TestVector(int bandNum, RealValueEventArgs gainArgs)
        {
            DrawEQState state;

            lock (stateLock)
            {
                if (currentState.ContainsNode(bandNum))
                {
                    currentState.Nodes[bandNum].Gain = gainArgs.RealValue;
                    currentState.Nodes[bandNum].Pending = true;
                }
                else
                {
                    if (currentState.Nodes.Count == 0)
                    {
                        // Band 1 gets no lower node (1 < 3) and a higher one at 4; band 30 gets a
                        // lower one at 27 and no higher one (30 > 28).
                        bool createLower = bandNum >= 3;
                        bool createHigher = bandNum <= (NumBands - 1 - 3);

                        if (createLower)
                        {
                            int lowerBandNum = Math.Max(bandNum - 3, 0);
                            currentState.AddNode(lowerBandNum, new DrawEQNodeInfo(0, true));

                            DrawEQBandGainSelector template = bandGainSelectors[lowerBandNum];
                            double gain = template.CurrentRealValue.RealValue;

                            // The selector is reset only when it differs, so the new node's
                            // displayed gain matches its 0 dB value.
                            if (!gain.Equals(0))
                            {
                                bandGainSelectors[lowerBandNum].SetValue(new RealValueEventArgs(0), false, FunctionNewValueOrigin.Unknown);
                            }
                        }
                        if (createHigher)
                        {
                            int higherBandNum = Math.Min(bandNum + 3, NumBands - 1);
                            currentState.AddNode(higherBandNum, new DrawEQNodeInfo(0, true));

                            DrawEQBandGainSelector template = bandGainSelectors[higherBandNum];
                            double gain = template.CurrentRealValue.RealValue;

                            if (!gain.Equals(0))
                            {
                                bandGainSelectors[higherBandNum].SetValue(new RealValueEventArgs(0), false, FunctionNewValueOrigin.Unknown);
                            }
                        }
                    }

                    currentState.AddNode(bandNum, new DrawEQNodeInfo(gainArgs.RealValue, true));
                }

                // The clone is taken inside the lock, so publishing it outside the lock cannot
                // pick up later edits.
                state = (DrawEQState)currentState.Clone();
            }

            stateFunction.SetValue(new DrawEQStateValueEventArgs(state), false, FunctionNewValueOrigin.Unknown);

            RequestFilterCalc();
        }

        /// <summary>
        /// Makes a band's node presence follow the indicator's new value; a new node takes the gain
        /// currently shown on that band's selector. A request that matches the existing state
        /// changes nothing but still queues a refit.
        /// </summary>
        public void ListTemplate(int bandNum, BoolValueEventArgs isNodeArgs)
        {
            DrawEQState state;

            bool recolourTemplateLed = false;

            lock (stateLock)
            {
                //If we want to set the band to have a node but it doesn't already have one, create it.
                if (isNodeArgs.BoolValue && !currentState.ContainsNode(bandNum))
                {
                    currentState.AddNode(bandNum, new DrawEQNodeInfo(bandGainSelectors[bandNum].CurrentRealValue.RealValue, true));
                }
                else if (!isNodeArgs.BoolValue && currentState.ContainsNode(bandNum))
                {
                    currentState.RemoveNode(bandNum);
                    recolourTemplateLed = true;
                }

                state = (DrawEQState)currentState.Clone();
            }

            if (recolourTemplateLed)
            {
                // UpdateDisplay colours only node bands, so a removed node's LED is set back to
                // the matched value here.
                bandIsNodeFunctions[bandNum].ToggleDisk(nodeMatchedLed);
            }

            stateFunction.SetValue(new DrawEQStateValueEventArgs(state), false, FunctionNewValueOrigin.Unknown);

            RequestFilterCalc();
        }

        /// <summary>
        /// Called from the state function's UpdateHardware. A null value, or one equal to
        /// currentState, is ignored; if the state published at the end of DoFilterCalc comes back
        /// here, it therefore queues no further fit.
        /// </summary>
        public void HideFunction()
        {
            if (this.stateFunction.LoadDatabase == null)
            {
                return;
            }

            DrawEQState newState = this.stateFunction.LoadDatabase.State;

            lock (stateLock)
            {
                if (currentState.Equals(newState))
                {
                    return;
                }

                currentState = (DrawEQState)newState.Clone();
            }

            // Selectors of the bands this returns are set to their node gains, and only where they
            // differ.
            foreach (int bandNum in newState.GetNodeBandNums(true))
            {
                double cachedGain = bandGainSelectors[bandNum].CurrentRealValue.RealValue;

                if (!cachedGain.Equals(newState.Nodes[bandNum].Gain))
                {
                    bandGainSelectors[bandNum].SetValue(new RealValueEventArgs(newState.Nodes[bandNum].Gain), false, FunctionNewValueOrigin.Unknown);
                }
            }

            RequestFilterCalc();
        }

        /// <summary>
        /// Runs on the calculation task after a fit. Node bands keep their own gain and get the
        /// matched or deviation LED by comparing it with the applied response. Every other band's
        /// selector is set to the applied response, so the curve between nodes is shown as fitted.
        /// </summary>
        private void UpdateDisplay(DrawEQState state)
        {
            for (int bandNum = 0; bandNum < NumBands; bandNum++)
            {
                bool hasNode = state.ContainsNode(bandNum);
                double dspGainAtBand = hasNode ? state.Nodes[bandNum].Gain : GetAppliedGainAtBand(bandNum);

                if (hasNode)
                {
                    // Determines whether the applied coeffs are equal to the combined filters at any of the nodes.
                    // If they are not, the LED is recoloured.
                    double deviation = GetAppliedGainAtBand(bandNum) - state.Nodes[bandNum].Gain;
                    // For example, a node at 6 dB with 5.7 dB applied deviates by 0.3, which is
                    // matched; 5.3 dB applied deviates by 0.7 and gets the deviation LED.
                    bandIsNodeFunctions[bandNum].ToggleDisk(Math.Abs(deviation) <= MaxNodeDeviationDb ? nodeMatchedLed : nodeDeviationLed);
                }

                if (bandIsNodeFunctions[bandNum].CurrentBoolValue.BoolValue != hasNode)
                {
                    bandIsNodeFunctions[bandNum].SetValue(BoolValueEventArgs.GetBoolValueEventArgs(hasNode), false, FunctionNewValueOrigin.Unknown);
                }

                if (!state.ContainsNode(bandNum))
                {
                    double cachedGain = bandGainSelectors[bandNum].CurrentRealValue.RealValue;

                    if (!cachedGain.Equals(dspGainAtBand))
                    {
                        bandGainSelectors[bandNum].SetValue(new RealValueEventArgs(dspGainAtBand), false, FunctionNewValueOrigin.Unknown);
                    }
                }
            }

            // The graph is given all 16 slots; unused slots are unity and add nothing to the
            // curve.
            for (int biquadNum = 0; biquadNum < MaxBiquads; biquadNum++)
            {
                graphFunction.InsertBitmap(biquadNum, biquadCoeffs[biquadNum], 1000, false);
            }

            graphFunction.EditPlugin(true, true);

            // Percentage of slots used, capped at 100 when the last fit needed more than 16: 6
            // biquads gives 37.5.
            biquadUsageFunction.SendValue(biquadsUsed > MaxBiquads ? 100 : 100 * biquadsUsed / MaxBiquads);
        }

        /// <summary>
        /// Snapshots currentState as the next job and signals. A task starts only when none is
        /// running; otherwise the running chain picks up the new snapshot.
        /// </summary>
        private void RequestFilterCalc()
        {
            lock (filterCalcLock)
            {
                pendingState = (DrawEQState)currentState.Clone();
                filterCalcRequested.Set();

                if (!filterCalcRunning)
                {
                    filterCalcRunning = true;

                    // The continuation decides whether another run is needed; the task is not
                    // awaited.
                    Task.Factory.StartNew(DoFilterCalc, TaskCreationOptions.LongRunning).ContinueWith(OnFilterCalcFinished);
                }
            }
        }

        /// <summary>
        /// Runs under the same lock as RequestFilterCalc. A request therefore either sees
        /// filterCalcRunning true and is picked up here, or arrives after the flag is cleared and
        /// starts its own task. WaitOne(0) consumes the signal, so the next run begins its debounce
        /// without an initial sleep.
        /// </summary>
        private void OnFilterCalcFinished(Task task)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("FilterCalcFinishedTask");
                
                lock (filterCalcLock)
                {
                    if (filterCalcRequested.WaitOne(0))
                    {
                        Task.Factory.StartNew(DoFilterCalc, TaskCreationOptions.LongRunning).ContinueWith(OnFilterCalcFinished);
                    }
                    else
                    {
                        filterCalcRunning = false;
                    }
                }
            }
            catch (Exception exception)
            {
                sessionPosition.TraceEvent(TraceEventType.Error, 0, "FilterCalcFinishedTask: {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Debounces, fits the latest snapshot, updates the display, then makes the fitted state
        /// current and publishes it. Exceptions are logged rather than rethrown, so the
        /// continuation still runs.
        /// </summary>
        private void DoFilterCalc(object taskState)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DoFilterCalcTask");
                
                // Each request arriving during a sleep re-signals the event and extends the wait
                // by another 100 ms.
                while (filterCalcRequested.WaitOne(0))
                {
                    Thread.Sleep(FilterCalcDebounceMs);
                }
                if (pendingState == null)
                {
                    return;
                }

                DrawEQState state;

                lock (filterCalcLock)
                {
                    state = (DrawEQState)pendingState.Clone();
                }

                // The first fit passes true, and on success the pending flags are cleared. If that
                // fit needs more than 16 biquads, it refits with false. After each failure it
                // marks pending the first band that GetNodeBandNums(false) returns, and stops when
                // that list is empty.
                if (UpdateCoeffs(state, true))
                {
                    state.ClearPendingNodes();
                }
                else
                {
                    while (!UpdateCoeffs(state, false))
                    {
                        List<int> list = state.GetNodeBandNums(false);

                        if (list.Count == 0)
                        {
                            break;
                        }

                        state.Nodes[list[0]].Pending = true;
                    }
                }

                // If every fit failed, the display is drawn from the previously written
                // coefficients.
                this.UpdateDisplay(state);

                lock (stateLock)
                {
                    currentState = (DrawEQState)state.Clone();
                }

                this.stateFunction.SetValue(new DrawEQStateValueEventArgs((DrawEQState)currentState.Clone()), false, FunctionNewValueOrigin.Unknown);
            }
            catch (Exception exception)
            {
                sessionPosition.TraceEvent(TraceEventType.Error, 0, "DoFilterCalcTask: {0}", exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Fits the state and, when more than MaxBiquads would be needed, returns false without
        /// touching biquadCoeffs or the DSP. Otherwise it copies section biquads in order into the
        /// slots, sets the rest to unity and folds the centre gain into slot 0. It then writes all
        /// 16 slots when a process is allocated.
        /// </summary>
        private bool UpdateCoeffs(DrawEQState state, bool pendingOnly)
        {
            biquadsUsed = CalculateSections(state, pendingOnly);

            if (biquadsUsed > MaxBiquads)
            {
                return false;
            }

            int knobBiquadNum = 0;

            foreach (DrawEQTreeNode drawEqSection in this.sections)
            {
                for (int drawEqObjNum = 0; drawEqObjNum < drawEqSection.ReplacePage; drawEqObjNum++)
                {
                    //Copies the value of knob biquad to the ID in the BiquadCoeffs list
                    biquadCoeffs[knobBiquadNum] = drawEqSection.UpdateStub(drawEqObjNum);
                    knobBiquadNum++;
                }
            }

            // A–D at zero with E at 1 gives 0 dB at every frequency in GetAppliedGainAtBand.
            while (knobBiquadNum < MaxBiquads)
            {
                //Unit condition on any unused biquads
                biquadCoeffs[knobBiquadNum].CoeffA = 0;
                biquadCoeffs[knobBiquadNum].CoeffB = 0;
                biquadCoeffs[knobBiquadNum].CoeffC = 0;
                biquadCoeffs[knobBiquadNum].CoeffD = 0;
                biquadCoeffs[knobBiquadNum].CoeffE = 1;
                knobBiquadNum++;
            }

            // Converts dB to a linear factor: a centreGainDb of 6 multiplies E by 10^0.3, about
            // 1.995.
            biquadCoeffs[0].CoeffE *= Math.Pow(10, 0.05 * centreGainDb);

            lock (cancelList)
            {
                if (DrawEqProcess != null)
                {
                    double totalGain = 1;
                    {
                        for (int i = 0; i < MaxBiquads; i++)
                        {
                            DrawEqProcess.SetBiquadCoeffs(i, biquadCoeffs[i].CoeffA, biquadCoeffs[i].CoeffB, biquadCoeffs[i].CoeffC, biquadCoeffs[i].CoeffD, biquadCoeffs[i].CoeffE);
                            totalGain *= biquadCoeffs[i].CoeffE;
                            sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "DrawEQProcessingBlock.UpdateCoeffs() called for \"{0} {1}\". A={2}, B={3}, C={4}, D={5}", Regularity, Regular, biquadCoeffs[i].CoeffA, biquadCoeffs[i].CoeffB, biquadCoeffs[i].CoeffC, biquadCoeffs[i].CoeffD);

                        }
                        // The product of all 16 E factors, centre gain included.
                        DrawEqProcess.CombinedCoeffsE = totalGain;
                    }
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "DrawEQProcessingBlock.UpdateCoeffs() called for \"{0} {1}\". CombinedCoeffsE={2}", Regularity, Regular, totalGain);
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one section per adjacent node pair and returns the total biquad count. It returns
        /// early with a count above MaxBiquads once that is exceeded, leaving sections incomplete.
        /// No nodes gives 0 biquads with a 0 dB centre; one node gives no sections, and the centre
        /// gain equals that node, so the error is zero on the first pass.
        /// </summary>
        private int CalculateSections(DrawEQState state, bool pendingOnly)
        {
            centreGainDb = 0;

            this.sections.Clear();

            int biquadCount = 0;

            List<int> pendingBands = state.GetNodeBandNums(pendingOnly);
            int numBands = pendingBands.Count;

            List<double> requestGain = state.GetNodeGains(pendingOnly);
            //Take copy of gains to allow gains to be iteratively modified during calculation
            List<double> nodeGainList = new List<double>(requestGain);

            if (numBands > 0)
            {
                double[] bandGainError = new double[numBands];

                /* Iterate to improve accuracy of fit */
                for (int iteration = 0; iteration < 5; iteration++)
                {
                    this.sections.Clear();
                    biquadCount = 0;
                    double maxAbsError = 0;

                    //Correct the gains by the error of the previous iteration
                    for (int bandIndex = 0; bandIndex < numBands; bandIndex++)
                    {
                        // The error is achieved minus requested, so subtracting 95% of it pushes
                        // the target the other way: a 6 dB request that achieved 5.6 has an error
                        // of −0.4, making the next target 6.38. On the first pass the errors are
                        // still zero.
                        nodeGainList[bandIndex] -= 0.95 * bandGainError[bandIndex];
                    }

                    // Centre gain on the first node
                    centreGainDb = nodeGainList[0];

                    for (int bandIndex = 0; bandIndex < numBands - 1; bandIndex++)
                    {
                        // Crossovers sit a quarter and three quarters of the way across the
                        // log-frequency span: nodes at 100 Hz and 1000 Hz give about 178 Hz and
                        // 562 Hz.
                        double xCutEdge = Math.Pow(bandFrequencies[pendingBands[bandIndex]], 0.75) *
                                   Math.Pow(bandFrequencies[pendingBands[bandIndex + 1]], CrossoverWeight);

                        double xCutTypeD = Math.Pow(bandFrequencies[pendingBands[bandIndex]], CrossoverWeight) *
                                    Math.Pow(bandFrequencies[pendingBands[bandIndex + 1]], 0.75);

                        // Each section steps by the gain difference to the next node, so the steps
                        // added to the centre gain reach each node's target.
                        double yCutValueSpecification = nodeGainList[bandIndex + 1] - nodeGainList[bandIndex];

                        DrawEQTreeNode node = new DrawEQTreeNode(xCutEdge, xCutTypeD, yCutValueSpecification);
                        biquadCount += node.ReplacePage;
                        if (biquadCount > MaxBiquads)
                        {
                            return biquadCount;
                        }

                        this.sections.Add(node);
                    }

                    // Errors are measured against the original requests, not the corrected
                    // targets.
                    for (int bandIndex = 0; bandIndex < numBands; bandIndex++)
                    {
                        // calculate the signed error
                        bandGainError[bandIndex] = GetSectionsGainAtBand(pendingBands[bandIndex]) - requestGain[bandIndex];
                        maxAbsError = Math.Max(maxAbsError, Math.Abs(bandGainError[bandIndex]));
                    }

                    //early exit
                    if (maxAbsError < ConvergenceThresholdDb)
                    {
                        break;
                    }
                }
            }

            return biquadCount;
        }

        /// <summary>
        /// Sums the magnitude in dB of all 16 slots at the band, in the sin²(ω/2) form, with
        /// numerator E·(1 + A z⁻¹ + B z⁻²) and denominator 1 − C z⁻¹ − D z⁻². A unity slot gives
        /// 10·log10(1) − 10·log10(1) + 20·log10(1) = 0 dB. The centre gain enters through slot 0's
        /// E.
        /// </summary>
        private double GetAppliedGainAtBand(int bandNum)
        {
            double frequencyRatio = this.bandSinSquared[bandNum];
            double dbVal = 0;
            for (int i = 0; i < MaxBiquads; i++)
            {
                BiquadCoeffs cachedCoeffs = this.biquadCoeffs[i];

                double a0 = cachedCoeffs.CoeffA;
                double a1 = cachedCoeffs.CoeffB;
                double b1 = -cachedCoeffs.CoeffC;
                double b2 = -cachedCoeffs.CoeffD;

                dbVal += 10 * Math.Log10(Math.Pow(1 + a0 + a1, 2) - 4 * (a0 + 4 * a1 + a0 * a1) * frequencyRatio + 16 * a1 * Math.Pow(frequencyRatio, 2))
                             - 10 * Math.Log10(Math.Pow(1 + b1 + b2, 2) - 4 * (b1 + 4 * b2 + b1 * b2) * frequencyRatio + 16 * b2 * Math.Pow(frequencyRatio, 2))
                             + 20 * Math.Log10(Math.Abs(cachedCoeffs.CoeffE));
            }

            return dbVal;
        }

        /// <summary>
        /// The same magnitude sum over the candidate sections, with centreGainDb added in dB
        /// because it is not yet folded into any coefficient.
        /// </summary>
        private double GetSectionsGainAtBand(int bandNum)
        {
            double frequencyRatio = this.bandSinSquared[bandNum];
            double dbVal = 0.0;

            foreach (DrawEQTreeNode drawSection in this.sections)
            {
                for (int drawEqObjNum = 0; drawEqObjNum < drawSection.ReplacePage; drawEqObjNum++)
                {
                    BiquadCoeffs cachedCoeffs = drawSection.UpdateStub(drawEqObjNum);

                    double a0 = cachedCoeffs.CoeffA;
                    double a1 = cachedCoeffs.CoeffB;
                    double b1 = -cachedCoeffs.CoeffC;
                    double b2 = -cachedCoeffs.CoeffD;

                    dbVal += 10 * Math.Log10(Math.Pow(1 + a0 + a1, 2) - 4 * (a0 + 4 * a1 + a0 * a1) * frequencyRatio + 16 * a1 * Math.Pow(frequencyRatio, 2))
                                - 10 * Math.Log10(Math.Pow(1 + b1 + b2, 2) - 4 * (b1 + 4 * b2 + b1 * b2) * frequencyRatio + 16 * b2 * Math.Pow(frequencyRatio, 2))
                                + 20 * Math.Log10(Math.Abs(cachedCoeffs.CoeffE));
                }
            }

            dbVal += centreGainDb;

            return dbVal;
        }

        /// <summary>
        /// For example, at 48 kHz a 1000 Hz band gives ω ≈ 0.1309 and sin²(ω/2) ≈ 0.00428.
        /// </summary>
        private void UpdateBandFrequencyRatios()
        {
            for (int i = 0; i < NumBands; i++)
            {
                this.bandOmegas[i] = 2 * Math.PI * DrawEQBlock.bandFrequencies[i] / GetSampleRate();
                this.bandSinSquared[i] = Math.Pow(Math.Sin(bandOmegas[i] / 2), 2.0);
            }
        }
        #endregion
    }
}
