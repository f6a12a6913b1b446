/*
 * Drives one reverb processing block in the DSP engine from eight knob-backed controls. The
 * constructor creates the controls. When a control's value reaches hardware, it calls back into
 * one updater here. That updater converts the control's real value into the DSP unit and writes it
 * to the ReverbDegenProcess held in the inherited messageList. DisposeMenu and SaveFunction take
 * that process from the engine pool and return it. Every updater takes the same cancelList lock
 * and skips its write while no process is held. A sample-rate change re-runs the three updaters
 * whose results depend on the rate.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    class ContextInvoker : OptionsDesigner
    {
        #region Fields

        /// <summary>
        /// Room size maps the 0 to 100 knob onto 0.7 to 0.98 as value × 0.01 × RoomSizeScale +
        /// RoomSizeOffset, so 0 gives 0.7 and 100 gives 0.7 + 0.28 = 0.98.
        /// </summary>
        private const double RoomSizeOffset = 0.7;
        private const double RoomSizeScale = 0.28;
        /// <summary>
        /// A scale of 1.0 leaves damping as the plain fraction 0 to 1 of the knob's 0 to 100.
        /// </summary>
        private const double DampingScale = 1.0;

        /// <summary>
        /// Static and public because the eight control classes in ReverbFunctions.cs log through it
        /// as well; every message written through it here is Verbose.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ReverbDegenBlock");

        /// <summary>
        /// Last value passed to UncheckFunction; it is kept even when no process is held at the
        /// moment of the call.
        /// </summary>
        private uint formatIndex;
        /// <summary>
        /// One control per DSP parameter, each built in the constructor with this block as owner;
        /// each updater reads only its own control's CurrentRealValue.
        /// </summary>
        private readonly AssistantScope mixFunction;
        private readonly SelectionLoader preDelayFunction;
        private readonly FunctionProvider roomSizeFunction;
        private readonly ConnectionLoader dampingFunction;
        private readonly TeltanexLayout textureFunction;
        private readonly StubInvoker amountFunction;
        private readonly MenuItemOptions hpfFreqFunction;
        private readonly OutlineService lpfFreqFunction;

        #endregion

        #region Constructors

        /// <summary>
        /// Each control gets the same number and regularity, index 0 and this block as owner, and
        /// StoreFunction registers it with the base. The sample-rate subscription at the end keeps
        /// the pre-delay and filter values in step with the system rate.
        /// </summary>
        public ContextInvoker(AssignerRegularity regularity, int number, AutoSection autoSection, LedColourType ledColour = LedColourType.NotSet) : base(regularity, number, autoSection, ledColour)
        {
            StoreFunction(mixFunction = new AssistantScope("ReverbDegenMixFunction", number, regularity, 0, this));

            StoreFunction(preDelayFunction = new SelectionLoader("ReverbDegenPreDelayFunction", number, regularity, 0, this));

            StoreFunction(roomSizeFunction = new FunctionProvider("ReverbDegenRoomSizeFunction", number, regularity, 0, this));

            StoreFunction(dampingFunction = new ConnectionLoader("ReverbDegenDampingFunction", number, regularity, 0, this));

            StoreFunction(textureFunction = new TeltanexLayout("ReverbDegenTextureFunction", number, regularity, 0, this));

            StoreFunction(amountFunction = new StubInvoker("ReverbDegenAmountFunction", number, regularity, 0, this));

            StoreFunction(hpfFreqFunction = new MenuItemOptions("ReverbDegenHpfFreqFunction", number, regularity, 0, this));

            StoreFunction(lpfFreqFunction = new OutlineService("ReverbDegenLpfFreqFunction", number, regularity, 0, this));

            SelectDrive("ReverbDegenIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            base.AddResetFunction("ReverbDegenReset");

            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Typed view of the inherited messageList; the as cast yields null when messageList is
        /// empty or holds another type, and every updater treats null as no process to write to.
        /// </summary>
        private ReverbDegenProcess DegenProcess
        {
            get => messageList as ReverbDegenProcess;

            set => messageList = value;
        }

        #endregion

        #region Command Processing

        /// <summary>
        /// Takes a ReverbDegenProcess from the engine pool under cancelList, so no updater can be
        /// reading DegenProcess while it is being replaced.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                DegenProcess = DspEngine.AddCommand.ReverbsDegen.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool and clears the reference inside one lock. The updaters
        /// take the same lock, so none can write to a process after it has been freed. A second
        /// call finds null and skips Free.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    DspEngine.AddCommand.ReverbsDegen.Free(DegenProcess);
                }
                DegenProcess = null;
            }
        }

        /// <summary>
        /// Pre-delay, HPF and LPF are the only updaters that read TestProcess, so they are the ones
        /// re-run when the rate changes; the other five parameters do not depend on it.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            EnableProcess();
            ShowView();
            ToggleView();
        }

        /// <summary>
        /// Returns the current system sample rate as a double, read fresh on every call rather than
        /// cached.
        /// </summary>
        protected double TestProcess()
        {
            var currantSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate;
            double valueItem = currantSampleRate.GetRate();
            return valueItem;
        }

        #endregion

        #region Command Updater Functions

        /// <summary>
        /// The mix knob's 0 to 100 becomes a 0 to 1 fraction. The default 100 writes 1.0, and 25
        /// writes 0.25.
        /// </summary>
        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = mixFunction.CurrentRealValue.RealValue;
                    float addValue = (float)((valueOf) / 100.0);
                    DegenProcess.Mix = addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI val {2}, written DSP value Mix={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Treats the knob value as thousandths of a second and multiplies by the sample rate,
        /// giving a whole sample count; the int cast truncates toward zero. At 48000 the default
        /// 1000 gives 48000, and 2.5 gives 120.
        /// </summary>
        public void EnableProcess()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = preDelayFunction.CurrentRealValue.RealValue;

                    double maxValue = TestProcess();
                    int addValue = (int)(valueOf / 1000 * maxValue);

                    DegenProcess.PreDelay = addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdatePreDelay() called for \"{0} {1}\". GUI value {2}, written DSP value PreDelay={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// With the default 50 the formula gives 50 × 0.01 × 0.28 + 0.7 = 0.84.
        /// </summary>
        public void ShowResource()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = roomSizeFunction.CurrentRealValue.RealValue;
                    float addValue = (float)((valueOf * .01 * RoomSizeScale) + RoomSizeOffset);
                    DegenProcess.RoomSize = addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateRoomSize() called for \"{0} {1}\". GUI value {2}, written DSP value RoomSize={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// The damping knob's 0 to 100 becomes 0 to 1; the default 100 writes 1.0.
        /// </summary>
        public void RebuildAssistant()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = dampingFunction.CurrentRealValue.RealValue;

                    float addValue = (float)((valueOf * .01 * DampingScale));
                    DegenProcess.Damping = addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateDamping() called for \"{0} {1}\". GUI value {2}, written DSP value Damping={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Texture follows a square law, so the lower half of the knob moves the DSP value little.
        /// For example, 50 gives 0.5² = 0.25, and the default 0 gives 0.
        /// </summary>
        public void HidePath()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = textureFunction.CurrentRealValue.RealValue;
                    double addValue = (float)((valueOf / 100.0));
                    // The trace below logs this squared result as the written value, not the plain
                    // fraction.
                    addValue = Math.Pow(addValue, 2);
                    DegenProcess.Texture = (float)addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateTexture() called for \"{0} {1}\". GUI value {2}, written DSP value Texture={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Amount follows a cube law: 50 gives 0.125, 20 gives 0.008, and the default 100 gives
        /// 1.0.
        /// </summary>
        public void IncreaseActivator()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = amountFunction.CurrentRealValue.RealValue;

                    double addValue = (float)((valueOf / 100.0));
                    addValue = Math.Pow(addValue, 3);

                    DegenProcess.Amount = (float)addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateAmount() called for \"{0} {1}\". GUI value {2}, written DSP value Amount={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Turns the HPF cutoff into a normalised angular frequency, 2π × f / sample rate, in
        /// radians per sample. At 48000 the default 500 gives about 0.0654, and the minimum 20
        /// gives about 0.0026.
        /// </summary>
        public void ShowView()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = hpfFreqFunction.CurrentRealValue.RealValue;
                    double maxValue = TestProcess();
                    float addValue = (float)(((Math.PI * 2) * valueOf) / maxValue);
                    DegenProcess.HpfFreq = addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateHpfFreq() called for \"{0} {1}\". GUI value {2}, written DSP value HpfFreq={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Uses the same conversion as ShowView for the LPF. At 48000 the default 10000 gives about
        /// 1.309, and the maximum 22000 gives about 2.880.
        /// </summary>
        public void ToggleView()
        {
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    double valueOf = lpfFreqFunction.CurrentRealValue.RealValue;
                    double maxValue = TestProcess();
                    float addValue = (float)(((Math.PI * 2) * valueOf) / maxValue);
                    DegenProcess.LpfFreq = addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbDegenProcessingBlock.UpdateLpfFreq() called for \"{0} {1}\". GUI val {2}, written DSP value LpfFreq={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Stores the index before taking the lock, so the field always holds the latest value. The
        /// write to the DSP happens only while a process is allocated.
        /// </summary>
        public override void UncheckFunction(uint value)
        {
            formatIndex = value;
            lock (cancelList)
            {
                if (DegenProcess != null)
                {
                    DegenProcess.FormatIndex = formatIndex;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "SetFormatIndex() called for \"{0} {1}\". Written DSP value FormatIndex={2}", Regularity, Regular, formatIndex);
                }
            }
        }

        #endregion
    }
}
