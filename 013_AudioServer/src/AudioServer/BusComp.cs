/*
 * Wraps a bus compressor processing block, turning user control values into the coefficients its
 * audio engine reads. The constructor builds one assigner per control, plus per-value and cycle
 * switches for attack, release and ratio, a reset, a meter and a sample-rate subscription. Each
 * update method reads its assigner's current value, converts it and writes it to the
 * BusCompProcess held in the base class's messageList. The assigner subclasses call these methods
 * from UpdateHardware. Engine allocation in DisposeMenu, release in SaveFunction and every update
 * run under a lock on cancelList, and updates are skipped while no engine is allocated.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using SettingsViewer = PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// The assigner fields are readonly and set once in the constructor, while the engine object
    /// can be swapped in and out, but only under the cancelList lock.
    /// </summary>
    internal class BusComp : OptionsDesigner, GroupInfo, TeltanexHelper
    {
        /// <summary>
        /// Each assigner field holds one user control, and the matching update method converts its
        /// CurrentRealValue, CurrentEnumValue or CurrentBoolValue.
        /// </summary>
        private readonly PartitionService m_MixAssigner;
        private readonly BusCompInputGainFunction m_InputGainAssigner;
        private readonly EmulatorSerializer m_ThresholdAssigner;
        private readonly StoreToken m_MakeUpAssigner;
        private readonly PluginLoader m_AttackAssigner;
        private readonly BusCompReleaseFunction m_ReleaseAssigner;
        private readonly BusCompRatioFunction m_RatioAssigner;
        private readonly StreamList m_UseExternalKeyAssigner;
        private readonly WindowDesigner m_ScHpfFreqAssigner;
        private readonly PluginDictionary m_CommandListenAssigner;
        private readonly GroupAwareMeterAssignerFunction m_GroupAwareMeterAssignerFunction;
        /// <summary>
        /// Set only in GroupInfo.FormatPath and read by OrderDeployment, so solo-bus answers
        /// reflect the last type passed there.
        /// </summary>
        private SoloBusToFeed m_ProcessingBlockType;

        /// <summary>
        /// This is the trace source for this class.
        /// </summary>
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("BusCompBlock");

        #region Private Properties

        /// <summary>
        /// Helper property to expose the processing block object as BusCompProcess type.
        /// </summary>
        private BusCompProcess BusCompProcess
        {
            get
            {
                // The as-cast yields null both when no engine is held and when messageList holds
                // some other type, and the null checks in every update method rely on that.
                return messageList as BusCompProcess;
            }
            set
            {
                messageList = value;
            }
        }

        #endregion Private Properties     
        
        /// <summary>
        /// Callback for when the sample rate has changed to refresh the assigners.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs args)
        {
            // Only attack and release read the sample rate (through TestProcess), so these are the
            // only two assigners refreshed; the other coefficients do not depend on the rate.
            m_AttackAssigner.RefreshHardware();
            m_ReleaseAssigner.RefreshHardware();
        }

        ///<summary>Creates the assigners for the comp's attack settings.</summary>
        private void CreateCompAttack(AssignerRegularity functionName, int level)
        {
            // One switch per fixed attack value, each carrying its legend text; the last call
            // builds a cycle switch over every value Enum.GetValues returns for the enum.
            new EnumToSwitch<BusCompAttack>("BusCompAttack", functionName, level, 0, "BusCompAttackPointOneMs", new[] { "0.1" }, BusCompAttack.PointOneMs, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", functionName, level, 0, "BusCompAttackPointThreeMs", new[] { "0.3" }, BusCompAttack.PointThreeMs, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", functionName, level, 0, "BusCompAttackOneMs", new[] { "1" }, BusCompAttack.OneMs, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", functionName, level, 0, "BusCompAttackThreeMs", new[] { "3" }, BusCompAttack.ThreeMs, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", functionName, level, 0, "BusCompAttackTenMs", new[] { "10" }, BusCompAttack.TenMs, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", functionName, level, 0, "BusCompAttackThirtyMs", new[] { "30" }, BusCompAttack.ThirtyMs, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompAttack>("BusCompAttack", functionName, level, 0, "BusCompCycleAttack", null, Enum.GetValues(typeof(BusCompAttack)).Cast<BusCompAttack>().ToList(), null, AssignerFunctionLocation.Here, null, null, null, true);
        }

        ///<summary>Creates the assigners for the comp's release settings.</summary>
        private void CreateCompRelease(AssignerRegularity functionName, int level)
        {
            // Same pattern as the attack switches: five fixed release values, including Auto, then
            // a cycle switch over all values.
            new EnumToSwitch<BusCompRelease>("BusCompRelease", functionName, level, 0, "BusCompReleasePointOneSec", new[] { "0.1" }, BusCompRelease.PointOneSec, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", functionName, level, 0, "BusCompReleasePointThreeSec", new[] { "0.3" }, BusCompRelease.PointThreeSec, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", functionName, level, 0, "BusCompReleasePointSixSec", new[] { "0.6" }, BusCompRelease.PointSixSec, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", functionName, level, 0, "BusCompReleaseOnePointTwoSec", new[] { "1.2" }, BusCompRelease.OnePointTwoSec, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", functionName, level, 0, "BusCompReleaseAuto", new[] { "Auto" }, BusCompRelease.Auto, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRelease>("BusCompRelease", functionName, level, 0, "BusCompCycleRelease", null, Enum.GetValues(typeof(BusCompRelease)).Cast<BusCompRelease>().ToList(), null, AssignerFunctionLocation.Here, null, null, null, true);
        }

        ///<summary>Creates the assigners for the comp's ratio settings.</summary>
        private void CreateCompRatio(AssignerRegularity functionName, int level)
        {
            // Three fixed ratios followed by a cycle switch over every ratio value.
            new EnumToSwitch<BusCompRatio>("BusCompRatio", functionName, level, 0, "BusCompRatioTwo", new[] { "2" }, BusCompRatio.Two, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRatio>("BusCompRatio", functionName, level, 0, "BusCompRatioFour", new[] { "4" }, BusCompRatio.Four, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRatio>("BusCompRatio", functionName, level, 0, "BusCompRatioTwenty", new[] { "20" }, BusCompRatio.Twenty, AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BusCompRatio>("BusCompRatio", functionName, level, 0, "BusCompCycleRatio", null, Enum.GetValues(typeof(BusCompRatio)).Cast<BusCompRatio>().ToList(), null, AssignerFunctionLocation.Here, null, null, null, true);
        }

        #region Over-ridden Methods
        ///<summary>Allocates an audio engine for the object.</summary>
        protected override void DisposeMenu()
        {
            // Allocation from the shared BusComps pool takes the same lock as the update methods,
            // so no update runs while the engine reference is being replaced.
            lock (cancelList)
            {
                BusCompProcess = AddCommand.BusComps.Allocate();
            }
        }

        ///<summary>Returns the audio engine from the object.</summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The null check makes a call before allocation, or a second call, do nothing
                // apart from clearing the reference.
                if (BusCompProcess != null)
                {
                    AddCommand.BusComps.Free(BusCompProcess);
                }

                // Cleared after freeing so later updates see null and skip writing to an engine
                // that has gone back to the pool.
                BusCompProcess = null;
            }
        }

        ///<summary>Removes the icon and updates the meter source.</summary>
        public override void RemoveIcon()
        {
            base.RemoveIcon();
            // Runs after the base removal so the meter source is recomputed from the state that
            // removal leaves.
            m_GroupAwareMeterAssignerFunction.UpdateMeterSourceInfo();
        }

        ///<summary>The number of input slots for this processing block.</summary>
        public override int NumInputs
        {
            get
            {
                return 2;
            }
        }
        #endregion
        
        /// <summary>
        /// Gets the sample rate.
        /// </summary>
        /// <returns>The sample rate.</returns>
        protected double TestProcess()
        {
            double sampleRate;

            // Read fresh from the global settings viewer on each call rather than cached, so
            // attack and release use the rate in force when they run.
            sampleRate = SettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();

            return sampleRate;
        }

        ///<summary>Updates the threshold settings of the comp's audio engine.</summary>
        public void ViewAssistant()
        {
            // Every update method has the same shape: lock, skip if no engine, read the assigner,
            // convert, write to the engine, then trace.
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    double guiThreshold = m_ThresholdAssigner.CurrentRealValue.RealValue;

                    // Linear relationship, where x is the GUI value in dBs:
                    // -0.46x + 4.6;
                    double thresholdCoeff = ((-0.46 * guiThreshold) + 4.6);

                    // Worked values: a GUI threshold of -20 dB writes 13.8, 0 dB writes 4.6 and
                    // +10 dB writes 0, so raising the GUI value lowers the coefficient.
                    BusCompProcess.ThresholdCoeff = thresholdCoeff;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BusCompProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
                        Regularity, Regular, guiThreshold, thresholdCoeff);
                }
            }
        }

        ///<summary>Updates the make up settings of the comp's audio engine.</summary>
        public void JoinTemplate()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    double guiMakeUp = m_MakeUpAssigner.CurrentRealValue.RealValue;

                    // Convert GUI value from dB to amplitude
                    double makeUpCoeff = Math.Pow(10, guiMakeUp / 20.0);

                    // For example, +6 dB gives 10^0.3, about 1.995, and 0 dB gives exactly 1.0.
                    BusCompProcess.MakeUpCoeff = makeUpCoeff;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BusCompProcessingBlock.UpdateMakeUp() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
                        Regularity, Regular, guiMakeUp, makeUpCoeff);
                }
            }
        }

        ///<summary>Updates the attack settings of the comp's audio engine.</summary>
        public void DeleteGroup()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    // The rate is read once so the attack, fast-attack and slow coefficients below
                    // are all derived from the same value.
                    double sampleRate = TestProcess();
                    BusCompAttack guiAttack = m_AttackAssigner.CurrentEnumValue.EnumValue;
                    double attackTimeConst = 0.0;

                    // An unrecognised value only logs an error and leaves the constant at 0.0, so
                    // AttackCoeff and FastAttack are then written as 0. Larger constants in this
                    // table go with shorter attack settings.
                    switch (guiAttack)
                    {
                        case BusCompAttack.PointOneMs:
                            attackTimeConst = 0.07256;
                            break;
                        case BusCompAttack.PointThreeMs:
                            attackTimeConst = 0.03628;
                            break;
                        case BusCompAttack.OneMs:
                            attackTimeConst = 0.01451;
                            break;
                        case BusCompAttack.ThreeMs:
                            attackTimeConst = 0.00508;
                            break;
                        case BusCompAttack.TenMs:
                            attackTimeConst = 0.00145;
                            break;
                        case BusCompAttack.ThirtyMs:
                            attackTimeConst = 0.00044;
                            break;
                        default:
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "BusCompProcessingBlock.UpdateAttack(): ERROR: Invalid guiAttack {0}", guiAttack);
                            break;
                    }

                    // Scaling by 44100 and then dividing by the current rate makes the coefficient
                    // equal the table value at 44.1 kHz and shrink as the rate rises. For example,
                    // OneMs at 48 kHz gives 0.01451 × 44100 = 639.891, and 639.891 / 48000 is
                    // about 0.01333, so FastAttack is about 0.02666.
                    attackTimeConst = attackTimeConst * 44100; //normalise amount to 44.1kHz sample rate 


                    double attackCoeff = attackTimeConst / sampleRate;
                    double fastAttackCoeff = attackCoeff * 2;
                    // Same expression as in ListPane, so both methods write an identical
                    // SlowAttRel for a given rate, for example 0.00001 at 48 kHz.
                    double slowAttRelCoeff = 0.48000000000000004 / sampleRate;

                    BusCompProcess.AttackCoeff = attackCoeff;
                    BusCompProcess.FastAttack = fastAttackCoeff;
                    BusCompProcess.SlowAttRel = slowAttRelCoeff;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BusCompProcessingBlock.UpdateAttack() called for \"{0} {1}\". GUI value {2}, written DSP values AttackCoeff {3}, FastAttack {4} and SlowAttRel {5}",
                        Regularity, Regular, guiAttack, attackCoeff, fastAttackCoeff, slowAttRelCoeff);
                }
            }
        }

        ///<summary>Updates the release settings of the comp's audio engine.</summary>
        public void ListPane()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    double sampleRate = TestProcess();
                    BusCompRelease guiRelease = m_ReleaseAssigner.CurrentEnumValue.EnumValue;
                    double releaseTimeConst = 0.0;
                    bool autoRelease = false;

                    // Auto shares the OnePointTwoSec constant and differs only in the AutoRelease
                    // flag. An unrecognised value logs an error and continues with constant 0.0
                    // and AutoRelease 0.
                    switch (guiRelease)
                    {
                        case BusCompRelease.PointOneSec:
                            releaseTimeConst = 0.0002;
                            break;
                        case BusCompRelease.PointThreeSec:
                            releaseTimeConst = 0.00015;
                            break;
                        case BusCompRelease.PointSixSec:
                            releaseTimeConst = 0.00009;
                            break;
                        case BusCompRelease.OnePointTwoSec:
                            releaseTimeConst = 0.00005;
                            break;
                        case BusCompRelease.Auto:
                            releaseTimeConst = 0.00005;
                            autoRelease = true;
                            break;
                        default:
                            TraceSource.TraceEvent(TraceEventType.Error, 0,
                                "BusCompProcessingBlock.UpdateRelease(): ERROR: Invalid guiRelease {0}", guiRelease);
                            break;
                    }

                    double autoRelBoolean = (autoRelease == true) ? 1.0 : 0.0;  //Convert bool to double
                    double releaseCoeff = releaseTimeConst * 44100 / sampleRate;   //normalise amount to 44.1kHz sample rate
                    // Unlike FastAttack, FastRelease depends on the rate alone and not on the
                    // selected release setting.
                    double fastReleaseCoeff = 24.0 / sampleRate;
                    double slowAttRelCoeff = 0.48000000000000004 / sampleRate;

                    // Worked example at 48 kHz with PointOneSec: ReleaseCoeff = 0.0002 × 44100 /
                    // 48000, about 0.000184, and FastRelease = 24 / 48000 = 0.0005. At 44.1 kHz
                    // ReleaseCoeff equals the table value.
                    BusCompProcess.AutoRelease = autoRelBoolean;
                    BusCompProcess.ReleaseCoeff = releaseCoeff;
                    BusCompProcess.FastRelease = fastReleaseCoeff;
                    BusCompProcess.SlowAttRel = slowAttRelCoeff;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BusCompProcessingBlock.UpdateRelease() called for \"{0} {1}\". GUI value {2}, written DSP values AutoRelease {3}, ReleaseCoeff {4}, FastRelease {5} and SlowAttRel {6}",
                        Regularity, Regular, guiRelease, autoRelBoolean, releaseCoeff, fastReleaseCoeff, slowAttRelCoeff);
                }
            }
        }

        ///<summary>Updates the ratio settings of the comp's audio engine.</summary>
        public void CopyReference()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    BusCompRatio guiRatio = m_RatioAssigner.CurrentEnumValue.EnumValue;
                    double offsetCoeff, gainCoeff;

                    // Every branch, including default, must assign both locals because they are
                    // written after the switch. Two leaves the offset at 0, and an unrecognised
                    // ratio logs an error and writes 0 for both.
                    switch (guiRatio)
                    {
                        case BusCompRatio.Two:
                            offsetCoeff = 0;       //Do not change offset.
                            gainCoeff = 0.05956621435290105;
                            break;
                        case BusCompRatio.Four:
                            offsetCoeff = 3.35e+006;     //No. obtained from equation which calculates an offset number which causes 30dB input to equal 20dB output with ratio of 4 set.  On its own this will change the comp into a limitter.  When multiplied by "ratioGainCoeff" acts just as an offset.
                            gainCoeff = 0.33496543915782767;
                            break;
                        case BusCompRatio.Twenty:
                            offsetCoeff = 5.31e+006;     //No. obtained from equation which calculates an offset number which causes 30dB input to equal 20dB output with ratio of 20 set.  On its own this will change the comp into a limitter.  When multiplied by "ratioGainCoeff" acts just as an offset.
                            gainCoeff = 0.8709635899560806;
                            break;
                        default:
                            offsetCoeff = 0;
                            gainCoeff = 0;
                            TraceSource.TraceEvent(TraceEventType.Error, 0, "BusCompProcessingBlock.UpdateRatio(): ERROR: Invalid guiRatio {0}", guiRatio);
                            break;
                    }
                    BusCompProcess.RatioOffsetCoeff = offsetCoeff;
                    BusCompProcess.RatioGainCoeff = gainCoeff;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BusCompProcessingBlock.UpdateRatio() called for \"{0} {1}\". GUI value {2}, written DSP values RatioOffsetCoeff {3} and RatioGainCoeff {4}",
                        Regularity, Regular, guiRatio, offsetCoeff, gainCoeff);
                }
            }
        }

        ///<summary>Updates the input gain of the comp's audio engine.</summary>
        public void ReduceFunction()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    double guiInputGain = m_InputGainAssigner.CurrentRealValue.RealValue;
                    // The dB value goes through the shared DBToGain helper, whereas make-up uses
                    // an inline Math.Pow.
                    double inputGain = ProcessingBlockUtils.DBToGain(guiInputGain);

                    BusCompProcess.InputGain = inputGain;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BusCompProcessingBlock.UpdateInputGain() called for \"{0} {1}\". GUI value {2}, written DSP value InputGain={3}",
                        Regularity, Regular, guiInputGain, inputGain);
                }
            }
        }

        ///<summary>Updates the mix setting of the comp's audio engine.</summary>
        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    double guiMix = m_MixAssigner.CurrentRealValue.RealValue;
                    // Divided by 100, so a GUI value of 50 writes 0.5 and 100 writes 1.0.
                    double mix = guiMix / 100.0;

                    BusCompProcess.Mix = mix;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "BusCompProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value Mix={3}",
                        Regularity, Regular, guiMix, mix);
                }
            }
        }

        ///<summary>Updates the external key setting of the comp's audio engine.</summary>
        public void IncreasePartition()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    bool guiUseExternalKey = m_UseExternalKeyAssigner.CurrentBoolValue.BoolValue;

                    // Passed straight through as a bool with no conversion.
                    BusCompProcess.UseExternalKey = guiUseExternalKey;

                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"",
                        guiUseExternalKey, Regularity, Regular);
                }
            }
        }

        ///<summary>Updates the high pass filter setting of the comp's audio engine.</summary>
        public void RemoveMethod()
        {
            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    double guiScHpfFreq = m_ScHpfFreqAssigner.CurrentRealValue.RealValue;
                    
                    // The frequency is written in Hz unchanged, and the trace below reads it back
                    // from the engine property rather than from the local.
                    BusCompProcess.ScHpfFreqHz = guiScHpfFreq;


                    TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        string.Format("UpdateScHpfFreq() called for \"{0} {1}\". Written DSP value ScHpfFreqHz={2}", Regularity, Regular, BusCompProcess.ScHpfFreqHz));
                }
            }
        }
        #region CommandSource
        void GroupInfo.FormatPath(SoloBusToFeed processingBlockType)
        {
            // Stored before the listen assigner is refreshed; OrderDeployment answers from this
            // value.
            this.m_ProcessingBlockType = processingBlockType;

            if (m_CommandListenAssigner != null)
            {
                m_CommandListenAssigner.NavigateActivator();
            }
        }
        #endregion

        #region CommandDestination
        bool TeltanexHelper.OrderDeployment(AssignerRegularity functionName, int level)
        {
            // Delegates entirely to the stored block type, so the answer reflects whatever
            // FormatPath last stored, or the field's default if FormatPath has not run.
            return (m_ProcessingBlockType.FeedsSoloBus(functionName, level));
        }

        int? TeltanexHelper.QuoteConfig()
        {
            int? autoGainChannel = null;

            lock (cancelList)
            {
                if (BusCompProcess != null)
                {
                    // Output slot index 1 of the engine, read under the same lock as all other
                    // engine access; null is returned whenever no engine is allocated.
                    autoGainChannel = BusCompProcess.GetOutputSlot(1);
                }
            }

            return autoGainChannel;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            // Same listen-assigner refresh as in FormatPath, but without changing the stored block
            // type.
            if (m_CommandListenAssigner != null)
            {
                m_CommandListenAssigner.NavigateActivator();
            }
        }


        IPannerGains TeltanexHelper.NavigateMemory()
        {
            // No panner gains are supplied by this block.
            return null;
        }

        FormatComponent TeltanexHelper.CleanEditor
        {
            // No FormatComponent is supplied by this block.
            get { return null; }
        }
        #endregion
        /// <summary>
        /// Builds and registers every assigner first and subscribes to sample-rate changes last.
        /// Each assigner gets this instance as its owner, and the enum assigners call back into the
        /// update methods above.
        /// </summary>
        public BusComp(AssignerRegularity functionName, int level, AutoSection autoSection, LedColourType ledColour = LedColourType.Yellow)
            : base(functionName, level, autoSection, ledColour, true)
        {
            #region Mix Instance
            // Assigning inside the StoreFunction call keeps a typed field reference while handing
            // the same object to the base.
            base.StoreFunction(this.m_MixAssigner = new PartitionService("BusCompMix", level, functionName, 0, this));
            #endregion

            #region InputGain Instance
            base.StoreFunction(this.m_InputGainAssigner = new BusCompInputGainFunction("BusCompInputGain", level, functionName, 0, this));
            #endregion

            #region Threshold Instance
            base.StoreFunction(this.m_ThresholdAssigner = new EmulatorSerializer("BusCompThreshold", level, functionName, 0, this));
            #endregion

            #region MakeUp Instance
            base.StoreFunction(this.m_MakeUpAssigner = new StoreToken("BusCompMakeUp", level, functionName, 0, this));
            #endregion

            #region Attack Instance
            base.StoreFunction(this.m_AttackAssigner = new PluginLoader("BusCompAttack", level, functionName, 0, this));
            #endregion

            #region Release Instance
            base.StoreFunction(this.m_ReleaseAssigner = new BusCompReleaseFunction("BusCompRelease", level, functionName, 0, this));
            #endregion

            #region Ratio Instance
            base.StoreFunction(this.m_RatioAssigner = new BusCompRatioFunction("BusCompRatio", level, functionName, 0, this));
            #endregion

            #region UseExternalKey Instance
            // Unlike the assigners above, the UseExternalKey and ScHpfFreq constructors take
            // functionName before level.
            base.StoreFunction(this.m_UseExternalKeyAssigner = new StreamList("BusCompUseExternalKey", functionName, level, 0, this));
            #endregion

            #region ScHpfFreq Instance
            base.StoreFunction(this.m_ScHpfFreqAssigner = new WindowDesigner("BusCompScHpfFreq", functionName, level, 0, this));
            #endregion

            #region GenericAssignerFunction Instances

            // The listen assigner is the only one stored with an explicit LED colour, White.
            base.StoreFunction(this.m_CommandListenAssigner = new PluginDictionary("BusCompScListen", functionName, level, 0, this),
                                        LedColourType.White);
            // Built from the base's Regularity and Regular properties rather than the constructor
            // arguments, and not kept in a field.
            new LatchToMomentarySwitch("BusCompScListen", Regularity, Regular, 0, "BusCompMomentaryScListen");

            #endregion

            #region Create non-enum assigners for the BusComp's settings

            // These per-value and cycle switches are separate objects from the enum assigners
            // stored above.
            this.CreateCompAttack(functionName, level);
            this.CreateCompRelease(functionName, level);
            this.CreateCompRatio(functionName, level);

            #region InputSelect Instance
            this.SelectDrive("BusCompIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            #endregion

            #endregion

            #region Reset Assigner

            base.AddResetFunction("BusCompReset");

            #endregion

            #region Meter

            // Created as a SolutionList but held as GroupAwareMeterAssignerFunction so RemoveIcon
            // can call UpdateMeterSourceInfo. It is registered through StoreAssignerFunction
            // rather than StoreFunction.
            this.m_GroupAwareMeterAssignerFunction = new SolutionList("BusCompMeter", functionName, level, 0, this, null, 0, DisplayAs.DisplayAsMeter);
            base.StoreAssignerFunction(m_GroupAwareMeterAssignerFunction, null);

            #endregion

            #region Event Registration
            // Subscribed last, after the attack and release assigners exist, because
            // OnSampleRateChanged calls both.
            SettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
            #endregion
        }
    }
}
