/*
 * Drives a six-in, six-out monitoring block that folds a multichannel format down to stereo,
 * applies bass management and applies per-channel mutes, writing each setting to the processing
 * object held in JoinStub. The constructor registers the assignable functions and their switch
 * variants, then subscribes to sample-rate, grouping, default-gain and format-info changes. Those
 * handlers recompute mute legends, stereo and LFE leg indices and fold-down gains, all from the
 * one format returned by SearchDatabase. Every write to the processing object happens under a lock
 * on cancelList and only while AddWindow is non-null. DisposeMenu takes the processing object from
 * a pool and SaveFunction gives it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class EditorHelper : PluginTable
    {
        /// <summary>
        /// Prefix shared by every function name built below; the EnumToSwitch variants find their
        /// target function through these composed strings, so the two names must stay identical.
        /// </summary>
        private const string DriverHandle = "MultiFormatMonitoring";

        private readonly TreeNodeDictionary folddownIn;
        private readonly MultiFormatMonitoringFolddownFunction folddownSource;
        private readonly ProcessQueue bassMgmtIn;
        private readonly ActivityStack bassMgmtCrossover;
        private readonly SelectionDictionary bassMgmtLevel;
        private readonly NetworkQueue bassMgmtHpOrder;
        private readonly ControlDictionary bassMgmtLpOrder;
        /// <summary>
        /// Functions whose validity DetermineFolddown switches on or off with bass-management
        /// availability; only the level and low-pass order functions are added to it.
        /// </summary>
        private readonly List<GenericFunction> bassMgmtFunctions;
        private readonly MemoryService muteSolo;
        /// <summary>
        /// One mute per input channel; mutes[i] is constructed with index i, and ReduceAction uses
        /// that same position to address the processing object's mute.
        /// </summary>
        private readonly MultiFormatMonitoringMuteFunction[] mutes;
        /// <summary>
        /// The subset of mutes that maps onto the current format's components; MonitorMenu rebuilds
        /// it, and the solo, clear and count helpers act only on these entries.
        /// </summary>
        private readonly List<MultiFormatMonitoringMuteFunction> activeMutes;

        public EditorHelper(AssignerRegularity regularity, int regular, AutoSection autoSection)
            : base(regularity, regular, autoSection, DriverHandle, LedColourType.Orange)
        {
            bassMgmtFunctions = new List<GenericFunction>();

            // Six slots to match NumInputs; MonitorMenu and UpdateView also cap their work at six
            // components.
            mutes = new MultiFormatMonitoringMuteFunction[6];
            activeMutes = new List<MultiFormatMonitoringMuteFunction>();

            // Each assignment inside the call both keeps the field and registers the function with
            // the base table under the given LED colour; single functions all use index 0.
            StoreFunction(folddownIn = new TreeNodeDictionary(DriverHandle + "FolddownIn", regularity, regular, 0, this), LedColourType.Blue);
            StoreFunction(folddownSource = new MultiFormatMonitoringFolddownFunction(DriverHandle + "Folddown", regularity, regular, 0, this), LedColourType.Blue);
            StoreFunction(bassMgmtIn = new ProcessQueue(DriverHandle + "BassMgmtIn", regularity, regular, 0, this), LedColourType.Purple);
            StoreFunction(bassMgmtCrossover = new ActivityStack(DriverHandle + "BassMgmtCrossover", regularity, regular, 0, this), LedColourType.Purple);
            StoreFunction(bassMgmtLevel = new SelectionDictionary(DriverHandle + "BassMgmtLevel", regularity, regular, 0, this), LedColourType.Purple); bassMgmtFunctions.Add(bassMgmtLevel);
            // All six mutes share the name DriverHandle + "Mute" and differ only by the index
            // passed in.
            for (var index = 0; index < mutes.Length; index++)
                StoreFunction(mutes[index]  = new MultiFormatMonitoringMuteFunction(DriverHandle + "Mute",        regularity, regular, index, this), LedColourType.Red); 
            StoreFunction(bassMgmtHpOrder = new NetworkQueue(DriverHandle + "BassMgmtHPOrder", regularity, regular, 0, this), LedColourType.Purple);
            StoreFunction(bassMgmtLpOrder = new ControlDictionary(DriverHandle + "BassMgmtLPOrder", regularity, regular, 0, this), LedColourType.Purple); bassMgmtFunctions.Add(bassMgmtLpOrder);
            StoreFunction(muteSolo = new MemoryService(DriverHandle + "MuteSolo", regularity, regular, 0, this));
   
            // Each group starts with a variant named ...Cycle that passes no legends and no enum
            // value, followed by one variant per enum value carrying its short and long legends,
            // all bound by name to the function stored above.
            new EnumToSwitch<PannerDownmix>(DriverHandle + "Folddown",      regularity, regular, 0, DriverHandle + "FolddownCycle",   null           , null, null, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<PannerDownmix>(DriverHandle + "Folddown",      regularity, regular, 0, DriverHandle + "MainFolddown",     new[] { "Mn", "Main"        }, PannerDownmix.SystemDefault               , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<PannerDownmix>(DriverHandle + "Folddown",      regularity, regular, 0, DriverHandle + "AlternateFolddown",new[] { "Alt", "Alternate"  }, PannerDownmix.Alternate            , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<FormatMonitoringMuteSoloMode>(DriverHandle + "MuteSolo", regularity, regular, 0, DriverHandle + "MuteSoloCycle", null           , null, null, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<FormatMonitoringMuteSoloMode>(DriverHandle + "MuteSolo", regularity, regular, 0, DriverHandle + "MuteMode",      new[] { "Mute"  }, FormatMonitoringMuteSoloMode.Mute , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<FormatMonitoringMuteSoloMode>(DriverHandle + "MuteSolo", regularity, regular, 0, DriverHandle + "SoloMode",      new[] { "Solo"  }, FormatMonitoringMuteSoloMode.Solo , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtHPOrder", regularity, regular, 0, DriverHandle + "BassMgmtHPOrderCycle", null, null, null, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtHPOrder", regularity, regular, 0, DriverHandle + "BassMgmtHPOrderTwo",  new[] { "12", "12dB/oct" }, BassManagementFilterOrder.Two   , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtHPOrder", regularity, regular, 0, DriverHandle + "BassMgmtHPOrderThree",new[] { "18", "18dB/oct" }, BassManagementFilterOrder.Three , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtHPOrder", regularity, regular, 0, DriverHandle + "BassMgmtHPOrderFour", new[] { "24", "24dB/oct" }, BassManagementFilterOrder.Four  , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtLPOrder", regularity, regular, 0, DriverHandle + "BassMgmtLPOrderCycle", null, null, null, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtLPOrder", regularity, regular, 0, DriverHandle + "BassMgmtLPOrderTwo",  new[] { "12", "12dB/oct" }, BassManagementFilterOrder.Two   , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtLPOrder", regularity, regular, 0, DriverHandle + "BassMgmtLPOrderThree",new[] { "18", "18dB/oct" }, BassManagementFilterOrder.Three , AssignerFunctionLocation.Here, null, null, true);
            new EnumToSwitch<BassManagementFilterOrder>(DriverHandle + "BassMgmtLPOrder", regularity, regular, 0, DriverHandle + "BassMgmtLPOrderFour", new[] { "24", "24dB/oct" }, BassManagementFilterOrder.Four  , AssignerFunctionLocation.Here, null, null, true);

            // The crossover coefficient written by ViewSymbol divides by the sample rate, so a
            // rate change has to recompute it.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += SampleRateChanged;

            AddGroupAwareFunction();
            // Slave and master group changes both lead to the same refresh, because SearchDatabase
            // can take its format from a master block when this block has none.
            GroupingAwareFunction.SlaveGroupsChangedEvent += SlaveGroupsChanged;
            GroupingAwareFunction.MasterGroupsChangedEvent += SlaveGroupsChanged;

            // Each default-gain source has its own handler, and each handler rewrites the gains
            // only while that source is the selected fold-down.
            Singleton<DefaultFolddownDefaultXyPanner>.Instance.DefaultGainsChanged += FolddownDefaultGainsChanged;
            Singleton<BuilderManager>.Instance.DefaultGainsChanged += MonitoringFolddownDefaultGainsChanged;

            // The format-dependent setup is deferred until format info is available, because every
            // legend and gain computation reads it.
            CallWhenFormatInfoReady(FormatInfoReady);
        }

        /// <summary>
        /// Shared argument objects passed to SetValue by the solo and clear helpers.
        /// </summary>
        private static readonly BoolValueEventArgs muteOnValue = BoolValueEventArgs.True;
        private static readonly BoolValueEventArgs muteOffValue = BoolValueEventArgs.False;


        #region Public properties
        /// <summary>
        /// Hides the inherited member of the same name and returns sessionPosition; every trace in
        /// this class goes through it.
        /// </summary>
        public static new SeverityTraceSource nameToken => sessionPosition;
        /// <summary>
        /// Input and output counts are fixed at six whatever the format; formats with more
        /// components are truncated elsewhere.
        /// </summary>
        public override int NumInputs => 6;
        public override int NumOutputs => 6;

        /// <summary>
        /// Views the base messageList as the processing object; the as-cast yields null if
        /// messageList holds some other type.
        /// </summary>
        public MultiFormatMonitoringProcess JoinStub
        {
            get => messageList as MultiFormatMonitoringProcess;
            set => messageList = value;
        }
        #endregion

        private void Reset()
        {
        }

        /// <summary>
        /// Allocation happens under the same lock as every DSP write, so no update method can see a
        /// half-assigned processing object.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
                JoinStub = AddCommand.MultiFormatMonitorings.Allocate();
        }

        /// <summary>
        /// The object is freed only when present, then cleared, so a repeated call does not free it
        /// twice.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (JoinStub != null)
                    AddCommand.MultiFormatMonitorings.Free(JoinStub);
                JoinStub = null;
            }
        }

        /// <summary>
        /// Returns the slave blocks that are EditorHelper instances, or null when there is no
        /// grouping function, and callers check for that null. More than one slave is traced as an
        /// error, but all of them are still returned.
        /// </summary>
        private IEnumerable<EditorHelper> GroupingBlocks()
        {
            if (GroupingAwareFunction != null)
            {
                var slaveBlocks = GroupingAwareFunction.GetSlaveBlocks();

                if (slaveBlocks.Count > 1)
                    nameToken.TraceEvent(TraceEventType.Error, 0, "Block {0} {1} has an unexpected number of slave blocks {2}", Regular, Regular, slaveBlocks.Count);

                return slaveBlocks.OfType<EditorHelper>();
            }

            return null;
        }

        /// <summary>
        /// Same pattern as GroupingBlocks for master blocks; only the first master that has format
        /// info is ever used, by SearchDatabase.
        /// </summary>
        private IEnumerable<EditorHelper> MonitoringBlocks()
        {
            if (GroupingAwareFunction != null)
            {
                var masterBlocks = GroupingAwareFunction.GetMasterBlocks();

                if (masterBlocks.Count > 1)
                    nameToken.TraceEvent(TraceEventType.Error, 0, "Block {0} {1} has an unexpected number of master blocks {2}", Regular, Regular, masterBlocks.Count);

                return masterBlocks.OfType<EditorHelper>();
            }

            return null;
        }

        /// <summary>
        /// Resolves the effective format: the block's own format if it has one, otherwise the
        /// format of the first master block that has one, otherwise null. Example: with no own
        /// format and masters [no format, 5.1], the result is 5.1. A null result makes the callers
        /// fall back to plain stereo handling.
        /// </summary>
        public Format SearchDatabase()
        {
            if (FormatInfo == null)
            {
                var monitoringBlocks = MonitoringBlocks();
                if (monitoringBlocks != null)
                {
                    var monitoringBlock = monitoringBlocks.FirstOrDefault(mb => mb.FormatInfo != null);
                    if (monitoringBlock != null)
                        return monitoringBlock.FormatInfo.GetFormat();
                }

                return null;
            }

            return FormatInfo.GetFormat();
        }

        private void SampleRateChanged(object sender, EventArgs e)
        {
            ViewSymbol();
        }

        private void SlaveGroupsChanged(object sender, EventArgs e)
        {
            SetFolddownFormatLegends();
        }

        /// <summary>
        /// The change subscription is attached only if FormatInfo exists at this point. The
        /// immediate refresh after it applies the current format without waiting for the first
        /// change, and it covers slaves too, since they may inherit this block's format.
        /// </summary>
        private void FormatInfoReady()
        {
            if (FormatInfo != null)
                FormatInfo.FormatChangedEvent += type => { SetFolddownFormatLegends(); UpdateMonitoringLegends(); };

            SetFolddownFormatLegends();
            UpdateMonitoringLegends();
        }

        /// <summary>
        /// Slaves are refreshed from here because their SearchDatabase falls back to this block's
        /// format, so they have to recompute whenever it changes.
        /// </summary>
        private void UpdateMonitoringLegends()
        {
            var slaveBlocks = GroupingBlocks();
            if (slaveBlocks != null)
            {
                foreach (var slaveBlock in slaveBlocks)
                {
                    slaveBlock.SetFolddownFormatLegends();
                }
            }
        }

        /// <summary>
        /// Looks up the format once and uses it, in order, for the mute legends and active set, the
        /// leg indices with bass-management validity, and the fold-down gains.
        /// </summary>
        private void SetFolddownFormatLegends()
        {
            var format = SearchDatabase();
            MonitorMenu(format);
            DetermineFolddown(format);
            UpdateView(format);
        }

        private void FolddownDefaultGainsChanged(object sender, EventArgs e)
        {
            // UpdateView reads this panner only when SystemDefault is selected, so a change has no
            // effect on the output otherwise.
            if (folddownSource.CurrentEnumValue.EnumValue == PannerDownmix.SystemDefault)
                UpdateView(SearchDatabase());
        }

        private void MonitoringFolddownDefaultGainsChanged(object sender, EventArgs e)
        {
            // UpdateView reads BuilderManager's gains only when Alternate is selected.
            if (folddownSource.CurrentEnumValue.EnumValue == PannerDownmix.Alternate)
                UpdateView(SearchDatabase());
        }

        /// <summary>
        /// For a known format, the first NumComponents mutes get the component labels, become valid
        /// and join activeMutes, and the rest revert to their default legends and become invalid.
        /// Example: stereo activates mutes 0 and 1 and invalidates mutes 2 to 5. With no format,
        /// all six stay valid and active with default legends. A format with more than six
        /// components uses only the first six.
        /// </summary>
        private void MonitorMenu(Format format)
        {
            activeMutes.Clear();

            if (format != null)
            {
                for (var index = 0; index < mutes.Length; index++)
                {
                    if (index < format.NumComponents)
                    {
                        mutes[index].GenericAssignerFunction.ReplaceLegends(new[] { format.FormatComponents.ElementAt(index).Label }, true);
                        mutes[index].GenericAssignerFunction.SetValidity(true);
                        activeMutes.Add(mutes[index]);
                    }
                    else
                    {
                        mutes[index].GenericAssignerFunction.ReplaceLegends(mutes[index].DefaultLegends, true);
                        mutes[index].GenericAssignerFunction.SetValidity(false);
                    }
                }
            }
            else
            {
                foreach (var mute in mutes)
                {
                    mute.GenericAssignerFunction.ReplaceLegends(mute.DefaultLegends, true);
                    mute.GenericAssignerFunction.SetValidity(true);
                    activeMutes.Add(mute);
                }
            }
        }

        /// <summary>
        /// Counts the target components that receive a non-zero gain from sourceComponent and
        /// returns the one with the largest gain. Because of the strict comparison, the first
        /// component wins a tie. Example: gains [0, 0.7, 1.0] return 2 and log a warning because
        /// two components matched. The result is null when every gain is zero or the format is
        /// empty.
        /// </summary>
        private uint? SearchCollection(Format format, FormatComponent sourceComponent)
        {
            // Find the index of any equivalent component in the parent format.
            uint? downmix = null;
            var numComponents = 0;
            var maxGain = double.MinValue;

            for (var component = 0; component < format.NumComponents; component++)
            {
                var gain = Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(sourceComponent, format.FormatComponents.ElementAt(component));
                if (!gain.Equals(0d))
                {
                    numComponents++;
                    if (maxGain < gain)     // Keep the one with the max gain
                    {
                        downmix = (uint)component;
                        maxGain = gain;
                    }
                }
            }

            if (numComponents != 1)
                nameToken.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to find an exact equivalent of format component {0} in format {1}",
                    sourceComponent.FullLabel,
                    format.DisplayName);

            return downmix;
        }

        /// <summary>
        /// Works out which format channels act as the stereo left and right legs and as the LFE
        /// leg, enables or disables the bass-management functions to match, and writes the indices
        /// to the processing object.
        /// </summary>
        private void DetermineFolddown(Format format)
        {
            uint? leftLegIndex, rightLegIndex;

            List<uint> lfeLegIndices = new List<uint>();
            var result = true;

            if (format != null)
            {
                // These lookups use component 0 as the stereo left source and component 1 as the
                // right source.
                leftLegIndex  = SearchCollection(format, StandardFormats.StereoFormat.FormatComponents.ElementAt(0));
                rightLegIndex = SearchCollection(format, StandardFormats.StereoFormat.FormatComponents.ElementAt(1));

                // Every Sub component is collected, but only the first is ever used or written.
                for (var component = 0; component < format.NumComponents; component++)
                    if (format.FormatComponents.ElementAt(component).ComponentType == FormatComponentType.Sub)
                        lfeLegIndices.Add((uint)component);

                if (lfeLegIndices.Count == 0) // No LFE found in format - format is referred to as non-LFE format
                {
                    // A known format without a Sub disables bass management and assumes slot 5 as
                    // the LFE leg. A six-component format then has a real channel in slot 5, which
                    // is why that case is traced as an error.
                    result = false;  // ....Disable Bass-Manager Processing
                    lfeLegIndices.Add(5u);
                    if (format.NumComponents == 6)
                        nameToken.TraceEvent(TraceEventType.Error, 0, "Number of non-LFE components in format {0} exceeds the maximum ({1}) that can be used with the MultiFormatMonitoring effect", format.DisplayName, 5);
                }
                else if (lfeLegIndices.Count > 1) // More than 1 LFE legs found in the format which cannot be supported
                    nameToken.TraceEvent(TraceEventType.Error, 0, "Number of LFE components in format {0} exceeds the maximum (1) that can be used with the MultiFormatMonitoring effect", format.DisplayName);

                // Without an equivalent left or right leg, pick legs that avoid the LFE leg
                if (leftLegIndex == null)
                    leftLegIndex = (uint)(lfeLegIndices[0] != 0 ? 0 : 1);

                // Example: LFE at 0 or 1 gives right 2; otherwise right 1. Only the first LFE index is
                // considered when there are several.
                if (rightLegIndex == null)
                    rightLegIndex = (uint)(lfeLegIndices[0] <= 1 ? 2 : 1);
            }
            else // No format: L=0, R=1, LFE=5
            {
                leftLegIndex = 0;
                rightLegIndex = 1;
                lfeLegIndices.Add(5u);
            }

            // Validity stays true for a null format or a format with at least one Sub, and becomes
            // false only for a known format with no Sub.
            foreach (var function in bassMgmtFunctions)
            {
                function.GenericAssignerFunction.SetValidity(result);
            }

            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    // Only the first LFE index reaches the processing object, even when several
                    // were found.
                    JoinStub.SetLeftRightLfeLegIndices((uint)leftLegIndex, (uint)rightLegIndex, lfeLegIndices[0]);
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateSpecialLegIndices() called for \"{0} {1}\". Written DSP values leftLeg={2}, rightLeg={3}, lfeLeg={4}", Regularity, Regular,
                        leftLegIndex, rightLegIndex, lfeLegIndices[0]);
                }
            }
        }

        /// <summary>
        /// Builds two six-entry arrays giving each format component's gain from the stereo left and
        /// right sources, using the selected fold-down panner, and writes them to the processing
        /// object. With no format, component 0 takes left only and component 1 takes right only.
        /// </summary>
        public void UpdateView(Format format)
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var toLGains = new float[6];
                    var toRGains = new float[6];
                    var index = 0;
                    if (format != null)
                    {
                        var fromL = StandardFormats.StereoFormat.FormatComponents.ElementAt(0);
                        var fromR = StandardFormats.StereoFormat.FormatComponents.ElementAt(1);
                        var source = folddownSource.CurrentEnumValue.EnumValue;
                        foreach (var toComponent in format.FormatComponents)
                        {
                            if (index >= 6)
                                break;
                            // The default branch also covers any enum value other than Alternate,
                            // so only Alternate selects BuilderManager.
                            switch (source)
                            {
                                case PannerDownmix.Alternate:
                                    toLGains[index] = (float)Singleton<BuilderManager>.Instance.GetGain(toComponent, fromL);
                                    toRGains[index] = (float)Singleton<BuilderManager>.Instance.GetGain(toComponent, fromR);
                                    break;
                                case PannerDownmix.SystemDefault:
                                default:
                                    toLGains[index] = (float)Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(toComponent, fromL);
                                    toRGains[index] = (float)Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(toComponent, fromR);
                                    break;
                            }
                            index++;
                        }
                    }
                    else
                    {
                        toLGains[0] = 1f;
                        toRGains[0] = 0f;
                        toLGains[1] = 0f;
                        toRGains[1] = 1f;
                        // Setting index to 2 lets the zeroing loop below clear slots 2 to 5.
                        index = 2;
                    }

                    // Zeroes every slot past the last component, so channels beyond the format
                    // contribute nothing to either stereo leg. Components past the sixth have no
                    // slot and are not written in the loop above.
                    for (; index < 6; index++)
                    {
                        toLGains[index] = 0f;
                        toRGains[index] = 0f;
                    }

                    JoinStub.SetFolddownToLGain(toLGains);
                    JoinStub.SetFolddownToRGain(toRGains);

                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateDspFolddownGains() called for \"{0} {1}\". Written DSP values toLGains=[{2}], toRGains=[{3}]", Regularity, Regular,
                        string.Join(" ", toLGains), string.Join(" ", toRGains));
                }
            }
        }

        #region Functionality functions

        /// <summary>
        /// Copies the fold-down on/off function's current bool straight into the processing
        /// object's FolddownState.
        /// </summary>
        public void HideTemplate()
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var section = folddownIn.CurrentBoolValue.BoolValue;
                    JoinStub.FolddownState = section;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateFolddownState() called for \"{0} {1}\". Written DSP value FolddownState={2}", Regularity, Regular, section);
                }
            }
        }

        /// <summary>
        /// Copies the bass-management on/off bool into BassManState.
        /// </summary>
        public void ViewMenuItem()
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var section = bassMgmtIn.CurrentBoolValue.BoolValue;

                    JoinStub.BassManState = section;
                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateFolddownState() called for \"{0} {1}\". Written DSP value BassManState={2}", Regularity, Regular, section);
                }
            }
        }

        /// <summary>
        /// Converts the crossover frequency in hertz to the normalised angular frequency w0 = 2πf /
        /// fs. Example: 80 Hz at 48000 Hz gives about 0.01047. It is re-run on sample-rate changes
        /// because fs is read at call time.
        /// </summary>
        public void ViewSymbol()
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var freq = bassMgmtCrossover.CurrentRealValue.RealValue;
                    var w0 = (2 * Math.PI * freq) / SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
                    JoinStub.BassManCrossoverW0 = (float)w0;

                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementCrossoverFreq() called for \"{0} {1}\". Func value={2}, written DSP value BassManCrossoverW0={3}", Regularity, Regular, freq, w0);
                }
            }
        }

        /// <summary>
        /// Converts the level from decibels to a linear amplitude factor, 10^(dB/20). Example: -6
        /// dB gives about 0.501 and 0 dB gives 1.
        /// </summary>
        public void AllocateForm()
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var levelDb = bassMgmtLevel.CurrentRealValue.RealValue;
                    var levelGain = Math.Pow(10, 0.05 * levelDb);
                    JoinStub.BassManLevelGain = (float)levelGain;

                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementLevel() called for \"{0} {1}\". Func value={2}, written DSP value BassManLevelGain={3}", Regularity, Regular, levelDb, levelGain);
                }
            }
        }

        /// <summary>
        /// Passes the selected high-pass order enum value through unchanged; the 12, 18 and 24
        /// dB/oct legends correspond to orders Two, Three and Four.
        /// </summary>
        public void EnableContext()
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var hpOrder = bassMgmtHpOrder.CurrentEnumValue.EnumValue;
                    JoinStub.BassManHpOrder = hpOrder;

                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementHighPassOrder() called for \"{0} {1}\". Order={2}", Regularity, Regular, hpOrder);
                }
            }
        }

        /// <summary>
        /// Passes the selected low-pass order enum value through unchanged, mirroring
        /// EnableContext.
        /// </summary>
        public void SelectAspect()
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var lpOrder = bassMgmtLpOrder.CurrentEnumValue.EnumValue;
                    JoinStub.BassManLpOrder = lpOrder;

                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementLowPassOrder() called for \"{0} {1}\". Order={2}", Regularity, Regular, lpOrder);
                }
            }
        }

        /// <summary>
        /// Index must be 0 to 5, or the array access throws; it selects both the mute function and
        /// the processing object's mute slot.
        /// </summary>
        public void ReduceAction(int index)
        {
            lock (cancelList)
            {
                if (AddWindow != null)
                {
                    var value = mutes[index].CurrentBoolValue.BoolValue;
                    JoinStub.SetMute(index, value);

                    nameToken.TraceEvent(TraceEventType.Verbose, 0, "UpdateMute() called for \"{0} {1}\". Written DSP value Mute[{2}]={3}", Regularity, Regular, index, value);
                }
            }
        }

        /// <summary>
        /// Turns off every active mute; mutes outside activeMutes, such as those beyond the
        /// format's components, keep their state.
        /// </summary>
        public void ReduceVector()
        {
            foreach (var mute in activeMutes)
                mute.SetValue(muteOffValue, false, FunctionNewValueOrigin.Unknown);
        }

        /// <summary>
        /// Mutes every active mute except the one whose assigner index matches. That one is not
        /// switched off here, so its current state is left as it is.
        /// </summary>
        public void CleanPackage(int index)
        {
            foreach (var mute in activeMutes)
                if (mute.GenericAssignerFunction.Index != index)
                    mute.SetValue(muteOnValue, false, FunctionNewValueOrigin.Unknown);
        }

        /// <summary>
        /// Counts only active mutes that are currently on; an invalid mute that is still on is not
        /// counted.
        /// </summary>
        public int Uncheck()
        {
            return activeMutes.Count(mute => mute.CurrentBoolValue.BoolValue);
        }

        /// <summary>
        /// Returns the mute/solo mode selected through the MuteSolo function or its mode switches.
        /// </summary>
        public FormatMonitoringMuteSoloMode CleanServer()
        {
            return muteSolo.CurrentEnumValue.EnumValue;
        }
        #endregion
    }
}
