/*
 * Controls a mono talkback injection block that owns one three-input summing DSP block, reached
 * through the Adder property. The constructor registers five functions: talkback dim, talkback
 * on/off switch, trim, input polarity and pre-trim solo. DisposeMenu allocates the adder and
 * SaveFunction frees it, both under a lock on cancelList. Between those two calls, ReduceForm
 * turns trim, polarity, dim and the switch state into the adder's Gain, GainB and GainC, and
 * ViewEditor supplies the GainB and GainC values. The solo members store the solo bus passed in
 * and report the adder's input route.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using static PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class TalkbackInjectBlock : BitmapSettings, ControlInvoker, TextFileToken, StreamOptions, GroupInfo, TeltanexHelper
    {
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TalkbackInjectBlock");
        /// <summary>
        /// Serves two roles: OnNodeInitialized compares the injection position against it, and
        /// QuoteConfig uses it as the adder input index to query.
        /// </summary>
        private static readonly int ProcessingBlockInjectionDisplayPosition = 0;

        /// <summary>
        /// Set by ViewEditor for input 1 and written to GainB, but only while the talkback switch
        /// is on; it is kept while the switch is off.
        /// </summary>
        private double _gain1;
        /// <summary>
        /// Set by ViewEditor for input 2 and written to GainC under the same switch rule as _gain1.
        /// </summary>
        private double _gain2;
        private readonly IconInfo TrimFunction;
        private readonly IconCollection InputPolarityLinearFunction;
        private readonly TextFileStream TalkbackInjectDimFunction;
        private readonly TalkbackOnOffSwitchBoolGenericFunction TalkbackOnOffSwitch;
        private readonly PluginDictionary PreTrimSoloFunction;
        /// <summary>
        /// Written by GroupInfo.FormatPath and read by OrderDeployment to decide solo feeding.
        /// </summary>
        private SoloBusToFeed _soloBusToApplied;

        #region Local Functions

        public TalkbackInjectBlock(AssignerRegularity assignerReg, int blockId, AutoSection autoSection, LedColourType ledColor = LedColourType.Purple)
            : base(assignerReg, blockId, autoSection, ledColor, false, false)
        {
            StoreFunction(TalkbackInjectDimFunction = new TextFileStream("TalkbackInjectDim", blockId, assignerReg, 0, new RealValueEventArgs(0), this));
            StoreFunction(TalkbackOnOffSwitch = new TalkbackOnOffSwitchBoolGenericFunction("TalkbackOnOffSwitch", blockId, assignerReg, 0, BoolValueEventArgs.False, this));
            // ReduceForm reads trim in dB and passes it to DBToGain.
            StoreFunction(TrimFunction = new IconInfo("Trim", assignerReg, blockId, 0, new RealValueEventArgs(0), this, -40, 24, 0.375));
            StoreFunction(InputPolarityLinearFunction = new IconCollection("InputPolarity", assignerReg, blockId, 0, this));
            // The solo function gets a form argument only when Options.Options.HasSoloPriority is
            // set, otherwise null, and is stored with a red LED instead of the block colour.
            StoreFunction(PreTrimSoloFunction = new PluginDictionary("PreTrimSolo", assignerReg, blockId, 0, this, StandardLegends.PreTrimSoloLegends, null, Options.Options.HasSoloPriority ? FormType.OrderResource(assignerReg) : null), LedColourType.Red);

            //For external trigger 
            new LatchToMomentarySwitch(((AssignableFunction)TalkbackOnOffSwitch.GenericAssignerFunction).Id, "MomentaryTalkbackSwitch", true);
            // Neither momentary wrapper is kept in a field here; each is built from the Id of its
            // function's assigner.
            new LatchToMomentarySwitch(((AssignableFunction)PreTrimSoloFunction.GenericAssignerFunction).Id, "MomentaryPreTrimSolo", true);

            // OnNodeInitialized runs whenever the base raises nodeInitialized, and acts only for
            // injection position 0.
            this.nodeInitialized += OnNodeInitialized;
        }

        private void EditToolbar()
        {
        }

        public ClientDictionary TalkbackOnOffSwitchFunction => TalkbackOnOffSwitch;

        #region operating functions

        /// <summary>
        /// Reuses the base messageList field. The "as" cast yields null when nothing is allocated
        /// or the field holds another type, so every reader null-checks it.
        /// </summary>
        private AdderProcess Adder
        {
            get { return messageList as AdderProcess; }
            set { messageList = value; }
        }

        protected override void DisposeMenu()
        {
            //Allocate a slot for the block

            lock (cancelList)
            {
                // Allocate can give null. The later null checks cover that case, leaving the block
                // without DSP output until an allocation succeeds.
                Adder = DspEngine.AddCommand.Adders.Allocate();
            }
            // Only logs on a size mismatch and keeps the adder. For example, if ShowSelection
            // returns 5, then 5 - 1 = 4 > 3 and the error is traced.
            if (Adder != null && Singleton<PathInfo>.Instance.ShowSelection(ProcessingBlockType.BusSummerBlock) - 1 > NumInputs)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Allocated Bus Summing DSP Block supports max input {0}, we need {1}", NumInputs, Singleton<PathInfo>.Instance.ShowSelection(ProcessingBlockType.BusSummerBlock) - 1);
            }
        }
        protected override void SaveFunction()
        {
            //Release Allocated Slot
            lock (cancelList)
            {
                // Frees only a real allocation. Resetting to null afterwards makes ReduceForm and
                // QuoteConfig skip their work until DisposeMenu runs again.
                if (Adder != null)
                {
                    DspEngine.AddCommand.Adders.Free(Adder);
                }
                Adder = null;
            }
        }

        public sealed override int NumInputs
        {
            get { return 3; } //Always 3, Talkback Block is a mono Injected Block that internally injects the
            //talkback signal into a unique summing block to ensure that it is aways heard post
            //processing, but is unaffected by host processing block polarity. However it needs
            //a summing block to handle the talkback and injected audio from the host block
        }

        #endregion

        #region IInjectingProcessingBlock Members

        int ControlInvoker.AttachFile => 1; //This block connects to 1 inputs in the DSP Engine for injecting talkback - this is a SUMMING DSP Block

        /// <summary>
        /// Holds the lock so the adder cannot be freed mid-update, and does nothing without an
        /// adder. It first converts trim dB to linear gain and negates it when polarity is set, so
        /// with polarity on the main Gain is negative in both branches.
        /// </summary>
        public void ReduceForm()
        {
            lock (cancelList)
            {
                if (Adder != null)
                {
                    double gainDb = TrimFunction.CurrentRealValue.RealValue;
                    double gain = ProcessingBlockUtils.DBToGain(gainDb);

                    if (InputPolarityLinearFunction.CurrentBoolValue.BoolValue)
                    {
                        gain *= -1;
                    }

                    if (TalkbackOnOffSwitch.CurrentBoolValue.BoolValue)
                    {
                        // Dim is applied on top of trim and polarity. GainB and GainC receive the
                        // raw input gains, unaffected by trim, polarity or dim.
                        var talkbackGain = ProcessingBlockUtils.DBToGain(TalkbackInjectDimFunction.CurrentRealValue.RealValue) * gain;
                        Adder.Gain = talkbackGain;
                        Adder.GainB = _gain1;
                        Adder.GainC = _gain2;

                        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateCoeffs \"{0} {1}\" [Switch=ON] [Gain={2:F3}] [GainB={3:F3}] [GainC={4:F3}]",
                            Regularity, Regular, talkbackGain, _gain1, _gain2);
                    }
                    else
                    {
                        // With talkback off, only the main input passes, scaled by trim and
                        // polarity. Inputs B and C are muted, but _gain1 and _gain2 stay stored,
                        // so switching on restores them.
                        Adder.Gain = gain;
                        Adder.GainB = 0;
                        Adder.GainC = 0;

                        // This trace prints the linear gain in the Gain field and the zero in both the
                        // GainB and GainC fields, unlike the ON branch.
                        TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateCoeffs \"{0} {1}\" [Switch=OFF] [Gain={2:F3}] [GainB={3:F3}] [GainC={3:F3}]",
                            Regularity, Regular, gain, 0d);
                    }
                }
            }
        }
        #endregion

        #region IInjectionBlock Members

        /// <summary>
        /// Accepts only inputs 1 and 2. Any other number, for example 0 or 3, is traced and returns
        /// false without changing state. An accepted gain is pushed through ReduceForm at once;
        /// with no adder allocated it is only stored until the next ReduceForm.
        /// </summary>
        public bool ViewEditor(int inputNumber, double gain)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SetInputGain \"{0} {1}\" received input {2} Gain {3:F3}", Regularity, Regular, inputNumber, gain);

            switch (inputNumber)
            {
                case 1: _gain1 = gain; ReduceForm(); break;
                case 2: _gain2 = gain; ReduceForm(); break;
                default:
                    //Invalid paramate
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Invalid attempt to set gain for \"{0} {1}\" on Talkback Input {2}", Regularity, Regular, inputNumber);
                    return false;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SetInputGain Updated \"{0} {1}\" Gain1={2:F3} Gain2={3:F3}.", Regularity, Regular, _gain1, _gain2);
            return true;
        }

        #endregion

        /// <summary>
        /// At any position other than ProcessingBlockInjectionDisplayPosition this handler does
        /// nothing.
        /// </summary>
        public void OnNodeInitialized(ProcessingBlock hostProcessingBlock, int postProcessingInjectionPosition)
        {
            if (postProcessingInjectionPosition == ProcessingBlockInjectionDisplayPosition)
            {
                PreTrimSoloFunction.PublishConnection(false); //Don't save ourselves to Memory, we are a fixed function
            }
        }

        #endregion

        #region ISoloInputPriorityControl Members

        /// <summary>
        /// Stores the bus first, so that the solo function's re-evaluation and later
        /// OrderDeployment calls see the new bus.
        /// </summary>
        void GroupInfo.FormatPath(SoloBusToFeed soloBusToAudio)
        {
            _soloBusToApplied = soloBusToAudio;
            PreTrimSoloFunction.NavigateActivator();
        }

        /// <summary>
        /// The answer depends entirely on the bus last stored by FormatPath.
        /// </summary>
        bool TeltanexHelper.OrderDeployment(AssignerRegularity source, int inputNumber)
        {
            return SoloFeedHelpers.FeedsSoloBus(_soloBusToApplied, source, inputNumber);
        }

        /// <summary>
        /// Returns null when no adder is allocated; otherwise returns the adder's route for input
        /// 0, read under the same lock as allocation.
        /// </summary>
        int? TeltanexHelper.QuoteConfig()
        {
            int? result = null;

            lock (cancelList)
            {
                if (Adder != null)
                {
                    result = Adder.GetInputRoute(ProcessingBlockInjectionDisplayPosition);
                }
            }

            return result;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            PreTrimSoloFunction.NavigateActivator();
        }

        /// <summary>
        /// Always returns null, so this block exposes no panner gains.
        /// </summary>
        IPannerGains TeltanexHelper.NavigateMemory() => null;

        /// <summary>
        /// Reports the host block this talkback block is injected into.
        /// </summary>
        ProcessingBlock StreamOptions.EnableDockingPane => HostProcessingBlock;

        FormatComponent TeltanexHelper.CleanEditor => base.FormatComponent;

        #endregion
    }

}
