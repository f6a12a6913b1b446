/*
 * Carries the cue navigator state: the current, selected and next cue ids, the full cue list, a
 * set of bypass and group flags, the lock mode, and the preview-mode ids and flag. The long
 * constructor or a serializer writing the private fields sets each value once, and get-only
 * properties read them back. ToString maps the current and selected ids to positions in the cue
 * list for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {

  [DataContract]
  [ProtoContract]
  public class CueNavigatorValueEventArgs : AutomationDisplayValueEventArgs {

    /// <summary>
    /// The ProtoMember numbers, not field order or constructor order, identify each value on the
    /// protobuf wire. Changing an existing number breaks exchange with peers that use the old
    /// layout.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    private int m_currentCueId;

    [DataMember]
    [ProtoMember(2)]
    private int m_selectedCueId;

    /// <summary>
    /// Null when there is no next cue. Unlike the current and selected ids, this one is nullable.
    /// </summary>
    [DataMember]
    [ProtoMember(3)]
    private int? m_nextCueId;

    [DataMember]
    [ProtoMember(4)]
    private bool m_currentHasChanges;

    [DataMember]
    [ProtoMember(5)]
    private List<CueValueEventArgs> m_cueList;

    [DataMember]
    [ProtoMember(6)]
    private bool m_allSkipped;

    [DataMember]
    [ProtoMember(7)]
    private bool m_skipBypass;

    [DataMember]
    [ProtoMember(8)]
    private bool m_bypassTriggerTimes;

    [DataMember]
    [ProtoMember(9)]
    private bool[] m_bypassInputActions;

    [DataMember]
    [ProtoMember(10)]
    private bool m_crossfadeBypass;

    [DataMember]
    [ProtoMember(11)]
    private bool m_groupEditBypass;

    [DataMember]
    [ProtoMember(12)]
    private bool[] m_bypassOutputActions;

    [DataMember]
    [ProtoMember(13)]
    private bool m_transitionBypass;

    [DataMember]
    [ProtoMember(14)]
    private bool m_currentCuesGroupActive;

    [DataMember]
    [ProtoMember(15)]
    private List<bool> m_groupActiveStates;

    [DataMember]
    [ProtoMember(16)]
    private bool m_groupEditAll;

    [DataMember]
    [ProtoMember(17)]
    private bool m_goBypass;

    [DataMember]
    [ProtoMember(18)]
    private bool m_sceneIdBypass;

    [DataMember]
    [ProtoMember(19)]
    private CueLockMode m_lockMode;

    [DataMember]
    [ProtoMember(20)]
    private int m_previewSelectedCueId;

    [DataMember]
    [ProtoMember(21)]
    private int m_previewActiveCueId;

    [DataMember]
    [ProtoMember(22)]
    private bool m_previewModeActive;

    /// <summary>
    /// Reports false because the getters return the stored lists and arrays themselves, so they can
    /// still be changed after construction.
    /// </summary>
    public override bool CanBeConsideredImmutable {
      get {
        return false;
      }
    }
    /// <summary>
    /// Parameter order differs from the ProtoMember numbering: goBypass is the sixth argument but
    /// member 17, so match arguments by name when adding or reordering parameters. Lists and arrays
    /// are stored as given, not copied, and null is accepted for them.
    /// </summary>
    public CueNavigatorValueEventArgs(int currentCueId, int selectedCueId, int? nextCueId, bool currentHasChanges, List<CueValueEventArgs> cueList,
      bool goBypass, bool allSkipped, bool skipBypass, bool bypassTriggerTimes, bool[] bypassInputActions, bool crossfadeBypass, bool groupEditBypass,
      bool[] bypassOutputActions, bool transitionBypass, bool currentCuesGroupActive, List<bool> groupActiveStates, bool groupEditAll, bool sceneIdBypass,
      CueLockMode lockMode,
      int previewSelectedCueId, int previewActiveCueId, bool previewModeActive) {
      m_currentCueId = currentCueId;
      m_selectedCueId = selectedCueId;
      m_nextCueId = nextCueId;
      m_currentHasChanges = currentHasChanges;
      m_cueList = cueList;

      m_goBypass = goBypass;
      m_allSkipped = allSkipped;
      m_skipBypass = skipBypass;
      m_bypassTriggerTimes = bypassTriggerTimes;
      m_bypassInputActions = bypassInputActions;
      m_crossfadeBypass = crossfadeBypass;
      m_groupEditBypass = groupEditBypass;
      m_bypassOutputActions = bypassOutputActions;
      m_transitionBypass = transitionBypass;
      m_currentCuesGroupActive = currentCuesGroupActive;
      m_groupActiveStates = groupActiveStates;
      m_groupEditAll = groupEditAll;
      m_sceneIdBypass = sceneIdBypass;
      m_lockMode = lockMode;

      m_previewSelectedCueId = previewSelectedCueId;
      m_previewActiveCueId = previewActiveCueId;
      m_previewModeActive = previewModeActive;
    }

    /// <summary>
    /// Starts with empty cue and group lists, so ToString and readers of CueList do not meet null
    /// on an instance built this way. The two bool arrays stay null.
    /// </summary>
    public CueNavigatorValueEventArgs() {
      m_cueList = new List<CueValueEventArgs>();
      m_groupActiveStates = new List<bool>();
    }

    public int CurrentCueId {
      get {
        return m_currentCueId;
      }
    }

    public int SelectedCueId {
      get {
        return m_selectedCueId;
      }
    }
    public int? NextCueId {
      get {
        return m_nextCueId;
      }
    }

    public bool CurrentHasChanges {
      get {
        return m_currentHasChanges;
      }
    }

    public List<CueValueEventArgs> CueList {
      get {
        return m_cueList;
      }
    }

    public bool AllSkipped {
      get {
        return m_allSkipped;
      }
    }

    public bool SkipBypass {
      get {
        return m_skipBypass;
      }
    }

    public bool BypassTriggerTimes {
      get {
        return m_bypassTriggerTimes;
      }
    }

    public bool[] BypassInputActions {
      get {
        return m_bypassInputActions;
      }
    }

    public bool CrossfadeBypass {
      get {
        return m_crossfadeBypass;
      }
    }

    public bool GroupEditBypass {
      get {
        return m_groupEditBypass;
      }
    }

    public bool[] BypassOutputActions {
      get {
        return m_bypassOutputActions;
      }
    }

    public bool TransitionBypass {
      get {
        return m_transitionBypass;
      }
    }

    public bool CurrentCuesGroupActive {
      get {
        return m_currentCuesGroupActive;
      }
    }

    public List<bool> GroupActiveStates {
      get {
        return m_groupActiveStates;
      }
    }

    public bool GroupEditAll {
      get {
        return m_groupEditAll;
      }
    }

    public bool GoBypass {
      get {
        return m_goBypass;
      }
    }

    public bool SceneIdBypass {
      get {
        return m_sceneIdBypass;
      }
    }

    public CueLockMode LockMode {
      get {
        return m_lockMode;
      }
    }

    public int PreviewSelectedCueId {
      get {
        return m_previewSelectedCueId;
      }
    }

    public int PreviewActiveCueId {
      get {
        return m_previewActiveCueId;
      }
    }

    public bool PreviewModeActive {
      get {
        return m_previewModeActive;
      }
    }

    /// <summary>
    /// Appends positions, not ids. FindIndex returns the index of the first cue whose UniqueId
    /// matches, or -1 when none does. With cue ids [7, 9, 12], current 9 and selected 4, the suffix
    /// is " [No. of Cues:3 Cur Cue: 1 Sel Cue: -1]". A null CueList, which the long constructor
    /// allows, makes Count throw.
    /// </summary>
    public override string ToString() {
      StringBuilder b = new StringBuilder(base.ToString());
      b.Append(" [");
      b.Append("No. of Cues:");
      b.Append(CueList.Count);
      b.Append(" Cur Cue: ");
      b.Append(CueList.FindIndex(a => a.UniqueId == CurrentCueId));
      b.Append(" Sel Cue: ");
      b.Append(CueList.FindIndex(a => a.UniqueId == SelectedCueId));
      b.Append("]");
      return b.ToString();
    }
  }
}
