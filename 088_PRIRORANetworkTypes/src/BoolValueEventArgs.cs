/*
 * Wraps one boolean as a value event argument and hands out two shared instances, True and False,
 * through GetBoolValueEventArgs, while the constructors stay protected for subclasses and
 * serializers. Equality needs the same value and the exact same runtime type, so a subclass such
 * as the ProtoInclude-registered one never equals a plain instance. The hash is 1 for true and 0
 * for false.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(InverseTileBitmapDisplayValueEventArgs))]
    public class BoolValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly bool m_boolValue;


        #region Instance Methods

        /// <summary>
        /// Callers get one of the two shared objects, but deserialized instances are separate
        /// objects, so compare with Equals rather than by reference.
        /// </summary>
        public static BoolValueEventArgs GetBoolValueEventArgs(bool boolValue) { return boolValue ? True : False; }

        public bool BoolValue { get { return m_boolValue; } }

        protected BoolValueEventArgs() { }

        protected BoolValueEventArgs( bool boolValue )
        {
            m_boolValue = boolValue;
        }

        public override string ToString()
        {
            return base.ToString() + " " + m_boolValue;
        }


        public override string ToDisplayString()
        {
            return m_boolValue ? "On" : "Off";
        }

        public bool Equals(BoolValueEventArgs other)
        {
            if( other == null )
                return false;

            if( !m_boolValue.Equals( other.m_boolValue ) )
                return false;

            return other.GetType() == GetType();
        }


        public override bool Equals( object obj )
        {
            if( obj == this )
                return true;
            return Equals( obj as BoolValueEventArgs );
        }


        public override int GetHashCode()
        {
            return Convert.ToInt32( m_boolValue );
        }

        #endregion
        #region Shared Instance Properties

        public static readonly BoolValueEventArgs True = new BoolValueEventArgs( true );
        public static readonly BoolValueEventArgs False = new BoolValueEventArgs( false );

        #endregion

    }
}
