/*
 * Defines the format identifier used across the network types: a name and a component count, plus
 * wrappers that carry one identifier or a list of them as event values. FormatId is immutable once
 * built and compares by value, with an ordinal name match and an equal count.
 * FormatIdValueEventArgs passes its equality, hash and display text through to the wrapped
 * FormatId, so two wrappers are equal when their identifiers are.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class FormatId : ICloneable
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly string m_name;

        [DataMember]
        [ProtoMember(2)]
        private readonly int m_numComponents;

        /// <summary>
        /// Shared placeholder with an empty name and zero components, compared by value like any
        /// other identifier.
        /// </summary>
        public static readonly FormatId NoFormatId = new FormatId("", 0);

        /// <summary>
        /// Parameterless constructor for the serializers, which fill the readonly fields
        /// afterwards.
        /// </summary>
        private FormatId()
        {
        }

        public FormatId(string name, int numComponents)
        {
            this.m_name = name;
            this.m_numComponents = numComponents;
        }

        public string Name { get { return m_name; } }
        public int NumComponents { get { return m_numComponents; } }

        /// <summary>
        /// Value equality: null is never equal, the same reference always is, and an object of
        /// another runtime type is never equal, even a subclass.
        /// </summary>
        public bool Equals(FormatId other)
        {
            if (other == null)
            {
                return false;
            }
            // No == operator is defined on this class, so this is a reference comparison that
            // skips the field checks.
            if (other == this)
            {
                return true;
            }
            if (other.GetType() != this.GetType())
            {
                return false;
            }
            // Names match only when they are identical character for character (ordinal,
            // case-sensitive), and the counts must also match.
            return (this.m_name.Equals(other.m_name, StringComparison.Ordinal)) && (this.m_numComponents.Equals(other.m_numComponents));
        }


        public override bool Equals(Object obj)
        {
            return this.Equals(obj as FormatId);
        }


        public override int GetHashCode()
        {
            // Both fields feed the hash, so identifiers that Equals treats as equal always hash
            // alike; "HD" with 2 and "HD" with 3 usually land in different buckets.
            return (this.m_name.GetHashCode()) ^ (this.m_numComponents);
        }


        public Object Clone()
        {
            // The shallow copy is enough because the only fields are a string and an int, neither
            // of which can be changed in place.
            return this.MemberwiseClone();
        }

        
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // FormatId("HD", 3) gives "HD (3)"; the invariant culture keeps the digits the same on
            // every machine.
            builder.Append(this.Name).Append(" (").Append(this.NumComponents.ToString(CultureInfo.InvariantCulture)).Append(")");
            return builder.ToString();
        }
    }

    [DataContract]
    [ProtoContract]
    public class FormatIdValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly FormatId m_formatIdValue;

        /// <summary>
        /// Shared wrapper around FormatId.NoFormatId, so a missing format can be compared with
        /// Equals.
        /// </summary>
        public static readonly FormatIdValueEventArgs NoFormatId = new FormatIdValueEventArgs(FormatId.NoFormatId);

        public FormatId FormatIdValue { get { return m_formatIdValue; } }

        public FormatIdValueEventArgs(FormatId formatId)
        {
            this.m_formatIdValue = formatId;
        }

        public FormatIdValueEventArgs()
            : base()
        { }


        /// <summary>
        /// No reference shortcut here; that check sits in the object overload below, and this one
        /// defers to FormatId's value equality.
        /// </summary>
        public bool Equals(FormatIdValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (other.GetType() != this.GetType())
            {
                return false;
            }
            return this.m_formatIdValue.Equals(other.m_formatIdValue);
        }

        public override bool Equals(Object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return this.Equals(obj as FormatIdValueEventArgs);
        }


        public override int GetHashCode()
        {
            return this.m_formatIdValue.GetHashCode();
        }

        
        public override string ToString()
        {
            return new StringBuilder(base.ToString()).Append(" ").Append(this.m_formatIdValue.ToString()).ToString();

        }


        /// <summary>
        /// Only the format name is shown to users, without the component count that ToString adds.
        /// </summary>
        public override string ToDisplayString()
        {
            return this.m_formatIdValue.Name;
        }
    }

    [DataContract]
    [ProtoContract]
    public class FormatIdListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly List<FormatId> m_formatIds;

        public FormatIdListValueEventArgs(IReadOnlyList<FormatId> formatIds)
        {
            // A caller's List<FormatId> is kept as the same instance, so later changes to it show
            // through FormatIds; any other read-only list is copied. A null argument throws at
            // ToList.
            this.m_formatIds = (formatIds as List<FormatId>) ?? formatIds.ToList();
        }

        public FormatIdListValueEventArgs()
        {
            this.m_formatIds = new List<FormatId>();
        }

        public IReadOnlyList<FormatId> FormatIds
        {
            get { return this.m_formatIds; }
        }

        public override string ToString()
        {
            return base.ToString() + " " + this.FormatIds.AsString(false, false, ",");
        }
    }
}
