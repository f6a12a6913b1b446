/*
 * A processing block that owns six real-valued controls and one DSP process object. The process is
 * held in the base class's messageList and reached as a FlangerPanningProcess. The constructor
 * creates each control with this block as owner, then adds a drive switch and a reset function.
 * DisposeMenu takes a process from DspEngine and SaveFunction frees it, both under a lock on
 * cancelList. Each control's UpdateHardware calls one of six public methods, which take the same
 * lock, read that control's value, convert it, write one process property and trace. Percent
 * values are divided by 100 and rates are cast to float. While no process exists, these methods
 * write nothing.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.Utils;
using System.ComponentModel.Composition;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer
{
    class StreamEventArgs : BitmapSettings
    {
        /// <summary>
        /// Public and static, so the six control classes log through this same trace source.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("FlangerPanningBlock");

        #region Constructor
        /// <summary>
        /// The LED colour defaults to cyan when the caller does not give one.
        /// </summary>
        public StreamEventArgs(AssignerRegularity regularity, int index, AutoSection autoSection, LedColourType ledColour = LedColourType.Cyan)
            : base(regularity, index, autoSection, ledColour)
        {
            // Add the functions
            StoreFunction(mixFunction = new FlangerPanningMixFunction("FlangerPanningMix", index, regularity, 0, this));
            // Each assignment inside StoreFunction sets the readonly field that the update methods
            // later read. Every control gets this block's index and regularity, and offset 0.
            StoreFunction(modRateFunction = new CommandSet("FlangerPanningModRate", index, regularity, 0, this));
            StoreFunction(modDepthFunction = new ProjectToken("FlangerPanningModDepth", index, regularity, 0, this));
            StoreFunction(feedbackFunction = new FlangerPanningFeedbackFunction("FlangerPanningFeedback", index, regularity, 0, this));
            StoreFunction(panRateFunction = new FlangerPanningPanRateFunction("FlangerPanningPanRate", index, regularity, 0, this));
            StoreFunction(panDepthFunction = new FlangerPanningPanDepthFunction("FlangerPanningPanDepth", index, regularity, 0, this));

            // Add the Drive
            SelectDrive("FlangerPanningIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            // Add the Reset
            AddResetFunction("FlangerPanningReset");
        }

        #region DSP Process Control

        /// <summary>
        /// The getter yields null when messageList is null or holds another type, and then every
        /// update method skips its write. The setter writes messageList directly, so assigning null
        /// clears the base's block.
        /// </summary>
        private FlangerPanningProcess FlangerProcess
        {
            get { return messageList as FlangerPanningProcess; }
            set { messageList = value; }
        }
        #endregion
        #endregion

        #region Common Process Block
        /// <summary>
        /// Build a new ProcessBlock to run the new setting
        /// </summary>
        protected override void DisposeMenu()
        {
            // Create the ProcessBlocks required
            lock (cancelList)
            {
                // Create the Process Block
                FlangerProcess = DspEngine.AddCommand.FlangersPanning.Allocate();
                
            }
        }

        /// <summary>
        /// Runs under the same lock as the update methods, so a write cannot land on a process that
        /// is being freed.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // Free the processing block and nullify it.
                if (FlangerProcess != null)
                {
                    // The null check keeps Free from being called without an allocated process.
                    DspEngine.AddCommand.FlangersPanning.Free(FlangerProcess);
                }

                // Clearing the property afterwards makes later update calls skip, and makes a
                // second SaveFunction call free nothing.
                FlangerProcess = null;
            }
        }
        #endregion

        #region Function as an IORoute
        /// <summary>
        /// NumOutputs and NumInputs are fixed at two each, whatever state the process is in.
        /// </summary>
        public override int NumOutputs
        {
            get { return 2; }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Reads the mix control and writes value / 100 as Mix. For example, 100 becomes 1.0.
        /// </summary>
        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    // The value is read inside the lock, after the null check, so the process
                    // cannot be released between the check and the write.
                    double gui = mixFunction.CurrentRealValue.RealValue;
                    double dsp = gui/100.0;

                    FlangerProcess.Mix = dsp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose,
                                               0,
                                               "FlangerPanningProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values Mix={3}",
                                               Regularity,
                                               Regular,
                                               gui,
                                               dsp);
                }
            }
        }

        /// <summary>
        /// Reads the rate control set up as CommandSet and writes it unscaled as LfoDelta. The
        /// default 0.15 becomes 0.15f.
        /// </summary>
        public void AttachToolbox()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double gui = modRateFunction.CurrentRealValue.RealValue;
                    // The double-to-float cast can round the last digits. The range of 0.01 to 10
                    // fits easily in a float.
                    float dsp = (float) gui;

                    FlangerProcess.LfoDelta = dsp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose,
                                               0,
                                               "FlangerPanningProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODelta={3}",
                                               Regularity,
                                               Regular,
                                               gui,
                                               dsp);
                }
            }
        }

        /// <summary>
        /// Reads the ProjectToken control and writes value / 100 as LfoDepth. The default 30
        /// becomes 0.3.
        /// </summary>
        public void InsertAction()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double gui = modDepthFunction.CurrentRealValue.RealValue;
                    double dsp = gui/100.0;

                    FlangerProcess.LfoDepth = dsp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose,
                                               0,
                                               "FlangerPanningProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth={3}",
                                               Regularity,
                                               Regular,
                                               gui,
                                               dsp);
                }
            }
        }

        /// <summary>
        /// Writes the feedback control's value / 100 as Feedback. The -90 to 90 range becomes -0.9
        /// to 0.9, and the default -70.8 becomes -0.708.
        /// </summary>
        public void IncreaseProcess()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double gui = feedbackFunction.CurrentRealValue.RealValue;
                    double dsp = gui/100.0;

                    FlangerProcess.Feedback = dsp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose,
                                               0,
                                               "FlangerPanningProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values Feedback={3}",
                                               Regularity,
                                               Regular,
                                               gui,
                                               dsp);
                }
            }
        }

        /// <summary>
        /// Writes the pan-rate value as LfoDeltaPanning, cast to float without scaling. The default
        /// 0.08 becomes 0.08f.
        /// </summary>
        public void ReplaceFile()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double gui = panRateFunction.CurrentRealValue.RealValue;
                    float dsp = (float) gui;

                    FlangerProcess.LfoDeltaPanning = dsp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose,
                                               0,
                                               "FlangerPanningProcessingBlock.UpdatePanRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODeltaPanning={3}",
                                               Regularity,
                                               Regular,
                                               gui,
                                               dsp);
                }
            }
        }

        /// <summary>
        /// Writes the pan-depth value / 100 as LfoDepthPanning. The default 80 becomes 0.8.
        /// </summary>
        public void UnregisterSelection()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double gui = panDepthFunction.CurrentRealValue.RealValue;
                    double dsp = gui/100.0;

                    FlangerProcess.LfoDepthPanning = dsp;

                    sessionPosition.TraceEvent(TraceEventType.Verbose,
                                               0,
                                               "FlangerPanningProcessingBlock.UpdatePanDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepthPanning={3}",
                                               Regularity,
                                               Regular,
                                               gui,
                                               dsp);
                }
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// Readonly, so these fields are set once by the constructor's assignments and are never
        /// null by the time a control can call back.
        /// </summary>
        readonly FlangerPanningMixFunction mixFunction;
        readonly CommandSet modRateFunction;
        readonly ProjectToken modDepthFunction;
        readonly FlangerPanningFeedbackFunction feedbackFunction;
        readonly FlangerPanningPanRateFunction panRateFunction;
        readonly FlangerPanningPanDepthFunction panDepthFunction;
        #endregion
    }
}
