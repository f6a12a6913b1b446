/*
 * Holds fixed lookup tables that drive the automation filter list and answers three questions from
 * them: which regularities get labels by default, which regularities can be filtered on, and which
 * times an automation section accepts. All tables are static and built once, when the class is
 * first touched; FilterRegularities is derived at that point by keeping, in their original order
 * and with duplicates, only the AutomationRegularities entries that
 * AssignerRegularityHelper.AutomationFilterable accepts. LabelledRegularities picks its list from
 * the product family flags in Options on every read. IsSectionValid looks a section up in the
 * validity table and falls back to an all-false result for sections the table lacks.
 */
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
    internal static class AutomationDataTableHelper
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
            AssignerRegularity.PerChan,

            // The order here matters. It must match the UI ordering.
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerAux,
            AssignerRegularity.PerAux,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerVca,
            AssignerRegularity.PerRemoteIODevice,
            AssignerRegularity.PerRemoteIODevice,
            AssignerRegularity.PerTalkbackChan,
            AssignerRegularity.PerChan
        };

        /// <summary>
        ///     A readonly collection of regularities which are labelled in the default Broadcast filter list.
        /// </summary>
        private static readonly IReadOnlyList<AssignerRegularity> DefaultLabelsBroadcastMode = new List<AssignerRegularity>
        {
            AssignerRegularity.PerChan,

            // The order here matters. It must match the UI ordering.
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerVca,

            // The order here matters. It must match the UI ordering.
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerStem,

            AssignerRegularity.PerTalkbackChan
        };

        /// <summary>
        ///     Contains active/inactive data by filter "AutoSection".
        /// </summary>
        private static readonly Dictionary<AutoSection, FilterValidity> ActiveIfDataS =
            new Dictionary<AutoSection, FilterValidity>
            {
                // Strip controls
                {AutoSection.NotSet, new FilterValidity(false, false, true)},
                {AutoSection.Delay, new FilterValidity(false, false, true)},
                {AutoSection.Format, new FilterValidity(false, false, true)},

                // All of these controls have times
                {AutoSection.PathMute, new FilterValidity(true, true, true)},
                {AutoSection.MuteGroup, new FilterValidity(true, true, true)},
                {AutoSection.Mute, new FilterValidity(true, true, true)},
                {AutoSection.Fader2, new FilterValidity(true, true, true)},
                {AutoSection.FaderRemote, new FilterValidity(true, true, true)},

                // Level on Mix: times, yes, but no "switch at"
                {AutoSection.AutoMix, new FilterValidity(true, true, false)},
                {AutoSection.Input2, new FilterValidity(false, false, true)},

                // "Duck HP" control
                {AutoSection.Filter, new FilterValidity(true, true, true)},

                // HFDamp
                {AutoSection.AllPassFilter, new FilterValidity(true, true, true)},

                {AutoSection.DspMasterBusRouting, new FilterValidity(true, true, true)},
                {AutoSection.DspStemBusRouting, new FilterValidity(true, true, true)},
                {AutoSection.DryMasterBusRouting, new FilterValidity(true, true, true)},
                {AutoSection.DryStemBusRouting, new FilterValidity(true, true, true)},
                {AutoSection.DryAuxBusRouting, new FilterValidity(false, false, true)},
                {AutoSection.MixMinusBusRouting, new FilterValidity(false, false, true)},

                // Presets
                {AutoSection.Layers, new FilterValidity(false, false, true)},

                {AutoSection.Fader, new FilterValidity(true, true, true)},
                {AutoSection.ProcessingOrder, new FilterValidity(false, false, true)},

                // VCAs - Labelled "Control Assign"
                {AutoSection.VcaGrouping, new FilterValidity(false, false, true)},

                // VCA Follow
                {AutoSection.LargeFader, new FilterValidity(true, true, true)},

                {AutoSection.SmallFader, new FilterValidity(false, false, true)},

                // Auto source selects
                {AutoSection.InputRoute, new FilterValidity(false, false, true)},

                // Src(x) Controls
                {AutoSection.Input, new FilterValidity(true, true, true)},

                // Gain tags
                {AutoSection.Labels, new FilterValidity(true, true, true)},

                {AutoSection.Panning, new FilterValidity(true, true, true)},
                {AutoSection.LargeFaderPanning, new FilterValidity(true, true, true)},

                // No "switch at" for SOURCE_LINK
                {AutoSection.PathLink, new FilterValidity(true, true, false)},

                {AutoSection.SignalSwitcher, new FilterValidity(true, true, true)},

                // Standard - Vca
                {AutoSection.BusSettings, new FilterValidity(true, true, true)},

                // No validity for angular DPP
                {AutoSection.MSDecoder, new FilterValidity(false, false, true)},

                {AutoSection.LargeFaderOutput, new FilterValidity(true, true, true)},

                {AutoSection.Output, new FilterValidity(false, false, true)},

                // Talkback control
                {AutoSection.Talkback, new FilterValidity(true, true, true)},

                {AutoSection.OutputRouting, new FilterValidity(false, false, true)}
            };

        /// <summary>
        ///     All assigner regularities that have UI controls.
        /// </summary>
        private static readonly List<AssignerRegularity> AutomationRegularities =
            new List<AssignerRegularity>
            {
                // Strip controls
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,

                // Src(x) controls
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,

                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerRemoteIODevice,
                AssignerRegularity.PerRemoteIODevice,

                // Bus controls
                AssignerRegularity.PerAux,
                AssignerRegularity.PerAux,
                AssignerRegularity.PerAux,

                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerVca,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerTalkbackChan,
                AssignerRegularity.PerVca,
                AssignerRegularity.PerVca,
                AssignerRegularity.PerVca,
                AssignerRegularity.PerVca,

                // Base regularities
                AssignerRegularity.NotSet,
                AssignerRegularity.PerReturn,
                AssignerRegularity.NotSet,
                AssignerRegularity.PerConsole,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerSoftKey,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerAux,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerChan,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerStem,
                AssignerRegularity.PerRemoteIODevice,
                AssignerRegularity.PerRemoteIODevice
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
            AutoSection.AllPassFilter,
            AutoSection.Layers,
            AutoSection.AutoMix,
            AutoSection.PathLink,
            AutoSection.Input2,
            AutoSection.Filter,
            AutoSection.MSDecoder,
            AutoSection.MuteGroup,
            AutoSection.PathMute,
            AutoSection.Panning,
            AutoSection.LargeFaderPanning,
            AutoSection.FaderRemote,
            AutoSection.Fader2,
            AutoSection.Mute,
            AutoSection.Fader,
            AutoSection.VcaGrouping,
            AutoSection.DryMasterBusRouting,
            AutoSection.DspMasterBusRouting,
            AutoSection.DryAuxBusRouting,
            AutoSection.DryStemBusRouting,
            AutoSection.DspStemBusRouting,
            AutoSection.MixMinusBusRouting,
            AutoSection.SignalSwitcher,
            AutoSection.BusSettings,
            AutoSection.LargeFader,
            AutoSection.Format,
            AutoSection.Delay,
            AutoSection.SmallFaderLabels,
            AutoSection.Input,
            AutoSection.SmallFader,
            AutoSection.NotSet,
            AutoSection.Solo,
            AutoSection.DynamicAutomation,
            AutoSection.LargeFaderPathMute,
            AutoSection.SmallFaderPathMute,
            AutoSection.BusRouting,
            AutoSection.AudioConfiguration,
            AutoSection.EQ,
            AutoSection.ProcessingOrder,
            AutoSection.DspAuxBusRouting,
            AutoSection.AuxSends,
            AutoSection.InputRoute,
            AutoSection.Inserts,
            AutoSection.LargeFaderInsert,
            AutoSection.SmallFaderOutput,
            AutoSection.Labels,
            AutoSection.LargeFaderOutput,
            AutoSection.OutputRouting,
            AutoSection.Output,
            AutoSection.Talkback
        };

        /// <summary>
        ///     Gets a readonly collection of regularities which are labelled in the
        ///     default filter list.
        /// </summary>
        public static IReadOnlyList<AssignerRegularity> LabelledRegularities
        {
            // The choice is made on every read rather than cached, so a change to the product
            // family flags shows up on the next access. Both candidate lists are fixed at type
            // initialization, and their position-by-position order must match the UI's filter
            // rows. A caller that pairs entries with UI rows by index depends on that order as
            // well as on the list's length.
            get
            {
                // Live is tested before Broadcast, so if both family flags were true, the Live
                // list would win and the Broadcast list would never be returned. Swapping these
                // two branches changes which list that case gets.
                if (Options.Options.IsLiveFamily)
                {
                    // The same shared list instance is handed out on every call, not a copy. The
                    // IReadOnlyList type keeps callers to read-only members. For example, its
                    // first entry is PerChan, as is the first entry of the Broadcast list.
                    return DefaultLabelsLiveMode;
                }
                else if (Options.Options.IsBroadcastFamily)
                {
                    // Reached only when the Live flag is false and the Broadcast flag is true. The
                    // Broadcast list has one PerVca entry followed by a run of PerStem entries and
                    // ends with PerTalkbackChan, where the Live list instead includes PerAux and
                    // PerRemoteIODevice entries.
                    return DefaultLabelsBroadcastMode;
                }
                else
                {
                    // There is no default list. When neither family flag is set, reading this
                    // property throws InvalidOperationException instead of returning an empty or
                    // fallback list. A caller must either run only in one of the two families or
                    // be ready to handle the exception. Adding a new product family means adding a
                    // branch and a matching ordered list here.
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
            // The table is keyed by the enum value. Because it is built with a collection
            // initializer, which calls Add for each entry, a duplicated key would throw while the
            // class is initialized and make every member of this class unusable. Each new
            // AutoSection that should allow times needs an entry in ActiveIfDataS, or it falls
            // through to the all-false branch below. Several values listed in SectionOrder have no
            // entry, for example Solo, EQ and SmallFaderLabels, and so take that branch.
            if (ActiveIfDataS.TryGetValue(section, out var ret))
            {
                // The cached instance is shared between callers. FilterValidity only has readonly
                // fields, so no caller can change the stored answer. The constructor arguments are
                // ordered duration, start time, switch at. So AutoMix, built with (true, true,
                // false), reports DurationValid and StartTimeValid as true, SwitchAtValid as
                // false, and AnyTimeValid as true.
                return ret;
            }
            else
            {
                // A missing section is logged at Error level under the enum's name rather than
                // thrown, so the caller still gets a usable result. Looking up Solo, for instance,
                // logs a message ending in "Solo" and then returns the fallback below.
                Traceable.TraceEvent(TraceEventType.Error, "Failed to get filter validity data for " + section.ToString());
                // A fresh all-false instance is built on each miss. Its StartTimeValid,
                // DurationValid and SwitchAtValid are all false, so AnyTimeValid is false too, and
                // no time may be specified for that section. This differs from sections stored as
                // (false, false, true), such as Delay, which still allow "switch at".
                return new FilterValidity(false, false, false);
            }
        }
    }
}
