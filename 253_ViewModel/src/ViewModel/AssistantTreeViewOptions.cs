using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ViewModel.CueAutomation;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ViewModel
{
    /// <summary>
    ///     Provides "named sets" of assistant filter types for use in the filter list.
    /// </summary>
    internal static class AssistantTreeViewOptions
    {
        /// <summary>
        ///     A traceable source for this class.
        /// </summary>
        private static readonly SeverityTraceSource Traceable = new SeverityTraceSource("AutomationDataTableHelper");

        /// <summary>
        ///     A readonly collection of regularities which are labelled in the default Live filter list.
        /// </summary>
        private static readonly IReadOnlyList<AssignerRegularity> DefaultLabelsLiveMode = new List<AssignerRegularity>
        {
            AssignerRegularity.ControlNull,

            // The order here matters. It must match the UI ordering.
            AssignerRegularity.ControlPan,
            AssignerRegularity.ControlWidth,
            AssignerRegularity.SrcControlPan,
            AssignerRegularity.SrcControlWidth,
            AssignerRegularity.ControlHfdamp,
            AssignerRegularity.ControlDuckHPF,
            AssignerRegularity.SrcControlHfdamp,
            AssignerRegularity.SrcControlDuckHPF,
            AssignerRegularity.ControlFader,
            AssignerRegularity.ControlMute,
            AssignerRegularity.SrcControlFader,
            AssignerRegularity.SrcControlMute,
            AssignerRegularity.ControlOnMix,
            AssignerRegularity.FirstControlPreset,
            AssignerRegularity.SrcControlOnMix,
            AssignerRegularity.SrcControlReverbSend,
            AssignerRegularity.BusHighPass,
            AssignerRegularity.BusAssignment,
            AssignerRegularity.GainTag,
            AssignerRegularity.VcaDial,
            AssignerRegularity.REMC2RemoteLevel,
            AssignerRegularity.REMC2RemotePan,
            AssignerRegularity.TalkbackMicrophoneGain,
            AssignerRegularity.InputGain
        };

        /// <summary>
        ///     A readonly collection of regularities which are labelled in the default Broadcast filter list.
        /// </summary>
        private static readonly IReadOnlyList<AssignerRegularity> DefaultLabelsBroadcastMode = new List<AssignerRegularity>
        {
            AssignerRegularity.ControlNull,

            // The order here matters. It must match the UI ordering.
            AssignerRegularity.ControlPan,
            AssignerRegularity.ControlWidth,
            AssignerRegularity.ControlHfdamp,
            AssignerRegularity.ControlDuckHPF,
            AssignerRegularity.ControlFader,
            AssignerRegularity.ControlMute,
            AssignerRegularity.ControlOnMix,
            AssignerRegularity.FirstControlPreset,
            AssignerRegularity.GainTag,
            AssignerRegularity.VcaDial,

            // The order here matters. It must match the UI ordering.
            AssignerRegularity.VirtualBackFaderAdd,
            AssignerRegularity.VirtualBackFaderSubtract,
            AssignerRegularity.VirtualBackFaderStereoAdd,
            AssignerRegularity.VirtualBackFaderStereoSubtract,
            AssignerRegularity.VirtualBackFaderGainAdd,
            AssignerRegularity.VirtualBackFaderGainSubtract,
            AssignerRegularity.VirtualBackFaderStereoGainAdd,
            AssignerRegularity.VirtualBackFaderStereoGainSubtract,
            AssignerRegularity.VirtualStudioAdd,
            AssignerRegularity.VirtualStudioSubtract,
            AssignerRegularity.VirtualStudioGainAdd,
            AssignerRegularity.VirtualStudioGainSubtract,

            AssignerRegularity.TalkbackMicrophoneGain
        };

        /// <summary>
        ///     Contains active/inactive data by filter "AutoSection".
        /// </summary>
        private static readonly Dictionary<AutoSection, FilterValidity> ActiveIfDataS =
            new Dictionary<AutoSection, FilterValidity>
            {
                // Strip controls
                {AutoSection.Null, new FilterValidity(false, false, true)},
                {AutoSection.TrackDelay, new FilterValidity(false, false, true)},
                {AutoSection.Angular, new FilterValidity(false, false, true)},

                // All of these controls have times
                {AutoSection.BackMute, new FilterValidity(true, true, true)},
                {AutoSection.EmxMute, new FilterValidity(true, true, true)},
                {AutoSection.Mute, new FilterValidity(true, true, true)},
                {AutoSection.BackFader, new FilterValidity(true, true, true)},
                {AutoSection.EmxFader, new FilterValidity(true, true, true)},

                // Level on Mix: times, yes, but no "switch at"
                {AutoSection.OnMix, new FilterValidity(true, true, false)},
                {AutoSection.AngularGain, new FilterValidity(false, false, true)},

                // "Duck HP" control
                {AutoSection.Hpf, new FilterValidity(true, true, true)},

                // HFDamp
                {AutoSection.HfDamp, new FilterValidity(true, true, true)},

                {AutoSection.VirtualStudio, new FilterValidity(true, true, true)},
                {AutoSection.VirtualStudioGain, new FilterValidity(true, true, true)},
                {AutoSection.VirtualBackFaderStereo, new FilterValidity(true, true, true)},
                {AutoSection.VirtualBackFaderStereoGain, new FilterValidity(true, true, true)},
                {AutoSection.VirtualBackFader, new FilterValidity(false, false, true)},
                {AutoSection.VirtualBackFaderGain, new FilterValidity(false, false, true)},

                // Presets
                {AutoSection.FirstPreset, new FilterValidity(false, false, true)},

                {AutoSection.Fader, new FilterValidity(true, true, true)},
                {AutoSection.AngularTrackDelay, new FilterValidity(false, false, true)},

                // VCAs - Labelled "Control Assign"
                {AutoSection.VcaAssignStart, new FilterValidity(false, false, true)},

                // VCA Follow
                {AutoSection.VcaFollowStart, new FilterValidity(true, true, true)},

                {AutoSection.BusAngularFader, new FilterValidity(false, false, true)},

                // Auto source selects
                {AutoSection.Source, new FilterValidity(false, false, true)},

                // Src(x) Controls
                {AutoSection.SourceControl, new FilterValidity(true, true, true)},

                // Gain tags
                {AutoSection.GainTag, new FilterValidity(true, true, true)},

                {AutoSection.Pan, new FilterValidity(true, true, true)},
                {AutoSection.Width, new FilterValidity(true, true, true)},

                // No "switch at" for SOURCE_LINK
                {AutoSection.SourceLink, new FilterValidity(true, true, false)},

                {AutoSection.SourceSwitchLink, new FilterValidity(true, true, true)},

                // Standard - Vca
                {AutoSection.VcaDial, new FilterValidity(true, true, true)},

                // No validity for angular DPP
                {AutoSection.AngularDpp, new FilterValidity(false, false, true)},

                {AutoSection.VirtualStudioStereo, new FilterValidity(true, true, true)},

                {AutoSection.REMC2RemoteLevel, new FilterValidity(false, false, true)},

                // Talkback control
                {AutoSection.TalkbackMicGain, new FilterValidity(true, true, true)},

                {AutoSection.REMC2RemotePan, new FilterValidity(false, false, true)}
            };

        /// <summary>
        ///     All assigner regularities that have UI controls.
        /// </summary>
        private static readonly List<AssignerRegularity> AutomationRegularities =
            new List<AssignerRegularity>
            {
                // Strip controls
                AssignerRegularity.ControlPan,
                AssignerRegularity.ControlWidth,
                AssignerRegularity.ControlFader,
                AssignerRegularity.ControlMute,
                AssignerRegularity.ControlHfdamp,
                AssignerRegularity.ControlDuckHPF,
                AssignerRegularity.ControlOnMix,
                AssignerRegularity.FirstControlPreset,
                AssignerRegularity.VirtualBackFaderAdd,
                AssignerRegularity.VirtualBackFaderSubtract,
                AssignerRegularity.VirtualBackFaderStereoAdd,
                AssignerRegularity.VirtualBackFaderStereoSubtract,

                // Src(x) controls
                AssignerRegularity.SrcControlPan,
                AssignerRegularity.SrcControlWidth,
                AssignerRegularity.SrcControlFader,
                AssignerRegularity.SrcControlMute,
                AssignerRegularity.SrcControlHfdamp,
                AssignerRegularity.SrcControlDuckHPF,
                AssignerRegularity.SrcControlOnMix,
                AssignerRegularity.SrcControlReverbSend,

                AssignerRegularity.ControlNull,
                AssignerRegularity.InputGain,
                AssignerRegularity.REMC2RemoteLevel,
                AssignerRegularity.REMC2RemotePan,

                // Bus controls
                AssignerRegularity.BusMute,
                AssignerRegularity.BusHighPass,
                AssignerRegularity.BusAssignment,

                AssignerRegularity.VirtualBackFaderGainAdd,
                AssignerRegularity.VirtualBackFaderGainSubtract,
                AssignerRegularity.VirtualBackFaderStereoGainAdd,
                AssignerRegularity.VirtualBackFaderStereoGainSubtract,
                AssignerRegularity.GainTag,
                AssignerRegularity.VcaDial,
                AssignerRegularity.VirtualStudioAdd,
                AssignerRegularity.VirtualStudioSubtract,
                AssignerRegularity.VirtualStudioGainAdd,
                AssignerRegularity.VirtualStudioGainSubtract,
                AssignerRegularity.TalkbackMicrophoneGain,
                AssignerRegularity.VcaFollowSubtractRelative,
                AssignerRegularity.VcaFollowAdd,
                AssignerRegularity.VcaFollowSubtract,
                AssignerRegularity.VcaFollowAddRelative,

                // Base regularities
                AssignerRegularity.NotSet,
                AssignerRegularity.FaderReturn,
                AssignerRegularity.Null,
                AssignerRegularity.PerConsole,
                AssignerRegularity.Width,
                AssignerRegularity.PerSoftKey,
                AssignerRegularity.OnMix,
                AssignerRegularity.DuckHighPassFrequency,
                AssignerRegularity.HfDamp,
                AssignerRegularity.FirstPreset,
                AssignerRegularity.ControlAssignAdd,
                AssignerRegularity.ControlAssignSubtract,
                AssignerRegularity.SrcLink,
                AssignerRegularity.SrcSwitchLink,
                AssignerRegularity.BusFader,
                AssignerRegularity.DynInputDuckRelease,
                AssignerRegularity.TrackDelay,
                AssignerRegularity.AngularDpp,
                AssignerRegularity.VirtualStudioStereoSubtract,
                AssignerRegularity.VirtualStudioStereoAdd,
                AssignerRegularity.REMC2RemoteLevelAssign,
                AssignerRegularity.REMC2RemotePanAssign
            };

        /// <summary>
        ///     The regularities with UI controls that can be filtered on.
        /// </summary>
        private static readonly IReadOnlyList<AssignerRegularity> FilterableRegularities =
            AutomationRegularities.Where(regularity => AssignerRegularityHelper.AutomationFilterable(regularity)).ToList();

        /// <summary>
        ///     The automation sections in display order.
        /// </summary>
        public static readonly List<AutoSection> SectionOrder = new List<AutoSection>
        {
            AutoSection.HfDamp,
            AutoSection.FirstPreset,
            AutoSection.OnMix,
            AutoSection.SourceLink,
            AutoSection.AngularGain,
            AutoSection.Hpf,
            AutoSection.AngularDpp,
            AutoSection.EmxMute,
            AutoSection.BackMute,
            AutoSection.Pan,
            AutoSection.Width,
            AutoSection.EmxFader,
            AutoSection.BackFader,
            AutoSection.Mute,
            AutoSection.Fader,
            AutoSection.VcaAssignStart,
            AutoSection.VirtualBackFaderStereo,
            AutoSection.VirtualStudio,
            AutoSection.VirtualBackFader,
            AutoSection.VirtualBackFaderStereoGain,
            AutoSection.VirtualStudioGain,
            AutoSection.VirtualBackFaderGain,
            AutoSection.SourceSwitchLink,
            AutoSection.VcaDial,
            AutoSection.VcaFollowStart,
            AutoSection.Angular,
            AutoSection.TrackDelay,
            AutoSection.VcaFollowEnd,
            AutoSection.SourceControl,
            AutoSection.BusAngularFader,
            AutoSection.Null,
            AutoSection.Solo,
            AutoSection.Absolute,
            AutoSection.BusMute,
            AutoSection.BusFader,
            AutoSection.BusAssignment,
            AutoSection.SourceConfig,
            AutoSection.Eq,
            AutoSection.AngularTrackDelay,
            AutoSection.Dynamics,
            AutoSection.AuxSend,
            AutoSection.Source,
            AutoSection.Insert,
            AutoSection.Phase,
            AutoSection.InputGain,
            AutoSection.GainTag,
            AutoSection.VirtualStudioStereo,
            AutoSection.REMC2RemotePan,
            AutoSection.REMC2RemoteLevel,
            AutoSection.TalkbackMicGain
        };

        /// <summary>
        ///     Gets a readonly collection of regularities which are labelled in the
        ///     default filter list.
        /// </summary>
        public static IReadOnlyList<AssignerRegularity> LabelledRegularities
        {
            // The property returns one of two shared static lists rather than a copy, so the
            // caller sees the same instance on every read for a given family.
            get
            {
                // Live is checked before Broadcast, so if both family flags were set the Live list
                // would win.
                if (Options.Options.IsLiveFamily)
                {
                    // The Live list includes the source, bus, remote and input gain controls,
                    // which the Broadcast list leaves out.
                    return DefaultLabelsLiveMode;
                }
                else if (Options.Options.IsBroadcastFamily)
                {
                    // The Broadcast list adds the virtual back fader and virtual studio add and
                    // subtract controls, which the Live list leaves out.
                    return DefaultLabelsBroadcastMode;
                }
                else
                {
                    // A product that is neither Live nor Broadcast has no labelled list; any
                    // caller reading this property must run only after the product family is
                    // known, or it will throw.
                    throw new System.InvalidOperationException("Bad product type");
                }
            }
        }

        /// <summary>
        ///     Gets a readonly collection of regularities which are potentially labelled
        ///     in the filter selection list.
        /// </summary>
        public static IReadOnlyList<AssignerRegularity> FilterRegularities => FilterableRegularities;

        /// <summary>
        ///     Gets filter validity data for a given filter section. If that filter section
        ///     is not in the cache, then the result indicates that no time is valid.
        /// </summary>
        /// <param name="section">The section to get filter validity for.</param>
        /// <returns>Whether the filter is, by default, valid or not.</returns>
        public static FilterValidity IsSectionValid(AutoSection section)
        {
            // A section missing from the table is logged as an error and answered with all three
            // flags false, so AnyTimeValid is false and the editor offers no time for it.
            if (ActiveIfDataS.TryGetValue(section, out var ret))
            {
                return ret;
            }
            else
            {
                // The message carries the enum name of the section, so a missing table entry can
                // be traced to the exact section value.
                Traceable.TraceEvent(TraceEventType.Error, "Failed to get filter validity data for " + section.ToString());
                // A new object is built on each miss instead of being cached, so callers must not
                // compare results by reference.
                return new FilterValidity(false, false, false);
            }
        }
    }
}
