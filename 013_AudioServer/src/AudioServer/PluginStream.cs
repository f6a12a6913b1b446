/*
 * Drives a pooled DSP down-mixer object that folds a six-column input gain matrix into two stereo
 * outputs or one mono output. The constructor registers attenuation, trim, level, talkback, tone
 * and solo functions, two folddown preset buttons and per-output meters, then pushes the first set
 * of gains. Each update method near the end logs the changed value and calls SplitProject, which
 * turns the current dB settings into linear gains and writes every input and output sum gain to
 * the DSP object. The DSP object is taken from the engine pool in DisposeMenu and returned in
 * SaveFunction. All access to it is serialised on the inherited cancelList lock, and gain writes
 * are skipped while no object is held.
 */
#define TRACE

namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.AudioEngineLib;

    using PRIRORA.AudioServer.AudioUtilsLib;
    using PRIRORA.AudioServer.CentreSectionLib;
    using AudioServer.Common;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DualDomainRouting;

    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Adaptors;

    using PRIRORA.DisplayUtils;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;


    using PRIRORA.Severity;

    /// <summary>
    /// Exported through MEF as a CtrlBlockListener, with the metadata describing it as a stereo
    /// down-mixer block. NonShared gives each import its own instance.
    /// </summary>
    [Export(typeof(CtrlBlockListener))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportMetadata("SignalPath", SignalPathType.PreConsole)]
    [ExportMetadata("AssignerGroup", AssignerGroup.Routing)]
    [ExportMetadata("BlockType", BlockType.DownMixer)]
    [ExportMetadata("BlockImplementation", BlockImplementation.Class)]
    [ExportMetadata("BlockSubType", BlockSubType.DownMixerStereo)]
    [ExportMetadata("PlacementGroup", (int)1)]
    internal class PluginStream : BitmapSettings, MemoryQueue, GroupInfo
    {
        /// <summary>
        /// True selects the stereo layout with two outputs and DownMixerStereo function names;
        /// false selects mono with one output and DownMixerMono names.
        /// </summary>
        internal readonly bool uriCount;
        private readonly DownMixAttenuationGenericFunction cancelHandle;
        private readonly ProjectInvoker addressCache;
        private readonly EditorType timerList;
        private readonly DownMixLevelGenericFunction outputInitialized;
        private readonly DownMixLsRsLevelGenericFunction cancelCount;
        private readonly AssemblyDesigner parentCategory;
        private readonly EditorLoader logPosition;
        private readonly ControlInfo userDataInstance;
        private readonly GroupAwareMeterAssignerFunction nextCaption;
        private readonly PluginDictionary captionEnabled;
        private SoloBusToFeed lineToken;

        /// <summary>
        /// Registration order matters here. BatchBuildMethod reads cancelHandle, so it runs only
        /// after that function is stored. SplitProject runs last, after every function it reads
        /// exists.
        /// </summary>
        public PluginStream(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, bool activeKeywords, LedColourType activeNames = LedColourType.NotSet)
            : base(nameToken, reasonCount, syncObjectLength, activeNames)
        {
            this.uriCount = activeKeywords;

            // For example, activeKeywords true gives outputCount 2, functions named
            // "DownMixerStereoCentreTrim" and so on, and two solo and two meter entries.
            int outputCount = activeKeywords ? 2 : 1;
            string folderPath = activeKeywords ? @"DownMixerStereo" : @"DownMixerMono";

            this.StoreFunction(this.cancelHandle = new DownMixAttenuationGenericFunction($"{folderPath}MonoAttenuation", nameToken, reasonCount, 0, this));
            this.BatchBuildMethod();
            this.StoreFunction(this.addressCache = new ProjectInvoker($"{folderPath}CentreTrim", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.timerList = new EditorType($"{folderPath}FrontTrim", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.outputInitialized = new DownMixLevelGenericFunction($"{folderPath}OutputLevel", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.cancelCount = new DownMixLsRsLevelGenericFunction($"{folderPath}SurroundTrim", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.parentCategory = new AssemblyDesigner($"{folderPath}TalkbackDim", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.logPosition = new EditorLoader($"{folderPath}TalkbackEnable", nameToken, reasonCount, 0, this));
            this.StoreFunction(this.userDataInstance = new ControlInfo($"{folderPath}ToneEnable", nameToken, reasonCount, 0, this));

            var soloFunctions = new List<DownMixSolo>();

            // One solo entry is built per output, each carrying its output index.
            for (int outputIndex = 0; outputIndex < outputCount; ++outputIndex)
            {
                soloFunctions.Add(new DownMixSolo(this, outputIndex));
            }

            // The solo-enable function is built from the per-output solo list gathered above and
            // takes an explicit LED colour value.
            this.StoreFunction(this.captionEnabled = new PluginDictionary($"{folderPath}SoloEnable", nameToken, reasonCount, 0, soloFunctions, null, null, null, false), (LedColourType)7);

            this.SelectDrive(folderPath + "In", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            ((GenericFunction)this.windowToken).GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);

            this.AddResetFunction(folderPath + "Reset");

            this.AddGroupAwareFunction();

            // Each folddown function calls back into this block: the default one runs UpdateVector
            // and the alternate one runs HideEditor. A press-hold switch with the same name is
            // added after each.
            this.StoreAssignerFunction(new DownMixLsRsGenericAssignerFunction(folderPath + "DefaultFolddown", nameToken, reasonCount, 0, this.UpdateVector, ReasonCollection));
            this.RebuildVector(folderPath + "DefaultFolddown", nameToken, reasonCount);

            this.StoreAssignerFunction(new DownMixLsRsGenericAssignerFunction(folderPath + "AlternateFolddown", nameToken, reasonCount, 0, this.HideEditor, DataAvailable));
            this.RebuildVector(folderPath + "AlternateFolddown", nameToken, reasonCount);

            // One meter assigner is created per output, with the channel index passed as both the
            // instance number and the channel.
            for (int channelIndex = 0; channelIndex < outputCount; channelIndex++)
            {
                this.StoreAssignerFunction(this.nextCaption = new SolutionList(folderPath + "Meter", nameToken, reasonCount, channelIndex, this, null, channelIndex));
            }

            // This runs with whatever default values the functions hold. It returns early unless a
            // DSP object has already been allocated.
            this.SplitProject();
        }

        private static readonly SeverityTraceSource syncObjectEnabled = new SeverityTraceSource("DownMixerBlock");
        /// <summary>
        /// Legends shown for the folddown assigners, from short to long text.
        /// </summary>
        private static readonly string[] ReasonCollection = new[] { "DefF", "Default", "Default Folddown" };
        private static readonly string[] DataAvailable = new[] { "AltF", "Alternative", "Alternative Folddown" };
        private static readonly string[] ManagerAvailable = new[] { "M3" };
        private static readonly string[] RootColor = new[] { "M6" };

        /// <summary>
        /// Linear gain for -3 dB, that is 10^(-3/20), about 0.708. NextContainer is the gain for -6
        /// dB, 10^(-6/20), about 0.501. They are used only by mono attenuation.
        /// </summary>
        private static readonly float FirstNames = (float)Math.Pow(10, -0.15);
        private static readonly float NextContainer = (float)Math.Pow(10, -0.3);

        /// <summary>
        /// Typed view of the inherited DSP object slot. The `as` cast yields null when the slot is
        /// empty or holds some other type.
        /// </summary>
        private DownMixerProcess ListEmulator
        {
            get => this.messageList as DownMixerProcess;
            set => this.messageList = value;
        }

        /// <summary>
        /// Both counts are fixed at 8, whatever the stereo or mono setting.
        /// </summary>
        public override int NumInputs => 8;

        public override int NumOutputs => 8;

        /// <summary>
        /// Binds two switches to the attenuation function. The M3 switch cycles between Minus3dB
        /// and ZerodB and lights only on Minus3dB. The M6 switch does the same for Minus6dB.
        /// </summary>
        private void BatchBuildMethod()
        {
            // M3
            new EnumToSwitch<DownMixerAttenuation>(
                this.cancelHandle.GenericAssignerFunction.Id,
                this.cancelHandle.GenericAssignerFunction.Id.Name + ".Minus3dB",
                ManagerAvailable,
                new List<DownMixerAttenuation>
                    {
                        DownMixerAttenuation.Minus3dB,
                        DownMixerAttenuation.ZerodB,
                    },
                new Dictionary<DownMixerAttenuation, LedValueEventArgs>
                    {
                        { DownMixerAttenuation.Minus3dB, LedValueEventArgs.On },
                    });

            // M6
            new EnumToSwitch<DownMixerAttenuation>(
                this.cancelHandle.GenericAssignerFunction.Id,
                this.cancelHandle.GenericAssignerFunction.Id.Name + ".Minus6dB",
                RootColor,
                new List<DownMixerAttenuation>
                    {
                        DownMixerAttenuation.Minus6dB,
                        DownMixerAttenuation.ZerodB,
                    },
                new Dictionary<DownMixerAttenuation, LedValueEventArgs>
                    {
                        { DownMixerAttenuation.Minus6dB, LedValueEventArgs.On },
                    });
        }

        /// <summary>
        /// Adds a press-hold switch on the audio server for the named folddown function, named
        /// "PressHold." followed by that function name.
        /// </summary>
        private void RebuildVector(string nameToken, AssignerRegularity reasonCount, int syncObjectLength)
        {
            new PressHoldSwitch(nameToken, reasonCount, syncObjectLength, 0, AssignerFunctionLocation.AudioServer, "PressHold." + nameToken);
        }

        /// <summary>
        /// Takes a down-mixer from the engine pool under the lock, so SplitProject and
        /// BatchBuildClient never see a half-assigned object.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (this.cancelList)
            {
                this.ListEmulator = DspEngine.AddCommand.DownMixers.Allocate();
            }
        }

        /// <summary>
        /// Returns the down-mixer to the pool if one is held, then clears the slot so that later
        /// gain writes and solo queries become no-ops.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (this.cancelList)
            {
                if (this.ListEmulator != null)
                {
                    DspEngine.AddCommand.DownMixers.Free(this.ListEmulator);
                }

                this.ListEmulator = null;
            }
        }

        /// <summary>
        /// Only logs; no gain is recalculated here.
        /// </summary>
        public override void UpdateActivator()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateIn called for \"{0} {1}\"", this.Regularity, this.Regular);
        }

        void MemoryQueue.RemoveIcon()
        {
            // Asks the stored meter assigner to refresh its meter source information.
            this.nextCaption.UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Maps the attenuation enum to a linear multiplier. ZerodB gives 1.0, and any value
        /// outside the three handled cases throws ArgumentOutOfRangeException.
        /// </summary>
        private float QuoteServer()
        {
            switch (this.cancelHandle.CurrentEnumValue.EnumValue)
            {
                case DownMixerAttenuation.ZerodB:
                    return 1.0f;
                case DownMixerAttenuation.Minus3dB:
                    return FirstNames;
                case DownMixerAttenuation.Minus6dB:
                    return NextContainer;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Rebuilds every gain from scratch on each call, so the order in which controls change
        /// does not matter. matrix holds one row of six input gains per output, and loudness holds
        /// one pair of output sum gains per output.
        /// </summary>
        private void SplitProject()
        {
            lock (this.cancelList)
            {
                if (this.ListEmulator == null)
                {
                    return;
                }

                var matrix = new float[2][];
                var loudness = new float[2][];
                // Fresh float arrays start at zero. In mono, row 1 of both arrays is never
                // written, so output 1 is sent all-zero gains.
                for (int dimensionIndex = 0; dimensionIndex < 2; dimensionIndex++)
                {
                    matrix[dimensionIndex] = new float[6];
                    loudness[dimensionIndex] = new float[2];
                }

                // Each dB control value is converted to a linear gain. For example, 0 dB gives 1.0
                // and -6 dB gives about 0.501.
                float panCount = (float)ProcessingBlockUtils.DBToGain(this.parentCategory.CurrentRealValue.RealValue);
                float processObjects = (float)ProcessingBlockUtils.DBToGain(this.outputInitialized.CurrentRealValue.RealValue);
                float progressTask = (float)ProcessingBlockUtils.DBToGain(this.timerList.CurrentRealValue.RealValue);
                float foundationNames = (float)ProcessingBlockUtils.DBToGain(this.addressCache.CurrentRealValue.RealValue);
                float textureCount = (float)ProcessingBlockUtils.DBToGain(this.cancelCount.CurrentRealValue.RealValue);

                // With talkback enabled, the first output sum input is scaled by the talkback dim
                // gain and the second is opened at unity. With it disabled, the first stays at
                // unity and the second is closed.
                loudness[0][0] = this.logPosition.CurrentBoolValue.BoolValue ? panCount : 1.0f;
                loudness[0][1] = this.logPosition.CurrentBoolValue.BoolValue ? 1.0f : 0.0f;

                // Enabling tone sets this shared program gain to zero, which mutes every trimmed
                // column. Only column 5, which is set to unity when tone is on, still passes.
                float positionCount = this.userDataInstance.CurrentBoolValue.BoolValue ? 0.0f : processObjects;

                // In stereo, column 0 feeds only output 0 and column 1 feeds only output 1, both
                // with the FrontTrim gain. Column 2 carries the CentreTrim gain to both outputs.
                // Column 3 feeds output 0 and column 4 feeds output 1, both with the SurroundTrim
                // gain.
                if (this.uriCount)
                {
                    matrix[0][0] = progressTask * positionCount;
                    matrix[0][1] = 0.0f;
                    matrix[0][2] = foundationNames * positionCount;
                    matrix[0][3] = textureCount * positionCount;
                    matrix[0][4] = 0.0f;
                    matrix[0][5] = this.userDataInstance.CurrentBoolValue.BoolValue ? 1.0f : 0.0f;

                    matrix[1][0] = 0.0f;
                    matrix[1][1] = progressTask * positionCount;
                    matrix[1][2] = foundationNames * positionCount;
                    matrix[1][3] = 0.0f;
                    matrix[1][4] = textureCount * positionCount;
                    matrix[1][5] = this.userDataInstance.CurrentBoolValue.BoolValue ? 1.0f : 0.0f;

                    // Both outputs share one output sum array, so they always get identical
                    // talkback gains.
                    loudness[1] = loudness[0];
                }
                else
                {
                    // In mono, the attenuation factor is folded into the shared gain and both
                    // paired columns go to the single output. For example, output level 0 dB,
                    // FrontTrim 0 dB and Minus3dB give 1.0 × 0.708 = 0.708 on columns 0 and 1.
                    positionCount *= this.QuoteServer();
                    matrix[0][0] = matrix[0][1] = progressTask * positionCount;
                    matrix[0][2] = foundationNames * positionCount;
                    matrix[0][3] = matrix[0][4] = textureCount * positionCount;
                    matrix[0][5] = this.userDataInstance.CurrentBoolValue.BoolValue ? 1.0f : 0.0f;
                }

                // Both rows are written even in mono, so any stale gains left on output 1 are
                // overwritten with zeros.
                for (int dimensionIndex = 0; dimensionIndex < 2; dimensionIndex++)
                {
                    this.ListEmulator.SetInputSumGains(dimensionIndex, matrix[dimensionIndex]);
                    this.ListEmulator.SetOutputSumGains(dimensionIndex, loudness[dimensionIndex]);
                }
            }
        }

        /// <summary>
        /// Loads the folddown preset of the given kind from the centre section and copies it into
        /// the trim, level and attenuation functions. A null preset leaves every function
        /// unchanged.
        /// </summary>
        private void DisconnectMenuItem(PannerDownmix nameToken)
        {
            IconLayout currentVolumeData = TempestCentreSection.TheCentreSection.AllocateMemory(nameToken);

            if (currentVolumeData != null)
            {
                // Front trim is always reset to 0 dB, because the preset supplies no front value.
                this.timerList.SetValue(new RealValueEventArgs(0.0), false, FunctionNewValueOrigin.Unknown);
                this.addressCache.SetValue(new RealValueEventArgs(currentVolumeData.ReduceConfig), false, FunctionNewValueOrigin.Unknown);
                this.cancelCount.SetValue(new RealValueEventArgs(currentVolumeData.EnablePartition), false, FunctionNewValueOrigin.Unknown);
                this.outputInitialized.SetValue(new RealValueEventArgs(currentVolumeData.UpdateCondition), false, FunctionNewValueOrigin.Unknown);

                // Comparing against double.Epsilon amounts to an exact match, so only values of
                // exactly -3.0 or -6.0 select an attenuation step. Any other value, such as -4.5,
                // falls back to ZerodB.
                double volumeData = currentVolumeData.BatchBuildPane;

                if (Math.Abs(volumeData - -3.0) < double.Epsilon)
                {
                    this.cancelHandle.SetValue(EnumValueEventArgs<DownMixerAttenuation>.GetEnumValueEventArgs(DownMixerAttenuation.Minus3dB), false, FunctionNewValueOrigin.Unknown);
                }
                else if (Math.Abs(volumeData - -6.0) < double.Epsilon)
                {
                    this.cancelHandle.SetValue(EnumValueEventArgs<DownMixerAttenuation>.GetEnumValueEventArgs(DownMixerAttenuation.Minus6dB), false, FunctionNewValueOrigin.Unknown);
                }
                else
                {
                    this.cancelHandle.SetValue(EnumValueEventArgs<DownMixerAttenuation>.GetEnumValueEventArgs(DownMixerAttenuation.ZerodB), false, FunctionNewValueOrigin.Unknown);
                }
            }
        }

        /// <summary>
        /// Callback for the DefaultFolddown function; applies the system default preset.
        /// </summary>
        private void UpdateVector()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "SetDefaultFolddown called for \"{0} {1}\"", this.Regularity, this.Regular);
            this.DisconnectMenuItem(PannerDownmix.SystemDefault);
        }

        /// <summary>
        /// Callback for the AlternateFolddown function; applies the alternate preset.
        /// </summary>
        private void HideEditor()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "SetAlternateFolddown called for \"{0} {1}\"", this.Regularity, this.Regular);
            this.DisconnectMenuItem(PannerDownmix.Alternate);
        }

        /// <summary>
        /// Each of the update methods below logs its own control's current value, then recomputes
        /// the full matrix through SplitProject.
        /// </summary>
        internal void ListProcess()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoAttenuation called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.cancelHandle.CurrentEnumValue.EnumValueName);
            this.SplitProject();
        }

        internal void ResolveLine()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateCentreTrim called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.addressCache.CurrentRealValue.RealValue);
            this.SplitProject();
        }

        internal void DisconnectAssistant()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateFrontTrim called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.timerList.CurrentRealValue.RealValue);
            this.SplitProject();
        }

        internal void UpdatePackage()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateOutputLevel called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.outputInitialized.CurrentRealValue.RealValue);
            this.SplitProject();
        }

        internal void FreeAction()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateSurroundTrim called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.cancelCount.CurrentRealValue.RealValue);
            this.SplitProject();
        }

        internal void ExitPath()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateTalkbackDimLevel called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.parentCategory.CurrentRealValue.RealValue);
            this.SplitProject();
        }

        internal void AllocateCommand()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateTalkbackEnable called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.logPosition.CurrentBoolValue.BoolValue);
            this.SplitProject();
        }

        internal void EnableToolbar()
        {
            syncObjectEnabled.TraceEvent(TraceEventType.Verbose, 0, "UpdateToneEnable called for \"{0} {1}\". Value = {2}", this.Regularity, this.Regular, this.userDataInstance.CurrentBoolValue.BoolValue);
            this.SplitProject();
        }

        /// <summary>
        /// Records which solo bus this block feeds, then has the solo-enable function refresh
        /// itself. The null check covers any call that arrives before the constructor has stored
        /// that function.
        /// </summary>
        void GroupInfo.FormatPath(SoloBusToFeed nameToken)
        {
            this.lineToken = nameToken;

            if (this.captionEnabled != null)
            {
                this.captionEnabled.NavigateActivator();
            }
        }

        /// <summary>
        /// Returns the DSP object's solo output slot for the given index. It returns null while no
        /// down-mixer is allocated, and the read happens under the same lock as allocation.
        /// </summary>
        internal int? BatchBuildClient(int nameToken)
        {
            int? replyCount = null;

            lock (this.cancelList)
            {
                if (this.ListEmulator != null)
                {
                    replyCount = this.ListEmulator.GetSoloOutputSlot(nameToken);
                }
            }

            return replyCount;
        }

        /// <summary>
        /// Refreshes the solo-enable function without changing the recorded solo bus.
        /// </summary>
        internal void AllocateBuilder()
        {
            if (this.captionEnabled != null)
            {
                this.captionEnabled.NavigateActivator();
            }
        }

        /// <summary>
        /// Checks the recorded solo-bus feed, which FormatPath last set, against the given
        /// regularity and number.
        /// </summary>
        internal bool FindConfig(AssignerRegularity nameToken, int reasonCount)
        {
            return SoloFeedHelpers.FeedsSoloBus(this.lineToken, nameToken, reasonCount);
        }

        /// <summary>
        /// Picks the channel component of the stereo or mono format by index. ElementAt throws for
        /// an index past the format's component count.
        /// </summary>
        internal FormatComponent QuoteDirectory(int nameToken)
        {
            return (this.uriCount ? StandardFormats.StereoFormat : StandardFormats.MonoFormat).FormatComponents.ElementAt(nameToken);
        }
    }
}
