/*
 * A stereo guitar chorus block that owns eight child functions: seven real-valued knobs and one
 * boolean switch. It turns their values into parameters and filter taps and writes them to a
 * ChorusGuitarProcess held in the base class's messageList. Each child is given this block as its
 * owner, and the children shown here call back from UpdateHardware into one of the public update
 * methods. Each of those methods locks cancelList, does nothing when no DSP object is allocated,
 * rejects NaN results with an error trace, and otherwise writes and traces the values. DisposeMenu
 * allocates the DSP object and SaveFunction frees it, while a change of sample rate reruns the
 * rate-dependent updates through EnableFile.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
    internal class ResourceStream : BitmapSettings
    {
        /// <summary>
        /// One trace source is shared by this block and its child functions, which log through it
        /// from UpdateHardware.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition =
            new SeverityTraceSource("ChorusGuitarBlock");
        /// <summary>
        /// Each field keeps one child function so the update methods can read its current value. In
        /// order, they are mix, mod rate, mod depth, width, low tone, mid tone, high tone and the
        /// bass-mode switch.
        /// </summary>
        private readonly ChorusGuitarMixFunction nextGenerator;
        private readonly AddinLayout filterToken;
        private readonly TextFileLoader keywordsToken;
        private readonly ChorusGuitarWidthFunction childKeywords;
        private readonly ChorusGuitarToneLowFunction activePath;
        private readonly VectorService outputHandle;
        private readonly ViewManager cancelSet;
        private readonly PartitionHelper lockList;

        public ResourceStream(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength,
            LedColourType activeKeywords = LedColourType.White)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords)
        {
            // Each child is built with this block as its owner and then handed to StoreFunction;
            // the assignment inside each call also keeps the child in a field for the update
            // methods.
            this.StoreFunction(nextGenerator = new ChorusGuitarMixFunction("ChorusGuitarMix", reasonCount, nameToken, 0, this));
            this.StoreFunction(filterToken = new AddinLayout("ChorusGuitarModRate", reasonCount, nameToken, 0, this));
            this.StoreFunction(keywordsToken = new TextFileLoader("ChorusGuitarModDepth", reasonCount, nameToken, 0, this));
            this.StoreFunction(childKeywords = new ChorusGuitarWidthFunction("ChorusGuitarWidth", reasonCount, nameToken, 0, this));
            this.StoreFunction(activePath = new ChorusGuitarToneLowFunction("ChorusGuitarToneLow", reasonCount, nameToken, 0, this));
            this.StoreFunction(outputHandle = new VectorService("ChorusGuitarToneMid", reasonCount, nameToken, 0, this));
            this.StoreFunction(cancelSet = new ViewManager("ChorusGuitarToneHigh", reasonCount, nameToken, 0, this));
            this.StoreFunction(lockList = new PartitionHelper("ChorusGuitarBassMode", reasonCount, nameToken, 0, this));

            this.SelectDrive("ChorusGuitarIn", true,
                PathLoader.OptionsHelper.reasonCount,
                PRIRORA.DisplayUtils.StandardLegends.FxInLegends);
            this.AddResetFunction("ChorusGuitarReset");

            // The block subscribes to sample rate changes here and unsubscribes when its resources
            // are freed. Until then, the static settings viewer keeps this block reachable.
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.EnableFile;
        }

        /// <summary>
        /// We need direct access to the DSP functions
        /// </summary>
        private ChorusGuitarProcess SearchToolbar
        {
            // The as cast gives null when messageList is null or holds another type, and every
            // update method treats null as having nothing to write.
            get { return messageList as ChorusGuitarProcess; }
            set { messageList = value; }
        }

        private void EditToolbar()
        {
        }
        /// <summary>
        /// DSP should listen to any sample rate change
        /// </summary>
        private void EnableFile(object nameToken, EventArgs reasonCount)
        {
            // Refresh each DSP functions
            filterToken.RefreshHardware();
            // The five children refreshed here are the ones read by AttachToolbox, RegisterStream,
            // DisableDevice, ChangeIcon and CloneXmlFile, which are the update methods that call
            // TestProcess. Mix, depth and width only scale by 100, so they do not depend on the
            // rate.
            activePath.RefreshHardware();
            outputHandle.RefreshHardware();
            cancelSet.RefreshHardware();
            lockList.RefreshHardware();
        }

        protected override void DisposeMenu()
        {
            // Allocation happens under cancelList, the same lock the update methods take, so none
            // of them can use the DSP reference while it is being replaced.
            lock (cancelList)
            {
                // The assignment goes through SearchToolbar into messageList, where every update
                // method reads it back.
                SearchToolbar = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ChorusesGuitar.Allocate();
            }
            // The constructor has already subscribed, so removing the handler before adding it
            // again stops this pair of lines from adding a second subscription. As a result,
            // EnableFile still runs once per rate change.
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged -= this.EnableFile;
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.EnableFile;
        }

        /// <summary>
        ///     Free resources.
        /// </summary>
        protected override void SaveFunction()
        {
            // Because freeing and clearing happen under the lock, an update already inside its
            // locked section finishes with the live object, and any later update finds null and
            // skips its work.
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ChorusesGuitar.Free(SearchToolbar);
                }
                // Clearing the reference after Free means a second call finds null and does not
                // free the same object again.
                SearchToolbar = null;
            }
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged -= this.EnableFile;
        }

        /// <summary>
        ///     Must have 2 outputs.
        /// </summary>
        public override int NumOutputs
        {
            get { return 2; }
        }

        /// <summary>
        ///     Must have 2 inputs.
        /// </summary>
        public override int NumInputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Return Sample Rate
        /// </summary>
        protected double TestProcess()
        {
            // The rate is read on every call, so each calculation uses the rate in effect at that
            // moment rather than a value cached at construction.
            return PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Reads the mix knob and writes it to the DSP as a fraction from 0 to 1; for example, knob
        /// 50 becomes Mix 0.5 and knob 100 becomes 1.0.
        /// </summary>
        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    double currentValue = nextGenerator.CurrentRealValue.RealValue;
                    double calculatedValue = currentValue / 100.0;
                    // Dividing by 100 gives NaN only when the knob value itself is NaN; in that
                    // case nothing is written, and the previous Mix stays in the DSP.
                    if (double.IsNaN(calculatedValue))
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error,
                            0,
                            "ChorusGuitarProcessingBlock.UpdateMix(): Bad mix calculation");
                        return;
                    }

                    SearchToolbar.Mix = calculatedValue;

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values mix={3}",
                        Regularity, Regular, currentValue, calculatedValue);
                }
            }
        }

        /// <summary>
        /// Sets the LFO rate from the mod-rate knob. At 48000 Hz, a knob value of 2 gives LfoDelta
        /// = 2/48000 ≈ 4.17e-5 per sample, and the three fixed FM rates of 0.1, 0.7 and 0.1 give
        /// about 2.08e-6, 1.46e-5 and 2.08e-6.
        /// </summary>
        public void AttachToolbox()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    double sampleRate = TestProcess();
                    double currentValue = filterToken.CurrentRealValue.RealValue;
                    // The knob value in Hz is divided by the sample rate to give the LFO step.
                    double calculatedValue = currentValue / sampleRate;
                    // The FM deltas come from fixed rates, so they change only when the sample
                    // rate changes.
                    double[] calculatedArray = { 0.1 / sampleRate, 0.7 / sampleRate, 0.1 / sampleRate };

                    // A NaN in any of the four values stops both writes, so LfoDelta and the FM
                    // deltas are always updated together. For example, a knob of 0 at a sample
                    // rate of 0 gives 0/0.
                    if (double.IsNaN(calculatedValue) || double.IsNaN(calculatedArray[0]) ||
                        double.IsNaN(calculatedArray[1]) || double.IsNaN(calculatedArray[2]))
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ChorusGuitarProcessingBlock.UpdateModRate(): Bad mod rate calculation");
                        return;
                    }

                    SearchToolbar.LfoDelta = calculatedValue;
                    SearchToolbar.SetLfoFMDelta(calculatedArray);

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values LfoDelta={3}, LfoFMDelta=[{4},{5},{6}]",
                        Regularity, Regular, currentValue, calculatedValue,
                        calculatedArray[0], calculatedArray[1], calculatedArray[2]);
                }
            }
        }

        /// <summary>
        /// Maps the depth knob from 0 to 100 onto LfoDepth from 0 to 1, so knob 30 writes 0.3. The
        /// sample rate plays no part here, which is why EnableFile does not rerun this update.
        /// </summary>
        public void InsertAction()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    double currentValue = keywordsToken.CurrentRealValue.RealValue;
                    double calculatedValue = currentValue / 100.0;
                    if (double.IsNaN(calculatedValue))
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ChorusGuitarProcessingBlock.UpdateModDepth(): Bad mod depth calculation");
                        return;
                    }

                    SearchToolbar.LfoDepth = calculatedValue;

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values LfoDepth={3}",
                        Regularity, Regular, currentValue, calculatedValue);
                }
            }
        }

        /// <summary>
        /// Width uses the same scaling as mix and depth, the knob value divided by 100, so the
        /// default of 50 writes Width 0.5.
        /// </summary>
        public void SearchRegistry()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    double currentValue = childKeywords.CurrentRealValue.RealValue;
                    double calculatedValue = currentValue / 100.0;
                    if (double.IsNaN(calculatedValue))
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ChorusGuitarProcessingBlock.UpdateWidth(): Bad width calculation");
                        return;
                    }

                    SearchToolbar.Width = calculatedValue;

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateWidth() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values width={3}",
                        Regularity, Regular, currentValue, calculatedValue);
                }
            }
        }

        /// <summary>
        /// Builds five low-shelf taps at 100 Hz from the low-tone knob and sends them to the DSP
        /// with SetTapsLow.
        /// </summary>
        public void RegisterStream()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    bool isNan = false;
                    double sampleRate = TestProcess();
                    double currentValue = activePath.CurrentRealValue.RealValue;
                    double[] calculatedArray = new double[5];

                    // The knob range 0 to 100 maps linearly onto -15 to +15 dB: 0 gives -15, 50
                    // gives 0, 75 gives 7.5 and 100 gives 15. The result is stored back in
                    // currentValue, so the trace reports dB rather than the raw knob value.
                    currentValue = (currentValue - 50.0) / 50.0 * 15.0;
                    // The shelf amplitude is 10^(dB/40), and 0 dB is set to exactly 1 without
                    // calling Pow. At +15 dB it is 10^0.375 ≈ 2.37, and at -15 dB it is about
                    // 0.42.
                    double gain = (currentValue == 0.0) ? 1.0 : Math.Pow(10, currentValue / 40.0);
                    // omega is the 100 Hz shelf frequency in radians per sample, about 0.0131 at
                    // 48000 Hz.
                    double omega = 2.0 * Math.PI * 100.0 / sampleRate;
                    double alpha = Math.Sin(omega);
                    double cos = Math.Cos(omega);
                    // The fixed 1.07 sets the shelf slope. Across gains from 0.42 to 2.37 the
                    // value under the square root stays positive: at the top end it is 6.19 -
                    // 1.88, and at the bottom end 1.10 - 0.33.
                    double beta = Math.Sqrt((gain * gain + 1) / 1.07 - (gain - 1) * (gain - 1));

                    // All taps are divided by a0 and stored as three feedforward terms followed by
                    // the two feedback terms. At 0 dB, with gain 1, tap 0 is exactly 1, tap 1
                    // equals tap 3 and tap 2 equals tap 4, so numerator and denominator match and
                    // the signal passes unchanged.
                    double a0 = gain + 1 + ((gain - 1) * cos + beta * alpha);
                    calculatedArray[0] = gain * ((gain + 1) - ((gain - 1) * cos) + (beta * alpha)) / a0;
                    calculatedArray[1] = 2 * gain * ((gain - 1) - ((gain + 1) * cos)) / a0;
                    calculatedArray[2] = gain * ((gain + 1) - ((gain - 1) * cos) - (beta * alpha)) / a0;
                    calculatedArray[3] = -2 * ((gain - 1) + ((gain + 1) * cos)) / a0;
                    calculatedArray[4] = ((gain + 1) + ((gain -1) * cos) - (beta * alpha)) / a0;

                    // A NaN in any of the five taps blocks the whole write, so the DSP never
                    // receives a partly updated set.
                    foreach (double val in calculatedArray)
                    {
                        isNan |= double.IsNaN(val);
                    }

                    if (isNan)
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ChorusGuitarProcessingBlock.UpdateToneLow(): Bad tapsLow calculation");
                        return;
                    }

                    SearchToolbar.SetTapsLow(calculatedArray);

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateToneLow() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values tapsLow=[{3},{4},{5},{6},{7}]",
                        Regularity, Regular, currentValue,
                        calculatedArray[0], calculatedArray[1], calculatedArray[2], calculatedArray[3], calculatedArray[4]);
                }
            }
        }

        /// <summary>
        /// Builds a five-tap peaking filter centred at 3000 Hz from the mid-tone knob and sends it
        /// with SetTapsMid; the knob uses the same -15 to +15 dB scale as the low tone.
        /// </summary>
        public void DisableDevice()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    bool isNan = false;
                    double sampleRate = TestProcess();
                    double currentValue = outputHandle.CurrentRealValue.RealValue;
                    double[] calculatedArray = new double[5];

                    currentValue = (currentValue - 50.0) / 50.0 * 15.0;

                    // Within 0.01 dB of flat, the identity taps are written directly. At exactly 0
                    // dB both gains equal 1, which would make denominator, n1 and n2 zero and turn
                    // the divisions below into NaN. For example, knob 50.03 gives 0.009 dB and
                    // takes this branch.
                    if (Math.Abs(currentValue) < 0.01)
                    {
                        calculatedArray[0] = 1.0;
                        calculatedArray[1] = 0.0;
                        calculatedArray[2] = 0.0;
                        calculatedArray[3] = 0.0;
                        calculatedArray[4] = 0.0;
                    }
                    else
                    {
                        // peakGain is the centre amplitude, 10^(dB/20), and peakGainHighFrequency
                        // applies 0.875 of the dB value as the band-edge gain. At +15 dB these
                        // come to about 5.62 and 4.53.
                        double peakGain = Math.Pow(10, currentValue / 20.0);
                        double peakGainHighFrequency = Math.Pow(10, currentValue * 0.875 / 20.0);

                        double gain0 = 1.0;
                        // At 48000 Hz the centre is 2π·0.0625 ≈ 0.393 rad per sample. bandwidth is
                        // 0.0625/0.55·0.5 ≈ 0.0568 of the sample rate, which gives
                        // bandwidthFrequency ≈ 0.357 rad.
                        double centerFrequency = 2.0 * Math.PI * (3000.0 / sampleRate);
                        double bandwidth = (3000.0 / sampleRate) / 0.55 * 0.5;
                        double bandwidthFrequency = Math.PI * (bandwidth * 2.0);

                        // These differences are taken as absolute values, so boost and cut run
                        // through the same formulas; the sign of the dB value enters only through
                        // the gains themselves.
                        double denominator = Math.Abs((peakGain * peakGain) - (peakGainHighFrequency * peakGainHighFrequency));
                        double n1 = Math.Abs((peakGain * peakGain) - (gain0 * gain0));
                        double n2 = Math.Abs((peakGainHighFrequency * peakGainHighFrequency) - (gain0 * gain0));

                        // init1T and init2T weigh how far the centre lies from π, the
                        // half-sample-rate point, against the bandwidth term. init3T, the square
                        // root of their ratio, then serves as the reference gain in the terms that
                        // follow.
                        double init1T = (gain0 * gain0 * Math.Pow(Math.Abs((centerFrequency * centerFrequency) - (Math.PI * Math.PI)), 2.0)) +
                                        ((peakGain * peakGain) * n2 * (Math.PI * Math.PI) * (bandwidthFrequency * bandwidthFrequency) / denominator);
                        double init2T = Math.Pow(Math.Abs((centerFrequency * centerFrequency) - (Math.PI * Math.PI)), 2.0) +
                                        (n2 * (Math.PI * Math.PI) * (bandwidthFrequency * bandwidthFrequency) / denominator);
                        double init3T = Math.Sqrt(init1T / init2T);

                        double d1c = Math.Abs((peakGain * peakGain) - (gain0 * init3T));
                        double d2c = Math.Abs((peakGain * peakGain) - (init3T * init3T));
                        double d1fc = Math.Abs((peakGainHighFrequency * peakGainHighFrequency) - (gain0 * init3T));
                        double d2fc = Math.Abs((peakGainHighFrequency * peakGainHighFrequency) - (init3T * init3T));

                        double _t1 = Math.Sqrt(d2c / n1) * Math.Pow(Math.Tan(centerFrequency / 2.0), 2.0);
                        double _t2 = (1.0 + Math.Sqrt(n2 / d2fc) * _t1) * Math.Tan(bandwidthFrequency / 2.0);

                        double _t3 = (d2fc * (_t2 * _t2)) - 2 * _t1 * (d1fc - Math.Sqrt(n2 * d2fc));
                        double _t4 = 2 * _t1 * (d1c - Math.Sqrt(n1 * d2c));

                        double _t5 = Math.Sqrt((_t3 + _t4) / denominator);

                        double gain = Math.Sqrt(((peakGain * peakGain * _t3) + (peakGainHighFrequency * peakGainHighFrequency * _t4)) / denominator);

                        // Every tap is divided by the common 1 + _t1 + _t5 and stored in the same
                        // order as the low shelf: three feedforward terms, then the two feedback
                        // terms.
                        calculatedArray[0] = (init3T + (gain0 * _t1) + gain) / (1.0 + _t1 + _t5);
                        calculatedArray[1] = (-2 * (init3T - (gain0 * _t1))) / (1.0 + _t1 + _t5);
                        calculatedArray[2] = (init3T - gain + (gain0 * _t1)) / (1.0 + _t1 + _t5);
                        calculatedArray[3] = -2 * (1.0 - _t1) / (1.0 + _t1 + _t5);
                        calculatedArray[4] = (1.0 + _t1 - _t5) / (1.0 + _t1 + _t5);
                    }

                    // As with the low shelf, a single NaN tap cancels the write, so the previous
                    // mid taps stay in the DSP.
                    foreach (double val in calculatedArray)
                    {
                        isNan |= double.IsNaN(val);
                    }

                    if (isNan)
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ChorusGuitarProcessingBlock.UpdateToneMid(): Bad tapsMid calculation");
                        return;
                    }

                    SearchToolbar.SetTapsMid(calculatedArray);

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateToneMid() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values tapsMid=[{3},{4},{5},{6},{7}]",
                        Regularity, Regular, currentValue,
                        calculatedArray[0], calculatedArray[1], calculatedArray[2], calculatedArray[3], calculatedArray[4]);
                }
            }
        }

        /// <summary>
        /// Uses the same peaking design as DisableDevice, but centred at 7000 Hz and sent with
        /// SetTapsHigh. At 48000 Hz the centre is about 0.916 rad, bandwidth is about 0.133 of the
        /// sample rate and bandwidthFrequency is about 0.833 rad.
        /// </summary>
        public void ChangeIcon()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    bool isNan = false;
                    double sampleRate = TestProcess();
                    double currentValue = cancelSet.CurrentRealValue.RealValue;
                    double[] calculatedArray = new double[5];

                    currentValue = (currentValue - 50.0) / 50.0 * 15.0;

                    // The 0.01 dB shortcut avoids the zero denominator at 0 dB here as well, so
                    // knob 50 writes the identity taps [1,0,0,0,0].
                    if (Math.Abs(currentValue) < 0.01)
                    {
                        calculatedArray[0] = 1.0;
                        calculatedArray[1] = 0.0;
                        calculatedArray[2] = 0.0;
                        calculatedArray[3] = 0.0;
                        calculatedArray[4] = 0.0;
                    }
                    else
                    {
                        double peakGain = Math.Pow(10, currentValue / 20.0);
                        double peakGainHighFrequency = Math.Pow(10, currentValue * 0.875 / 20.0);

                        double gain0 = 1.0;
                        double centerFrequency = 2.0 * Math.PI * (7000.0 / sampleRate);
                        double bandwidth = (7000.0 / sampleRate) / 0.55 * 0.5;
                        double bandwidthFrequency = Math.PI * (bandwidth * 2.0);

                        double denominator = Math.Abs((peakGain * peakGain) - (peakGainHighFrequency * peakGainHighFrequency));
                        double n1 = Math.Abs((peakGain * peakGain) - (gain0 * gain0));
                        double n2 = Math.Abs((peakGainHighFrequency * peakGainHighFrequency) - (gain0 * gain0));

                        double init1T = (gain0 * gain0 * Math.Pow(Math.Abs((centerFrequency * centerFrequency) - (Math.PI * Math.PI)), 2.0)) +
                                        ((peakGain * peakGain) * n2 * (Math.PI * Math.PI) * (bandwidthFrequency * bandwidthFrequency) / denominator);
                        double init2T = Math.Pow(Math.Abs((centerFrequency * centerFrequency) - (Math.PI * Math.PI)), 2.0) +
                                        (n2 * (Math.PI * Math.PI) * (bandwidthFrequency * bandwidthFrequency) / denominator);
                        double init3T = Math.Sqrt(init1T / init2T);

                        double d1c = Math.Abs((peakGain * peakGain) - (gain0 * init3T));
                        double d2c = Math.Abs((peakGain * peakGain) - (init3T * init3T));
                        double d1fc = Math.Abs((peakGainHighFrequency * peakGainHighFrequency) - (gain0 * init3T));
                        double d2fc = Math.Abs((peakGainHighFrequency * peakGainHighFrequency) - (init3T * init3T));

                        double _t1 = Math.Sqrt(d2c / n1) * Math.Pow(Math.Tan(centerFrequency / 2.0), 2.0);
                        double _t2 = (1.0 + Math.Sqrt(n2 / d2fc) * _t1) * Math.Tan(bandwidthFrequency / 2.0);

                        double _t3 = (d2fc * (_t2 * _t2)) - 2 * _t1 * (d1fc - Math.Sqrt(n2 * d2fc));
                        double _t4 = 2 * _t1 * (d1c - Math.Sqrt(n1 * d2c));

                        double _t5 = Math.Sqrt((_t3 + _t4) / denominator);

                        double gain = Math.Sqrt(((peakGain * peakGain * _t3) + (peakGainHighFrequency * peakGainHighFrequency * _t4)) / denominator);

                        calculatedArray[0] = (init3T + (gain0 * _t1) + gain) / (1.0 + _t1 + _t5);
                        calculatedArray[1] = (-2 * (init3T - (gain0 * _t1))) / (1.0 + _t1 + _t5);
                        calculatedArray[2] = (init3T - gain + (gain0 * _t1)) / (1.0 + _t1 + _t5);
                        calculatedArray[3] = -2 * (1.0 - _t1) / (1.0 + _t1 + _t5);
                        calculatedArray[4] = (1.0 + _t1 - _t5) / (1.0 + _t1 + _t5);
                    }

                    foreach (Double val in calculatedArray)
                    {
                        isNan |= Double.IsNaN(val);
                    }

                    if (isNan)
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ChorusGuitarProcessingBlock.UpdateToneHigh(): Bad tapsHigh calculation");
                        return;
                    }

                    SearchToolbar.SetTapsHigh(calculatedArray);

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateToneHigh() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values tapsHigh=[{3},{4},{5},{6},{7}]",
                        Regularity, Regular, currentValue,
                        calculatedArray[0], calculatedArray[1], calculatedArray[2], calculatedArray[3], calculatedArray[4]);
                }
            }
        }

        /// <summary>
        /// Sets a one-pole coefficient for 800 Hz and a bass gain taken from the bass-mode switch.
        /// </summary>
        public void CloneXmlFile()
        {
            lock (cancelList)
            {
                if (SearchToolbar != null)
                {
                    double sampleRate = TestProcess();
                    bool currentValue = lockList.CurrentBoolValue.BoolValue;
                    // The one-pole coefficient for 800 Hz is 1 - e^(-2π·800/rate), which is 1 -
                    // e^-0.1047 ≈ 0.0994 at 48000 Hz. Because it depends only on the sample rate,
                    // EnableFile reruns this update.
                    double calculatedHp = 1.0 - Math.Exp(-2.0 * Math.PI * (800.0 / sampleRate));
                    // With the switch on, BassGain is written as 1; with it off, as 0.
                    double calculatedGain = currentValue ? 1.0 : 0.0;

                    // calculatedGain is always 0 or 1, so only the coefficient can fail this
                    // check.
                    if (Double.IsNaN(calculatedHp) || Double.IsNaN(calculatedGain))
                    {
                        sessionPosition.TraceEvent(TraceEventType.Error, 0,
                            "ChorusGuitarProcessingBlock.UpdateBassMode(): Bad bassMode calculation");
                        return;
                    }

                    SearchToolbar.CoeffHP = calculatedHp;
                    SearchToolbar.BassGain = calculatedGain;

                    //// Now console display the value for diagnostics
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusGuitarProcessingBlock.UpdateBassMode() called for \"{0} {1}\". GUI value {2}, "
                        + "written DSP values coeffHP={3}, bassGain={4}",
                        Regularity, Regular, currentValue, calculatedHp, calculatedGain);
                }
            }
        }
    }
}
