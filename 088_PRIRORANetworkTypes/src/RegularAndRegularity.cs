using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// An object that represents an assigner regularity and its regular.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class RegularAndRegularity
    {
        /// <summary>
        /// The value of RegularAndRegularity with AssignerRegularity equal to NotSet,
        /// Regular Zero.
        /// </summary>
        public static readonly RegularAndRegularity NotSet = new RegularAndRegularity(AssignerRegularity.NotSet, 0);

        /// <summary>
        /// The name callers use for NotSet: no path.
        /// </summary>
        public static readonly RegularAndRegularity Empty = NotSet;
        
        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        public RegularAndRegularity(AssignerRegularity regularity, int regular)
        {
            // Regular and Regularity have private setters, so apart from deserialization they are
            // fixed here. This keeps the hash stable while the object sits in a dictionary or set.
            Regular = regular;
            Regularity = regularity;
        }
        
        /// <summary>
        /// Serialization c'tor.
        /// </summary>
        public RegularAndRegularity() {}
        
        /// <summary>
        /// The regular of the channel.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int Regular { get; private set; }
        /// <summary>
        /// The regularity of the channel.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public AssignerRegularity Regularity { get; private set; }
        
        /// <summary>
        /// True if this object represents the same values as other, false otherwise.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(RegularAndRegularity other)
        {
            if (other == null)
            {
                return false;
            }

            // An exact type match is required, so a derived instance never equals a base one even
            // when the fields match.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Equality compares only the two serialized fields. NotSet equals any instance built
            // with NotSet and regular 0.
            return Regularity.Equals(other.Regularity) && Regular.Equals(other.Regular);
        }
        
        /// <summary>
        /// Returns true if obj represents the same values as this.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Reference shortcut; everything else, including null and other types, is left to the
            // typed Equals.
            if (obj == this)
            {
                return true;
            }
            
            return Equals(obj as RegularAndRegularity);
        }
        
        /// <summary>
        /// Hash of this object based on the regularity and the regular.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override int GetHashCode()
        {
            // Hash uses only the fields compared in Equals, so equal objects hash alike.
            return (int)Regularity << 10 + Regular;
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: a regularity named X with regular 3 prints "X 3".
            return Regularity.ToString() + " " + Regular.ToString();
        }
    }
}
