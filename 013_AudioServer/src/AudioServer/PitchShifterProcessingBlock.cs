/*
 * Owns one pitch shifter DSP process and the four controls whose values feed it: pitch, delay,
 * feedback and mix. DisposeMenu allocates the process from the DSP engine's pitch shifter pool,
 * and SaveFunction returns it. Between those calls, the update methods convert each control's
 * current value into DSP units and write it. Every access to the process here happens under a lock
 * on cancelList and is skipped while the process is null. A sample-rate change rewrites the delay
 * and then the sample rate.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
namespace AudioServer
{
    /// <summary>
    /// Pitch Shifter processing block.
    /// </summary>
    internal class PitchShifterProcessingBlock : BitmapSettings
    {
        private readonly PitchShifterPitchFunction _pitchShifterPitchFunction;
        private readonly AspectStack _pitchShifterDelayFunction;
        private readonly MenuStream _pitchShifterFeedbackFunction;
        private readonly TreeNodeResolver _PitchShifterMixFunction;

        // Trace
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("PitchShifterBlock");

        // Audio Processing Object
        private PitchShifterProcess _pitchShifter
        {
            // The process is kept in the base's messageList. The as-cast yields null when
            // messageList holds anything other than a PitchShifterProcess, and the update methods
            // treat that the same as no allocation.
            get { return messageList as PitchShifterProcess; }
            set { messageList = value; }
        }

        public PitchShifterProcessingBlock(AssignerRegularity regularity, int regular,
            AutoSection autoSection, LedColourType ledColour = LedColourType.White)
            : base(regularity, regular, autoSection, ledColour, false)
        {
            // The pitch function is kept in a field because the LED switches below and OrderDrive
            // both read or call it.
            StoreFunction(_pitchShifterPitchFunction = new PitchShifterPitchFunction("PitchShifterPitch", regular, regularity, 0, this));
            
            _pitchShifterDelayFunction = new AspectStack("PitchShifterDelay", regular, regularity, 0, this, 1.0);
            StoreFunction(_pitchShifterDelayFunction);
            
            StoreFunction(_pitchShifterFeedbackFunction = new MenuStream("PitchShifterFeedback", regular, regularity, 0, this));
            StoreFunction(_PitchShifterMixFunction = new TreeNodeResolver("PitchShifterMix", regular, regularity, 0, this));


            SelectDrive("PitchShifterIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction("PitchShifterReset");

            // The "+" and "-" switches step the pitch by one semitone through LoadAspect and
            // DetachStore.
            StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("PitchShifterSemiToneInc", regularity, regular, 0, new[] { "+", "+ semitone" }, _pitchShifterPitchFunction.LoadAspect, LedStatus.On, LedStatus.On));
            StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("PitchShifterSemiToneDec", regularity, regular, 0, new[] { "-", "- semitone" }, _pitchShifterPitchFunction.DetachStore, LedStatus.On, LedStatus.On));

            // Ties this block to the global sample rate, so delay and sample rate are rewritten
            // whenever the rate changes.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += mode_SettingsChanged;
        }

        protected override void DisposeMenu()
        {
            // The lock keeps allocation from interleaving with the parameter writes made by the
            // update methods.
            lock (cancelList)
            {                
                _pitchShifter = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.PitchShifters.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // Only a non-null process is freed, so this can run before allocation or a second
                // time; clearing the field afterwards turns later updates into no-ops.
                if (_pitchShifter != null)
                {                   
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.PitchShifters.Free(_pitchShifter);
                }
                _pitchShifter = null;
            }
        }

        protected double GetMasterSampleRate()
        {
            // The rate is read fresh on each call; nothing in this class caches it.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }
            
        public void HideIcon()
        {
            lock (cancelList)
            {
                if (_pitchShifter != null && _pitchShifter != null)
                {
                    double sampleRate = GetMasterSampleRate();
                    ((ISampleRateAwareProcess)_pitchShifter).SampleRate = sampleRate;
                    sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "PitchShifterProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
                        Regularity, Regular, sampleRate);
                }
            }
        }

        public void OrderDrive()
        {
            lock (cancelList)
            {
                if (_pitchShifter != null)
                {
                    double guiValue = _pitchShifterPitchFunction.CurrentRealValue.RealValue;
                    // Semitones are turned into octaves before the linear conversion: 12 gives
                    // OctaveToLinear(1.0) and -6 gives OctaveToLinear(-0.5). The result is then
                    // narrowed to float.
                    float dspValue = (float)ProcessingBlockUtils.OctaveToLinear(guiValue / 12.0); ;
                    _pitchShifter.Pitch = dspValue;
                    sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "PitchShifterProcessingBlock.UpdatePitch() called for \"{0} {1}\". GUI value {2} semitones, written DSP value pitch={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void PrintAction()
        {
            lock (cancelList)
            {
                if (_pitchShifter != null)
                {
                    double sampleRate = GetMasterSampleRate();
                    double guiValue = _pitchShifterDelayFunction.CurrentRealValue.RealValue;
                    // Treats the control value as milliseconds and writes a sample count: at 48000
                    // Hz, 10 ms gives 480. Because the result depends on the sample rate, a rate
                    // change reruns this method.
                    double dspValue = (sampleRate * guiValue) / 1000.0;
                    _pitchShifter.Delay = dspValue;
                    sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "PitchShifterProcessingBlock.UpdateDelay() called for \"{0} {1}\". GUI value {2}, written DSP value delay={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void IncreaseProcess()
        {
            lock (cancelList)
            {
                if (_pitchShifter != null)
                {
                    double guiValue = _pitchShifterFeedbackFunction.CurrentRealValue.RealValue;
                    // Converts percent to a fraction: 50 gives 0.5f.
                    float dspValue = (float)(guiValue / 100.0);
                    _pitchShifter.Feedback = dspValue;
                    sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "PitchShifterProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP value feedback={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (_pitchShifter != null)
                {
                    double guiValue = _PitchShifterMixFunction.CurrentRealValue.RealValue;
                    // Uses the same percent scaling as feedback: 100 gives 1.0f.
                    float dspValue = (float)(guiValue / 100.0);
                    _pitchShifter.Mix = dspValue;
                    sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "PitchShifterProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value mix={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        private void mode_SettingsChanged(object sender, EventArgs e)
        {
            // The delay is recomputed first because its sample count is derived from the rate, and
            // then the new rate is written to the process. Pitch, feedback and mix are not
            // rewritten here.
            PrintAction();
            HideIcon();
        }
    }
}
