/*
 * Holds a snapshot of one cue's settings for saving and loading, serialised by both protobuf-net
 * and DataContract through the numbered member attributes. The constructor copies the cue's values
 * in and converts the input and output action arrays into dictionaries keyed by array index,
 * keeping only non-null entries and leaving the arrays null. On load the callbacks run in order:
 * OnDeserializing resets fields to defaults, and the data is read. OnDeserialized then rebuilds
 * the arrays from the dictionaries, drops the dictionaries and discards any action whose Valid
 * flag is false. Callers read everything through get-only properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.CueAutomation
{
    [ProtoBuf.ProtoContract()]
    [DataContract]
    public class CueProjectMemento : PRIRORA.NetworkTypes.ProjectMemento
    {
        /// <summary>
        /// The ProtoMember numbers identify each field in stored protobuf data, so changing or
        /// reusing a number stops earlier data from reading back correctly.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        [DataMember]
        private bool m_skip = false;
        [ProtoBuf.ProtoMember(2)]
        [DataMember]
        private TimecodeInputActionEventArgs m_triggerTime;
        [ProtoBuf.ProtoMember(3)]
        [DataMember]
        private InputActionEventArgs[] m_inputActions;
        [ProtoBuf.ProtoMember(4)]
        [DataMember]
        private OutputActionEventArgs[] m_outputActions;
        [ProtoBuf.ProtoMember(5)]
        [DataMember]
        private CueNumber m_cueNumber;
        [ProtoBuf.ProtoMember(6)]
        [DataMember]
        private Scene m_scene;
        [ProtoBuf.ProtoMember(7)]
        [DataMember]
        private Timecode m_autoTransitionTime;
        [ProtoBuf.ProtoMember(8)]
        [DataMember]
        private CueGroupId m_groupId;
        [ProtoBuf.ProtoMember(9)]
        [DataMember]
        private string m_notes;
        [ProtoBuf.ProtoMember(10)]
        [DataMember]
        private ushort m_routingId = 0;
        /// <summary>
        /// Sparse form of the input actions: the key is the original array index, the value is the
        /// action, and nulls are omitted. OnDeserialized sets it back to null, so a loaded instance
        /// holds only the array.
        /// </summary>
        [ProtoBuf.ProtoMember(11)]
        [DataMember]
        private Dictionary<int, InputActionEventArgs> m_inputActionDictionary;
        [ProtoBuf.ProtoMember(12)]
        [DataMember]
        private Dictionary<int, OutputActionEventArgs> m_outputActionDictionary;
        [ProtoBuf.ProtoMember(13)]
        [DataMember]
        private int m_uniqueId = 0;
        [ProtoBuf.ProtoMember(14)]
        [DataMember]
        private List<CueOutputActionFirePoint> m_outputActionFirePointsList;
        [ProtoBuf.ProtoMember(15)]
        [DataMember]
        private bool m_locked = false;

        /// <summary>
        /// Used only to report actions discarded as invalid in OnDeserialized.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CueProjectMemento");

        /// <summary>
        /// Parameterless constructor for the serialisers; it sets nothing beyond the field
        /// initialisers.
        /// </summary>
        private CueProjectMemento()
        {
        }

        /// <summary>
        /// inputActions, outputActions and outputActionFirePoints must not be null: the loops read
        /// Length, and the List constructor throws ArgumentNullException on a null sequence. The
        /// scene is dereferenced only when performDowngrade is true.
        /// </summary>
        public CueProjectMemento(
            bool performDowngrade, 
            int automationVersion,
            bool skip,
            CueNumber cueNumber,
            TimecodeInputActionEventArgs triggerTime,
            InputActionEventArgs[] inputActions,
            OutputActionEventArgs[] outputActions,
            Scene scene,
            Timecode autoTransitionTime,
            CueGroupId groupId,
            string notes,
            ushort routingId,
            int uniqueId,
            IEnumerable<CueOutputActionFirePoint> outputActionFirePoints,
            bool locked)
        {
            m_skip = skip;
            m_triggerTime = triggerTime;
            m_cueNumber = cueNumber;
            m_inputActions = null;
            m_inputActionDictionary = new Dictionary<int, InputActionEventArgs>();
            // For example, inputActions [a, null, b] becomes {0: a, 2: b}, which keeps each
            // action's position without storing the gap.
            for (int i = 0; i < inputActions.Length; i++)
            {
                if (null != inputActions[i])
                {
                    m_inputActionDictionary.Add(i, inputActions[i]);
                }
            }
            m_outputActions = null;
            m_outputActionDictionary = new Dictionary<int, OutputActionEventArgs>();
            for (int i = 0; i < outputActions.Length; i++)
            {
                if (null != outputActions[i])
                {
                    m_outputActionDictionary.Add(i, outputActions[i]);
                }
            }
            // With performDowngrade, the downgrade to automationVersion is applied to the object
            // returned by Clone rather than to the scene reference passed in. Without it, the
            // given scene is stored as is.
            if (performDowngrade)
            {
                m_scene = (Scene)scene.Clone();
                m_scene.AllUpgradeDowngrade(UpgradeDowngrade.Downgrade, automationVersion, null);
            }
            else
            {
                m_scene = scene;
            }            
            m_autoTransitionTime = autoTransitionTime;
            m_groupId = groupId;
            m_notes = notes;
            m_routingId = routingId;
            m_uniqueId = uniqueId;
            m_locked = locked;
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not reach the memento.
            m_outputActionFirePointsList = new List<CueOutputActionFirePoint>(outputActionFirePoints);
        }

        public bool Skip
        {
            get { return m_skip; }
        }

        public TimecodeInputActionEventArgs TriggerTime
        {
            get { return m_triggerTime; }
        }

        /// <summary>
        /// On an instance built by the public constructor this returns null, because the array is
        /// filled only by OnDeserialized.
        /// </summary>
        public InputActionEventArgs[] InputActions
        {
            get { return m_inputActions; }
        }

        public OutputActionEventArgs[] OutputActions
        {
            get { return m_outputActions; }
        }

        public CueNumber CueNumber
        {
            get { return m_cueNumber; }
        }

        internal Scene Scene
        {
            get { return m_scene; }
        }

        public Timecode AutoTransitionTime
        {
            get { return m_autoTransitionTime; }
        }

        public CueGroupId GroupId
        {
            get { return m_groupId; }
        }

        public string Notes
        {
            get { return m_notes; }
        }

        public ushort RoutingId
        {
            get { return m_routingId; }
        }

        public int UniqueId
        {
            get { return m_uniqueId; }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that modifies it changes the memento.
        /// </summary>
        public List<CueOutputActionFirePoint> OutputActionFirePoints
        {
            get { return m_outputActionFirePointsList; }
        }

        public bool Locked
        {
            get { return m_locked; }
        }

        /// <summary>
        /// DataContract deserialisation does not run constructors or field initialisers, so this
        /// restores the defaults for any members absent from the data.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Reset fields before deserialization
            m_routingId = 0;
            m_uniqueId = 0;
            m_inputActionDictionary = null;
            m_outputActionDictionary = null;
            m_inputActions = null;
            m_outputActions = null;

            m_outputActionFirePointsList = null;
            m_locked = false;
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Finish building up the arrays after deserialization
            if (null != m_inputActionDictionary)
            {
                // Starting at -1 makes an empty dictionary produce a zero-length array rather than
                // null.
                int maxKey = -1;
                foreach (KeyValuePair<int, InputActionEventArgs> kvp in m_inputActionDictionary)
                {
                    if (kvp.Key > maxKey)
                    {
                        maxKey = kvp.Key;
                    }
                }
                // The size comes from the largest key, so gaps come back as null and trailing
                // nulls are lost. For example, {0: a, 2: b} gives [a, null, b], while an original
                // [a, null] returns as [a].
                m_inputActions = new InputActionEventArgs[maxKey + 1];
                foreach (KeyValuePair<int, InputActionEventArgs> kvp in m_inputActionDictionary)
                {
                    m_inputActions[kvp.Key] = kvp.Value;
                }
            }
            // If no dictionary was read, the array keeps whatever member 4 held, which is null
            // when that member is absent.
            if (null != m_outputActionDictionary)
            {
                int maxKey = -1;
                foreach (KeyValuePair<int, OutputActionEventArgs> kvp in m_outputActionDictionary)
                {
                    if (kvp.Key > maxKey)
                    {
                        maxKey = kvp.Key;
                    }
                }
                m_outputActions = new OutputActionEventArgs[maxKey + 1];
                foreach (KeyValuePair<int, OutputActionEventArgs> kvp in m_outputActionDictionary)
                {
                    m_outputActions[kvp.Key] = kvp.Value;
                }
            }
            // Dropping the dictionaries leaves the arrays as the only copy. A loaded memento that
            // is written again therefore stores its actions under members 3 and 4 rather than as
            // dictionaries.
            m_inputActionDictionary = null;
            m_outputActionDictionary = null;


            // Invalid entries become null rather than being removed, so every remaining action
            // keeps its index.
            if (null != m_outputActions)
            {
                for (int i = 0; i < m_outputActions.Length; ++i)
                {
                    if (null != m_outputActions[i] && !m_outputActions[i].Valid)
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Discarding invalid output action found in data ({0})", m_outputActions[i]);
                        m_outputActions[i] = null;
                    }
                }
            }
            // The same check for input actions, logged at Error level before each invalid one is
            // discarded.
            if (null != m_inputActions)
            {
                for (int i = 0; i < m_inputActions.Length; ++i)
                {
                    if (null != m_inputActions[i] && !m_inputActions[i].Valid)
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Discarding invalid input action found in data ({0})", m_inputActions[i]);
                        m_inputActions[i] = null;
                    }
                }
            }
        }
    }
}
