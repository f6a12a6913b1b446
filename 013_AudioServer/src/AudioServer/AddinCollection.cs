/*
 * Connects a bus compressor's panel controls to a DSP processing block that is borrowed from a
 * shared pool only while the compressor is active. The constructor creates and registers one
 * function object per parameter, builds preset and cycle switches for the attack, release and
 * ratio enums, and subscribes to sample-rate changes. Each public update method reads one
 * control's current value under lastCaptionAndparentLock, converts it to DSP units and writes it
 * to the block. The update methods do nothing while no block is held. HideBookmark and SelectPath
 * take and return the block under that same lock, and ClearDialog removes the sample-rate
 * subscription.
 */
using System;
using System.Linq;
using System.Diagnostics;

using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;

using PRIRORA.AudioServer.Common.ComponentComms;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer
{
    // Note: This has to be thread safe because code in here may be modifying the
    //       BusCompProcessingBlock from the control thread.  The lock taken and used
    //       is the lock taken by BusCompProcessingBlock to ensure safety.

    internal class AddinCollection : SymbolFactory, MenuHelper, SymbolManager
    {

        /// <summary>
        /// Shared by every instance; each trace message includes Regularity and Regular so entries
        /// from different compressors can be told apart.
        /// </summary>
        public static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("BusCompBlock");

        /// <summary>
        /// Each parameter function is created, stored in its readonly field and registered with the
        /// base in one expression, with sub-index 0 and this instance as owner. The first seven
        /// constructors take index before regularity and the next three take regularity first, so
        /// keep each type's argument order when adding functions.
        /// </summary>
        public AddinCollection(AssignerRegularity regularity, int index, AutoSection autoSection, LedColourType colour = LedColourType.Bright) :
            base(regularity, index, autoSection, colour, true)
        {
            StoreFunction(mixFunction = new VectorManager("BusCompMix", index, regularity, 0, this));

            StoreFunction(inputGainFunction = new NodeTree("BusCompInputGain", index, regularity, 0, this));

            StoreFunction(thresholdFunction = new ImageFactory("BusCompThreshold", index, regularity, 0, this));
            StoreFunction(makeUpFunction = new AssemblyService("BusCompMakeUp", index, regularity, 0, this));

            StoreFunction(attackFunction = new PathQueue("BusCompAttack",index, regularity, 0, this));
            StoreFunction(releaseFunction = new StoreSerializer("BusCompRelease", index, regularity, 0, this));
            StoreFunction(ratioFunction = new NetworkQueue("BusCompRatio", index, regularity, 0, this));

            StoreFunction(useExternalKeyFunction = new DeploymentDictionary("BusCompUseExternalKey", regularity, index, 0, this));
            
            StoreFunction(scHpfFreqFunction = new ProcessOptions("BusCompScHpfFreq", regularity, index, 0, this));
            // The sidechain listen function is registered with an explicit LED colour rather than
            // the instance colour passed to the constructor.
            StoreFunction(scListenFunction = new AssemblyContext("BusCompScListen", regularity, index, 0, this), (LedColourType)7);
            
            // Adds a momentary variant named BusCompMomentaryScListen bound to the BusCompScListen
            // function; it is built from the Regularity and Regular properties rather than the
            // constructor arguments.
            var tsstLatchToMomentarySwitch = new LatchToMomentarySwitch("BusCompScListen", Regularity, Regular, 0, "BusCompMomentaryScListen", true);

            // Creates the preset and cycle switches that act on the attack, release and ratio enum
            // functions by function name.
            LinkAttackFunctions(regularity, index);
            LinkReleaseFunctions(regularity, index);
            LinkRatioFunctions(regularity, index);

            ReduceToolbar("BusCompIn",
                         true,
                         PaneStream.XmlFileInvoker.parentLock,
                         StandardLegends.FxInLegends);

            AddResetFunction("BusCompReset");

            // The meter is registered through StoreAssignerFunction rather than StoreFunction, and
            // it receives the base's grouping-aware function, unlike the parameter functions
            // above.
            StoreAssignerFunction(meterFunction = new DriveScope("BusCompMeter", regularity, index, 0, this, base.m_groupingAwareFunction));

            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;
        }

        // This is a convenience method to save nasty casting from routine to routine
        private BusCompProcess BusComp
        {
            // The as-cast yields null when nothing is held or the stored object is not a
            // BusCompProcess, so the null check in every update method covers both cases.
            get { return keywordsInitializedAndparentLock as BusCompProcess; }
            set { keywordsInitializedAndparentLock = value; }
        }

        // When the sample rate changes we need to reset critial values
        private void OnSampleRateChanged(Object sender, EventArgs e)
        {
            // Attack and release are the only coefficients in this class computed from the sample
            // rate, so they are the only ones refreshed here.
            attackFunction.RefreshHardware();
            releaseFunction.RefreshHardware();
        }

        // Link Attack functions
        private void LinkAttackFunctions(AssignerRegularity regularity, int index)
        {
            // Each preset switch sets the shared BusCompAttack function to one enum value and
            // shows the given legend, so pressing any of them changes the same parameter.
            var tsstAttack0Point1 = new EnumToSwitch<BusCompAttack>("BusCompAttack", regularity, index, 0, "BusCompAttackPointOneMs", new string[1] { "0.1" }, BusCompAttack.Attack0Point1Ms);
            var tsstAttack0Point3 = new EnumToSwitch<BusCompAttack>("BusCompAttack", regularity, index, 0, "BusCompAttackPointThreeMs", new string[1] { "0.3" }, BusCompAttack.Attack0Point3Ms);
            var tsstAttack1       = new EnumToSwitch<BusCompAttack>("BusCompAttack", regularity, index, 0, "BusCompAttackOneMs", new string[1] { "1" }, BusCompAttack.Attack1Ms);
            var tsstAttack3       = new EnumToSwitch<BusCompAttack>("BusCompAttack", regularity, index, 0, "BusCompAttackThreeMs", new string[1] { "3" }, BusCompAttack.Attack3Ms);
            var tsstAttack10      = new EnumToSwitch<BusCompAttack>("BusCompAttack", regularity, index, 0, "BusCompAttackTenMs", new string[1] { "10" }, BusCompAttack.Attack10Ms);
            var tsstAttack30      = new EnumToSwitch<BusCompAttack>("BusCompAttack", regularity, index, 0, "BusCompAttackThirtyMs", new string[1] { "30" }, BusCompAttack.Attack30Ms);
            // The cycle switch has no legend and is given every enum value; Enum.GetValues returns
            // them ordered by underlying value, so a new enum member joins the cycle
            // automatically.
            var tsstAttackCycle   = new EnumToSwitch<BusCompAttack>("BusCompAttack", regularity, index, 0, "BusCompCycleAttack", null, ((BusCompAttack[])Enum.GetValues(typeof(BusCompAttack))).Cast<BusCompAttack>().ToList());
        }

        // Link Release functions
        private void LinkReleaseFunctions(AssignerRegularity regularity, int index)
        {
            var tsstRelease0Point1 = new EnumToSwitch<BusCompRelease>("BusCompRelease", regularity, index, 0, "BusCompReleasePointOneSec", new string[1] {"0.1"}, BusCompRelease.Release0Point1Secs);
            var tsstRelease0Point3 = new EnumToSwitch<BusCompRelease>("BusCompRelease", regularity, index, 0, "BusCompReleasePointThreeSec", new string[1] { "0.3" }, BusCompRelease.Release0Point3Secs);
            var tsstRelease0Point6 = new EnumToSwitch<BusCompRelease>("BusCompRelease", regularity, index, 0, "BusCompReleasePointSixSec", new string[1] { "0.6" }, BusCompRelease.Release0Point6Secs);
            var tsstRelease1Point2 = new EnumToSwitch<BusCompRelease>("BusCompRelease", regularity, index, 0, "BusCompReleaseOnePointTwoSec", new string[1] { "1.2" }, BusCompRelease.Release1Point2Secs);
            // Auto is offered as an ordinary preset; OrderCondition turns this value into the
            // separate AutoRelease flag.
            var tsstReleaseAuto = new EnumToSwitch<BusCompRelease>("BusCompRelease", regularity, index, 0, "BusCompReleaseAuto", new string[1] { "Auto" }, BusCompRelease.ReleaseAuto);

            // Cycles through every BusCompRelease value in underlying-value order, including Auto.
            var tsstReleaseCycle =
                new EnumToSwitch<BusCompRelease>
                (
                    "BusCompRelease",
                    regularity,
                    index,
                    0,
                    "BusCompCycleRelease",
                    null,
                    ((BusCompRelease[])Enum.GetValues(typeof(BusCompRelease))).Cast<BusCompRelease>().ToList()
                );
        }

        // Link Ratio functions
        private void LinkRatioFunctions(AssignerRegularity regularity, int index)
        {
            // Only three ratios have presets; each value must also have a case in AddContext,
            // otherwise zero coefficients are written.
            var tsstRatio2 = new EnumToSwitch<BusCompRatio>("BusCompRatio", regularity, index, 0, "BusCompRatioTwo", new string[1] { "2" }, BusCompRatio.Ratio2);
            var tsstRatio4 = new EnumToSwitch<BusCompRatio>("BusCompRatio", regularity, index, 0, "BusCompRatioFour", new string[1] { "4" }, BusCompRatio.Ratio4);
            var tsstRatio20 = new EnumToSwitch<BusCompRatio>("BusCompRatio", regularity, index, 0, "BusCompRatioTwenty", new string[1] { "20" }, BusCompRatio.Ratio20);
            // Steps through all BusCompRatio values in underlying-value order.
            var tsstRatioCycle = new EnumToSwitch<BusCompRatio>("BusCompRatio", regularity, index, 0, "BusCompCycleRatio", null, ((BusCompRatio[])Enum.GetValues(typeof(BusCompRatio))).Cast<BusCompRatio>().ToList());
        }

        // We allocate the buscomp block on demand (when NumEnabled goes from 0 to non-zero)
        // and return it (when NumEnabled goes from non-zero to 0).
        protected override void HideBookmark()
        {
            // Serialises the swap of the block with the update methods, which read BusComp under
            // this same lock.
            lock (lastCaptionAndparentLock)
            {
                BusComp = AddCommand.BusComps.Allocate();
            }
        }

        /// <summary>
        /// Returns the block to the pool and clears the reference, so later update calls write
        /// nothing until a block is allocated again; the null check lets this run safely when
        /// nothing is held.
        /// </summary>
        protected override void SelectPath()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                    AddCommand.BusComps.Free(BusComp);
                BusComp = null;
            }
        }

        /// <summary>
        /// Unsubscribes first, because the settings viewer's event would otherwise keep this
        /// instance referenced and keep calling OnSampleRateChanged after teardown.
        /// </summary>
        public override void ClearDialog()
        {
            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged -= OnSampleRateChanged;
            base.ClearDialog();
            // The meter is cleaned up after the base teardown.
            meterFunction.DeleteProject();
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        // Returns the sample rate as a double.
        protected double JoinSolution()
        {
            // Read on every call, so attack and release always use the rate that is current at the
            // time of the update.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        public void IncreaseDevice()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    double guiThreshold = thresholdFunction.CurrentRealValue.RealValue;

                    // A linear map from the GUI value: 0 gives 4.6, 10 gives 0.0 and -10 gives
                    // 9.2, so a higher GUI value writes a smaller coefficient.
                    double dspThreshold = guiThreshold * -0.46 + 4.6;

                    BusComp.ThresholdCoeff = dspThreshold;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                                            "BusCompProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
                                            Regularity, Regular, guiThreshold, dspThreshold);
                }
            }
        }

        public void FindDomain()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    double guiMakeUp = makeUpFunction.CurrentRealValue.RealValue;
                    // Converts decibels to an amplitude ratio: 0 dB gives 1.0, 6 dB gives about
                    // 1.995 and -20 dB gives 0.1.
                    double dspMakeUp = Math.Pow(10.0, guiMakeUp / 20.0);
                    BusComp.MakeUpCoeff = dspMakeUp;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                                            "BusCompProcessingBlock.UpdateMakeUp() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
                                            Regularity, Regular, guiMakeUp, dspMakeUp);
                }
            }
        }

        public void SearchFunction()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    double sampleRate = JoinSolution();

                    // The table below holds per-sample values at the 44.1 kHz reference rate;
                    // shorter attack times map to larger values.
                    BusCompAttack guiAttack = attackFunction.CurrentEnumValue.EnumValue;

                    double regularAttackMs;

                    switch (guiAttack)
                    {
                        case BusCompAttack.Attack0Point1Ms: regularAttackMs = 0.07256; break;
                        case BusCompAttack.Attack0Point3Ms: regularAttackMs = 0.03628; break;
                        case BusCompAttack.Attack1Ms: regularAttackMs = 0.01451; break;
                        case BusCompAttack.Attack3Ms: regularAttackMs = 0.00508; break;
                        case BusCompAttack.Attack10Ms: regularAttackMs = 0.00145; break;
                        case BusCompAttack.Attack30Ms: regularAttackMs = 0.00044; break;

                        // An unknown value writes a zero coefficient and logs an error rather than
                        // throwing, so the block keeps running.
                        default:
                            regularAttackMs = 0.0;
                            sessionHandle.TraceEvent(TraceEventType.Error, 0,
                                            "BusCompProcessingBlock.UpdateAttack(): ERROR: Invalid guiAttack {0}", guiAttack);
                            break;

                    }

                    // Example at 48 kHz with 1 ms: 0.01451 × 44100 = 639.891, and dividing by
                    // 48000 gives an AttackCoeff of about 0.01333 and a FastAttack of about
                    // 0.02666. At 44.1 kHz the table value passes through unchanged.
                    regularAttackMs = (regularAttackMs * 44100.0); // We have the 'per sample' value, we want it 'per 44,100 samples'

                    // Silly though it is, we have been using old nominal sample rates to calculate our coefficients, so
                    // scale them to the current sample rate to retain backwards compatibility.

                    double attackCoeff = regularAttackMs / sampleRate;

                    double fastAttack = attackCoeff * 2.0;

                    // Does not depend on the attack setting; OrderCondition writes the same
                    // formula, so whichever update runs last leaves the same value (0.00001 at 48
                    // kHz).
                    double slowAttRel = 0.48000000000000004 / sampleRate;

                    // All three are written inside the lock, so the block never holds a mix of
                    // coefficients from two different settings.
                    BusComp.AttackCoeff = attackCoeff;
                    BusComp.FastAttack = fastAttack;
                    BusComp.SlowAttRel = slowAttRel;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                                            "BusCompProcessingBlock.UpdateAttack() called for \"{0} {1}\". GUI value {2}, written DSP values AttackCoeff {3}, FastAttack {4} and SlowAttRel {5}",
                                            Regularity, Regular, guiAttack, attackCoeff, fastAttack, slowAttRel);
                }
            }
        }

        public void OrderCondition()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    double sampleRate = JoinSolution();

                    BusCompRelease guiRelease = releaseFunction.CurrentEnumValue.EnumValue;

                    double regularReleaseMs;
                    // Set only by the Auto case; every other value, including an invalid one,
                    // clears AutoRelease.
                    bool isAuto = false;

                    switch (guiRelease)
                    {
                        case BusCompRelease.Release0Point1Secs: regularReleaseMs = 0.0002; break;
                        case BusCompRelease.Release0Point3Secs: regularReleaseMs = 0.00015; break;
                        case BusCompRelease.Release0Point6Secs: regularReleaseMs = 0.00009; break;
                        case BusCompRelease.Release1Point2Secs: regularReleaseMs = 0.00005; break;
                        // Auto uses the same coefficient as 1.2 s and additionally raises the
                        // AutoRelease flag.
                        case BusCompRelease.ReleaseAuto:        regularReleaseMs = 0.00005; isAuto = true; break;

                        // An unknown value writes a zero release coefficient and logs an error.
                        default:
                            regularReleaseMs = 0.0;
                            sessionHandle.TraceEvent(TraceEventType.Error, 0,
                                            "BusCompProcessingBlock.UpdateRelease(): ERROR: Invalid guiRelease {0}", guiRelease);
                            break;

                    }

                    // The block takes the flag as a double, 1.0 for on and 0.0 for off.
                    double autoRelease = isAuto ? 1.0 : 0.0;

                    // Example for 0.6 s at 48 kHz: 0.00009 × 44100 / 48000 ≈ 0.0000827, while
                    // FastRelease is 24 / 48000 = 0.0005 whatever release is selected.
                    double releaseCoeff = (regularReleaseMs * 44100.0) / sampleRate;
                    double fastRelease = 24.0 / sampleRate;
                    // Recomputed here as well, so a release update alone leaves SlowAttRel
                    // consistent with the current rate.
                    double slowAttRel = 0.48000000000000004 / sampleRate;

                    BusComp.AutoRelease = autoRelease;
                    BusComp.ReleaseCoeff = releaseCoeff;
                    BusComp.FastRelease = fastRelease;
                    BusComp.SlowAttRel = slowAttRel;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                                            "BusCompProcessingBlock.UpdateRelease() called for \"{0} {1}\". GUI value {2}, written DSP values AutoRelease {3}, ReleaseCoeff {4}, FastRelease {5} and SlowAttRel {6}",
                                            Regularity, Regular, guiRelease, autoRelease, releaseCoeff, fastRelease, slowAttRel);
                }
            }
        }

        public void AddContext()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    BusCompRatio guiRatio = ratioFunction.CurrentEnumValue.EnumValue;

                    double dspRatioOffset;
                    double dspRatioGain;

                    // Each ratio selects an offset and gain pair from a fixed table, and both
                    // halves are written together under the lock.
                    switch (guiRatio)
                    {
                        case BusCompRatio.Ratio2: dspRatioOffset = 0;
                                                  dspRatioGain = 0.05956621435290105; 
                            break;
                        case BusCompRatio.Ratio4: dspRatioOffset = 3350000;
                                                  dspRatioGain = 0.33496543915782767;
                            break;
                        case BusCompRatio.Ratio20: dspRatioOffset = 5310000;
                                                  dspRatioGain = 0.8709635899560806;
                            break;

                        // Both coefficients are zeroed for an unknown ratio, and an error is
                        // logged.
                        default:
                            dspRatioOffset = 0;
                            dspRatioGain = 0.0;
                            sessionHandle.TraceEvent(TraceEventType.Error, 0,
                                            "BusCompProcessingBlock.UpdateRatio(): ERROR: Invalid guiRatio {0}", guiRatio);
                            break;
                    }

                    BusComp.RatioOffsetCoeff = dspRatioOffset;
                    BusComp.RatioGainCoeff = dspRatioGain;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                                            "BusCompProcessingBlock.UpdateRatio() called for \"{0} {1}\". GUI value {2}, written DSP values RatioOffsetCoeff {3} and RatioGainCoeff {4}",
                                            Regularity, Regular, guiRatio, dspRatioOffset, dspRatioGain);                    
                }
            }
        }

        public void DisableControl()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    double guiInputGain = inputGainFunction.CurrentRealValue.RealValue;
                    // The GUI value goes through ProcessingBlockUtils.DBToGain before it is
                    // written.
                    double dspInputGain = ProcessingBlockUtils.DBToGain(guiInputGain);
                    BusComp.InputGain = dspInputGain;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                                            "BusCompProcessingBlock.UpdateInputGain() called for \"{0} {1}\". GUI value {2}, written DSP value InputGain={3}",
                                            Regularity, Regular, guiInputGain, dspInputGain);
                }
            }
        }

        public void AttachDirectory()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    double guiMix = mixFunction.CurrentRealValue.RealValue;
                    // Percent to fraction, so 100 becomes 1.0 and 50 becomes 0.5.
                    double dspMix = guiMix/100.0;
                    BusComp.Mix = dspMix;
                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0,
                                            "BusCompProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value Mix={3}",
                                            Regularity, Regular, guiMix, dspMix);
                }
            }
        }

        public void ExitVector()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    // Copied to the block unchanged, with no conversion.
                    bool useExtrenalKey = useExternalKeyFunction.CurrentBoolValue.BoolValue;
                    BusComp.UseExternalKey = useExtrenalKey;
                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"", useExtrenalKey, Regularity, Regular);
                }

            }
        }

        public void CloseAspect()
        {
            lock (lastCaptionAndparentLock)
            {
                if (BusComp != null)
                {
                    // Written in hertz as shown, with no sample-rate scaling, unlike attack and
                    // release.
                    BusComp.ScHpfFreqHz = scHpfFreqFunction.CurrentRealValue.RealValue;
                    // The trace reads the value back from the block rather than from the function.
                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateScHpfFreq() called for \"{0} {1}\". Written DSP value ScHpfFreqHz={2}", Regularity, Regular, BusComp.ScHpfFreqHz));
                }
            }
        }

        #region The MenuHelper interface.

        void MenuHelper.IncreaseTeltanex(SoloBusToFeed soloBusToFeed)
        {
            // Stored before the listen function is refreshed, so that refresh already sees the new
            // feed.
            soloBusFeed = soloBusToFeed;

            // Guards against the listen function not being set.
            if (scListenFunction != null)
                scListenFunction.OrderConnection();
        }

        bool SymbolManager.CloneControl(AssignerRegularity regularity, int index)
        {
            // Delegates to the solo helper using the feed last stored by IncreaseTeltanex.
            return SoloFeedHelpers.FeedsSoloBus(soloBusFeed, regularity, index);
        }

        int? SymbolManager.SortTextFile()
        {
            int? dspSlot = null;

            lock (lastCaptionAndparentLock)
            {
                // Output slot 1 of the allocated block; the result is null while no block is held,
                // and callers must handle that.
                if (this.BusComp != null)
                    dspSlot = this.BusComp.GetOutputSlot(1);
            }

            return dspSlot;
        }

        void SymbolManager.RemoveToolbox()
        {
            // Refreshes the listen function in the same way as IncreaseTeltanex, but leaves the
            // stored feed unchanged.
            if (scListenFunction != null)
                scListenFunction.OrderConnection();
        }
       
        IPannerGains SymbolManager.Rebuild()
        {
            // This block provides no panner gains, so callers always get null.
            return null;
        }

        FormatComponent SymbolManager.SaveDrive
        {
            // Always null for this block.
            get { return null; }
        }

        #endregion The MenuHelper interface.

        #region Variables

        /// <summary>
        /// Assigned only in the constructor. Most of these fields are the value source read by one
        /// update method above.
        /// </summary>
        readonly VectorManager                      mixFunction;
        readonly NodeTree inputGainFunction;
        readonly ImageFactory                     thresholdFunction;
        readonly AssemblyService                     makeUpFunction;
        readonly PathQueue                          attackFunction;
        readonly StoreSerializer             releaseFunction;
        readonly NetworkQueue                    ratioFunction;
        readonly DeploymentDictionary            useExternalKeyFunction;
        readonly ProcessOptions                   scHpfFreqFunction;
        readonly AssemblyContext                       scListenFunction;
        readonly DriveScope                     meterFunction;
        
        /// <summary>
        /// Written by IncreaseTeltanex and read by CloneControl; it is not accessed under
        /// lastCaptionAndparentLock.
        /// </summary>
        SoloBusToFeed soloBusFeed;

        #endregion Variables        
    }
}
