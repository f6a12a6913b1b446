/*
 * Runs one mono or stereo down-mixer that owns a set of parameter functions: attenuation, front,
 * centre and surround trims, output level, talkback dim and enable, tone enable and solo enable.
 * Parameter functions such as ContextToken and ToolbarSettings call back into one of the internal
 * Update methods below, which log the value and call UpdateGains. UpdateGains rebuilds the whole
 * gain matrix from every current value and pushes it to the DSP down-mixer. That DSP object is
 * allocated in UncheckXmlFile and freed in ChangeConnection. Every access to it happens under
 * lock(previousSession), and gain updates are dropped while none is attached. The two folddown
 * buttons load preset values from the centre section through ApplyFolddown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class AssistantHelper : ControlInfo, PackageStack, LineLoader
    {
        /// <summary>
        /// A single trace source is shared by all instances, so each message includes Regularity
        /// and Regular to tell blocks apart.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DownMixerBlock");

        //                                    0       1           2
        private static readonly string[] DEFF_ID = {"DefF", "Default", "Default Folddown"};
        /// <summary>
        /// These label variants are handed to the alternate-folddown DiskQueue, matching the
        /// default-folddown entries above.
        /// </summary>
        private static readonly string[] ALTF_ID = {"AltF", "Alternative", "Alternative Folddown"};
        /// <summary>
        /// Identifiers for the two attenuation switches built in AddAttenuationSwitches.
        /// </summary>
        private static readonly string[] MINUS_3_DB_ID = {"M3"};
        private static readonly string[] MINUS_6_DB_ID = {"M6"};

        /// <summary>
        /// Each function field is assigned exactly once in the constructor and receives this block
        /// as its owner.
        /// </summary>
        private readonly ClientAttribute m_attenuationFunction;
        private readonly BuilderEditor m_centreTrimFunction;
        private readonly AspectSet m_frontTrimFunction;
        private readonly ToolboxLayout m_outputLevelFunction;
        private readonly ContextToken m_surroundTrimFunction;
        private readonly AssemblyDesigner m_talkbackDimFunction;
        private readonly PartitionResolver m_talkbackEnableFunction;
        private readonly ToolbarSettings m_toneEnableFunction;
        private readonly ConditionType m_soloEnableFunction;

        /// <summary>
        /// Chooses everything that differs between the variants: one or two channels, the name
        /// prefix, the solo format and the gain layout in UpdateGains.
        /// </summary>
        internal readonly bool m_isStereo;

        /// <summary>
        /// Converts -3 dB to a linear amplitude factor, 10^(-3/20), which is about 0.708.
        /// </summary>
        private static readonly float MINUS_3_DB = (float)Math.Pow(10.0, -3.0 / 20.0);
        /// <summary>
        /// About 0.501, which is 10^(-6/20).
        /// </summary>
        private static readonly float MINUS_6_DB = (float)Math.Pow(10.0, -6.0 / 20.0);
        /// <summary>
        /// Assigned inside the meter loop, so a stereo block keeps only the last meter created, the
        /// one at index 1.
        /// </summary>
        private readonly GroupAwareMeterAssignerFunction m_meterFunction;
        /// <summary>
        /// Stays null until DisconnectResource supplies a bus; IsFeedingSolo passes it on as it is.
        /// </summary>
        private SoloBusToFeed m_soloBusToFeed;

        public AssistantHelper(AssignerRegularity id, int sessionId, AutoSection autoSection, bool isStereo, LedColourType ledColour = LedColourType.Green) 
            : base(id, sessionId, autoSection, ledColour, false, false)
        {
            m_isStereo = isStereo;
            // The prefix names every function, for example "DownMixerStereoCentreTrim" or
            // "DownMixerMonoCentreTrim".
            int downMixerChans = isStereo ? 2 : 1;
            string name        = isStereo ? "DownMixerStereo" : "DownMixerMono";

            // The attenuation function must exist before AddAttenuationSwitches runs, because both
            // switches are built from its assigner Id.
            StoreFunction(m_attenuationFunction = new ClientAttribute(name + "MonoAttenuation", id, sessionId, 0, this), null);
            AddAttenuationSwitches();
            StoreFunction(m_centreTrimFunction = new BuilderEditor(name + "CentreTrim", id, sessionId, 0, this), null);
            StoreFunction(m_frontTrimFunction = new AspectSet(name + "FrontTrim", id, sessionId, 0, this), null);
            StoreFunction(m_outputLevelFunction = new ToolboxLayout(name + "OutputLevel", id, sessionId, 0, this), null);
            StoreFunction(m_surroundTrimFunction = new ContextToken(name + "SurroundTrim", id, sessionId, 0, this), null);
            StoreFunction(m_talkbackDimFunction = new AssemblyDesigner(name + "TalkbackDim", id, sessionId, 0, this), null);
            StoreFunction(m_talkbackEnableFunction = new PartitionResolver(name + "TalkbackEnable", id, sessionId, 0, this), null);
            StoreFunction(m_toneEnableFunction = new ToolbarSettings(name + "ToneEnable", id, sessionId, 0, this), null);

            // One solo feed is created per channel, with indices 0 to downMixerChans-1, so each
            // can ask for its own output slot and format component.
            var feedPositions = new List<OutlineDictionary>();
            for (int i=0; i < downMixerChans; i++)
            {
                feedPositions.Add(new OutlineDictionary(this, i));
            }
            // Only the solo enable function is stored with an explicit LED colour, White; all the
            // others pass null.
            StoreFunction(m_soloEnableFunction = new ConditionType(
                name + "SoloEnable", 
                id, 
                sessionId,
                0,
                feedPositions,
                null,
                null,
                null,
                false),
                LedColourType.White);

            OrderDialog(
                name + "In", 
                true, 
                DiskEventArgs.FunctionAttribute.currentKeywords, 
                StandardLegends.FxInLegends
                );

            firstVersion.GenericAssignerFunction.SetInputValidity(InputValidity.Live, true);
            AddResetFunction(name + "Reset");
            AddGroupAwareFunction();

            // Pressing this assigner runs SetDefaultFolddown, and a press-hold switch with the
            // same name is created right after it.
            StoreAssignerFunction(new DiskQueue(name+"DefaultFolddown", id, sessionId, 0, SetDefaultFolddown, DEFF_ID), null);
            AddPressHoldLogic(name+"DefaultFolddown", id, sessionId);
                
            StoreAssignerFunction(new DiskQueue(name+"AlternateFolddown", id, sessionId, 0, SetAlternateFolddown, ALTF_ID), null);
            AddPressHoldLogic(name+"AlternateFolddown", id, sessionId);

            // create meters
            for (int i = 0; i < downMixerChans; ++i)
            {
                // Each meter gets channel index i both as its assigner index and as its later
                // constructor argument.
                var meter = new GroupService(name+"Meter", id, sessionId, i, this, null,
                                             i, DisplayAs.Meter);
                m_meterFunction = meter;
                StoreAssignerFunction(meter, null);
            }

            // Does nothing unless a DSP down-mixer is already attached; otherwise the gains are
            // first pushed when a parameter changes after allocation.
            UpdateGains();
        }

        /// <summary>
        /// Wraps the base field wrapperEnabled; the getter yields null when that field holds
        /// nothing or an object of another type.
        /// </summary>
        private DownMixerProcess DownMixer
        {
            get { return wrapperEnabled as DownMixerProcess; }
            set { wrapperEnabled = value; }
        }

        /// <summary>
        /// Builds two switch objects over the one attenuation enum. Each toggles between its own
        /// level and Normal, and lights its LED only in the attenuated state. The objects are not
        /// kept in fields; they are created for the work their constructors do.
        /// </summary>
        private void AddAttenuationSwitches()
        {
            new EnumToSwitch<DownMixerAttenuation>(m_attenuationFunction.GenericAssignerFunction.Id, m_attenuationFunction.GenericAssignerFunction.Id.Name + ".Minus3dB", MINUS_3_DB_ID,
                                              new List<DownMixerAttenuation> { DownMixerAttenuation.Minus3dB, DownMixerAttenuation.Normal },
                                              new Dictionary<DownMixerAttenuation, LedValueEventArgs> { { DownMixerAttenuation.Minus3dB, LedValueEventArgs.On } },
                                              null, null, null, true, false);

            new EnumToSwitch<DownMixerAttenuation>(m_attenuationFunction.GenericAssignerFunction.Id, m_attenuationFunction.GenericAssignerFunction.Id.Name + ".Minus6dB", MINUS_6_DB_ID,
                                              new List<DownMixerAttenuation> { DownMixerAttenuation.Minus6dB, DownMixerAttenuation.Normal },
                                              new Dictionary<DownMixerAttenuation, LedValueEventArgs> { { DownMixerAttenuation.Minus6dB, LedValueEventArgs.On } },
                                              null, null, null, true, false);
        }

        /// <summary>
        /// Creates a press-hold switch named "PressHold." plus the given name, placed Internal; it
        /// is not kept in a field.
        /// </summary>
        private void AddPressHoldLogic(string name, AssignerRegularity id, int sessionId)
        {
            new PressHoldSwitch(name, id, sessionId, 0, AssignerFunctionLocation.Internal, "PressHold." + name, false, false, null, null);
        }

        #region DownMixerMonoBlock Helpers

        /// <summary>
        /// Both counts are 8 whether the block is mono or stereo, while UpdateGains only ever sets
        /// two outputs of six input gains each.
        /// </summary>
        private const int kInputChannels = 2 * 4;
        private const int kOutputChannels = 2 * 4;
        public override int NumInputs
        {
            get { return kInputChannels; }
        }
        public override int NumOutputs
        {
            get { return kOutputChannels; }
        }
        
        #endregion

        #region DownMixerProcess Communication

        /// <summary>
        /// Takes one down-mixer from the DSP engine's pool under the same lock that UpdateGains and
        /// GetSoloOutputSlot use.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                DownMixer = DspEngine.AddCommand.DownMixers.Allocate();
            }
        }

        /// <summary>
        /// The null check keeps Free from being called when nothing was allocated or it was already
        /// freed. Clearing the field makes later UpdateGains calls return early.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (DownMixer != null)
                {
                    DspEngine.AddCommand.DownMixers.Free(DownMixer);
                }
                DownMixer = null;
            }
        }

        /// <summary>
        /// Looks up the preset for the chosen folddown, and nothing changes when the lookup returns
        /// null. Front trim is always reset to 0.0, while centre, surround and output level come
        /// from the preset. Each value is set with Internal origin.
        /// </summary>
        private void ApplyFolddown(PannerDownmix downmix)
        {
            FormStack m = TempestCentreSection.TheCentreSection.ReduceIcon(downmix);
            if (m != null)
            {
                m_frontTrimFunction.SetValue(new RealValueEventArgs(0.0), false, FunctionNewValueOrigin.Internal);
                m_centreTrimFunction.SetValue(new RealValueEventArgs(m.UnregisterFile), false, FunctionNewValueOrigin.Internal);
                m_surroundTrimFunction.SetValue(new RealValueEventArgs(m.PublishConfig), false, FunctionNewValueOrigin.Internal);
                m_outputLevelFunction.SetValue(new RealValueEventArgs(m.SelectContext), false, FunctionNewValueOrigin.Internal);

                // The comparison with double.Epsilon is effectively exact equality: -3.0 selects
                // Minus3dB, -6.0 selects Minus6dB, and any other value such as -4.5 falls through
                // to Normal.
                double att = m.JoinForm;
                if (Math.Abs(att - -3.0) < double.Epsilon)
                {
                    m_attenuationFunction.SetValue(new EnumValueEventArgs<DownMixerAttenuation>(DownMixerAttenuation.Minus3dB), false, FunctionNewValueOrigin.Internal);
                    return;
                }
                if (Math.Abs(att - -6.0) < double.Epsilon)
                {
                    m_attenuationFunction.SetValue(new EnumValueEventArgs<DownMixerAttenuation>(DownMixerAttenuation.Minus6dB), false, FunctionNewValueOrigin.Internal);
                    return;
                }
                m_attenuationFunction.SetValue(new EnumValueEventArgs<DownMixerAttenuation>(DownMixerAttenuation.Normal), false, FunctionNewValueOrigin.Internal);
            }
        }

        #endregion

        #region DownMixerDelegates

        /// <summary>
        /// Only writes a trace message and changes no gains.
        /// </summary>
        public override void CloneStore()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateIn called for \"{0} {1}\"", Regularity, Regular);
        }

        /// <summary>
        /// Both folddown handlers are only invoked through the DiskQueue assigners registered in
        /// the constructor.
        /// </summary>
        private void SetDefaultFolddown()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SetDefaultFolddown called for \"{0} {1}\"", Regularity, Regular);
            ApplyFolddown(PannerDownmix.Default);
        }

        private void SetAlternateFolddown()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SetAlternateFolddown called for \"{0} {1}\"", Regularity, Regular);
            ApplyFolddown(PannerDownmix.Alternative);
        }


        /// <summary>
        /// This and the Update methods below share one pattern. Each logs the current value of its
        /// own function and then rebuilds every gain, not only the one that changed.
        /// </summary>
        internal void JoinMenuItem()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoAttenuation called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_attenuationFunction.CurrentEnumValue.EnumValueName);
            UpdateGains();
        }

        internal void ExitNode()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateCentreTrim called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_centreTrimFunction.CurrentRealValue.RealValue);
            UpdateGains();
        }

        internal void CloneTextFile()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateFrontTrim called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_frontTrimFunction.CurrentRealValue.RealValue);
            UpdateGains();
        }

        internal void PublishFile()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateOutputLevel called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_outputLevelFunction.CurrentRealValue.RealValue);
            UpdateGains();
        }

        /// <summary>
        /// Called from ContextToken.UpdateHardware when the surround trim changes.
        /// </summary>
        internal void FindOptions()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateSurroundTrim called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_surroundTrimFunction.CurrentRealValue.RealValue);
            UpdateGains();
        }

        internal void NavigateMenuItem()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateTalkbackDimLevel called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_talkbackDimFunction.CurrentRealValue.RealValue);
            UpdateGains();
        }

        internal void GenerateStore()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateTalkbackEnable called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_talkbackEnableFunction.CurrentBoolValue.BoolValue);
            UpdateGains();
        }

        /// <summary>
        /// Called from ToolbarSettings.UpdateHardware when tone is switched.
        /// </summary>
        internal void ChangeProcess()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateToneEnable called for \"{0} {1}\". Value = {2}", Regularity, Regular, m_toneEnableFunction.CurrentBoolValue.BoolValue);
            UpdateGains();
        }

        /// <summary>
        /// Refreshes source information only on the meter held in m_meterFunction.
        /// </summary>
        void PackageStack.DisableDatabase()
        {
            m_meterFunction.UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Stores the bus before calling UncheckDockingPane, as ClearSolo also does, so later
        /// IsFeedingSolo checks use the new bus.
        /// </summary>
        void LineLoader.DisconnectResource(SoloBusToFeed soloBusToFeed)
        {
            m_soloBusToFeed = soloBusToFeed;
            if (m_soloEnableFunction != null)
            {
                m_soloEnableFunction.UncheckDockingPane();
            }
        }

        #endregion

        #region Solo Feed

        /// <summary>
        /// Returns null when no DSP down-mixer is attached; otherwise the slot comes from the DSP
        /// object for that channel index.
        /// </summary>
        internal int? GetSoloOutputSlot(int index)
        {
            int? slot = null;
            lock (previousSession)
            {
                if (DownMixer != null)
                {
                    slot = DownMixer.GetSoloOutputSlot(index);
                }
            }
            return slot;
        }

        internal void ClearSolo()
        {
            if (m_soloEnableFunction != null)
            {
                m_soloEnableFunction.UncheckDockingPane();
            }
        }

        /// <summary>
        /// The result depends entirely on m_soloBusToFeed, which may still be null here.
        /// </summary>
        internal bool IsFeedingSolo(AssignerRegularity id, int sessionId)
        {
            return SoloFeedHelpers.FeedsSoloBus(m_soloBusToFeed, id, sessionId);
        }

        /// <summary>
        /// A stereo block uses the stereo format and a mono block uses the mono format. An index
        /// beyond that format's component count makes ElementAt throw.
        /// </summary>
        internal FormatComponent GetFormatComponent(int index)
        {
            return (m_isStereo ? StandardFormats.StereoFormat : StandardFormats.MonoFormat).FormatComponents.ElementAt(index);
        }

        #endregion


        /// <summary>
        /// Maps the attenuation enum to a linear factor: Normal gives 1, Minus3dB about 0.708,
        /// Minus6dB about 0.501. Any other value throws.
        /// </summary>
        private float GetMonoAttenuationGain()
        {
            switch((DownMixerAttenuation)m_attenuationFunction.CurrentEnumValue.EnumValue)
            {
                case DownMixerAttenuation.Normal:
                    return 1f;
                case DownMixerAttenuation.Minus3dB:
                    return MINUS_3_DB;
                case DownMixerAttenuation.Minus6dB:
                    return MINUS_6_DB;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Rebuilds the full gain matrix from current values and sends it. Nothing happens if no
        /// DSP down-mixer is attached.
        /// </summary>
        private void UpdateGains()
        {
            lock(previousSession)
            {
                if (DownMixer == null)
                {
                    return;
                }

                // Two outputs, each with six input-sum gains and two output-sum gains. Despite the
                // "Db" in the names, the stored values are linear factors from DBToGain.
                var mInputSumGainsDb = new float[2][];
                var mOutputSumGainsDb = new float[2][];
                for (int i = 0; i < 2; ++i)
                {
                    mInputSumGainsDb[i] = new float[6];
                    mOutputSumGainsDb[i] = new float[2];
                }

                var dim = (float)ProcessingBlockUtils.DBToGain(m_talkbackDimFunction.CurrentRealValue.RealValue);
                var front = (float)ProcessingBlockUtils.DBToGain(m_frontTrimFunction.CurrentRealValue.RealValue);
                var center = (float)ProcessingBlockUtils.DBToGain(m_centreTrimFunction.CurrentRealValue.RealValue);
                var surround = (float)ProcessingBlockUtils.DBToGain(m_surroundTrimFunction.CurrentRealValue.RealValue);

                // With talkback on, output-sum slot 0 carries the dim factor and slot 1 passes at
                // 1. With talkback off they are 1 and 0. So switching talkback on lowers slot 0 by
                // the dim level and opens slot 1.
                mOutputSumGainsDb[0][0] = m_talkbackEnableFunction.CurrentBoolValue.BoolValue ? dim : 1f;
                mOutputSumGainsDb[0][1] = m_talkbackEnableFunction.CurrentBoolValue.BoolValue ? 1f : 0f;

                var outputLevel = (float)ProcessingBlockUtils.DBToGain(m_outputLevelFunction.CurrentRealValue.RealValue);
                // Enabling tone forces the programme level to 0, so every trim path goes silent
                // while input slot 5 below passes at unity.
                outputLevel = m_toneEnableFunction.CurrentBoolValue.BoolValue ? 0f : outputLevel;

                // Stereo: output 0 sums input slots 0, 2 and 3, and output 1 sums slots 1, 2 and
                // 4. The centre trim feeds both outputs, and mono attenuation is not applied.
                if (m_isStereo)
                {
                    mInputSumGainsDb[0][0] = front * outputLevel;
                    mInputSumGainsDb[0][1] = 0;
                    mInputSumGainsDb[0][2] = center * outputLevel;
                    mInputSumGainsDb[0][3] = surround * outputLevel;
                    mInputSumGainsDb[0][4] = 0;
                    mInputSumGainsDb[0][5] = m_toneEnableFunction.CurrentBoolValue.BoolValue ? 1f : 0;

                    mInputSumGainsDb[1][0] = 0f;                    
                    mInputSumGainsDb[1][1] = front * outputLevel;  
                    mInputSumGainsDb[1][2] = center * outputLevel;
                    mInputSumGainsDb[1][3] = 0f;                    
                    mInputSumGainsDb[1][4] = surround * outputLevel;   
                    mInputSumGainsDb[1][5] = m_toneEnableFunction.CurrentBoolValue.BoolValue ? 1f : 0;

                    // Both outputs then refer to the same array, so they share one set of talkback
                    // gains.
                    mOutputSumGainsDb[1] = mOutputSumGainsDb[0];
                }
                else
                {
                    // Mono applies attenuation on top of output level. For example, with
                    // outputLevel 1.0 and Minus6dB, every trim path is scaled by about 0.501.
                    outputLevel *= GetMonoAttenuationGain();

                    // The mono mix sums both front slots, 0 and 1, and both surround slots, 3 and
                    // 4, into output 0. Output 1's arrays stay all zero.
                    mInputSumGainsDb[0][0] = mInputSumGainsDb[0][1] = front * outputLevel;
                    mInputSumGainsDb[0][2] = center * outputLevel;
                    mInputSumGainsDb[0][3] = mInputSumGainsDb[0][4] =  surround* outputLevel;
                    mInputSumGainsDb[0][5] = m_toneEnableFunction.CurrentBoolValue.BoolValue ? 1f : 0;
                }

                // Both outputs are sent even for mono, so output 1 receives all-zero input and
                // output sums.
                for (int i = 0; i < 2; ++i)
                {
                    DownMixer.SetInputSumGains(i, mInputSumGainsDb[i]);
                    DownMixer.SetOutputSumGains(i, mOutputSumGainsDb[i]);
                }
            }
        }
    }
}
