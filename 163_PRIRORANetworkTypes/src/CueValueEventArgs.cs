/*
 * Describes one cue for transfer over the network: its number, unique and routing ids, scene name,
 * timings, group, notes, skip and lock flags, and the input and output actions attached to it. The
 * full constructor copies the action arrays into dictionaries keyed by array index and drops empty
 * slots, while every other value is stored as given. The type is read-only afterwards, and
 * CueNavigatorValueEventArgs carries a list of these.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract()]
    [DataContract]
    public class CueValueEventArgs : ValueEventArgs
    {
        #region Private Members
        /// <summary>
        /// Each field has a fixed protobuf tag and a DataMember mark, and the tag, not the name or
        /// the order, identifies the value on the wire.
        /// </summary>
        [DataMember, ProtoMember( 01 )]             private Boolean                   m_skip;
        [DataMember, ProtoMember( 02 )]             private TimecodeInputActionEventArgs      m_triggerTime;
        /// <summary>
        /// Keyed by the action's position in the array passed to the constructor, so gaps in the
        /// keys mark empty slots.
        /// </summary>
        [DataMember, ProtoMember( 03 )]             private Dictionary<Int32, InputActionEventArgs>  m_inputActions;
        [DataMember, ProtoMember( 04 )]             private Dictionary<Int32, OutputActionEventArgs> m_outputActions;
        [DataMember, ProtoMember( 05 )]             private String                     m_cueNumber;
        [DataMember, ProtoMember( 06 )]             private Int32                     m_uniqueId;
        [DataMember, ProtoMember( 07 )]             private Int32                     m_routingId;
        [DataMember, ProtoMember( 08 )]             private String                     m_sceneName;
        [DataMember, ProtoMember( 09 )]             private Double                     m_crossfadeTime;
        [DataMember, ProtoMember( 10 )]             private Timecode                     m_autoTransitionTime;
        /// <summary>
        /// This is a struct, so a cue with no group set holds GroupId 0, which CueGroupId treats as
        /// NoGroupId.
        /// </summary>
        [DataMember, ProtoMember( 11 )]             private CueGroupId                    m_groupId;
        [DataMember, ProtoMember( 12 )]             private String                     m_notes;
        [DataMember, ProtoMember( 13 )]             private Boolean                    m_locked;
        #endregion

        #region Public Methods
        /// <summary>
        /// inputActions and outputActions must both be non-null because their Length is read, but
        /// their elements may be null.
        /// </summary>
        public CueValueEventArgs ( Boolean skip, String cueNumber, Int32 uniqueId,
                                   Int32 routingId, TimecodeInputActionEventArgs 
                                   triggerTime, InputActionEventArgs [] inputActions,
                                   OutputActionEventArgs [] outputActions,
                                   String sceneName, Double crossfadeTime,
                                   Timecode autoTransitionTime, CueGroupId groupId,
                                   String notes, Boolean locked )
        {
            m_skip = skip;
            m_triggerTime = triggerTime;
            m_cueNumber = cueNumber;

            // Sparse copy: an array of { a, null, b } becomes the entries 0 to a and 2 to b, so a
            // receiver can tell which slot each action came from. The dictionaries are new, but
            // the action objects inside them are shared with the caller.
            m_inputActions = new Dictionary<Int32, InputActionEventArgs>();
            for ( Int32 i = 0 ; i < inputActions.Length ; ++i )
            {
                InputActionEventArgs action = inputActions[i];
                if ( action != null )
                {
                    m_inputActions.Add( i, action );
                }
            }

            m_outputActions = new Dictionary<Int32, OutputActionEventArgs>();
            for ( Int32 i = 0 ; i < outputActions.Length ; ++i )
            {
                OutputActionEventArgs action = outputActions[i];
                if ( action != null )
                {
                    m_outputActions.Add( i, action );
                }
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
        /// Gives empty dictionaries so that InputActions and OutputActions are never null for a
        /// default-built instance. The other reference fields stay null.
        /// </summary>
        public CueValueEventArgs ()
        {
            m_inputActions = new Dictionary<Int32, InputActionEventArgs>();
            m_outputActions = new Dictionary<Int32, OutputActionEventArgs>();
        }
        #endregion

        #region Properties
        public Boolean Skip
        {
            get { return m_skip; }
        }

        public TimecodeInputActionEventArgs TriggerTime
        {
            get { return m_triggerTime; }
        }

        /// <summary>
        /// Returns the stored dictionary itself, so edits by a receiver change this cue.
        /// </summary>
        public Dictionary<Int32, InputActionEventArgs> InputActions
        {
            get { return m_inputActions; }
        }

        public Dictionary<Int32, OutputActionEventArgs> OutputActions
        {
            get { return m_outputActions; }
        }

        public String CueNumber
        {
            get { return m_cueNumber; }
        }

        public Int32 UniqueId
        {
            get { return m_uniqueId; }
        }

        public Int32 RoutingId
        {
            get { return m_routingId; }
        }

        public String SceneName
        {
            get { return m_sceneName; }
        }

        public Double CrossfadeTime
        {
            get { return m_crossfadeTime; }
        }

        public Timecode AutoTransitionTime
        {
            get { return m_autoTransitionTime; }
        }

        public CueGroupId GroupId
        {
            get { return m_groupId; }
        }

        public String Notes
        {
            get { return m_notes; }
        }

        public Boolean Locked
        {
            get { return m_locked; }
        }
        #endregion
    }
}
