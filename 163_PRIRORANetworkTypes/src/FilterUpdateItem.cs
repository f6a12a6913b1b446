/*
 * Names one filter target by an optional regular number, an assigner regularity and an automation
 * section. Each is stored as a nullable so a message can leave it unset. The Raw properties expose
 * the nullable values, while the plain properties, Equals and GetHashCode substitute the type's
 * default for a missing one.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract(), DataContract]
    public class FilterUpdateItem
    {
        #region Properties
        [ProtoMember(1), DataMember]
        private Int32? m_regular;
        [ProtoMember(2), DataMember]
        private AssignerRegularity? m_regularity;
        [ProtoMember(3), DataMember]
        private AutoSection? m_section;
        #endregion

        #region Construction
        public FilterUpdateItem(Int32? regular, AssignerRegularity? regularity, AutoSection? section)
        {
            this.m_regular = regular;
            this.m_regularity = regularity;
            this.m_section = section;
        }

        public FilterUpdateItem()
        {
        }
        #endregion

        #region Properties
        public Int32? RawRegular { get { return m_regular; } }
        /// <summary>
        /// Reads null as 0, so an item with no regular and an item with regular 0 compare equal.
        /// </summary>
        public Int32 Regular { get { return m_regular ?? default(int); } }

        public AssignerRegularity? RawRegularity { get { return m_regularity; } }
        public AssignerRegularity Regularity { get { return m_regularity ?? default(AssignerRegularity); } }

        public AutoSection? RawSection { get { return m_section; } }
        public AutoSection Section { get { return m_section ?? default(AutoSection); } }
        #endregion

        #region Overrides and Operators
        public bool Equals(FilterUpdateItem other)
        {
            if (other == null) return false;
            // Requires an exact type match, so a subclass instance never equals a plain
            // FilterUpdateItem.
            if (other.GetType() != this.GetType()) return false;
            return this.Regularity == other.Regularity && this.Section == other.Section && this.Regular == other.Regular;
        }

        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(obj, this)) return true;
            return Equals(obj as FilterUpdateItem);
        }

        /// <summary>
        /// Built from the same three defaulted values that Equals compares, so equal items hash
        /// alike. C# uses only the low five bits of the shift count, 10 + Regular.
        /// </summary>
        public override int GetHashCode()
        {
            return (((int)Section << 20) + (int)Regularity) << (10 + Regular);
        }

        public override string ToString()
        {
            return "FilterUpdateItem [Regularity:" + Regularity.ToString() + " Section:" + Section.ToString() + " Regular:" + Regular.ToString() + "]";
        }
        #endregion
    }
}
