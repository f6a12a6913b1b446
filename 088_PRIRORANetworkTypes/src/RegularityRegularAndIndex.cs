using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// An object that represents an assigner regularity and its regular and index.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class RegularityRegularAndIndex
    {
        /// <summary>
        /// The value of RegularityRegularAndIndex with AssignerRegularity equal to NotSet,
        /// Regular Zero and Index Zero.
        /// </summary>
        public static readonly RegularityRegularAndIndex NotSet = new RegularityRegularAndIndex(AssignerRegularity.NotSet, 0, 0);
        
        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        public RegularityRegularAndIndex(AssignerRegularity regularity, int regular, int index)
        {
            // The properties have private setters, so outside deserialization these three values
            // are set only here and stay fixed while the object is hashed.
            Regularity = regularity;
            Regular = regular;
            Index = index;
        }
        
        /// <summary>
        /// Serialization c'tor.
        /// </summary>
        public RegularityRegularAndIndex() {}
        
        /// <summary>
        /// The regularity of the channel.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public AssignerRegularity Regularity { get; private set; }
        /// <summary>
        /// The regular of the channel.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public int Regular { get; private set; }
        /// <summary>
        /// The index of the channel.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public int Index { get; private set; }
        
        /// <summary>
        /// True if this object represents the same values as other, false otherwise.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(RegularityRegularAndIndex other)
        {
            if (other == null)
            {
                return false;
            }

            // An exact type match is required, so subclasses never compare equal to this type.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // All three fields must match. Two values that differ only in Index are different
            // keys.
            return Regularity.Equals(other.Regularity) && Regular.Equals(other.Regular) && Index.Equals(other.Index);
        }
        
        /// <summary>
        /// Returns true if obj represents the same values as this.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Reference shortcut. Null and other types fall through to the typed Equals, which
            // returns false.
            if (obj == this)
            {
                return true;
            }
            
            return Equals(obj as RegularityRegularAndIndex);
        }

        /// <summary>
        /// Hash of this object based on the regularity, the regular and the index.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override int GetHashCode()
        {
            // Hash draws on the same three fields as Equals, keeping equal objects hashed alike.
            return (int)Regularity << 10 + Regular << 10 ^ Index;
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: regularity X, regular 3, index 2 prints "X 3 (2)".
            return Regularity.ToString() + " " + Regular.ToString() + " (" + Index.ToString() + ")";
        }
    }
}
