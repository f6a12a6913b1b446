/*
 * Runs one six-input, six-output multi-format monitoring block. It creates the control functions
 * for folddown, bass management, per-component mutes and the mute/solo mode, and writes their
 * values into a DSP process object taken from a pool. The effective format drives several things:
 * which mutes are valid and how they are labelled, which inputs count as left, right and LFE, and
 * the two folddown-to-stereo gain vectors. That format is this block's own, or failing that the
 * first master block's that has one. Format, grouping, sample-rate and gain-table events re-run
 * these updates, and format events also push updates to slave blocks. Every DSP write is made
 * under the previousSession lock and only while CloseActivator is non-null.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// The base receives the process name and a purple LED colour; the functions created in the
    /// constructor are registered with it through StoreFunction.
    /// </summary>
    class ProjectOptions : TeltanexManager
    {
        /// <summary>
        /// Cached values passed to SetValue by InsertDialog and SaveComponent when forcing mutes
        /// off or on.
        /// </summary>
        private static readonly BoolValueEventArgs TrueValue = BoolValueEventArgs.True;
        private static readonly BoolValueEventArgs FalseValue = BoolValueEventArgs.False;

        private const string ProcessName = "MultiFormatMonitoring";

        /// <summary>
        /// Fixed number of mute functions and DSP gain slots. Index MaxComponents - 1 (5) also
        /// serves as the fallback LFE leg when a format has no LFE component.
        /// </summary>
        private const int MaxComponents = 6;

        private readonly TemplateService m_FolddownIn;
        private readonly SelectionConverter m_Folddown;
        private readonly SelectionSite m_BassMgmtIn;
        private readonly EmulatorLoader m_BassMgmtCrossover;
        private readonly ControlService m_BassMgmtLevel;
        private readonly OutlineTable m_BassMgmtHpOrder;
        private readonly LineSettings m_BassMgmtLpOrder;
        /// <summary>
        /// Functions whose validity follows whether the current format has an LFE component: the
        /// bass management level and the low-pass order.
        /// </summary>
        private readonly List<GenericFunction> m_LfeFunctions = new List<GenericFunction>();
        private readonly ContextFactory m_MuteSolo;
        /// <summary>
        /// One mute function per input slot, indices 0 to 5, filled in the constructor.
        /// </summary>
        private readonly Toolbar[] m_MuteFunctions = new Toolbar[MaxComponents];
        /// <summary>
        /// The subset of m_MuteFunctions that currently applies to the format. UpdateMuteFunctions
        /// rebuilds it, and the solo, unmute-all and mute-count helpers act only on it.
        /// </summary>
        private readonly List<Toolbar> m_MutableIndices = new List<Toolbar>();

        public ProjectOptions(AssignerRegularity regularity, int index, AutoSection section)
            : base(regularity, index, section, ProcessName, LedColourType.Purple)
        {
            // Each function is named, bound to this block's regularity and index with sub-index 0
            // and this as owner, then registered with an LED colour: cyan for folddown, yellow for
            // bass management, red for mutes, none for mute/solo.
            m_FolddownIn = new TemplateService("MultiFormatMonitoringFolddownIn", regularity, index, 0, this);
            StoreFunction(m_FolddownIn, LedColourType.Cyan);
            m_Folddown = new SelectionConverter("MultiFormatMonitoringFolddown", regularity, index, 0, this);
            StoreFunction(m_Folddown, LedColourType.Cyan);
            m_BassMgmtIn = new SelectionSite("MultiFormatMonitoringBassMgmtIn", regularity, index, 0, this);
            StoreFunction(m_BassMgmtIn, LedColourType.Yellow);
            m_BassMgmtCrossover = new EmulatorLoader("MultiFormatMonitoringBassMgmtCrossover", regularity, index, 0, this);
            StoreFunction(m_BassMgmtCrossover, LedColourType.Yellow);
            m_BassMgmtLevel = new ControlService("MultiFormatMonitoringBassMgmtLevel", regularity, index, 0, this);
            StoreFunction(m_BassMgmtLevel, LedColourType.Yellow);
            // The level control is only meaningful with an LFE leg, so UpdateSpecialLegIndices
            // toggles its validity.
            m_LfeFunctions.Add(m_BassMgmtLevel);

            for (var muteIndex = 0; muteIndex < m_MuteFunctions.Length; muteIndex++)
            {
                // All six mutes share one function name and differ only by the muteIndex argument.
                m_MuteFunctions[muteIndex] = new Toolbar("MultiFormatMonitoringMute", regularity, index, muteIndex, this);
                StoreFunction(m_MuteFunctions[muteIndex], LedColourType.Red);
            }

            m_BassMgmtHpOrder = new OutlineTable("MultiFormatMonitoringBassMgmtHPOrder", regularity, index, 0, this);
            StoreFunction(m_BassMgmtHpOrder, LedColourType.Yellow);
            m_BassMgmtLpOrder = new LineSettings("MultiFormatMonitoringBassMgmtLPOrder", regularity, index, 0, this);
            StoreFunction(m_BassMgmtLpOrder, LedColourType.Yellow);
            // The low-pass order joins the LFE-dependent list; the high-pass order does not, so it
            // stays valid regardless of LFE.
            m_LfeFunctions.Add(m_BassMgmtLpOrder);
            m_MuteSolo = new ContextFactory("MultiFormatMonitoringMuteSolo", regularity, index, 0, this);
            StoreFunction(m_MuteSolo, null);

            // Folddown switches
            new EnumToSwitch<PannerDownmix>("MultiFormatMonitoringFolddown", regularity, index, 0, "MultiFormatMonitoringFolddownCycle",
                null, null, null, null, null, null, true, false);
            // The switch objects are built only for their side effects and never stored. Each
            // names its source function, a switch name, optional legends and the enum value it
            // selects. The cycle variants pass null for both legends and value.
            new EnumToSwitch<PannerDownmix>("MultiFormatMonitoringFolddown", regularity, index, 0, "MultiFormatMonitoringMainFolddown",
                new[] { "Mn", "Main" }, PannerDownmix.eDmFolddown_Mn_Main, null, null, true, false);
            new EnumToSwitch<PannerDownmix>("MultiFormatMonitoringFolddown", regularity, index, 0, "MultiFormatMonitoringAlternateFolddown",
                new[] { "Alt", "Alternate" }, PannerDownmix.eDmFolddown_Alt_Alt, null, null, true, false);

            // Mute/solo switches
            new EnumToSwitch<FormatMonitoringMuteSoloMode>("MultiFormatMonitoringMuteSolo", regularity, index, 0, "MultiFormatMonitoringMuteSoloCycle",
                null, null, null, null, null, null, true, false);
            new EnumToSwitch<FormatMonitoringMuteSoloMode>("MultiFormatMonitoringMuteSolo", regularity, index, 0, "MultiFormatMonitoringMuteMode",
                new[] { "Mute" }, FormatMonitoringMuteSoloMode.Mute, null, null, true, false);
            new EnumToSwitch<FormatMonitoringMuteSoloMode>("MultiFormatMonitoringMuteSolo", regularity, index, 0, "MultiFormatMonitoringSoloMode",
                new[] { "Solo" }, FormatMonitoringMuteSoloMode.Solo, null, null, true, false);

            // Bass management high-pass order switches
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtHPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtHPOrderCycle",
                null, null, null, null, null, null, true, false);
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtHPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtHPOrderTwo",
                new[] { "12", "12dB/oct" }, BassManagementFilterOrder.SecondOrder, null, null, true, false);
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtHPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtHPOrderThree",
                new[] { "18", "18dB/oct" }, BassManagementFilterOrder.ThirdOrder, null, null, true, false);
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtHPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtHPOrderFour",
                new[] { "24", "24dB/oct" }, BassManagementFilterOrder.FourthOrder, null, null, true, false);

            // Bass management low-pass order switches
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtLPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtLPOrderCycle",
                null, null, null, null, null, null, true, false);
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtLPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtLPOrderTwo",
                new[] { "12", "12dB/oct" }, BassManagementFilterOrder.SecondOrder, null, null, true, false);
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtLPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtLPOrderThree",
                new[] { "18", "18dB/oct" }, BassManagementFilterOrder.ThirdOrder, null, null, true, false);
            new EnumToSwitch<BassManagementFilterOrder>("MultiFormatMonitoringBassMgmtLPOrder", regularity, index, 0, "MultiFormatMonitoringBassMgmtLPOrderFour",
                new[] { "24", "24dB/oct" }, BassManagementFilterOrder.FourthOrder, null, null, true, false);

            // The crossover w0 depends on the sample rate, so a rate change re-sends it through
            // SaveNetwork.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;

            AddGroupAwareFunction();
            // Both master and slave group changes re-run UpdateFromFormat, because a change of
            // master can change the format that SearchMethod returns.
            GroupingAwareFunction.SlaveGroupsChangedEvent += OnGroupsChanged;
            GroupingAwareFunction.MasterGroupsChangedEvent += OnGroupsChanged;

            // Each gain-table event reapplies the folddown gains only when its own table is the
            // one currently selected; see the two handlers below.
            Singleton<DefaultFolddownDefaultXyPanner>.Instance.DefaultGainsChanged += OnDefaultFolddownGainsChanged;
            Singleton<DriveQueue>.Instance.DefaultGainsChanged += OnAlternateFolddownGainsChanged;

            // Format tracking and the first format-based update are deferred until format info is
            // ready.
            CallWhenFormatInfoReady(OnFormatInfoReady);
        }

        /// <summary>
        /// Exposes the block's trace source statically.
        /// </summary>
        public static SeverityTraceSource queryHeader
        {
            get { return rootFont; }
        }

        public override int NumInputs
        {
            // Matches MaxComponents; the DSP process has six input slots.
            get { return 6; }
        }

        public override int NumOutputs
        {
            get { return 6; }
        }

        public MultiFormatMonitoringProcess QuoteDirectory
        {
            // The "as" cast yields null if the stored object is of another type, which the DSP
            // writers would then dereference.
            get { return wrapperEnabled as MultiFormatMonitoringProcess; }
            set { wrapperEnabled = value; }
        }

        /// <summary>
        /// Allocation from the pool happens under the same lock that every DSP write takes, so
        /// writes never interleave with allocation or release.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                QuoteDirectory = AddCommand.MultiFormatMonitorings.Allocate();
            }
        }

        /// <summary>
        /// Returns the DSP process to the pool and clears the reference. The null check avoids
        /// freeing when nothing was allocated.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (QuoteDirectory != null)
                {
                    AddCommand.MultiFormatMonitorings.Free(QuoteDirectory);
                }
                QuoteDirectory = null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty sequence when there is no grouping function, so
        /// callers must check for null. More than one slave is logged as an error, but all slaves
        /// are still returned. OfType drops blocks of other types.
        /// </summary>
        private IEnumerable<ProjectOptions> GetSlaves()
        {
            if (GroupingAwareFunction != null)
            {
                // Master
                var slaveBlocks = GroupingAwareFunction.GetSlaveBlocks();

                if (slaveBlocks.Count > 1)
                {
                    rootFont.TraceEvent(TraceEventType.Error, 0, "Block {0} {1} has an unexpected number of slave blocks {2}", Regularity, Regular, slaveBlocks.Count);
                }

                return slaveBlocks.OfType<ProjectOptions>();
            }
            return null;
        }

        /// <summary>
        /// Same contract as GetSlaves, for the master side.
        /// </summary>
        private IEnumerable<ProjectOptions> GetMasters()
        {
            if (GroupingAwareFunction != null)
            {
                // Slave
                var masterBlocks = GroupingAwareFunction.GetMasterBlocks();

                if (masterBlocks.Count > 1)
                {
                    rootFont.TraceEvent(TraceEventType.Error, 0, "Block {0} {1} has an unexpected number of master blocks {2}", Regular, Regular, masterBlocks.Count);
                }

                return masterBlocks.OfType<ProjectOptions>();
            }
            return null;
        }

        /// <summary>
        /// Effective format: this block's own if it has format info. Otherwise it is the format of
        /// the first master whose FormatInfo is non-null, so a slave without its own format mirrors
        /// its master. It returns null when neither exists, and every consumer below treats null as
        /// a plain stereo pass-through case.
        /// </summary>
        public Format SearchMethod()
        {
            if (FormatInfo == null)
            {
                var masters = GetMasters();

                if (masters != null)
                {
                    foreach (var master in masters)
                    {
                        if (master.FormatInfo != null)
                        {
                            return master.FormatInfo.GetFormat();
                        }
                    }
                }
                return null;
            }
            return FormatInfo.GetFormat();
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            // Recomputes the crossover coefficient for the new rate.
            SaveNetwork();
        }

        private void OnGroupsChanged(object sender, EventArgs e)
        {
            UpdateFromFormat();
        }

        private void OnFormatInfoReady()
        {
            // Register to track changes to the format
            if (FormatInfo != null)
            {
                // The subscription is made only when format info exists, but the update below runs
                // either way, so a block without its own format still picks up a master's.
                FormatInfo.FormatChangedEvent += OnFormatChanged;
            }

            // Load in the current values
            UpdateFromFormat();

            // Slaves are updated after this block so that their SearchMethod calls see this
            // block's current format.
            UpdateSlaves();
        }

        /// <summary>
        /// The change type is ignored; every kind of format change triggers a full refresh of this
        /// block and its slaves.
        /// </summary>
        private void OnFormatChanged(FormatChangeType changeType)
        {
            UpdateFromFormat();

            UpdateSlaves();
        }

        /// <summary>
        /// Only direct slaves are refreshed; UpdateFromFormat does not call UpdateSlaves, so the
        /// refresh goes one level down only.
        /// </summary>
        private void UpdateSlaves()
        {
            // Trigger format based updates in all slave blocks to reflect this block
            var slaves = GetSlaves();
            if (slaves != null)
            {
                foreach (var slave in slaves)
                {
                    slave.UpdateFromFormat();
                }
            }
        }

        private void UpdateFromFormat()
        {
            // Resolved once so that the mute labels, the leg indices and the folddown gains all
            // use the same format.
            var format = SearchMethod();

            UpdateMuteFunctions(format);

            UpdateSpecialLegIndices(format);

            DisableAction(format);
        }
        private void OnDefaultFolddownGainsChanged(object sender, EventArgs e)
        {
            // Only the main folddown reads the default table, so changes to that table matter only
            // when main is selected.
            if (m_Folddown.CurrentEnumValue.EnumValue == PannerDownmix.eDmFolddown_Mn_Main)
            {
                DisableAction(SearchMethod());
            }
        }

        private void OnAlternateFolddownGainsChanged(object sender, EventArgs e)
        {
            // Only the alternate folddown reads the DriveQueue table.
            if (m_Folddown.CurrentEnumValue.EnumValue == PannerDownmix.eDmFolddown_Alt_Alt)
            {
                DisableAction(SearchMethod());
            }
        }

        /// <summary> Set the correct visibility and name of all the mute signals. </summary>
        private void UpdateMuteFunctions(Format format)
        {
            // Every path below re-adds the applicable mutes, so clearing first keeps the list free
            // of duplicates.
            m_MutableIndices.Clear();
            if (format != null)
            {
                for (var componentIndex = 0; componentIndex < m_MuteFunctions.Length; componentIndex++)
                {
                    // For a four-component format, mutes 0-3 take the component labels, become
                    // valid and are stored, while mutes 4 and 5 are reset and invalidated.
                    // Components beyond the sixth never get a mute.
                    if (componentIndex < format.NumComponents)
                    {
                        // Name each of the enabled mute signals according to the input component label
                        m_MuteFunctions[componentIndex].GenericAssignerFunction.ReplaceLegends(
                            new[] { format.FormatComponents.ElementAt(componentIndex).Label },
                            
                            // Reset to the legend to the original if the assigner is deregistered
                            true);
                        // Ensure all the applicable mute signal are enabled
                        m_MuteFunctions[componentIndex].GenericAssignerFunction.SetValidity(true);

                        // Store all the applicable mute signals
                        m_MutableIndices.Add(m_MuteFunctions[componentIndex]);
                    }
                    else
                    {
                        // Set the legend to the original legend
                        m_MuteFunctions[componentIndex].GenericAssignerFunction.ReplaceLegends(m_MuteFunctions[componentIndex].DefaultLegends, true);
                        // Ensure all the non-existent mute signal are disabled
                        m_MuteFunctions[componentIndex].GenericAssignerFunction.SetValidity(false);
                    }
                }
            }
            else
            {
                // Set all the mute signals to the original legend and make them all enabled
                foreach (var muteFunction in m_MuteFunctions)
                {
                    // Without a format, all six mutes keep their default legends, stay valid and
                    // count as applicable.
                    muteFunction.GenericAssignerFunction.ReplaceLegends(muteFunction.DefaultLegends, true);
                    muteFunction.GenericAssignerFunction.SetValidity(true);

                    // Store all the applicable mute signals
                    m_MutableIndices.Add(muteFunction);
                }
            }
        }

        /// <summary>
        /// Returns the index of the format component that receives the largest non-zero
        /// default-folddown gain from the given component, or null when every gain is exactly zero.
        /// maxGain starts at double.MinValue, so the first non-zero gain always wins initially. The
        /// strict comparison keeps the earlier index on ties. Gains of 0.7 at index 0 and 1.0 at
        /// index 2 return 2, and the warning is logged because two components matched.
        /// </summary>
        private uint? FindEquivalentComponent(Format format, FormatComponent component)
        {
            uint? equivalentIndex;
            equivalentIndex = null;   // can't find an equivalent component in the specified format

            // Find the component of the format that takes the most of the specified component
            var matchCount = 0;
            var maxGain = double.MinValue;
            for (var surround_i = 0; surround_i < format.NumComponents; surround_i++)
            {
                var gain = Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(component, format.FormatComponents.ElementAt(surround_i));
                if (!gain.Equals(0.0))
                {
                    matchCount++;
                    if (maxGain < gain)
                    {
                        equivalentIndex = (uint)surround_i;
                        maxGain = gain;
                    }
                }
            }

            // A warning is logged for zero or several matches. With several, the best index is
            // still returned.
            if (matchCount != 1)
            {
                rootFont.TraceEvent(TraceEventType.Warning, 0, "Failed to find an exact equivalent of format component {0} in format {1}", component.FullLabel, format.DisplayName);
            }

            return equivalentIndex;
        }

        /// <summary>
        /// Chooses the left, right and LFE input indices for the DSP and sets the validity of the
        /// LFE-dependent functions.
        /// </summary>
        private void UpdateSpecialLegIndices(Format format)
        {
            uint? leftLeg;
            uint? rightLeg;
            var lfeLegs = new List<uint>();
            // Starts true and is cleared only when a non-null format has no LFE, so a null format
            // leaves the LFE functions valid.
            var hasLfe = true;

            if (format != null)
            {
                // Stereo equiv comp
                leftLeg = FindEquivalentComponent(format, StandardFormats.StereoFormat.FormatComponents.ElementAt(0));
                rightLeg = FindEquivalentComponent(format, StandardFormats.StereoFormat.FormatComponents.ElementAt(1));

                // the LFE component
                for (var surround_i = 0; surround_i < format.NumComponents; surround_i++)
                {
                    if (format.FormatComponents.ElementAt(surround_i).ComponentType == FormatComponentType.LFE)
                    {
                        lfeLegs.Add((uint)surround_i);
                    }
                }
                // With no LFE the DSP still needs an LFE index, so slot 5 is used. In a
                // six-component format slot 5 holds a real non-LFE component, which is why that
                // case is logged as an error.
                if (lfeLegs.Count == 0)
                {
                    hasLfe = false;
                    lfeLegs.Add(MaxComponents - 1);
                    if (format.NumComponents == MaxComponents)
                    {
                        rootFont.TraceEvent(TraceEventType.Error, 0, "Number of non-LFE components in format {0} exceeds the maximum ({1}) that can be used with the MultiFormatMonitoring effect"
                            , format.DisplayName, MaxComponents - 1);
                    }
                }
                else if (lfeLegs.Count > 1)
                {
                    // With several LFE components, only the first one found (lowest index) is sent
                    // to the DSP.
                    rootFont.TraceEvent(TraceEventType.Error, 0, "Number of LFE components in format {0} exceeds the maximum (1) that can be used with the MultiFormatMonitoring effect"
                        , format.DisplayName);
                }

                // Default values.  Not clear what is
                // correct if no equivalent component is found
                if (leftLeg == null)
                {
                    // Left falls back to index 0, or to 1 when the LFE sits at index 0.
                    leftLeg = lfeLegs[0] != 0 ? (uint?) 0 : 1;
                }

                if (rightLeg == null)
                {
                    // Right falls back to index 1, or to index 2 when the LFE sits at index 0 or 1. For
                    // example, with the LFE at index 1 and nothing found, left is 0 and right is
                    // 2.
                    rightLeg = lfeLegs[0] <= 1 ? (uint?) 2 : 1;
                }
            }
            else
            {
                // No format: plain stereo on inputs 0 and 1, with the LFE on slot 5.
                leftLeg = 0;
                rightLeg = 1;
                lfeLegs.Add(MaxComponents - 1);
            }

            foreach (var lfeFunction in m_LfeFunctions)
            {
                lfeFunction.GenericAssignerFunction.SetValidity(hasLfe);
            }

            // Send the new DSP parameters
            lock (previousSession)
            {
                // Both legs are non-null here because each branch above assigns them, so .Value
                // does not throw.
                if (CloseActivator != null)
                {
                    QuoteDirectory.SetLeftRightLfeLegIndices(leftLeg.Value, rightLeg.Value, lfeLegs[0]);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateSpecialLegIndices() called for \"{0} {1}\". Written DSP values leftLeg={2}, rightLeg={3}, lfeLeg={4}"
                        , Regularity, Regular, leftLeg.Value, rightLeg.Value, lfeLegs[0]);
                }
            }
        }

        /// <summary> Update the DSP folddown gains to reflect the specified format.  </summary>
        public void DisableAction(Format format)
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    // New float arrays start at zero. Slot i holds the gain from input component i
                    // to the left or right output.
                    var toLGains = new float[MaxComponents];
                    var toRGains = new float[MaxComponents];

                    // Distribute the format components relative to the left and right speakers
                    // then apply the downmixer
                    var componentIndex = 0;
                    if (format != null)
                    {
                        var toLFormatComp = StandardFormats.StereoFormat.FormatComponents.ElementAt(0);
                        var toRFormatComp = StandardFormats.StereoFormat.FormatComponents.ElementAt(1);
                        // The alternate folddown uses the DriveQueue gain table. Every other
                        // value, including the main folddown, uses the default table.
                        var motion = m_Folddown.CurrentEnumValue.EnumValue;
                        // Components beyond MaxComponents have no DSP input slot and are not
                        // written.
                        foreach (var component in format.FormatComponents)
                        {
                            // A format with eight components writes only slots 0-5.
                            if (componentIndex >= MaxComponents)
                            {
                                break;
                            }
                            if (motion == PannerDownmix.eDmFolddown_Alt_Alt)
                            {
                                // Gain from this input component to the stereo left and right
                                // components, narrowed to float for the DSP.
                                toLGains[componentIndex] = (float)Singleton<DriveQueue>.Instance.GetGain(component, toLFormatComp);
                                toRGains[componentIndex] = (float)Singleton<DriveQueue>.Instance.GetGain(component, toRFormatComp);
                            }
                            else
                            {
                                toLGains[componentIndex] = (float)Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(component, toLFormatComp);
                                toRGains[componentIndex] = (float)Singleton<DefaultFolddownDefaultXyPanner>.Instance.GetGain(component, toRFormatComp);
                            }
                            componentIndex++;
                        }
                    }
                    else
                    {
                        // No format, so pass the first two components straight through as stereo
                        toLGains[0] = 1f;
                        toRGains[0] = 0f;
                        toLGains[1] = 0f;
                        toRGains[1] = 1f;
                        // Marks slots 0 and 1 as written, so the loop below zeroes slots 2-5.
                        componentIndex = 2;
                    }
                    // Zeroes every slot after the last component written. For a four-component
                    // format, slots 4 and 5 get zero gain to both outputs.
                    while (componentIndex < MaxComponents)
                    {
                        toLGains[componentIndex] = 0f;
                        toRGains[componentIndex] = 0f;
                        componentIndex++;
                    }

                    // Send the new DSP parameters
                    QuoteDirectory.SetFolddownToLGain(toLGains);
                    QuoteDirectory.SetFolddownToRGain(toRGains);
                    // string.Join renders each gain array as space-separated values in the trace.
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateDspFolddownGains() called for \"{0} {1}\". Written DSP values toLGains=[{2}], toRGains=[{3}]"
                        , Regularity, Regular, string.Join(" ", toLGains), string.Join(" ", toRGains));
                }
            }
        }

        /// <summary>
        /// Copies the folddown-in boolean to the DSP FolddownState; it does nothing when
        /// CloseActivator is null.
        /// </summary>
        public void ConnectEditor()
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    // Send the new DSP parameters
                    var ddState = m_FolddownIn.CurrentBoolValue.BoolValue;
                    QuoteDirectory.FolddownState = ddState;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateFolddownState() called for \"{0} {1}\". Written DSP value FolddownState={2}"
                        , Regularity, Regular, ddState);
                }
            }
        }
        /// <summary>
        /// Copies the bass management enable boolean to the DSP BassManState.
        /// </summary>
        public void UncheckFunction()
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    // Send the new DSP parameters
                    var ddState = m_BassMgmtIn.CurrentBoolValue.BoolValue;
                    QuoteDirectory.BassManState = ddState;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateFolddownState() called for \"{0} {1}\". Written DSP value BassManState={2}"
                        , Regularity, Regular, ddState);
                }
            }
        }

        /// <summary> Update the DSP crossover frequency to reflect the specified signal value. </summary>
        public void SaveNetwork()
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    var crossoverFreq = m_BassMgmtCrossover.CurrentRealValue.RealValue;

                    // Send the new DSP parameters
                    var w0 = 2 * Math.PI * crossoverFreq / SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
                    QuoteDirectory.BassManCrossoverW0 = (float)w0;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementCrossoverFreq() called for \"{0} {1}\". Func value={2}, written DSP value BassManCrossoverW0={3}"
                        , Regularity, Regular, crossoverFreq, w0);
                }
            }
        }

        /// <summary> Update the DSP level to reflect the specified level signal value. </summary>
        public void DisableDevice()
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    var level = m_BassMgmtLevel.CurrentRealValue.RealValue;

                    // Send the new DSP parameters
                    var levelGain = Math.Pow(10, 0.05 * level);
                    QuoteDirectory.BassManLevelGain = (float)levelGain;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementLevel() called for \"{0} {1}\". Func value={2}, written DSP value BassManLevelGain={3}"
                        , Regularity, Regular, level, levelGain);
                }
            }
        }

        /// <summary> Update the DSP high-pass crossover orders to reflect the specified signal value. </summary>
        public void PrintBuilder()
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    var order = m_BassMgmtHpOrder.CurrentEnumValue.EnumValue;

                    // Send the new DSP parameters
                    QuoteDirectory.BassManHpOrder = order;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementHighPassOrder() called for \"{0} {1}\". Order={2}"
                        , Regularity, Regular, order);
                }
            }
        }

        /// <summary> Update the DSP low-pass crossover orders to reflect the specified signal value. </summary>
        public void ShowSolution()
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    var order = m_BassMgmtLpOrder.CurrentEnumValue.EnumValue;

                    // Send the new DSP parameters
                    QuoteDirectory.BassManLpOrder = order;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateBassManagementLowPassOrder() called for \"{0} {1}\". Order={2}"
                        , Regularity, Regular, order);
                }
            }
        }

        /// <summary> Update the DSP mute signal function to reflect the specified index. </summary>
        public void SaveTemplate(int index)
        {
            lock (previousSession)
            {
                if (CloseActivator != null)
                {
                    // index must lie in 0 to 5, the bounds of m_MuteFunctions; any other value
                    // throws IndexOutOfRangeException. The value is written even when that mute is
                    // currently invalid for the format.
                    var mute = m_MuteFunctions[index].CurrentBoolValue.BoolValue;

                    // Send the new DSP parameters
                    QuoteDirectory.SetMute(index, mute);
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "UpdateMute() called for \"{0} {1}\". Written DSP value Mute[{2}]={3}"
                        , Regularity, Regular, index, mute);
                }
            }
        }

        /// <summary>
        /// Forces every applicable mute off. Mutes beyond the format's component count are left as
        /// they are.
        /// </summary>
        public void InsertDialog()
        {
            // Unmute all components
            foreach (var muteFunction in m_MutableIndices)
            {
                muteFunction.SetValue(FalseValue, false, FunctionNewValueOrigin.ThisFunction);
            }
        }

        /// <summary>
        /// Solo helper that forces every applicable mute except the one with the given index on.
        /// The matching mute is not changed, so a soloed component that was already muted stays
        /// muted. With four applicable mutes and index 2, mutes 0, 1 and 3 are turned on.
        /// </summary>
        public void SaveComponent(int index)
        {
            // Mute all other components
            foreach (var muteFunction in m_MutableIndices)
            {
                if (muteFunction.GenericAssignerFunction.Index != index)
                {
                    muteFunction.SetValue(TrueValue, false, FunctionNewValueOrigin.ThisFunction);
                }
            }
        }

        public int SearchSymbol()
        {
            // Counts only applicable mutes that are currently on, so mutes outside the format are
            // never counted.
            return m_MutableIndices.Count(mutable => mutable.CurrentBoolValue.BoolValue);
        }

        public FormatMonitoringMuteSoloMode BatchBuildClient()
        {
            // Current mute/solo mode from its enum function.
            return m_MuteSolo.CurrentEnumValue.EnumValue;
        }
    }
}
