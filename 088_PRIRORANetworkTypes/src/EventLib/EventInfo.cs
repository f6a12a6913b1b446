/*
 * Identifies an event by an integer unique id and defines ordering and equality purely on that id.
 * Instances serve as input and output action data and are serialized by both serializers, with
 * EventModuleInfo registered as a protobuf subtype under tag 100. The comparison operators go
 * through a static Compare helper that deals with null. Equals and == defer to CompareTo, so every
 * equality and ordering check reduces to comparing EventUniqueId.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace PRIRORA.NetworkTypes.EventLib {

    [DataContract]
    [KnownType( typeof(EventModuleInfo) )]
    [ProtoContract]
    [ProtoInclude( 100, typeof(EventModuleInfo) )]
    public class EventInfo : IInputActionData, IComparable, IOutputActionData {
        #region Private Properties
        [DataMember]
        [ProtoMember( 1 )]
        int m_eventUniqueId;
        #endregion Private Properties

        #region Public Properties

        public int EventUniqueId => m_eventUniqueId;
        #endregion Public Properties

        protected EventInfo() {}

        public EventInfo( int eventUniqueId ) {
            m_eventUniqueId = eventUniqueId;
        }

        /// <summary>
        /// Null or any object that is not an EventInfo sorts before this instance, giving 1.
        /// Otherwise the result is the difference of ids, so ids 7 and 3 give 4 and only the sign
        /// matters. A derived EventModuleInfo is still compared only by EventUniqueId, so two
        /// modules of the same event compare as equal.
        /// </summary>
        public int CompareTo( object obj ) {
            if( obj == null ) {
                return 1;
            }

            if( !( obj is EventInfo that ) ) {
                return 1;
            }

            return EventUniqueId - that.EventUniqueId;
        }

        public override int GetHashCode() {
            return EventUniqueId.GetHashCode();
        }

        /// <summary>
        /// Two nulls or the same reference give 0, and a null left sorts first with -1. A null
        /// right reaches CompareTo, which returns 1.
        /// </summary>
        static int Compare( EventInfo left, EventInfo right ) {
            if( ReferenceEquals( left, right ) ) {
                return 0;
            }

            if( left is null ) {
                return -1;
            }

            return left.CompareTo( right );
        }

        /// <summary>
        /// Objects that are not EventInfo are unequal. Otherwise equality means the same
        /// EventUniqueId, which matches GetHashCode.
        /// </summary>
        public override bool Equals( object obj ) {
            if( !( obj is EventInfo that ) ) {
                return false;
            }

            return CompareTo( that ) == 0;
        }

        public bool Equals( EventInfo other ) {
            return Compare( this, other ) == 0;
        }

        /// <summary>
        /// Checks left for null here because left.Equals cannot be called on null; two nulls count
        /// as equal.
        /// </summary>
        public static bool operator==( EventInfo left, EventInfo right ) {
            if( left is null ) {
                return right is null;
            }

            return left.Equals( right );
        }

        public static bool operator!=( EventInfo left, EventInfo right ) {
            return !( left == right );
        }

        public static bool operator<( EventInfo left, EventInfo right ) {
            return Compare( left, right ) < 0;
        }

        public static bool operator>( EventInfo left, EventInfo right ) {
            return Compare( left, right ) > 0;
        }

        public static bool operator<=( EventInfo left, EventInfo right ) {
            return Compare( left, right ) <= 0;
        }

        public static bool operator>=( EventInfo left, EventInfo right ) {
            return Compare( left, right ) >= 0;
        }

        /// <summary>
        /// Always yields exactly one value, 1.
        /// </summary>
        public IEnumerable<int> Numbers { get {
                                              yield return 1;
                                          } }
    }
}
