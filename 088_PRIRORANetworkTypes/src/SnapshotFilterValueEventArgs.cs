/*
 * Decides which automation sections take part in snapshot store and recall filtering, and carries
 * per-regularity store and recall choices between peers. AutoSectionHelper builds its section sets
 * once, at type initialization, from the console option flags, so later changes to those flags are
 * not seen. The filterable set becomes a bool table indexed by enum value, and the
 * recall-protectable list is its intersection with a fixed recall-safe set.
 * SnapshotFilterValueEventArgs holds nested store and recall dictionaries, and ItemAndSettings
 * pairs a filter key with crossfade settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoBuf;
using System.Runtime.Serialization;
using Options;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes {

  //This classes serves as a filter for what values are stored to and recalled from snapshots.

  public static class AutoSectionHelper {

    /// <summary>
    /// Enum.GetValues returns the values sorted by their underlying value, so this list is in
    /// ascending order whatever the declaration order.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<AutoSection> AllAutoSections {
      get;
    } = ((AutoSection[])Enum.GetValues(typeof(AutoSection))).ToArray();

    /// <summary>
    /// Must stay declared above s_automationFilterableAutoSections. Static fields initialize in
    /// textual order, so if this came later it would still be null when the Concat calls below use
    /// it, and Concat would throw ArgumentNullException.
    /// </summary>
    private static readonly AutoSection[] s_emptyAutoSectionArray = new AutoSection[] { };

    /// <summary>
    /// Concatenates option-dependent groups and lets the HashSet drop repeats, such as Dynamics1 or
    /// DspAuxBusRouting appearing in more than one group. The live and broadcast groups exclude
    /// each other: on a desk flagged both live and broadcast, only the live group (DryAuxBusRouting
    /// and the rest) is added. Delay, Matrix and the other shared DSP sections come in if either
    /// flag is set.
    /// </summary>
    private static readonly HashSet<AutoSection> s_automationFilterableAutoSections = new HashSet<AutoSection>(
        new AutoSection[]{    // these always exist
          AutoSection.BusSettings,
          AutoSection.DisplaySettings,
          AutoSection.EQ,
          AutoSection.Fader,
          AutoSection.Filter,
          AutoSection.Input,
          AutoSection.Inserts,
          AutoSection.Labels,
          AutoSection.Layers,
          AutoSection.Output,
          AutoSection.Panning,
          AutoSection.Solo,
          AutoSection.VcaGrouping,
          AutoSection.PathMute,
        }
        .Concat(Options.Options.IsLiveFamily || Options.Options.IsBroadcastFamily
          ? new AutoSection[] {     // these exist only on LiveFamily or BroadcastFamily
            AutoSection.Delay,
            AutoSection.Matrix,
            AutoSection.Mute,
            AutoSection.DspAuxBusRouting,
            AutoSection.DspMasterBusRouting,
            AutoSection.DspStemBusRouting,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.IsLiveFamily
          ? new AutoSection[] {     // these exist only on LiveFamily desks (live or live sc)
            AutoSection.DryAuxBusRouting,
            AutoSection.DryMasterBusRouting,
            AutoSection.DryStemBusRouting,
            AutoSection.AllPassFilter,
            AutoSection.Compressor,
            AutoSection.Gate
          }
          : Options.Options.IsBroadcastFamily
          ? new AutoSection[] {     // these exist only on Broadcast family desks, on top of live family options...
            AutoSection.Dynamics1,
            AutoSection.Dynamics2,
            AutoSection.TrackBusRouting,
            AutoSection.MixMinusBusRouting,
            AutoSection.AutoMix,
            AutoSection.Afv,
            AutoSection.Fader2,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.IsOracleFamily
          ? new AutoSection[] {     // these exist only on OracleFamily desks (duality or sigma)
            AutoSection.Dynamics1,
            AutoSection.BusRouting,
            AutoSection.DspAuxBusRouting,
            AutoSection.BusComp,
            AutoSection.DynamicEq,
            AutoSection.Input2,
            AutoSection.MSDecoder,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.IsInlineConsole
          ? new AutoSection[] {     // these exist only on Inline Consoles
            AutoSection.LargeFader,
            AutoSection.SmallFader,
            AutoSection.LargeFaderPanning,
            AutoSection.SmallFaderPanning,
            AutoSection.LargeFaderPathMute,
            AutoSection.SmallFaderPathMute,
            AutoSection.LargeFaderLabels,
            AutoSection.SmallFaderLabels,
            AutoSection.LargeFaderInsert,
            AutoSection.SmallFaderInsert,
            AutoSection.LargeFaderOutput,
            AutoSection.SmallFaderOutput,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(new AutoSection[] {   // these exist for all consoles
          AutoSection.ProcessingOrder
        })
        .Concat(Options.Options.HasPathLive
          ? new AutoSection[] {       // these exist only on consoles with PathLive option
            AutoSection.PathLive,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.HasBackfeedBusControl
          ? new AutoSection[] {       // this exists only on consoles with BackfeedBusControl
            AutoSection.BackfeedControl,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.SupportsOscControl
          ? new AutoSection[] {       // exists only on consoles with osc support
            AutoSection.Osc,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.HasEffectsRack
          ? new AutoSection[] {       // these exist only on consoles with HasEffectsRack option
            AutoSection.FxType,
            AutoSection.FxParams,
            AutoSection.FxParamsShowfileSceneOnly,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.HasSnapshottedPathFormat
          ? new AutoSection[] {       // this exists only if path formats are snapshotted (has HasSnapshottedPathFormat option)  
            AutoSection.Format,
          }
          : s_emptyAutoSectionArray
        )
        .Concat(Options.Options.HasFunctionPersistentLinks
          ? new AutoSection[] {       // this exists only if function persistent links are used  
            AutoSection.PathLink,
          }
          : s_emptyAutoSectionArray
        ));

    /// <summary>
    /// A fixed list that ignores the options. Sections in it count as recall protectable only when
    /// the current options also make them filterable.
    /// </summary>
    private static readonly HashSet<AutoSection> s_recallSafeAutoSections = new HashSet<AutoSection>(new AutoSection[] {
            AutoSection.Delay,
            AutoSection.EQ,
            AutoSection.Fader,
            AutoSection.Fader2,
            AutoSection.Filter,
            AutoSection.Input,
            AutoSection.PathMute,
            AutoSection.Panning,
            AutoSection.AllPassFilter,
            AutoSection.Compressor,
            AutoSection.Gate,
            AutoSection.Dynamics1,
            AutoSection.Dynamics2,
            AutoSection.Input2,
            AutoSection.LargeFader,
            AutoSection.SmallFader,
            AutoSection.LargeFaderPathMute,
            AutoSection.SmallFaderPathMute,
            AutoSection.LargeFaderPanning,
            AutoSection.SmallFaderPanning,
          });

    /// <summary>
    /// Entry i says whether enum value i is filterable, built in ascending GetValues order. Index
    /// and value line up only if the enum values run 0, 1, 2 with no gaps, which
    /// AutomationFilterable relies on.
    /// </summary>
    private static readonly bool[] s_autoSectionAutomationFilterable = (
      (AutoSection[])Enum.GetValues(typeof(AutoSection)))
        .Select(curAutoSection => s_automationFilterableAutoSections.Contains(curAutoSection))
        .ToArray();

    /// <summary>
    /// Uses an array lookup instead of a hash probe. A value outside the table's range throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static bool AutomationFilterable(this AutoSection autoSection) {
      return s_autoSectionAutomationFilterable[(int)autoSection];
    }

    /// <summary>
    /// True only for sections in both sets. For example, Fader is in both and returns true on every
    /// desk. Fader2 is recall safe but filterable only on broadcast desks not flagged live, so
    /// elsewhere it returns false.
    /// </summary>
    public static bool AutomationRecallProtectable(this AutoSection autoSection) {
      return s_automationFilterableAutoSections.Contains(autoSection) && s_recallSafeAutoSections.Contains(autoSection);
    }

    /// <summary>
    /// Declared after the bool table because AutomationFilterable reads that table during this
    /// initializer. Moving this property above the table would index a null array.
    /// </summary>
    public static AutoSection[] AllAutomationFilterableAutoSections { get; } = AllAutoSections.Where(AutomationFilterable).ToArray();

    public static AutoSection[] AllAutomationRecallProtectableAutoSections { get; } = AllAutoSections.Where(AutomationRecallProtectable).ToArray();
  }

  [DataContract]
  [ProtoContract]
  public class SnapshotFilterValueEventArgs : ValueEventArgs {

    // store/recall dictionaries: regularity -> (section -> nested)
    [DataMember]
    [ProtoMember(1)]
    private Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>> m_store;

    [DataMember]
    [ProtoMember(2)]
    private Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>> m_recall;

    /// <summary>
    /// Returns false because Store and Recall hand out the live dictionaries, which holders can
    /// change after construction.
    /// </summary>
    public override bool CanBeConsideredImmutable {
      get {
        return false;
      }
    }

    /// <summary>
    /// Keeps the dictionaries passed in without copying them, and accepts null, which ToString
    /// reports instead of failing. Each outer key is a regularity, and each inner entry maps a
    /// section to its flag.
    /// </summary>
    public SnapshotFilterValueEventArgs(Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>> store, Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>> recall) {
      m_store = store;
      m_recall = recall;
    }

    /// <summary>
    /// Starts with empty dictionaries, so Store and Recall are not null for an instance built this
    /// way.
    /// </summary>
    public SnapshotFilterValueEventArgs() {
      m_store = new Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>>();
      m_recall = new Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>>();
    }

    public Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>> Store {
      get {
        return m_store;
      }
    }

    public Dictionary<AssignerRegularity, Dictionary<AutoSection, bool>> Recall {
      get {
        return m_recall;
      }
    }

    /// <summary>
    /// Logs only the number of regularities in each map, not the sections inside them, and names a
    /// null map explicitly.
    /// </summary>
    public override string ToString() {
      StringBuilder b = new StringBuilder(base.ToString());
      if (m_store != null) {
        b.Append(" Store dict count ").Append(m_store.Count);
      } else {
        b.Append(" Store dict NULL!");
      }
      if (m_recall != null) {
        b.Append(" Recall dict count ").Append(m_recall.Count);
      } else {
        b.Append(" Recall dict NULL!");
      }
      return b.ToString();
    }
  }

  /// <summary>
  /// Pairs a FilterUpdateItem key with its CrossfadeSettings. Both are stored as given and stay
  /// null after the parameterless constructor.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class ItemAndSettings {
    [DataMember]
    [ProtoMember(1)]
    private FilterUpdateItem m_item;

    [DataMember]
    [ProtoMember(2)]
    private CrossfadeSettings m_settings;


    public ItemAndSettings(FilterUpdateItem item, CrossfadeSettings settings) {
      m_item = item;
      m_settings = settings;
    }

    public ItemAndSettings() {
    }

    public FilterUpdateItem Item {
      get {
        return m_item;
      }
    }

    public CrossfadeSettings Settings {
      get {
        return m_settings;
      }
    }
  }
}
