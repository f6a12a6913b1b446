/*
 * Holds an optional regular number, regularity and section as a key for filter updates. The raw
 * nullable values are kept for serialization, while the plain properties substitute the type's
 * default for null. Equality compares those defaulted values, so a missing field matches one set
 * to its default.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes {
  [DataContract]
  [ProtoContract]
  public class FilterUpdateItem {

    [DataMember]
    [ProtoMember(1)]
    private int? m_regular;

    [DataMember]
    [ProtoMember(2)]
    private AssignerRegularity? m_regularity;

    [DataMember]
    [ProtoMember(3)]
    private AutoSection? m_section;

    public int? RawRegular { get { return m_regular; } }
    public int Regular { get { return m_regular.GetValueOrDefault(); } }
    public AssignerRegularity? RawRegularity { get { return m_regularity; } }
    public AssignerRegularity Regularity { get { return m_regularity.GetValueOrDefault(); } }
    public AutoSection? RawSection { get { return m_section; } }
    public AutoSection Section { get { return m_section.GetValueOrDefault(); } }

    public FilterUpdateItem(int? regular, AssignerRegularity? regularity, AutoSection? section) {
      m_regular = regular;
      m_regularity = regularity;
      m_section = section;
    }

    public FilterUpdateItem() { }

    /// <summary>
    /// An exact type match is required, so a subclass instance never equals a base instance. For
    /// example, an item with a null section equals one whose section is default(AutoSection).
    /// </summary>
    public bool Equals(FilterUpdateItem other) {
      if (other == null) { return false; }
      if (other.GetType() != GetType()) { return false; }

      return Regularity.Equals(other.Regularity) &&
        Section.Equals(other.Section) &&
        Regular.Equals(other.Regular);
    }

    /// <summary>
    /// Reference equality short-circuits first. Any other object goes through the typed overload,
    /// where the as-cast yields null for non-FilterUpdateItem objects and so gives false.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == this) { return true; }
      return Equals(obj as FilterUpdateItem);
    }

    public override int GetHashCode() {
      return ((int)Section << 20) + (int)Regularity << 10 + Regular;
    }

    public override string ToString() {
      return "FilterUpdateItem [Regularity:" + Regularity.ToString() + " Section:" + Section.ToString() + " Regular:" + Regular.ToString() + "]";
    }
  }
}
