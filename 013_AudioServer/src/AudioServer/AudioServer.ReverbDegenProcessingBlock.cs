/*
 * Runs the Degen reverb processing block: it owns eight parameter functions and turns each one's
 * GUI value into the form the DSP processor takes. The constructor registers the functions through
 * StoreFunction, calls OrderDialog and AddResetFunction, and subscribes to sample-rate changes.
 * UncheckXmlFile takes a processor from the AddCommand.ReverbsDegen pool and ChangeConnection
 * returns it. Both, and every update method, lock previousSession, so a parameter write cannot
 * interleave with allocation or release. Each update method reads one function's current value,
 * converts it, writes one Processor property and traces both numbers. It does nothing while no
 * processor is held.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.FunctionViewer;

using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.AudioUtilsLib;

using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// A Generic Processing Block which implements a Reverb Degenerator
    /// </summary>
    internal class ActivityHelper : PackageDesigner
    {
        /// <summary>
        /// Static trace source shared by every block instance and by the function classes, which
        /// log through ActivityHelper.rootFont.
        /// </summary>
        public static readonly SeverityTraceSource rootFont = new SeverityTraceSource("ReverbDegenBlock");

        /// <summary>
        /// Room size maps 0..100 linearly onto 0.7..0.98, so 50 gives 0.5 * 0.28 + 0.7 = 0.84;
        /// damping is a plain percent-to-fraction conversion.
        /// </summary>
        private const double roomSizeOffset = 0.7, roomSizeScale = 0.28, dampingScale = 1.0;	// Room size : 0.7 to 0.98, damping 0.0 to 1.0
        /// <summary>
        /// Last value passed to DisconnectWindow; it is recorded even when no processor is held.
        /// </summary>
        private uint formatIndex;
        private readonly ReverbDegenMixFunction mixFunction;
        private readonly ReverbDegenPreDelayFunction preDelayFunction;
        private readonly DockingPaneTable roomSizeFunction;
        private readonly PartitionFactory dampingFunction;
        private readonly ReverbDegenTextureFunction textureFunction;
        private readonly GroupDictionary amountFunction;
        private readonly FileScope hpfFreqFunction;
        private readonly MethodHelper lpfFreqFunction;

        public ActivityHelper(AssignerRegularity name, int blockNum, AutoSection autoSection, LedColourType ledColour = LedColourType.Default)
            : base(name, blockNum, autoSection, ledColour, false)
        {
            // Every function gets function number 0, the block's category and this block as its
            // owner.
            StoreFunction(mixFunction = new ReverbDegenMixFunction("ReverbDegenMixFunction", blockNum, name, 0, this));
            StoreFunction(preDelayFunction = new ReverbDegenPreDelayFunction("ReverbDegenPreDelayFunction", blockNum, name, 0, this));
            StoreFunction(roomSizeFunction = new DockingPaneTable("ReverbDegenRoomSizeFunction", blockNum, name, 0, this));
            StoreFunction(dampingFunction = new PartitionFactory("ReverbDegenDampingFunction", blockNum, name, 0, this));
            StoreFunction(textureFunction = new ReverbDegenTextureFunction("ReverbDegenTextureFunction", blockNum, name, 0, this));
            StoreFunction(amountFunction = new GroupDictionary("ReverbDegenAmountFunction", blockNum, name, 0, this));
            StoreFunction(hpfFreqFunction = new FileScope("ReverbDegenHpfFreqFunction", blockNum, name, 0, this));
            StoreFunction(lpfFreqFunction = new MethodHelper("ReverbDegenLpfFreqFunction", blockNum, name, 0, this));

            OrderDialog("ReverbDegenIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            AddResetFunction("ReverbDegenReset");

            // Pre-delay and both filter frequencies depend on the sample rate, so a rate change
            // must recompute them.
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSessionSampleRateChanged;
        }

        private ReverbDegenProcess Processor
        {
            get
            {
                // The 'as' cast yields null when wrapperEnabled is null or holds another process
                // type, so the null checks below also cover a mismatched processor.
                return wrapperEnabled as ReverbDegenProcess;
            }
            set
            {
                wrapperEnabled = value;
            }
        }

        /// <summary>
        /// Should be extended to include any other initialisation 'get' for the process.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            // Uses the same lock as every update method, so allocation cannot interleave with a
            // parameter write.
            lock (previousSession)
            {
                Processor = AddCommand.ReverbsDegen.Allocate();
            }
        }

        /// <summary>
        /// Should be extended to include any other de-initialisation 'frees' for the process.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // Frees only a held processor and then clears it, so a second call frees nothing
                // and later updates skip their writes.
                if (Processor != null)
                {
                    AddCommand.ReverbsDegen.Free(Processor);
                }
                Processor = null;
            }
        }

        private void OnSessionSampleRateChanged(Object sender, EventArgs args)
        {
            // Only the three rate-dependent values are recomputed: pre-delay in samples, and the
            // HPF and LPF in radians per sample.
            EditView();
            EditNode();
            GenerateView();
        }

        /// <summary>
        /// returns the current session sample rate
        /// </summary>
        /// <returns>the session sample rate</returns>
        protected double GetSessionSampleRate()
        {
            // Read fresh on each call, so every conversion uses the rate in force at that moment.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Update mix
        /// </summary>
        public void ExitStub()
        {
            // Lock, then null check: without a processor the GUI value is not written and nothing
            // is kept for later.
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = mixFunction.CurrentRealValue.RealValue;
                    // Percent to fraction: 75 becomes 0.75.
                    float val2 = (float)(val / 100.0);
                    Processor.Mix = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI val {2}, written DSP value Mix={3}", Regularity, Regular, val, val2);
                }
            }
        }

        /// <summary>
        /// Update Pre-delay
        /// </summary>
        public void EditView()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = preDelayFunction.CurrentRealValue.RealValue;
                    // Milliseconds to whole samples; the int cast truncates, so 10.5 ms at 44100
                    // Hz gives 463.05 and writes 463.
                    int val2 = (int)((val / 1000.0) * GetSessionSampleRate());
                    Processor.PreDelay = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdatePreDelay() called for \"{0} {1}\". GUI value {2}, written DSP value PreDelay={3}",
                                                        Regularity, Regular,
                                                        val,
                                                        val2);
                }
            }
        }

        /// <summary>
        /// Update Room Size
        /// </summary>
        public void CleanCommand()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = roomSizeFunction.CurrentRealValue.RealValue;
                    // The result stays within 0.7..0.98 only while the GUI value stays within
                    // 0..100.
                    float val2 = (float)(val * 0.01 * roomSizeScale + roomSizeOffset);
                    Processor.RoomSize = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateRoomSize() called for \"{0} {1}\". GUI value {2}, written DSP value RoomSize={3}", Regularity, Regular, val, val2);
                }
            }
        }

        /// <summary>
        /// Update Damping
        /// </summary>
        public void SaveReference()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = dampingFunction.CurrentRealValue.RealValue;
                    // dampingScale is 1.0, so 40 becomes 0.4.
                    float val2 = (float)(val * 0.01 * dampingScale);
                    Processor.Damping = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateDamping() called for \"{0} {1}\". GUI value {2}, written DSP value Damping={3}",
                                                        Regularity, Regular, val, val2);
                }
            }
        }

        /// <summary>
        /// Update Texture
        /// </summary>
        public void AllocateTreeNode()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = textureFunction.CurrentRealValue.RealValue;
                    // The float cast rounds the fraction to single precision before it is squared
                    // in double.
                    double val2 = (float)(val / 100.0);
                    // Squaring bends the curve toward small values: 50 becomes 0.5 and then 0.25,
                    // and 10 becomes 0.01.
                    val2 = Math.Pow(val2, 2);
                    Processor.Texture = (float)(val2);
                    // The trace logs the squared value, not the raw fraction.
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateTexture() called for \"{0} {1}\". GUI value {2}, written DSP value Texture={3}",
                                                        Regularity, Regular, val, val2);
                }
            }
        }

        /// <summary>
        /// Update Amount
        /// </summary>
        public void GenerateBookmark()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = amountFunction.CurrentRealValue.RealValue;
                    double val2 = (float)(val / 100.0);
                    // Cubed rather than squared: 50 becomes 0.125 and 20 becomes 0.008.
                    val2 = Math.Pow(val2, 3);
                    Processor.Amount = (float)(val2);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateAmount() called for \"{0} {1}\". GUI value {2}, written DSP value Amount={3}",
                                                        Regularity, Regular, val, val2);
                }
            }
        }

        /// <summary>
        /// Update HPF
        /// </summary>
        public void EditNode()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = hpfFreqFunction.CurrentRealValue.RealValue;
                    // Hz to angular frequency in radians per sample, 2πf/fs: 1000 Hz at 48000 Hz
                    // gives about 0.1309.
                    float val2 = (float)(Math.PI * 2.0 * val / GetSessionSampleRate());
                    Processor.HpfFreq = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateHpfFreq() called for \"{0} {1}\". GUI value {2}, written DSP value HpfFreq={3}",
                                                        Regularity, Regular, val, val2);
                }
            }
        }

        /// <summary>
        /// Update LPF
        /// </summary>
        public void GenerateView()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = lpfFreqFunction.CurrentRealValue.RealValue;
                    // Same conversion as the HPF: 10000 Hz at 48000 Hz gives about 1.309.
                    float val2 = (float)(Math.PI * 2.0 * val / GetSessionSampleRate());
                    Processor.LpfFreq = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateLpfFreq() called for \"{0} {1}\". GUI val {2}, written DSP value LpfFreq={3}",
                                                        Regularity, Regular, val, val2);
                }
            }
        }

        /// <summary>
        /// Define the value of FormatIndex in the DSP process
        /// </summary>
        /// <param name="value">the required value</param>
        public override void DisconnectWindow(uint value)
        {
            // Stored before and outside the lock, so the value is kept even when no processor
            // exists.
            formatIndex = value;
            lock (previousSession)
            {
                if (Processor != null)
                {
                    Processor.FormatIndex = formatIndex;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "SetFormatIndex() called for \"{0} {1}\". Written DSP value FormatIndex={2}", Regularity, Regular, formatIndex);
                }
            }
        }
    }
}
