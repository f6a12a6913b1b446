/*
 * Defines the serializable payloads for a single cue and for a whole cue list. CueValueEventArgs
 * turns the caller's input and output action arrays into dictionaries keyed by array position,
 * keeping only non-null entries, and exposes every field through read-only properties.
 * CueListValueEventArgs carries a list of those cue payloads and is registered as a subtype of
 * AutomationDisplayValueEventArgs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using PRIRORA.UtilsLib;

using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract]
    public class CueValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The ProtoMember numbers are the protobuf field tags on the wire, so renumbering any of
        /// them breaks reading data that was written earlier.
        /// </summary>
        [DataMember, ProtoMember(1)] private bool m_skip;

        [DataMember, ProtoMember(2)] private TimecodeInputActionEventArgs m_triggerTime;

        [DataMember, ProtoMember(3)] private Dictionary<int, InputActionEventArgs> m_inputActions;

        [DataMember, ProtoMember(4)] private Dictionary<int, OutputActionEventArgs> m_outputActions;

        [DataMember, ProtoMember(5)] private string m_cueNumber;
        [DataMember, ProtoMember(6)] private int    m_uniqueId;
        [DataMember, ProtoMember(7)] private int    m_routingId;
        [DataMember, ProtoMember(8)] private string m_sceneName;
        [DataMember, ProtoMember(9)] private double m_crossfadeTime;

        [DataMember, ProtoMember(10)] private Timecode m_autoTransitionTime;

        /// <summary>
        /// Zero in a default-constructed instance, which CueGroupId reads as not in a group.
        /// </summary>
        [DataMember, ProtoMember(11)] private CueGroupId m_groupId;
        [DataMember, ProtoMember(12)] private string m_notes;
        [DataMember, ProtoMember(13)] private bool m_locked;

        /// <summary>
        /// Returns false; the dictionaries exposed below can still be changed by anyone who holds
        /// this object.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        public CueValueEventArgs(bool skip, string cueNumber, int uniqueId,
            int routingId,
            TimecodeInputActionEventArgs triggerTime,
            InputActionEventArgs[] inputActions,
            OutputActionEventArgs[] outputActions,
            string sceneName,
            double crossfadeTime,
            Timecode autoTransitionTime,
            CueGroupId groupId,
            string notes,
            bool locked)
        {
            m_skip = skip;
            m_triggerTime = triggerTime;
            m_cueNumber = cueNumber;
            // Keys are the original array positions, so gaps survive: inputs {a, null, b} become
            // {0: a, 2: b}. A null array throws when .Length is read.
            m_inputActions = new Dictionary<int, InputActionEventArgs>();
            for (int i = 0; i < inputActions.Length; i++)
            {
                var inputAction = inputActions[i];
                if (inputAction != null)
                    m_inputActions.Add(i, inputActions[i]);
            }

            // Uses the same index-keyed, null-skipping conversion as for the input actions.
            m_outputActions = new Dictionary<int, OutputActionEventArgs>();
            for (int i = 0; i < outputActions.Length; i++)
            {
                var outputAction = outputActions[i];
                if (outputAction != null)
                    m_outputActions.Add(i, outputActions[i]);
            }

            m_uniqueId = uniqueId;
            m_routingId = routingId;
            m_sceneName = sceneName;
            m_crossfadeTime = crossfadeTime;
            m_autoTransitionTime = autoTransitionTime;

            m_groupId = groupId;
            m_notes = notes;
            m_locked = locked;
        }

        /// <summary>
        /// Parameterless constructor for serializers; it creates both dictionaries empty, so a
        /// deserializer that runs this constructor finds empty rather than null dictionaries when
        /// no actions were sent.
        /// </summary>
        public CueValueEventArgs()
        {
            m_inputActions = new Dictionary<int, InputActionEventArgs>();
            m_outputActions = new Dictionary<int, OutputActionEventArgs>();
        }

        public bool Skip => m_skip;
        public TimecodeInputActionEventArgs TriggerTime => m_triggerTime;
        /// <summary>
        /// Returns the live dictionary, not a copy, so edits change this object.
        /// </summary>
        public Dictionary<int, InputActionEventArgs> InputActions => m_inputActions;
        public Dictionary<int, OutputActionEventArgs> OutputActions => m_outputActions;
        public string CueNumber => m_cueNumber;
        public int UniqueId => m_uniqueId;
        public int RoutingId => m_routingId;
        public string SceneName => m_sceneName;
        public double CrossfadeTime => m_crossfadeTime;
        public Timecode AutoTransitionTime => m_autoTransitionTime;
        public CueGroupId GroupId => m_groupId;
        public string Notes => m_notes;
        public bool Locked => m_locked;
    }

    [DataContract, ProtoContract]
    public class CueListValueEventArgs : AutomationDisplayValueEventArgs
    {
        [DataMember, ProtoMember(1)] private List<CueValueEventArgs> m_cueList;

        public override bool CanBeConsideredImmutable => false;
        public List<CueValueEventArgs> CueList => m_cueList;

        /// <summary>
        /// Keeps the caller's list itself, so later changes to that list show through CueList.
        /// </summary>
        public CueListValueEventArgs(List<CueValueEventArgs> cueList) => m_cueList = cueList;

        /// <summary>
        /// The parameterless form starts with an empty list rather than null.
        /// </summary>
        public CueListValueEventArgs()
        {
            m_cueList = new List<CueValueEventArgs>();
        }
    }
}
