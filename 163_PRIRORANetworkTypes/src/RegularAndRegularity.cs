/*
 * Pairs an AssignerRegularity with an int Regular as a small serializable value with value
 * equality. Both properties have private setters, so an instance keeps the values it was built or
 * deserialized with. Empty is a shared instance with NotSet and 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class RegularAndRegularity
    {
        /// <summary>
        /// Shared by every caller, which is safe because neither property can be changed from
        /// outside.
        /// </summary>
        public static readonly RegularAndRegularity Empty = new RegularAndRegularity(AssignerRegularity.NotSet, 0);

        public RegularAndRegularity(AssignerRegularity regularity, int regular)
        {
            Regular = regular;
            Regularity = regularity;
        }

        public RegularAndRegularity()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public int Regular { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public AssignerRegularity Regularity { get; private set; }

        #region equality members

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance with equal fields is not
        /// equal to a plain instance.
        /// </summary>
        public bool Equals(RegularAndRegularity other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return Regularity.Equals(other.Regularity) && Regular.Equals(other.Regular);
        }

        /// <summary>
        /// Checks reference identity first, then falls back to the typed comparison, which returns
        /// false for null or for objects of other types.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return Equals(obj as RegularAndRegularity);
        }

        public override int GetHashCode()
        {
            return (int)Regularity << 10 + Regular;
        }
        #endregion

        public override string ToString()
        {
            return Regularity.ToString() + " " + Regular.ToString();
        }
    }
}
