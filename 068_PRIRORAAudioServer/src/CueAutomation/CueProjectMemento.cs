/*
 * Serializable snapshot of one cue: skip flag, trigger time, input and output actions, scene,
 * transition time, group, notes, ids, output-action fire points and lock flag, marked for both
 * protobuf and data-contract serialization. The public constructor stores the action arrays as
 * dictionaries keyed by array index, holding only the non-null entries. It optionally stores a
 * downgraded clone of the scene. After deserialization the arrays are rebuilt from those
 * dictionaries and the dictionaries are dropped. Any action that reports itself invalid is then
 * nulled out with an error trace, so a cue with bad actions still loads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

using ProtoBuf;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.Utils.VersionInfo;

namespace PRIRORA.AudioServer.CueAutomation
{
    [ProtoContract]
    [DataContract]
    public class CueProjectMemento : ProjectMemento
    {
        /// <summary>
        /// Used only to log actions discarded as invalid during deserialization.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CueProjectMemento");

        [DataMember]
        [ProtoMember(01)]
        private bool m_skip;
        
        [DataMember]
        [ProtoMember(02)]
        private TimecodeInputActionEventArgs m_triggerTime;
        
        /// <summary>
        /// On an instance built by the public constructor this stays null, so InputActions returns
        /// null there; it is filled only after deserialization, from m_inputActionDictionary.
        /// </summary>
        [DataMember]
        [ProtoMember(03)]
        private InputActionEventArgs[] m_inputActions;
        
        [DataMember]
        [ProtoMember(04)]
        private OutputActionEventArgs[] m_outputActions;
        
        [DataMember]
        [ProtoMember(05)]
        private CueNumber m_cueNumber;

        [DataMember]
        [ProtoMember(06)]
        private Scene m_scene;

        [DataMember]
        [ProtoMember(07)]
        private Timecode m_autoTransitionTime;

        [DataMember]
        [ProtoMember(08)]
        private CueGroupId m_groupId;

        [DataMember]
        [ProtoMember(09)]
        private string m_notes;

        [DataMember]
        [ProtoMember(10)]
        private ushort m_routingId;

        /// <summary>
        /// Sparse form of the input actions keyed by original array index. For example, [a, null,
        /// b] is stored as {0: a, 2: b}, which keeps each action's position without storing the
        /// gaps.
        /// </summary>
        [DataMember]
        [ProtoMember(11)]
        private Dictionary<Int32, InputActionEventArgs> m_inputActionDictionary;
        
        [DataMember]
        [ProtoMember(12)]
        private Dictionary<Int32, OutputActionEventArgs> m_outputActionDictionary;

        [DataMember]
        [ProtoMember(13)]
        private int m_uniqueId;

        [DataMember]
        [ProtoMember(14)]
        private List<CueOutputActionFirePoint> m_outputActionFirePointsList;

        [DataMember]
        [ProtoMember(15)]
        private bool m_locked;

        public bool Skip
        {
            get { return m_skip; }
        }

        public TimecodeInputActionEventArgs TriggerTime
        {
            get { return m_triggerTime; }
        }

        /// <summary>
        /// Returns the stored array itself, so callers see the nulls left by gaps and by discarded
        /// invalid actions.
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

        public List<CueOutputActionFirePoint> OutputActionFirePoints
        {
            get { return m_outputActionFirePointsList; }
        }
        // w13284
        public bool Locked
        {
            get { return m_locked; }
        }

        /// <summary>
        /// Private constructor for use in serialization
        /// </summary>
        private CueProjectMemento()
        {
        }

        /// <summary>
        /// inputActions, outputActions and outputActionFirePoints must not be null: reading Length
        /// or building the list from null throws. scene must also be non-null when performDowngrade
        /// is true, because it is cloned.
        /// </summary>
        public CueProjectMemento(bool performDowngrade, int automationVersion,
            bool skip, CueNumber cueNumber, TimecodeInputActionEventArgs triggerTime,
            InputActionEventArgs[] inputActions, OutputActionEventArgs[] outputActions,
            Scene scene, Timecode autoTransitionTime,
            CueGroupId groupId, string notes, ushort routingId, int uniqueId,
            IEnumerable<CueOutputActionFirePoint> outputActionFirePoints, bool locked)
        {
            m_skip = skip;
            m_triggerTime = triggerTime;
            m_cueNumber = cueNumber;

            m_inputActions = null; 
            m_inputActionDictionary = new Dictionary<int, InputActionEventArgs>();
            // Keys are the original indices, so positions survive the round trip; null slots are
            // simply left out.
            for (int i = 0; i < inputActions.Length; i++)
            {
                if (inputActions[i] != null)
                {
                    m_inputActionDictionary.Add(i, inputActions[i]);
                }
            }

            m_outputActions = null;
            m_outputActionDictionary = new Dictionary<int, OutputActionEventArgs>();
            for (int i = 0; i < outputActions.Length; i++)
            {
                if (outputActions[i] != null)
                {
                    m_outputActionDictionary.Add(i, outputActions[i]);
                }
            }

            // The downgrade is applied to what scene.Clone() returns, not to the scene argument;
            // without a downgrade the stored scene is the caller's own reference.
            if (performDowngrade)
            {
                // Never save an upgraded scene.
                m_scene = (Scene)scene.Clone();
                m_scene.AllUpgradeDowngrade(
                    UpgradeDowngrade.Downgrade,
                    automationVersion, null);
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
            // w13284
            m_locked = locked;
            // The list is built by enumerating the sequence once, so later adding or removing
            // items in the source is not seen here, though the items themselves are shared.
            m_outputActionFirePointsList = new List<CueOutputActionFirePoint> (outputActionFirePoints);
        }
        ////////////////////////////////////////////////////////////////////////
        // Annotation-driven serialisation responses
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // These defaults are set before the stored fields are read, so any of these members
            // missing from the stored data ends up 0, false or null.
            m_routingId = 0;
            m_uniqueId = 0;
            m_inputActionDictionary = null;
            m_outputActionDictionary = null;
            m_inputActions = null;
            m_outputActions = null;
            m_outputActionFirePointsList = null;
            m_locked = false;       // w13284
        }

        [OnDeserialized]
        private void OnDeseriaised(StreamingContext c)
        {
            // When no dictionary was read, m_inputActions keeps whatever its own member was read
            // as, or the null set before reading.
            if (null != m_inputActionDictionary)
            {
                // size tracks the highest key and starts at -1, so an empty dictionary gives a
                // zero-length array. Keys {0, 2} give size 2, an array of length 3, and a null at
                // index 1. Keys must be non-negative or the assignment below throws.
                int size = -1;

                foreach (KeyValuePair<int, InputActionEventArgs> kvp in m_inputActionDictionary)
                {
                    if (kvp.Key > size)
                    {
                        size = kvp.Key;
                    }
                }

                m_inputActions = new InputActionEventArgs[size + 1];

                foreach (KeyValuePair<int, InputActionEventArgs> kvp in m_inputActionDictionary)
                {
                    m_inputActions[kvp.Key] = kvp.Value;
                }
            }

            if (null != m_outputActionDictionary)
            {
                int size = -1;

                foreach (KeyValuePair<int, OutputActionEventArgs> kvp in m_outputActionDictionary)
                {
                    if (kvp.Key > size)
                    {
                        size = kvp.Key;
                    }
                }

                m_outputActions = new OutputActionEventArgs[size + 1];

                foreach (KeyValuePair<int, OutputActionEventArgs> kvp in m_outputActionDictionary)
                {
                    m_outputActions[kvp.Key] = kvp.Value;
                }
            }

            // After conversion the arrays are the only in-memory form; the dictionaries are not
            // kept.
            m_inputActionDictionary = null;
            m_outputActionDictionary = null;

            // An invalid output action is replaced by null rather than removed, so the array
            // length and the indices of the remaining actions do not change.
            if (null != m_outputActions)
            {
                for (int i = 0; i < m_outputActions.Length; i++)
                {
                    if (null != m_outputActions[i])
                    {
                        // CR44419
                        // It was decided that we should delete invalid output actions
                        // rather than blocking the load of the cue file
                        if (!m_outputActions[i].Valid)
                        {
                            s_trace.TraceEvent(TraceEventType.Error,
                                               0,
                                               "Discarding invalid output action found in data ({0})",
                                               m_outputActions[i]);
                            m_outputActions[i] = null;
                        }
                    }
                }
            }
            // Input actions get the same treatment: each invalid one is logged and nulled in
            // place.
            if (null != m_inputActions)
            {
                for (int i = 0; i < m_inputActions.Length; i++)
                {
                    if (null != m_inputActions[i])
                    {
                        // CR44419
                        // It was decided that we should delete invalid input actions
                        // rather than blocking the load of the cue file
                        if (!m_inputActions[i].Valid)
                        {
                            s_trace.TraceEvent(TraceEventType.Error,
                                               0,
                                               "Discarding invalid input action found in data ({0})",
                                               m_inputActions[i]);
                            m_inputActions[i] = null;
                        }
                    }
                }
            }
        }
    }
}
