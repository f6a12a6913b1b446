using System;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Encapsulates an adapter's unique identifier and LED's connection status.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class AdapterConnectionStatusLedValueEventArgs: ValueEventArgs
    {
        /// <summary>
        /// Protobuf members 1 and 2 fix the wire layout of the identifier and LED pair.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        string m_adapterUniqueIdentifier;
        public string AdapterUniqueIdentifier => m_adapterUniqueIdentifier;

        [DataMember]
        [ProtoMember(2)]
        LedValueEventArgs m_ledValue;
        public LedValueEventArgs LedValue => m_ledValue;

        /// <summary>
        /// Both fields can be replaced through the setters below, so the instance is not a fixed
        /// value.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Changing either field changes Equals and GetHashCode results. Do this before the object
        /// goes into a hashed collection.
        /// </summary>
        public void SetLedValueEventArgs(LedValueEventArgs args)
        {
            m_ledValue = args;
        }

        public void SetAdapterIdentifier(string adapterIdentifier)
        {
            m_adapterUniqueIdentifier = adapterIdentifier;
        }

        /// <summary>
        /// Checks for equality
        /// </summary>
        /// <param name="other">Object to compare</param>
        /// <returns>True if object components are the same</returns>
        public bool Equals(AdapterConnectionStatusLedValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            // An exact type match is required, so subclasses never compare equal.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // The static object.Equals treats two nulls as equal, so unset fields compare equal to
            // unset fields.
            return Equals(m_adapterUniqueIdentifier, other.AdapterUniqueIdentifier) 
                   && Equals(m_ledValue, other.LedValue);
        }

        /// <summary>
        /// Checks if two objects are the same
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            
            return Equals(obj as AdapterConnectionStatusLedValueEventArgs);
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals.
            return (AdapterUniqueIdentifier?.GetHashCode() ?? 0) * (LedValue?.GetHashCode() ?? 0);
        }
        
        /// <summary>
        /// Creates an object string based on all the objects' components
        /// </summary>
        /// <returns>String of the objects' state</returns>
        public override string ToString()
        {
            // Example: identifier A1 with LED value L prints "A1 L".
            return $"{AdapterUniqueIdentifier} {LedValue}";
        }

        public AdapterConnectionStatusLedValueEventArgs() { }
        
    }
}
