/*
 * Defines the serializable command payloads that edit cues. Most classes deriving from
 * CueCmdValueEventArgs target one cue, passing its id to the base constructor, and add the value
 * to apply. Classes deriving from AllCueCmdValueEventArgs are built without a cue id and carry a
 * setting such as a bypass flag or a lock mode. Every class has a parameterless constructor for
 * serializers. The polymorphic families register their subtypes with both KnownType and
 * ProtoInclude, so that the DataContract and protobuf serializers can restore the concrete type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract]
    public class ModifyCueSceneFilterValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// Holds the scene filter change for the cue given by uniqueId; the object is kept by
        /// reference.
        /// </summary>
        [DataMember, ProtoMember(1)] private SetSceneFilterValueEventArgs m_setSceneFilterValueEventArgs;

        public ModifyCueSceneFilterValueEventArgs(int uniqueId, SetSceneFilterValueEventArgs setSceneFilterValueEventArgs) : base(uniqueId)
        {
            m_setSceneFilterValueEventArgs = setSceneFilterValueEventArgs;
        }

        public ModifyCueSceneFilterValueEventArgs()
        {
        }

        /// <summary>
        /// Returns false. In this file only this class, MoveCueValueEventArgs,
        /// OutputActionCmdEventArgs and SetCueTransitionTimeValueEventArgs override it; the rest
        /// keep the base value.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        public SetSceneFilterValueEventArgs SetSceneFilterValueEventArgs => m_setSceneFilterValueEventArgs;
    }

    [DataContract, ProtoContract]
    public class MoveCueValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// Nullable, so an absent insertion point (null) stays distinct from id 0; protobuf omits a
        /// null field, and it reads back as null.
        /// </summary>
        [DataMember, ProtoMember(1)] private int? m_insertAtId;

        /// <summary>
        /// Ids of the cues to move. Protobuf writes nothing for an empty list, and the
        /// parameterless constructor does not create one, so after a round trip this can come back
        /// null.
        /// </summary>
        [DataMember, ProtoMember(2)] private List<int> m_cuesToMove;

        /// <summary>
        /// Passes no cue id to the base, unlike the other single-cue commands here; the ids to move
        /// come from cuesToMove, which is kept by reference, not copied.
        /// </summary>
        public MoveCueValueEventArgs(int? insertAtId, List<int> cuesToMove)
        {
            m_insertAtId = insertAtId;
            m_cuesToMove = cuesToMove;
        }

        public MoveCueValueEventArgs()
        {
        }

        public override bool CanBeConsideredImmutable => false;

        public int? InsertAtId => m_insertAtId;

        public List<int> CuesToMove => m_cuesToMove;
    }

    [DataContract, ProtoContract]
    public class OutputActionCmdEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// Operation data for one output action of the cue; OutputActionIndex picks which action.
        /// </summary>
        [DataMember, ProtoMember(1)] private OutputActionCmdData m_data;

        [DataMember, ProtoMember(2)] private int m_outputActionIndex;

        public override bool CanBeConsideredImmutable => false;

        public OutputActionCmdData Data => m_data;

        public int OutputActionIndex => m_outputActionIndex;

        /// <summary>
        /// cueId goes to the base; the index and data are stored as given, with no range or null
        /// checks.
        /// </summary>
        public OutputActionCmdEventArgs(int cueId, int outputActionIndex, OutputActionCmdData data) : base(cueId)
        {
            m_outputActionIndex = outputActionIndex;
            m_data = data;
        }

        public OutputActionCmdEventArgs()
        {
        }
    }

    [DataContract, ProtoContract]
    public class SelectCueValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// Carries nothing beyond the cue id passed to the base.
        /// </summary>
        public SelectCueValueEventArgs(int uniqueId) : base(uniqueId)
        {
        }

        public SelectCueValueEventArgs()
        {
        }
    }

    /// <summary>
    /// Derives from AllCueCmdValueEventArgs, so it is built without a cue id; the other bypass
    /// flags below follow the same one-bool pattern.
    /// </summary>
    [DataContract, ProtoContract]
    public class SetCrossfadeBypassValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_crossfadeBypass;

        public SetCrossfadeBypassValueEventArgs(bool crossfadeBypass)
        {
            m_crossfadeBypass = crossfadeBypass;
        }

        public SetCrossfadeBypassValueEventArgs()
        {
        }

        public bool CrossfadeBypass => m_crossfadeBypass;
    }

    [DataContract, ProtoContract]
    public class SetCueGroupValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// CueGroupId is itself a contract type, so the group number is nested as its own message;
        /// a value of 0 carries NoGroupId, which CueGroupId.InGroup reports as false.
        /// </summary>
        [DataMember, ProtoMember(1)] private CueGroupId m_groupId;

        public SetCueGroupValueEventArgs(int uniqueId, CueGroupId groupId) : base(uniqueId)
        {
            m_groupId = groupId;
        }

        public SetCueGroupValueEventArgs()
        {
        }

        public CueGroupId GroupId => m_groupId;
    }

    [DataContract, ProtoContract]
    public class SetCueLockedValueEventArgs : CueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_locked;

        public SetCueLockedValueEventArgs(int uniqueId, bool locked) : base(uniqueId)
        {
            m_locked = locked;
        }

        public SetCueLockedValueEventArgs()
        {
        }

        public bool Locked => m_locked;
    }

    [DataContract, ProtoContract]
    public class SetCueNameValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// Stored as given; this class does not reject null or empty strings.
        /// </summary>
        [DataMember, ProtoMember(1)] private string m_newName;

        public SetCueNameValueEventArgs(int uniqueId, string newName) : base(uniqueId)
        {
            m_newName = newName;
        }

        public SetCueNameValueEventArgs()
        {
        }

        public string NewName => m_newName;
    }

    [DataContract, ProtoContract]
    public class SetCueNotesValueEventArgs : CueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private string m_newNotes;

        public SetCueNotesValueEventArgs(int uniqueId, string newNotes) : base(uniqueId)
        {
            m_newNotes = newNotes;
        }

        public SetCueNotesValueEventArgs()
        {
        }

        public string NewNotes => m_newNotes;
    }

    [DataContract, ProtoContract]
    public class SetCueNumberValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// Kept as a string, matching CueValueEventArgs.CueNumber, so a number such as "1.5" can be
        /// sent unchanged.
        /// </summary>
        [DataMember, ProtoMember(1)] private string m_newNumber;

        public SetCueNumberValueEventArgs(int uniqueId, string newNumber) : base(uniqueId)
        {
            m_newNumber = newNumber;
        }

        public SetCueNumberValueEventArgs()
        {
        }

        public string NewNumber => m_newNumber;
    }

    [DataContract, ProtoContract]
    public class SetCueSkipValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// The per-cue counterpart of SetSkipAllValueEventArgs, which is built without a cue id.
        /// </summary>
        [DataMember, ProtoMember(1)] private bool m_skip;

        public SetCueSkipValueEventArgs(int uniqueId, bool skip) : base(uniqueId)
        {
            m_skip = skip;
        }

        public SetCueSkipValueEventArgs()
        {
        }

        public bool Skip => m_skip;
    }

    [DataContract, ProtoContract]
    public class SetCueTransitionTimeValueEventArgs : CueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private Timecode m_autoTransitionTime;

        public SetCueTransitionTimeValueEventArgs(int uniqueId, Timecode autoTransitionTime) : base(uniqueId)
        {
            m_autoTransitionTime = autoTransitionTime;
        }

        public SetCueTransitionTimeValueEventArgs()
        {
        }

        public override bool CanBeConsideredImmutable => false;

        public Timecode AutoTransitionTime => m_autoTransitionTime;
    }

    [DataContract, ProtoContract]
    public class SetGoBypassValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_goBypass;

        public SetGoBypassValueEventArgs(bool goBypass)
        {
            m_goBypass = goBypass;
        }

        public SetGoBypassValueEventArgs()
        {
        }

        public bool GoBypass => m_goBypass;
    }

    [DataContract, ProtoContract]
    public class SetGroupEditAllValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_groupEditAll;

        public SetGroupEditAllValueEventArgs(bool groupEditAll)
        {
            m_groupEditAll = groupEditAll;
        }

        public SetGroupEditAllValueEventArgs()
        {
        }

        public bool GroupEditAll => m_groupEditAll;
    }

    [DataContract, ProtoContract]
    public class SetGroupEditBypassValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_groupEditBypass;

        public SetGroupEditBypassValueEventArgs(bool groupEditBypass)
        {
            m_groupEditBypass = groupEditBypass;
        }

        public SetGroupEditBypassValueEventArgs()
        {
        }

        public bool GroupEditBypass => m_groupEditBypass;
    }

    [DataContract, ProtoContract]
    public class SetLockModeValueEventArgs : AllCueCmdValueEventArgs
    {
        /// <summary>
        /// An auto-property rather than a field; DataMember and ProtoMember on it serialize through
        /// the private setter, which the constructor also uses.
        /// </summary>
        [DataMember, ProtoMember(1)] public CueLockMode LockMode { get; private set; }

        public SetLockModeValueEventArgs(CueLockMode lockMode) => LockMode = lockMode;

        public SetLockModeValueEventArgs()
        {
        }
    }

    [DataContract, ProtoContract]
    public class SetOutputActionFirePointValueEventArgs : CueCmdValueEventArgs
    {
        /// <summary>
        /// Index of the output action within the cue whose id goes to the base; FirePoint is the
        /// value set for that action.
        /// </summary>
        [DataMember, ProtoMember(1)] private int m_outputActionIndex;

        [DataMember, ProtoMember(2)] private CueOutputActionFirePoint m_firePoint;

        public int OutputActionIndex => m_outputActionIndex;

        public CueOutputActionFirePoint FirePoint => m_firePoint;

        /// <summary>
        /// Unlike most classes here, the properties come before the constructors; the ProtoMember
        /// numbers, not member order, fix the wire layout.
        /// </summary>
        public SetOutputActionFirePointValueEventArgs(int uniqueId, int outputActionIndex, CueOutputActionFirePoint firePoint) : base(uniqueId)
        {
            m_outputActionIndex = outputActionIndex;
            m_firePoint = firePoint;
        }

        public SetOutputActionFirePointValueEventArgs()
        {
        }
    }

    [DataContract, ProtoContract]
    public class SetSceneIdBypassValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_sceneIdBypass;

        public SetSceneIdBypassValueEventArgs(bool sceneIdBypass)
        {
            m_sceneIdBypass = sceneIdBypass;
        }

        public SetSceneIdBypassValueEventArgs()
        {
        }

        public bool SceneIdBypass => m_sceneIdBypass;
    }

    /// <summary>
    /// KnownType lets DataContractSerializer accept either subtype wherever this abstract type is
    /// declared; ProtoInclude tags 100 and 101 name the subtype on the protobuf wire and must stay
    /// clear of this class's member tags 1 and 2.
    /// </summary>
    [KnownType(typeof(SetSkipInputActionColumnEventArgs))]
    [KnownType(typeof(SetSkipOutputActionColumnEventArgs))]
    [DataContract, ProtoContract, ProtoInclude(100, typeof(SetSkipInputActionColumnEventArgs))]
    [ProtoInclude(101, typeof(SetSkipOutputActionColumnEventArgs))]
    public abstract class SetSkipActionColumnEventArgs : AllCueCmdValueEventArgs
    {
        /// <summary>
        /// Readonly, yet serializers still fill it through reflection after the parameterless
        /// constructor runs; ordinary code cannot change it after construction.
        /// </summary>
        [DataMember, ProtoMember(1)] private readonly int m_columnIndex;

        [DataMember, ProtoMember(2)] private readonly bool m_skip;

        public int ColumnIndex => m_columnIndex;

        public bool Skip => m_skip;

        /// <summary>
        /// Protected, so callers build a SetSkipInputActionColumnEventArgs or a
        /// SetSkipOutputActionColumnEventArgs; only the subtype tells whether columnIndex counts
        /// input actions or output actions.
        /// </summary>
        protected SetSkipActionColumnEventArgs(int columnIndex, bool skip)
        {
            m_columnIndex = columnIndex;
            m_skip = skip;
        }

        protected SetSkipActionColumnEventArgs()
        {
        }
    }

    [DataContract, ProtoContract]
    public class SetSkipInputActionColumnEventArgs : SetSkipActionColumnEventArgs
    {
        /// <summary>
        /// Adds no data; the index is stored as the shared ColumnIndex.
        /// </summary>
        public SetSkipInputActionColumnEventArgs(int inputActionIndex, bool skip) : base(inputActionIndex, skip)
        {
        }

        public SetSkipInputActionColumnEventArgs()
        {
        }
    }

    [DataContract, ProtoContract]
    public class SetSkipOutputActionColumnEventArgs : SetSkipActionColumnEventArgs
    {
        /// <summary>
        /// Same as the input form; only the type tells the two apart on the wire, through
        /// ProtoInclude tag 101.
        /// </summary>
        public SetSkipOutputActionColumnEventArgs(int outputActionIndex, bool skip) : base(outputActionIndex, skip)
        {
        }

        public SetSkipOutputActionColumnEventArgs()
        {
        }
    }

    [DataContract, ProtoContract]
    public class SetSkipAllValueEventArgs : AllCueCmdValueEventArgs
    {
        /// <summary>
        /// One skip flag for the whole command, with no cue id or column index.
        /// </summary>
        [DataMember, ProtoMember(1)] private bool m_skip;

        public SetSkipAllValueEventArgs(bool skip)
        {
            m_skip = skip;
        }

        public SetSkipAllValueEventArgs()
        {
        }

        public bool Skip => m_skip;
    }

    [DataContract, ProtoContract]
    public class SetSkipBypassValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_skipBypass;

        public SetSkipBypassValueEventArgs(bool skipBypass)
        {
            m_skipBypass = skipBypass;
        }

        public SetSkipBypassValueEventArgs()
        {
        }

        public bool SkipBypass => m_skipBypass;
    }

    [DataContract, ProtoContract]
    public class SetTransitionBypassValueEventArgs : AllCueCmdValueEventArgs
    {
        [DataMember, ProtoMember(1)] private bool m_transitionBypass;

        public SetTransitionBypassValueEventArgs(bool transitionBypass)
        {
            m_transitionBypass = transitionBypass;
        }

        public SetTransitionBypassValueEventArgs()
        {
        }

        public bool TransitionBypass => m_transitionBypass;
    }

    /// <summary>
    /// Registers CueNavigatorValueEventArgs, CueNavigatorCrossfadeTransitionProgressValueEventArgs
    /// and CueListValueEventArgs with tags 100 to 102. These tags apply only within this class, so
    /// SetSkipActionColumnEventArgs can reuse 100 and 101 without a clash. Adding a subtype needs
    /// both a KnownType and a new, unused ProtoInclude tag.
    /// </summary>
    [KnownType(typeof(CueNavigatorValueEventArgs))]
    [KnownType(typeof(CueNavigatorCrossfadeTransitionProgressValueEventArgs))]
    [KnownType(typeof(CueListValueEventArgs))]
    [DataContract, ProtoContract, ProtoInclude(100, typeof(CueNavigatorValueEventArgs))]
    [ProtoInclude(101, typeof(CueNavigatorCrossfadeTransitionProgressValueEventArgs))]
    [ProtoInclude(102, typeof(CueListValueEventArgs))]
    public class AutomationDisplayValueEventArgs : ValueEventArgs
    {
        public AutomationDisplayValueEventArgs()
        {
        }
    }
}
