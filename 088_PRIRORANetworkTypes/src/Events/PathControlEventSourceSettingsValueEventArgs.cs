/*
 * Defines a path assignment value and the path control event source settings that hold a list of
 * such assignments plus a user key action. PathControlPathAssignment is a mutable struct with
 * value equality over its three fields. Because it is a struct, an entry read from the list is a
 * copy, so changing an assignment means writing the changed copy back into the list. The settings
 * class keeps the list reference it is given and exposes that same list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public struct PathControlPathAssignment : IEquatable<PathControlPathAssignment> {
        #region Public Properties
        [DataMember]
        [ProtoMember( 1 )]
        AssignerRegularity m_regularity;

        public AssignerRegularity Regularity {
            get => m_regularity;
            set => m_regularity = value;
        }

        [DataMember]
        [ProtoMember( 2 )]
        int m_regular;

        public int Regular {
            get => m_regular;
            set => m_regular = value;
        }

        [DataMember]
        [ProtoMember( 3 )]
        int m_pathControlIndex;

        public int PathControlIndex {
            get => m_pathControlIndex;
            set => m_pathControlIndex = value;
        }

        #endregion Public Properties

        /// <summary>
        /// The output begins with a space; for regular 3 and index 2 it reads " {regularity} 3 Path
        /// Control Index 2".
        /// </summary>
        public override string ToString() {
            StringBuilder output = new StringBuilder( " " );

            output.Append( $"{m_regularity} " );
            output.Append( $"{m_regular} " );
            output.Append( $"Path Control Index {m_pathControlIndex}" );

            return output.ToString();
        }

        public bool Equals( PathControlPathAssignment other ) {
            return m_regularity == other.m_regularity && m_regular == other.m_regular &&
                   m_pathControlIndex == other.m_pathControlIndex;
        }

        public override bool Equals( object obj ) {
            // Null and objects of any other type return false. A boxed PathControlPathAssignment
            // is unboxed and compared field by field.
            return obj != null && ( obj is PathControlPathAssignment && Equals( (PathControlPathAssignment)obj ) );
        }

        public override int GetHashCode() {
            // Mixes the three fields with multiplier 397 and XOR inside unchecked, so overflow
            // wraps instead of throwing. For regularity 0, regular 1 and index 2 the result is
            // (0*397^1)*397^2 = 399.
            return unchecked( ( (int)m_regularity * 397 ^ m_regular ) * 397 ^ m_pathControlIndex );
        }

        public static bool operator==( PathControlPathAssignment left, PathControlPathAssignment right ) {
            return left.Equals( right );
        }

        public static bool operator !=( PathControlPathAssignment left, PathControlPathAssignment right ) {
            return !left.Equals( right );
        }
    }

    [DataContract]
    [ProtoContract]
    public class PathControlEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {

        /// <summary>
        /// Stores the caller's list reference as given; it is null if a constructor receives null.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        readonly List<PathControlPathAssignment> m_pathControlPathAssignments;

        [DataMember]
        [ProtoMember(2)]
        readonly UserKeyAction m_action;

        #region Properties
        public override string SettingsClassName => "PathControlEventSourceSettings";

        public List<PathControlPathAssignment> PathControlAssignments => m_pathControlPathAssignments;

        public UserKeyAction Action => m_action;

        #endregion Properties

        /// <summary>
        /// Passes switchFollowsEventTally by name, so creationType stays Unknown, and isEnabled and
        /// the other two flags are not set.
        /// </summary>
        public PathControlEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state, List<PathControlPathAssignment> pathAssignments , UserKeyAction action, bool switchFollowsEventTally ) : base( eventRoutingId, sourceRoutingId, state,
                                                                                                       switchFollowsEventTally: switchFollowsEventTally ) {
            m_pathControlPathAssignments = pathAssignments;
            m_action = action;
        }

        /// <summary>
        /// Forwards sourceStatusIsIgnored and switchFollowsEventTally by name; sourceIsEventTally
        /// stays false.
        /// </summary>
        public PathControlEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state, List<PathControlPathAssignment> pathAssignments, UserKeyAction action,
                                                             bool sourceStatusIsIgnored, bool switchFollowsEventTally ) : base( eventRoutingId, sourceRoutingId, isEnabled, state,
                                                                                                       sourceStatusIsIgnored: sourceStatusIsIgnored,
                                                                                                       switchFollowsEventTally: switchFollowsEventTally ) {
            m_pathControlPathAssignments = pathAssignments;
            m_action = action;
        }

        /// <summary>
        /// Unlike the parameterless constructors of the sibling types, this one starts its list
        /// empty instead of null.
        /// </summary>
        public PathControlEventSourceSettingsValueEventArgs() {
            m_pathControlPathAssignments = new List<PathControlPathAssignment>();
        }
    }
}
