/*
 * Keeps a delay DSP process together with the parameter functions that drive it, and turns each
 * parameter value into a coefficient written to that process. The parameter function classes call
 * back from UpdateHardware into the matching Update method. Each Update method takes the
 * cancelList lock, reads the current sample rate, scales the value and writes it to DelayProcess,
 * and does nothing while no process is held. DisposeMenu takes a process from ShortSimpleDelays or
 * LongSimpleDelays according to maxDelayTime, and SaveFunction returns it to its pool. A sample
 * rate change re-runs every conversion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    /// <summary>
    ///		A simple delay effect block.
    ///	</summary>
    internal class SimpleDelayBlock : BitmapSettings, OutlineQueue, MethodService
    {
        /// <summary>
        /// These function references are kept so that the Update methods can read each parameter's
        /// current value and OnSampleRateChanged can refresh them all. Every one of them is bound
        /// to this block, and its name is built from namePrefix.
        /// </summary>
        private readonly SimpleDelayMixFunction mixFunction;
        private readonly ConfigQueue delayTimeFunction;
        private readonly SimpleDelayFeedbackFunction feedbackFunction;
        private readonly SimpleDelayLowPassFunction lowPassFunction;
        private readonly SimpleDelayHighPassFunction highPassFunction;
        private readonly SimpleDelayModRateFunction modRateFunction;
        private readonly SimpleDelayModDepthFunction modDepthFunction;
        /// <summary>
        /// DisposeMenu picks a pool with this value. Up to 1250 uses ShortSimpleDelays, up to 2500
        /// uses LongSimpleDelays, and anything higher gets no process.
        /// </summary>
        private readonly float maxDelayTime;

        /// <summary>
        /// Builds every function against this block, selects the drive and adds the reset function.
        /// Last, it subscribes to the global sample rate event so that all rate-dependent
        /// coefficients follow rate changes.
        /// </summary>
        public SimpleDelayBlock(AssignerRegularity regularity,
                                int number,
                                AutoSection autoSection,
                                float minDelayTime,
                                float maxDelayTime,
                                string namePrefix,
                                LedColourType ledColour = LedColourType.NotSet)
            : base(regularity, number, autoSection, ledColour, false, false)
        {
            this.maxDelayTime = maxDelayTime;

            // instantiate and store functions
            StoreFunction(     // mix
            mixFunction = new SimpleDelayMixFunction((namePrefix + "Mix"),
                number,
                regularity,
                0,
                this));

            // Unlike the other functions, this one is assigned without StoreFunction. It receives
            // the block twice plus the min and max delay times, and UpdateDelayTime reads its
            // SearchNode value.
            delayTimeFunction = new ConfigQueue(
                regularity,
                number,
                0,
                this,
                this,
                (namePrefix + "DelayTime"),
                1000.0,
                minDelayTime,
                maxDelayTime,
                (namePrefix + "TempoLink"),
                false,
                (namePrefix + "DspDelayTime"),
                (namePrefix + "NoteValue"),
                NoteValueUtilities.DefaultNoteValue,
                true);

            StoreFunction(     // feedback
            feedbackFunction = new SimpleDelayFeedbackFunction((namePrefix + "Feedback"),
                number,
                regularity,
                0,
                this));

            StoreFunction(     // low pass filter
            lowPassFunction = new SimpleDelayLowPassFunction((namePrefix + "LowPass"),
                number,
                regularity,
                0,
                this));

            StoreFunction(     // high pass filter
            highPassFunction = new SimpleDelayHighPassFunction((namePrefix + "HighPass"),
                number,
                regularity,
                0,
                this));

            StoreFunction(     // mod rate
            modRateFunction = new SimpleDelayModRateFunction((namePrefix + "ModRate"),
                number,
                regularity,
                0,
                this));

            StoreFunction(     // mod depth
            modDepthFunction = new SimpleDelayModDepthFunction((namePrefix + "ModDepth"),
                number,
                regularity,
                0,
                this));

            // select drive
            SelectDrive(namePrefix + "In",
                true,
                PathLoader.OptionsHelper.reasonCount,
                StandardLegends.FxInLegends);

            // add reset function
            AddResetFunction(namePrefix + "Reset");

            // TheSettingsViewer is static, so this handler fires for every block on each rate
            // change. Because every written coefficient depends on the rate, the handler
            // recomputes all of them.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += new EventHandler(OnSampleRateChanged);

        }

        /// <summary>
        /// This is shared with the function classes, which trace their UpdateHardware calls through
        /// it.
        /// </summary>
        public static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SimpleDelayBlock");

        /// <summary>
        /// This is an explicit implementation, so ConnectSelection is only reachable through a
        /// MethodService reference. The iterator yields delayTimeFunction as its single element.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification="Method cannot be private, because then it will not compile.")]
        IEnumerable<FormResolver> MethodService.ConnectSelection
        {
            get
            {
                yield return delayTimeFunction;
            }
        }

        /// <summary>
        ///		Accessor that wraps access to the simple delay DSP process.
        /// </summary>
        private SimpleDelayProcess DelayProcess
        {
            get
            {
                // The as cast yields null when messageList holds anything other than a
                // SimpleDelayProcess. Every Update method treats null as having no process and
                // writes nothing.
                return messageList as SimpleDelayProcess;
            }

            set
            {
                messageList = value;
            }
        }

        /// <summary>
        /// Delay time is recomputed directly here, while the six other parameters go through their
        /// functions' RefreshHardware.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            mixFunction.RefreshHardware();
            UpdateDelayTime();

            feedbackFunction.RefreshHardware();
            lowPassFunction.RefreshHardware();
            highPassFunction.RefreshHardware();
            modRateFunction.RefreshHardware();
            modDepthFunction.RefreshHardware();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception handled safely here.")]
        protected override void DisposeMenu()
        {
            // system lock will ensure AllocateDspBlock is called in a thread-safe manner
            lock (cancelList)
            {
                // For example, a maxDelayTime of 1000 or 1250 takes the short pool, 2000 takes the
                // long pool and 3000 takes neither. In that last case only an error is traced and
                // nothing is assigned. Holding cancelList serialises this with SaveFunction and
                // with the Update methods.
                if (maxDelayTime <= 1250.0f)
                {
                    DelayProcess = AddCommand.ShortSimpleDelays.Allocate();
                }
                else if (maxDelayTime <= 2500.0f)
                {
                    DelayProcess = AddCommand.LongSimpleDelays.Allocate();
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "SimpleDelayProcessingBlock.AllocateDspBlock(): failed to allocate DSP, unsupported max delay time {0} ms", maxDelayTime);
                }
            }
        }

        protected override void SaveFunction()
        {
            // system lock will ensure DeallocateDspBlock is called in a thread-safe manner
            lock (cancelList)
            {
                // Each process goes back to the pool matching its runtime type, so a short process
                // is never freed into the long pool. DelayProcess is cleared afterwards even when
                // the type is unknown, which turns later Update calls into no-ops.
                if (DelayProcess != null)
                {
                    if (DelayProcess is ShortSimpleDelayProcess)
                    {
                        AddCommand.ShortSimpleDelays.Free(DelayProcess as ShortSimpleDelayProcess);
                    }
                    else if (DelayProcess is LongSimpleDelayProcess)
                    {
                        AddCommand.LongSimpleDelays.Free(DelayProcess as LongSimpleDelayProcess);
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "SimpleDelayProcessingBlock.DeallocateDspBlock(): failed to deallocate DSP, unknown type of SimpleDelayProcess {0}", DelayProcess.GetType().ToString());
                    }
                }
                DelayProcess = null;
            }
        }

        ///<summary>Get current sample rate</summary>
        protected double GetSampleRate()
        {
            // Each Update call reads this fresh, so the coefficients follow the current rate
            // instead of one captured at construction.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        ///		Update mix
        /// </summary>
        public void UpdateMix()
        {
            // system lock will ensure DSP is set in a thread-safe manner
            lock (cancelList)
            {
                if (DelayProcess != null)
                {
                    // The mix parameter is divided by 100, so 100 becomes 1.0 and 40 becomes 0.4.
                    double sampleRate = GetSampleRate();

                    // get mix parameter
                    double mixParameter = mixFunction.CurrentRealValue.RealValue;

                    // scale mix
                    double mix = mixParameter / 100.0;

                    // This uses the same one-pole form, 1 - exp(-2π x / sampleRate), as the filter
                    // coefficients, with x fixed at 2.5. At 48000 the result is about 0.000327.
                    // UpdateFeedback and UpdateModDepth write the identical value, so the order of
                    // these calls does not change DezipCoeff.
                    double dezipCoeff = 1.0 - Math.Exp((-2.0 * Math.PI) * (2.5 / sampleRate));

                    DelayProcess.Mix = mix;
                    DelayProcess.DezipCoeff = dezipCoeff;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}, dezipCoeff={4}", Regularity, Regular, mixParameter, mix, dezipCoeff);
                }
            }
        }

        /// <summary>
        /// The index argument is ignored, and any call recomputes the delay time from the current
        /// delayTimeFunction value.
        /// </summary>
        void OutlineQueue.ExitPlugin(int index)
        {
            UpdateDelayTime();
        }

        ///<summary>Update delay time</summary>
        public void UpdateDelayTime()
        {
            // system lock will ensure DSP is set in a thread-safe manner
            lock (cancelList)
            {
                if (DelayProcess != null)
                {
                    // The delay value is converted from milliseconds to samples as sampleRate *
                    // value / 1000, so 500 at 48000 gives 24000. The result is not rounded, so
                    // fractional sample counts reach the process.
                    double sampleRate = GetSampleRate();

                    // get delay time function parameter
                    double delayTimeQo = delayTimeFunction.SearchNode;

                    // scale delay time
                    double delayTime = (sampleRate * delayTimeQo) / 1000.0;

                    // set delay time
                    DelayProcess.DelayTime = delayTime;
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayProcessingBlock.UpdateDelayTime() called for \"{0} {1}\". GUI value {2}, written DSP values delayTime={3}", Regularity, Regular, delayTimeQo, delayTime);
                }
            }
        }

        ///<summary>Update feedback</summary>
        public void UpdateFeedback()
        {
            // system lock will ensure DSP is set in a thread-safe manner
            lock (cancelList)
            {
                if (DelayProcess != null)
                {
                    // The feedback parameter is divided by 100, so 50 becomes 0.5 and -99.9
                    // becomes -0.999. Negative values reach the process with their sign kept.
                    double sampleRate = GetSampleRate();

                    // get feedback parameter
                    double feedbackParameter = feedbackFunction.CurrentRealValue.RealValue;

                    // scale feedback
                    double feedback = feedbackParameter / 100.0;

                    // calculate new decay coefficient for new sample rate
                    double dezipCoeff = 1.0 - Math.Exp((-2.0 * Math.PI) * (2.5 / sampleRate));

                    // set feedback
                    DelayProcess.Feedback = feedback;
                    DelayProcess.DezipCoeff = dezipCoeff;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values feedback={3}, dezipCoeff={4}", Regularity, Regular, feedbackParameter, feedback, dezipCoeff);
                }
            }
        }

        public void UpdateLowPass()
        {
            // system lock will ensure DSP is set in a thread-safe manner
            lock (cancelList)
            {
                if (DelayProcess != null)
                {
                    double sampleRate = GetSampleRate();

                    // get low pass parameter
                    double lowPassParameter = lowPassFunction.CurrentRealValue.RealValue;

                    // calculate new low pass coefficient for new sample rate
                    double coeffLp;

                    // This is an exact comparison, so only 20000 takes the shortcut and yields
                    // 1.0; at 48000 the formula would give about 0.927 instead. As another
                    // example, 1000 at 48000 gives about 0.123. 20000 is also the low pass
                    // function's default, so a new block starts at 1.0.
                    if (lowPassParameter.Equals(20000.0))
                    {
                        coeffLp = 1.0;
                    }
                    else
                    {
                        coeffLp = 1.0 - Math.Exp((-2.0 * Math.PI) * (lowPassParameter / sampleRate));
                    }

                    // set low pass coefficient
                    DelayProcess.CoeffLp = coeffLp;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayProcessingBlock.UpdateLowPass() called for \"{0} {1}\". GUI value {2}, written DSP value coeffLP={3}", Regularity, Regular, lowPassParameter, coeffLp);
                }
            }
        }

        public void UpdateHighPass()
        {
            // system lock will ensure DSP is set in a thread-safe manner
            lock (cancelList)
            {
                if (DelayProcess != null)
                {
                    double sampleRate = GetSampleRate();

                    // get high pass parameter
                    double highPassParameter = highPassFunction.CurrentRealValue.RealValue;

                    // calculate new high pass coefficient for new sample rate
                    double coeffHp;

                    // Only exactly 20 yields 0.0, where the formula at 48000 would give about
                    // 0.0026, and 100 at 48000 gives about 0.0130. 20 is also the high pass
                    // function's default, so a new block starts at 0.0.
                    if (highPassParameter.Equals(20.0))
                    {
                        coeffHp = 0.0;
                    }
                    else
                    {
                        coeffHp = 1.0 - Math.Exp((-2.0 * Math.PI) * (highPassParameter / sampleRate));
                    }

                    // set high pass coefficicent
                    DelayProcess.CoeffHp = coeffHp;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayProcessingBlock.UpdateHighPass() called for \"{0} {1}\". GUI value {2}, written DSP value coeffHP={3}", Regularity, Regular, highPassParameter, coeffHp);
                }
            }
        }

        public void UpdateModRate()
        {
            // system lock will ensure DSP is set in a thread-safe manner
            lock (cancelList)
            {
                if (DelayProcess != null)
                {
                    // Dividing by the sample rate gives a per-sample step, so 0.1 at 48000 gives
                    // about 0.00000208.
                    double sampleRate = GetSampleRate();

                    // get modrate parameter
                    double modrateParameter = modRateFunction.CurrentRealValue.RealValue;

                    // scale modrate
                    double modrate = modrateParameter / sampleRate;

                    // set modrate
                    DelayProcess.LfoDelta = modrate;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP value lfoDelta={3}", Regularity, Regular, modrateParameter, modrate);
                }
            }
        }

        public void UpdateModDepth()
        {
            // system lock will ensure DSP is set in a thread-safe manner
            lock (cancelList)
            {
                if (DelayProcess != null)
                {
                    // Depth is scaled so that 100 becomes 0.3 and 50 becomes 0.15.
                    double sampleRate = GetSampleRate();

                    // get modulation parameter
                    double modulationParameter = modDepthFunction.CurrentRealValue.RealValue;

                    // scale modulation
                    double modulation = (modulationParameter / 100.0) * 0.3;

                    // calculate new decay coefficient for new sample rate
                    double dezipCoeff = 1.0 - Math.Exp((-2.0 * Math.PI) * (2.5 / sampleRate));

                    // set modulation depth
                    DelayProcess.LfoDepth = modulation;
                    DelayProcess.DezipCoeff = dezipCoeff;

                    traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values lfoDepth={3}, dezipCoeff={4}", Regularity, Regular, modulationParameter, modulation, dezipCoeff);
                }
            }
        }
    }
}
