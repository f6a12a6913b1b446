/*
 * Runs a two-in, two-out chorus DSP process and keeps its parameters in step with five setting
 * functions built by the constructor. When a setting function's UpdateHardware fires, it calls the
 * matching Update method on its block, which reads the current GUI value, converts it and writes
 * it into the DSP process. DisposeMenu allocates the process and SaveFunction frees it. In this
 * file every read or write of the process happens under a lock on cancelList, and each Update
 * method does nothing while no process is held. The three chorus vocal functions at the end follow
 * the same pattern but call back into an ImageTree rather than a ChorusStereoBlock.
 */
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    /// <summary>
    /// Processing Block "Chorus Stereo".
    /// Stereo Chorus processing block.
    /// </summary>
    class ChorusStereoBlock : BitmapSettings
    {
        /// <summary>
        /// Logging trace source.
        /// </summary>
        public static readonly SeverityTraceSource logger = new SeverityTraceSource("ChorusStereoBlock");

        /// <summary>
        /// Release all resources.
        /// </summary>
        protected override void SaveFunction()
        {
            // Takes the same lock as DisposeMenu and the Update methods, so a parameter write
            // cannot run while the process is being freed.
            lock (cancelList)
            {
                // Free is called only when a process is held; clearing the reference afterwards
                // makes a repeated call a no-op and makes every Update method skip its write.
                if (m_chorusStereoProcess != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ChorusesStereo.Free(m_chorusStereoProcess);
                }
                m_chorusStereoProcess = null;
            }
        }


        /// <summary>
        /// Access to routing region object cast as subclass.
        /// </summary>
        private ChorusStereoProcess m_chorusStereoProcess
        {
            // Typed view over the base class's messageList; the "as" cast yields null if
            // messageList holds any other type, and the Update methods treat that the same as no
            // process.
            get { return messageList as ChorusStereoProcess; }
            set { messageList = value; }
        }


        /// <summary>
        /// Allocate the DSP chorus process.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // Once this assignment is visible under the lock, the Update methods start writing
                // to the new process; this method writes no parameter values itself.
                m_chorusStereoProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ChorusesStereo.Allocate();
            }
        }

        // Gui/Hardware settings.
        private readonly FileEventArgs m_function0;
        /// <summary>
        /// Each field is read by exactly one Update method: m_function0 by UpdateMix, m_function1
        /// by UpdateModRate, m_function2 by UpdateModDepth, m_function3 by UpdateWidth and
        /// m_function4 by UpdateVoices.
        /// </summary>
        private readonly ModRateFunction m_function1;
        private readonly DatabaseDictionary m_function2;
        private readonly WidthFunction m_function3;
        private readonly VoicesFunction m_function4;

        /// <summary>
        /// Every setting function is built with index 0 and a back reference to this block, so its
        /// UpdateHardware can call the matching Update method; StoreFunction then registers it with
        /// the base class.
        /// </summary>
        public ChorusStereoBlock(AssignerRegularity initParent, int initReason, AutoSection initSection, LedColourType initLedColour = LedColourType.Purple) : base(initParent, initReason, initSection, initLedColour)
        {
            // Construct components.
            // Parameter 1
            StoreFunction(m_function0 = new FileEventArgs("ChorusStereoMix", initReason, initParent, 0, this));

            // Parameter 2
            StoreFunction(m_function1 = new ModRateFunction("ChorusStereoModRate", initReason, initParent, 0, this));

            // Parameter 3
            StoreFunction(m_function2 = new DatabaseDictionary("ChorusStereoModDepth", initReason, initParent, 0, this));

            // Parameter 4
            StoreFunction(m_function3 = new WidthFunction("ChorusStereoWidth", initReason, initParent, 0, this));

            // Parameter 5
            StoreFunction(m_function4 = new VoicesFunction("ChorusStereoVoices", initReason, initParent, 0, this));
            // The switches reuse the base name "ChorusStereoVoices" of the voices function created
            // just above, and are built after it.
            makeVoicesSwitches(initParent, initReason);

            // Sets up the input drive using the reason count from PathLoader.OptionsHelper and the
            // shared FX-in legends.
            SelectDrive("ChorusStereoIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction("ChorusStereoReset");
        }

        /// <summary>
        /// Builds five EnumToSwitch objects under the shared base name "ChorusStereoVoices". Four
        /// of them each pin one fixed ChorusVoices value with a single legend. The fifth is given
        /// the whole ChorusVoicesLegends set and no fixed value. None of the objects is stored in a
        /// field here.
        /// </summary>
        private void makeVoicesSwitches(AssignerRegularity initParent, int initReason)
        {
            // Substitutes.
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", initParent, initReason, 0,
                "ChorusStereoVoicesTwo", new string[] { "2" }, ChorusVoices.Two);
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", initParent, initReason, 0,
                "ChorusStereoVoicesFour", new string[] { "4" }, ChorusVoices.Four);
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", initParent, initReason, 0,
                "ChorusStereoVoicesSix", new string[] { "6" }, ChorusVoices.Six);
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", initParent, initReason, 0,
                "ChorusStereoVoicesEight", new string[] { "8" }, ChorusVoices.Eight);
            new EnumToSwitch<ChorusVoices>("ChorusStereoVoices", initParent, initReason, 0,
                "ChorusStereoVoicesCycle", StandardLegends.ChorusVoicesLegends);
        }

        /// <summary>Number of output ports/channels.</summary>
        public override int NumOutputs { get { return 2; } }
        /// <summary>Number of input ports/channels.</summary>
        public override int NumInputs { get { return 2; } }

        /// <summary>
        /// Update DSP parameters from GUI/hardware settings.
        /// </summary>
        public void UpdateMix()
        {
            lock (cancelList)
            {
                if (m_chorusStereoProcess != null)
                {
                    double guiValue = m_function0.CurrentRealValue.RealValue;
                    // Scales the GUI percentage to a 0..1 factor, e.g. a GUI value of 75 is
                    // written as Mix = 0.75.
                    double dspValue = guiValue / 100.0;
                    m_chorusStereoProcess.Mix = dspValue;
                    logger.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusStereoProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        /// <summary>
        /// Update DSP parameters from GUI/hardware settings.
        /// </summary>
        public void UpdateModRate()
        {
            lock (cancelList)
            {
                if (m_chorusStereoProcess != null)
                {
                    double guiValue = m_function1.CurrentRealValue.RealValue;
                    // Passed through unchanged; ModRateFunction limits it to 0.01..10 with a
                    // default of 2, so LfoDelta starts at 2.
                    double dspValue = guiValue;
                    m_chorusStereoProcess.LfoDelta = dspValue;
                    logger.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusStereoProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values lfoDelta={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        /// <summary>
        /// Update DSP parameters from GUI/hardware settings.
        /// </summary>
        public void UpdateModDepth()
        {
            lock (cancelList)
            {
                if (m_chorusStereoProcess != null)
                {
                    double guiValue = m_function2.CurrentRealValue.RealValue;
                    // Divides by 100 and then halves, so a GUI value of 40 becomes 0.2 and a GUI
                    // value of 100 becomes the largest depth, 0.5.
                    double dspValue = (guiValue / 100.0) * 0.5;
                    m_chorusStereoProcess.LfoDepth = dspValue;
                    logger.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusStereoProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values lfoDepth={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        /// <summary>
        /// Update DSP parameters from GUI/hardware settings.
        /// </summary>
        public void UpdateWidth()
        {
            lock (cancelList)
            {
                if (m_chorusStereoProcess != null)
                {
                    double guiValue = m_function3.CurrentRealValue.RealValue;
                    // WidthFunction's range is 0..100, so the width written is 0..1, and its
                    // default of 100 gives 1.0.
                    double dspValue = guiValue / 100.0;
                    m_chorusStereoProcess.Width = dspValue;
                    logger.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusStereoProcessingBlock.UpdateWidth() called for \"{0} {1}\". GUI value {2}, written DSP values width={3}",
                        Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        /// <summary>
        /// Update DSP parameters from GUI/hardware settings.
        /// </summary>
        public void UpdateVoices()
        {
            lock (cancelList)
            {
                if (m_chorusStereoProcess != null)
                {
                    // Every branch of the switch below assigns all four locals, so each one is
                    // definitely assigned before it is written to the process.
                    double wetVol, voice1Vol, voice2Vol, voice3Vol;

                    ChorusVoices voices = m_function4.CurrentEnumValue.EnumValue;
                    // Each step up in voice count switches on one more voice volume and lowers
                    // wetVol. Two leaves only the fixed first voice on, Four adds voice1, Six adds
                    // voice2 and Eight adds voice3.
                    switch (voices)
                    {
                        case ChorusVoices.Two:
                            wetVol = 1.4125375446227544;
                            voice1Vol = 0;
                            voice2Vol = 0;
                            voice3Vol = 0;
                            break;
                        case ChorusVoices.Four:
                            wetVol = 1;
                            voice1Vol = 1;
                            voice2Vol = 0;
                            voice3Vol = 0;
                            break;
                        case ChorusVoices.Six:
                            wetVol = 0.7079457843841379;
                            voice1Vol = 1;
                            voice2Vol = 1;
                            voice3Vol = 0;
                            break;
                        case ChorusVoices.Eight:
                            wetVol = 0.5011872336272722;
                            voice1Vol = 1;
                            voice2Vol = 1;
                            voice3Vol = 1;
                            break;
                        // Any value outside the four named cases sets the wet volume and all
                        // optional voice volumes to zero and logs an error, but the zeros are
                        // still written to the process below.
                        default:
                            wetVol = 0;
                            voice1Vol = 0;
                            voice2Vol = 0;
                            voice3Vol = 0;
                            logger.TraceEvent(TraceEventType.Error, 0,
                                "ChorusStereoProcessingBlock.UpdateVoices(): ERROR: Invalid guiVoices {0}", voices);
                            break;
                    }

                    m_chorusStereoProcess.WetVol = wetVol;
                    // The first slot is fixed at 1.0, so the first voice is on in every case; for
                    // example, Six produces the array [1.0, 1, 1, 0].
                    m_chorusStereoProcess.SetVoiceVol(new double[] { 1.0, voice1Vol, voice2Vol, voice3Vol });
                    logger.TraceEvent(TraceEventType.Verbose, 0,
                        "ChorusStereoProcessingBlock.UpdateVoices() called for \"{0} {1}\". GUI value {2}, written DSP values wetVol={3}, voiceVol=[1.0,{4},{5},{6}]",
                        Regularity, Regular, voices, wetVol, voice1Vol, voice2Vol, voice3Vol);
                }
            }
        }
    }

    /// <summary>
    /// Chorus stereo "Voices" function.
    /// </summary>
    class VoicesFunction : EnumGenericFunction<ChorusVoices>
    {
        /// <summary>
        /// Display flags passed to the assigner function, which decide how this setting is shown.
        /// </summary>
        private const DisplayAs displayAs = DisplayAs.DisplayAsSwitch | DisplayAs.DisplayAsSwitch;
        private readonly ChorusStereoBlock m_fx;

        /// <summary>
        /// Static, so every VoicesFunction instance starts from the same default value, Four, which
        /// maps to wetVol 1 with one extra voice enabled.
        /// </summary>
        private static readonly EnumValueEventArgs<ChorusVoices> m_functionDefault
            = EnumValueEventArgs<ChorusVoices>.GetEnumValueEventArgs(ChorusVoices.Four);

        public VoicesFunction(string initBaseName, int initReason, AssignerRegularity initParent, int initIndex, ChorusStereoBlock initFx): base(m_functionDefault)
        {
            m_fx = initFx;
            // Attaches three helpers: the assigner built on ChorusVoicesLegends, snapshot storage
            // tied to the block's AutoSection, and master/slave grouping.
            SetFunctions(new EnumGenericAssignerFunction<ChorusVoices>(initBaseName, initParent, initReason, initIndex,//
                StandardLegends.ChorusVoicesLegends, this, displayAs), new SnapshotStorageGenericStorage(this, initFx.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            ChorusStereoBlock.logger.TraceEvent(TraceEventType.Verbose, 0, "ChorusStereoVoicesFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            // Any change of value ends in UpdateVoices, which recomputes the wet volume and the
            // whole voice-volume array from the new enum value.
            m_fx.UpdateVoices();
        }
    }

    /// <summary>
    /// Chorus stereo "Width" function.
    /// </summary>
    class WidthFunction : RealGenericFunction
    {
        private readonly ChorusStereoBlock m_fx;

        /// <summary>
        /// Static default of 100, the top of the 0..100 range passed to the base constructor, so a
        /// new width setting maps to a DSP width of 1.0.
        /// </summary>
        private static readonly RealValueEventArgs m_functionDefault = new RealValueEventArgs(100);

        public WidthFunction(string initBaseName, int initReason, AssignerRegularity initParent, int initIndex, ChorusStereoBlock initFx) : base(m_functionDefault, 0, 100, double.NaN, double.NaN)
        {
            m_fx = initFx;
            // Uses a knob assigner with the width legends and offset-based snapshot storage and
            // grouping, the same helper set as the other 0..100 functions here.
            SetFunctions(new KnobGenericAssignerFunction(initBaseName, initParent, initReason, initIndex,//
                DisplayAs.DisplayAsReal | DisplayAs.DisplayAsReal, StandardLegends.FxWidthLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, initFx.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            ChorusStereoBlock.logger.TraceEvent(TraceEventType.Verbose, 0, "ChorusStereoWidthFunction: Update Hardware called with value {0}", CurrentRealValue);
            m_fx.UpdateWidth();
        }
    }

    /// <summary>
    /// Chorus vocal "Mod Depth" function.
    /// </summary>
    class ChorusVocalModDepthFunction : RealGenericFunction
    {
        /// <summary>
        /// Holds an ImageTree rather than a ChorusStereoBlock, so its updates go to that object's
        /// methods instead of the stereo block's.
        /// </summary>
        private readonly ImageTree m_fx;

        /// <summary>
        /// Default of 11 within the 0..100 range given to the base constructor.
        /// </summary>
        private static readonly RealValueEventArgs m_functionDefault = new RealValueEventArgs(11);

        public ChorusVocalModDepthFunction(string initBaseName, int initReason, AssignerRegularity initParent, int initIndex, ImageTree initFx) : base(m_functionDefault, 0, 100, double.NaN, double.NaN)
        {
            m_fx = initFx;
            SetFunctions(new KnobGenericAssignerFunction(initBaseName, initParent, initReason, initIndex,//
                DisplayAs.DisplayAsReal | DisplayAs.DisplayAsReal, StandardLegends.ModDepthLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, initFx.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            ImageTree.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ChorusVocalModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Every change of this setting calls InsertAction on the ImageTree it was built with.
            m_fx.InsertAction();
        }
    }

    /// <summary>
    /// Chorus stereo "Mod Rate" function.
    /// </summary>
    class ModRateFunction : RealGenericFunction
    {
        private readonly ChorusStereoBlock m_fx;

        private static readonly RealValueEventArgs m_functionDefault = new RealValueEventArgs(2);

        /// <summary>
        /// Unlike the 0..100 functions, this one uses a logarithmic knob scale and factor-based
        /// snapshot storage and grouping. initColourFactor is handed on to the knob assigner and
        /// defaults to 1.0.
        /// </summary>
        public ModRateFunction(string initBaseName, int initReason, AssignerRegularity initParent, int initIndex, ChorusStereoBlock initFx, double initColourFactor = 1.0) : base(m_functionDefault, 0.01, 10, double.NaN, double.NaN)
        {
            m_fx = initFx;
            SetFunctions(new KnobGenericAssignerFunction(initBaseName, initParent, initReason, initIndex,//
                DisplayAs.DisplayAsReal, StandardLegends.ModRateLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, initColourFactor),
            new FactorRealSnapshotStorageGenericStorage(this, initFx.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            ChorusStereoBlock.logger.TraceEvent(TraceEventType.Verbose, 0, "ChorusStereoModRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Forwards to UpdateModRate, which copies the value straight into LfoDelta.
            m_fx.UpdateModRate();
        }
    }

    /// <summary>
    /// Chorus vocal "Mod Rate" function.
    /// </summary>
    class ChorusVocalModRateFunction : RealGenericFunction
    {
        private readonly ImageTree m_fx;

        /// <summary>
        /// Same 0.01..10 range and logarithmic knob as ModRateFunction, but with a default of 2.2.
        /// </summary>
        private static readonly RealValueEventArgs m_functionDefault = new RealValueEventArgs(2.2);

        public ChorusVocalModRateFunction(string initBaseName, int initReason, AssignerRegularity initParent, int initIndex, ImageTree initFx, double initColourFactor = 1.0) : base(m_functionDefault, 0.01, 10, double.NaN, double.NaN)
        {
            m_fx = initFx;
            SetFunctions(new KnobGenericAssignerFunction(initBaseName, initParent, initReason, initIndex,//
                DisplayAs.DisplayAsReal, StandardLegends.ModRateLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, initColourFactor),
            new FactorRealSnapshotStorageGenericStorage(this, initFx.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            ImageTree.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ChorusVocalModRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Every change of this setting calls AttachToolbox on the ImageTree it was built with.
            m_fx.AttachToolbox();
        }
    }

    /// <summary>
    /// Chorus vocal "Mix" function.
    /// </summary>
    class ChorusVocalMixFunction : RealGenericFunction
    {
        private readonly ImageTree m_fx;

        /// <summary>
        /// Default of 100, the top of its 0..100 range.
        /// </summary>
        private static readonly RealValueEventArgs m_functionDefault = new RealValueEventArgs(100);

        public ChorusVocalMixFunction(string initBaseName, int initReason, AssignerRegularity initParent, int initIndex, ImageTree initFx) : base(m_functionDefault, 0, 100, double.NaN, double.NaN)
        {
            m_fx = initFx;
            SetFunctions(new KnobGenericAssignerFunction(initBaseName, initParent, initReason, initIndex,//
                DisplayAs.DisplayAsReal | DisplayAs.DisplayAsReal, StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, initFx.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            ImageTree.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ChorusVocalMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            // Every change of this setting calls RebuildPartition on the ImageTree it was built
            // with.
            m_fx.RebuildPartition();
        }
    }
}
