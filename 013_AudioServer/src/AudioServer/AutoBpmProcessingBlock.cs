/*
 * Drives one auto-BPM DSP process and publishes the tempo it detects. The constructor creates and
 * stores the generic functions for every setting. Each Update method copies one function's current
 * value, converted where needed, into the process under ProcLock, and does nothing while no
 * process is allocated. DisposeMenu allocates the process and SaveFunction frees it, and both
 * refresh sharedPropertiesRegistry. A master listens on the shared data-push receiver only while
 * that registry holds a slave's process number. On each push it limits the tempo, shows it on
 * itself and its slaves, and forwards it to the screen link unless paused. SetTempo goes the other
 * way, injecting a pulse time and repeating on slaves.
 */
#pragma warning disable 1591

using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;
using System;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    internal class AutoBpmProcessingBlock : ProcessingBlock, IUpdater, IUpdaterSender, ISoloBusFeeder, ISoloableProc
    {
        public static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("AutoBpmBlock");

        #region FIELDS

        private readonly SignalTypeEnumGenericFunction signalType;
        private readonly PauseGenericFunction pauseBool;
        private readonly HpfFreqGenericFunction hpfFreq;
        private readonly LpfFreqGenericFunction lpfFreq;
        private readonly FiltInStateBoolGenericFunction filtInState;
        private readonly SensitivityGenericFunction sensitivity;
        private readonly SmoothingGenericFunction smoothing;
        private readonly MinBpmGenericRealNumberGenericFunction minBpm;
        private readonly MaxBpmGenericRealNumberGenericFunction maxBpm;
        private readonly SoloGenericFunction soloBool;
        private readonly AutoBpmGenericRealNumberGenericFunction _autoBpm;
        private readonly PRIRORA.AudioServer.Common.ProcessingBlockLib.GroupAwareMeterAssignerFunction beatMeterReg;
        private readonly AutoBpmTempoToScreenLink tempoToScreenLinkReg;

        /// <summary>
        /// This starts at 2000 and is kept within 120 to 2000 by RangeLimit in Updated, and a
        /// master also writes it into each slave's field.
        /// </summary>
        private float tempo;
        /// <summary>
        /// This is set through ISoloBusFeeder and read by UpdateBlocksSolo to decide whether this
        /// block feeds the given solo bus.
        /// </summary>
        private PRIRORA.NetworkTypes.SoloBusToFeed soloBusToFeed;

        #endregion

        #region GENERIC PROPERTIES

        /// <summary>
        /// This is null whenever Process is null or holds another process type, which is why every
        /// use checks for null inside ProcLock.
        /// </summary>
        private PRIRORA.AudioEngineLib.AutoBpmProcess p => Process as PRIRORA.AudioEngineLib.AutoBpmProcess;

        /// <summary>
        /// Of the two outputs, the solo path asks the process for output slot 1.
        /// </summary>
        public override int NumOutputs => 2;
        public override int NumInputs => 1;

        #endregion

        #region CONSTRUCTION

        public AutoBpmProcessingBlock(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, PRIRORA.NetworkTypes.AutoSection autoSection)
            : base(regularity, regular, autoSection, PRIRORA.NetworkTypes.LedColourType.Teal, false)
        {
            // The tempo starts at the upper end of the 120 to 2000 limits that Updated and
            // SetTempo apply.
            tempo = 2000;
            // This is the block's only tempo link: Updaters yields it, DisplayTempo converts
            // through it, and SetTempo takes its pulse time from it.
            tempoToScreenLinkReg = new AutoBpmTempoToScreenLink(
                regularity,
                regular,
                0,
                this,
                this,
                "AutoBpmTempoDelayTime",
                1000d, 120d, 2000d,
                "AutoBpmTempoLink",
                false,
                "AutoBpmDspDelayTime",
                "AutoBpmNote",
                PRIRORA.NetworkTypes.Enums.NoteValueUtilities.DefaultNoteValue,
                false,
                null);

            StoreFunction(
                signalType = new SignalTypeEnumGenericFunction("AutoBpmSignalType", regularity, regular, 0, this)
            );

            StoreFunction(
                pauseBool = new PauseGenericFunction("AutoBpmPause", regularity, regular, 0, this)
            );

            StoreFunction(
                hpfFreq = new HpfFreqGenericFunction("AutoBpmHpfFreq", regularity, regular, 0, this)
            );

            StoreFunction(
                lpfFreq = new LpfFreqGenericFunction("AutoBpmLpfFreq", regularity, regular, 0, this)
            );

            StoreFunction(
                sensitivity = new SensitivityGenericFunction("AutoBpmSensitivity", regularity, regular, 0, this)
            );

            StoreFunction(
                smoothing = new SmoothingGenericFunction("AutoBpmSmoothing", regularity, regular, 0, this)
            );

            // Both BPM functions get 30 and 500 here, and UpdateMinBpm and UpdateMaxBpm turn their
            // values into pulse lengths in milliseconds.
            StoreFunction(
                minBpm = new MinBpmGenericRealNumberGenericFunction("AutoBpmMinBpm", regularity, regular, 0, this, 30d, 500d)
            );

            StoreFunction(
                maxBpm = new MaxBpmGenericRealNumberGenericFunction("AutoBpmMaxBpm", regularity, regular, 0, this, 30d, 500d)
            );

            StoreFunction(
                filtInState = new FiltInStateBoolGenericFunction("AutoBpmFiltIn", regularity, regular, 0, this)
            );

            // Solo is stored with a yellow LED colour rather than the block's teal.
            StoreFunction(
                soloBool = new SoloGenericFunction("AutoBpmSolo", regularity, regular, 0, this, null, null, null, false),
                PRIRORA.NetworkTypes.LedColourType.Yellow
            );

            var solo = new PRIRORA.AssignerLib.Adaptors.LatchToMomentarySwitch("AutoBpmSolo", Regularity, Regular, 0, "AutoBpmSolo.Momentary", true);

            var signalTypeSwitch0 = new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.AutoBpmSignalType>(
                "AutoBpmSignalType",
                regularity,
                regular,
                0,
                "AutoBpmSignalTypeCycle",
                new[] { "Type", "Signal Type" },
                null, null, null, null, null,
                true, false);
            var signalTypeSwitch1 = new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.AutoBpmSignalType>(
                "AutoBpmSignalType",
                regularity,
                regular,
                0,
                "AutoBpmSimplePercussiveSignal",
                new[] { "Smpl", "Spml Perc", "Simple Percussive" },
                PRIRORA.NetworkTypes.AutoBpmSignalType.SIMPLE_PERCUSSIVE,
                null, null,
                true, false);
            var signalTypeSwitch2 = new PRIRORA.AssignerLib.EnumToSwitch<PRIRORA.NetworkTypes.AutoBpmSignalType>(
                "AutoBpmSignalType",
                regularity,
                regular,
                0,
                "AutoBpmComplexSignal",
                new[] { "Cplx", "Complex" },
                PRIRORA.NetworkTypes.AutoBpmSignalType.COMPLEX,
                null, null,
                true, false);

            // The detected BPM and the beat meter are stored with StoreAssignerFunction rather
            // than StoreFunction, and DisplayTempo sends values to displays through _autoBpm.
            StoreAssignerFunction(
                _autoBpm = new AutoBpmGenericRealNumberGenericFunction("AutoBpmDetectedBpm", regularity, regular, 0, 1000, 120, 2000, this)
            );

            StoreAssignerFunction(
                beatMeterReg = new AutoBpmBeatMeter("AutoBpmBeatMeter", regularity, regular, 0, this, null, 0, PRIRORA.NetworkTypes.DisplayAs.BeatMeter)
            );

            SelectDrive("AutoBpmIn", true, ProcessingBlockDefaults.Drive.InitialValue, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);
            DriveFunction.GenericAssignerFunction.SetInputValidity(PRIRORA.NetworkTypes.InputValidity.StereoIn, true);

            AddResetFunction("AutoBpmReset");

            // Only a master listens for slave-group changes, because only the master branch of
            // UpdateRegistry looks at slaves to choose a registry.
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                GroupingAwareFunction.SlaveGroupsChangedEvent += CopyRegistry;
            }
        }

        void CopyRegistry(object sender, System.EventArgs e)
        {
            UpdateRegistry();
        }

        /// <summary>
        /// This is the process number whose pushed value becomes the tempo. A slave stores its own
        /// process Num, a master copies the first set slave value, and null on a master means no
        /// push subscription.
        /// </summary>
        private int? sharedPropertiesRegistry = null;
        private void UpdateRegistry()
        {
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                // The first slave in GetSlaveBlocks order with a registry wins, and FirstOrDefault
                // on int? gives null when none has one; for example, slaves holding 4 and then 7
                // give 4.
                int? newRegistry = GroupingAwareFunction.GetSlaveBlocks()
                        .OfType<AutoBpmProcessingBlock>()
                        .Where(val => val.sharedPropertiesRegistry.HasValue)
                        .Select(val => val.sharedPropertiesRegistry)
                        .FirstOrDefault();

                // Only a switch between set and unset counts as a change. Moving from one number
                // to another keeps the subscription, and Updated still uses the new number because
                // it reads the field on each push.
                bool changed = (newRegistry.HasValue != sharedPropertiesRegistry.HasValue);

                sharedPropertiesRegistry = newRegistry;
                
                if (changed)
                {
                    // Removing before adding keeps at most one Updated handler on the static
                    // receiver, however often this runs.
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoBpmDataPushReceiver.DataReceived -= Updated;

                    if (sharedPropertiesRegistry.HasValue)
                    {
                        PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoBpmDataPushReceiver.DataReceived += Updated;
                    } 
                }
            }
            else if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsSlaveRegularity(Regularity))
            {
                // A slave with no allocated process records null. It then makes every master
                // recompute, so masters follow their slaves' allocation.
                sharedPropertiesRegistry = p?.Num ?? (int?)null;
                
                foreach (var block in GroupingAwareFunction.GetMasterBlocks().OfType<AutoBpmProcessingBlock>())
                {
                    block.UpdateRegistry();
                }
            }

        }

        #endregion

        #region UPDATE GENERIC

        /// <summary>
        /// This allocates a process from the shared AutoBpms pool under ProcLock and then
        /// republishes the registry so masters can start listening.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (ProcLock)
            {
                Process = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoBpms.Allocate();
                UpdateRegistry();
            }
        }

        /// <summary>
        /// The process is returned to the pool and Process is cleared inside the lock, so no Update
        /// method can write to it afterwards. Recomputing the registry then clears a slave's
        /// number.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (ProcLock)
            {
                if(p != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AutoBpms.Free(p);
                    Process = null;
                }
                UpdateRegistry();
            }
        }

        #endregion

        #region TEMPO

        /// <summary>
        /// This runs on each push while subscribed, which only a master ever is. It reads the slot
        /// named by sharedPropertiesRegistry and gives the same limited tempo to every slave, so
        /// slaves get their tempo only through here.
        /// </summary>
        private void Updated(PRIRORA.AudioEngineLib.AutoBpmDataPushReceiver rec)
        {
            if (sharedPropertiesRegistry.HasValue)
            {
                var rawValue = rec.GetValue(sharedPropertiesRegistry.Value);
                tempo = rawValue.RangeLimit(120, 2000);
                DisplayTempo();
                foreach (var slave in GroupingAwareFunction.GetSlaveBlocks().OfType<AutoBpmProcessingBlock>())
                {
                    slave.tempo = tempo;
                    slave.DisplayTempo();
                }
                // Pause only stops the screen link update; displays on this block and its slaves
                // still show the new tempo.
                if (!pauseBool.CurrentBoolValue.BoolValue)
                {
                    tempoToScreenLinkReg.UpdateScreen(tempo);
                }
            }
        }

        private void DisplayTempo()
        {
            // Displays get the tempo after ConvertTempo on the screen link, not the raw tempo
            // field.
            _autoBpm.SendToDisplays(new PRIRORA.NetworkTypes.RealValueEventArgs(tempoToScreenLinkReg.ConvertTempo(tempo)));
        }

        /// <summary>
        /// Storing the bus first and then refreshing the solo switch keeps the switch state in line
        /// with the new bus.
        /// </summary>
        void ISoloBusFeeder.SetSoloBusToFeed(PRIRORA.NetworkTypes.SoloBusToFeed busToFeed) {
            soloBusToFeed = busToFeed;
            soloBool.RefreshSoloState();
        }

        bool ISoloableProc.UpdateBlocksSolo(PRIRORA.NetworkTypes.AssignerRegularity reg, int r) {
            return PRIRORA.NetworkTypes.SoloFeedHelpers.FeedsSoloBus(soloBusToFeed, reg, r);
        }

        /// <summary>
        /// This reads the output slot under ProcLock and returns null while no process is
        /// allocated.
        /// </summary>
        int? ISoloableProc.UpdateProcBlockOutputSlot() {
            int? result = null;
            lock (ProcLock)
            {
                if(p != null)
                {
                    result = p.GetOutputSlot(1);
                }
            }
            return result;
        }

        void ISoloableProc.UpdateSwitch() {
            soloBool.RefreshSoloState();
        }

        PRIRORA.AudioServer.Common.AudioUtils.IPannerGains ISoloableProc.UpdatePanner() {
            return null;
        }

        PRIRORA.AudioServer.Common.AudioUtils.FormatComponent ISoloableProc.SoloFormatComponent {
            get {
                return FormatComponent;
            }
        }

        void IUpdater.UpdateTempo(int targetNumber) {
        }

        /// <summary>
        /// This is an iterator that yields the single screen link, so the sequence always has
        /// exactly one element.
        /// </summary>
        System.Collections.Generic.IEnumerable<ITempoLink> IUpdaterSender.Updaters {
            get {
                yield return tempoToScreenLinkReg;
            }
        }

        /// <summary>
        /// Example: bpm 120 stays 120 after RangeLimit and gives pulseMs 500. If that is below
        /// minBpm's current value it is written into minBpm, and if above maxBpm's it is written
        /// into maxBpm, before the pulse is injected.
        /// </summary>
        public void SetTempo(double bpm)
        {
            bpm = bpm.RangeLimit(120d, 2000d);
            var pulseMs = 60000d / bpm;

            if (pulseMs < minBpm.CurrentRealValue.RealValue)
            {
                minBpm.SetValue(new PRIRORA.NetworkTypes.RealValueEventArgs(pulseMs), false, PRIRORA.GenericFunctionLib.FunctionNewValueOrigin.Internal);
            }

            if (pulseMs > maxBpm.CurrentRealValue.RealValue)
            {
                maxBpm.SetValue(new PRIRORA.NetworkTypes.RealValueEventArgs(pulseMs), false, PRIRORA.GenericFunctionLib.FunctionNewValueOrigin.Internal);
            }

            lock (ProcLock)
            {
                if (p != null)
                {
                    // The injected value comes from ConvertToPulseTime on the screen link, not
                    // from pulseMs computed above.
                    p.InjectPulseTime(tempoToScreenLinkReg.ConvertToPulseTime(bpm));
                }
            }

            // Only a master recurses into its slaves, and a slave's own call goes further only if
            // its regularity also counts as master.
            if (PRIRORA.NetworkTypes.AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (var slave in GroupingAwareFunction.GetSlaveBlocks().OfType<AutoBpmProcessingBlock>())
                {
                    slave.SetTempo(bpm);
                }
            }
        }

        public void UpdateLpfFreq()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    // The filter frequency is written as a float straight from the function value,
                    // with no scaling, as in UpdateHpfFreq.
                    var value = (float)lpfFreq.CurrentRealValue.RealValue;
                    p.LpfFreq = value;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateLpfFreq() called for \"{0} {1}\". Written DSP value LpfFreq={2}", Regularity, Regular, value);
                }
            }
        }

        public void UpdateHpfFreq()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    var value = (float)hpfFreq.CurrentRealValue.RealValue;
                    p.HpfFreq = value;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateHpfFreq() called for \"{0} {1}\". Written DSP value HpfFreq={2}", Regularity, Regular, value);
                }
            }
        }

        public void UpdateFiltInState()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    var value = filtInState.CurrentBoolValue.BoolValue;
                    p.FiltInState = value;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateFiltInState() called for \"{0} {1}\". Written DSP value FiltInState={2}", Regularity, Regular, value);
                }
            }
        }

        public void UpdateSensitivity()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    var valueRaw = sensitivity.CurrentRealValue.RealValue;
                    // This turns a percent into a fraction: 0 to 100 on the knob becomes 0 to 1 in
                    // the process, so 75 becomes 0.75.
                    var valueScaled = (float)(valueRaw / 100);
                    p.Sensitivity = valueScaled;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateSensitivity() called for \"{0} {1}\". GUI value {2}, written DSP value Sensitivity={3}", Regularity, Regular, valueRaw, valueScaled);
                }
            }
        }

        public void UpdatePause()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    var value = pauseBool.CurrentBoolValue.BoolValue;
                    p.Pause = value;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdatePause() called for \"{0} {1}\". Written DSP value Pause={2}", Regularity, Regular, value);
                }
            }
        }

        public void UpdateUseFreqDomain()
        {
            // Only COMPLEX switches the process to the frequency domain, and every other signal
            // type writes false.
            var val = signalType.CurrentEnumValue.EnumValue == PRIRORA.NetworkTypes.AutoBpmSignalType.COMPLEX;

            // These validity updates run outside the lock and whether or not a process exists.
            // Sensitivity is disabled for COMPLEX, and the beat meter output is stereo for COMPLEX
            // and mono otherwise.
            sensitivity.GenericAssignerFunction.SetValidity(!val);
            beatMeterReg.SetOutputValidity(val ? PRIRORA.NetworkTypes.OutputValidity.StereoIn : PRIRORA.NetworkTypes.OutputValidity.MonoIn, true);

            lock (ProcLock)
            {
                if (p != null)
                {
                    p.UseFreqDomain = val;
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateUseFreqDomain() called for \"{0} {1}\". Written DSP value UseFreqDomain={2}", Regularity, Regular, val);
                }
            }
        }

        public void UpdateSmoothing()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    var valueRaw = smoothing.CurrentRealValue.RealValue;
                
                    // The same percent-to-fraction scaling as sensitivity applies here, so 50
                    // becomes 0.5.
                    var valueScaled = (float)(valueRaw / 100);
                
                    p.Smoothing = valueScaled;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateSmoothing() called for \"{0} {1}\". GUI value {2}, written DSP value Smoothing={3}", Regularity, Regular, valueRaw, valueScaled);
                }
            }
        }

        public void UpdateMinBpm()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    var valueRaw = minBpm.CurrentRealValue.RealValue;
                    // The lowest BPM sets the longest pulse, so the result goes to MaxPulseMs; for
                    // example, 60000 ms per minute divided by 30 bpm gives 2000.
                    var valueScaled = 60000d / valueRaw;
                
                    p.MaxPulseMs = valueScaled;
                
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateMinBpm() called for \"{0} {1}\". GUI value {2}, written DSP value MaxPulseMs={3}", Regularity, Regular, valueRaw, valueScaled);
                }
            }
        }

        public void UpdateMaxBpm()
        {
            lock (ProcLock)
            {
                if (p != null)
                {
                    var valueRaw = maxBpm.CurrentRealValue.RealValue;
                    // The highest BPM sets the shortest pulse, so the result goes to MinPulseMs;
                    // for example, 60000 / 500 bpm gives 120 ms.
                    var valueScaled = 60000d / valueRaw;

                    p.MinPulseMs = valueScaled;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "AutoBpmProcessingBlock.UpdateMaxBpm() called for \"{0} {1}\". GUI value {2}, written DSP value MinPulseMs={3}", Regularity, Regular, valueRaw, valueScaled);
                }
            }
        }

        #endregion

        #region POST-LOAD INITIALISATION
        public override void RemoveIcon()
        {
            base.RemoveIcon();
            // The beat meter refreshes its source information only after the base step has run.
            beatMeterReg.UpdateMeterSourceInfo();
        }
        #endregion
    }
}
