/*
 * Holds the settings of one port: its index, its redundancy and an array of device settings, plus
 * two deprecated serialized fields. Equality checks the index and the redundancy, then compares
 * the device arrays element by element in order. The hash folds the same values together with XOR,
 * so objects that compare equal also hash alike.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.IODevice
{
  [DataContract]
  public class PortConfiguration : IEquatable<PortConfiguration>, PRIRORA.UtilsLib.IDeepCloneable
  {
    [DataMember(Name = "Devices")]
    private DeviceSettings[] m_devicesSettings;
    #region Deprecated options
    /// <summary>
    /// With EmitDefaultValue false, the data contract serializer leaves a zero value out of the
    /// output. With IsRequired false, input that lacks the member still reads.
    /// </summary>
    [DataMember(Name = "SampleRate", IsRequired = false, EmitDefaultValue = false)]
    private int m_deprecatedSampleRate;
    [DataMember(Name = "PortLock", IsRequired = false, EmitDefaultValue = false)]
    private PortLock m_deprecatedPortLock;

    #endregion
    #region Constructors
    /// <summary>
    /// Only the index is set here. Redundancy keeps its default and the device array stays null
    /// until it is assigned.
    /// </summary>
    public PortConfiguration(int indexInRange)
    {
      m_indexInRange = indexInRange;
    }
    #endregion // Constructors

    #region Methods and Properties
    /// <summary>
    /// Compare two collections for equity. Generics only.
    /// </summary>
    private static bool CollectionsAreEqual<T>(ICollection<T> firstCollection, ICollection<T> secondCollection)
      where T : IEquatable<T>
    {
      // Two null collections count as equal, and a null collection never equals a non-null one.
      if (firstCollection == null)
      {
        return secondCollection == null;
      }
      else
      {
        if (secondCollection == null)
        {
          return false;
        }
      }
      // The count check comes first because Zip stops at the shorter sequence. For example, [a,b]
      // against [a,b,c] gives two equal pairs, and only the count difference makes the result
      // false.
      if ((firstCollection.Count != secondCollection.Count) ||
            firstCollection.Zip(secondCollection, (firstElement, secondElement) => new { firstElement, secondElement })
                           .Any(pair => !pair.firstElement.Equals(pair.secondElement)
                      )
          )
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// The serialized name "IndexOnCard" differs from the field name. Data already written under
    /// that name would stop matching if it were changed.
    /// </summary>
    [DataMember(Name = "IndexOnCard")]
    private readonly int m_indexInRange;
    public int IndexInRange { get { return m_indexInRange; } }

    [DataMember]
    public Redundancy Redundancy { get; set; }

    public DeviceSettings[] DevicesSettings
    {
      get { return m_devicesSettings; }
      set { m_devicesSettings = value; }
    }

    #region IEquatable<Port> Members
    public bool Equals(PortConfiguration other)
    {
      if (other == null)
      {
        return false;
      }
      // A reference match returns true without comparing any members.
      if (object.ReferenceEquals(this, other))
      {
        return true;
      }

      if (!IndexInRange.Equals(other.IndexInRange) ||
          !Redundancy.Equals(other.Redundancy))
      {
        return false;
      }

      // This comparison is order-sensitive, so [a,b] and [b,a] are not equal.
      return CollectionsAreEqual(m_devicesSettings, other.DevicesSettings);
    }

    public override bool Equals(object obj)
    {
      PortConfiguration otherPort = obj as PortConfiguration;
      if (otherPort == null)
      {
        return false;
      }
      else
      {
        return Equals(otherPort);
      }
    }

    public override int GetHashCode()
    {
      // XOR ignores order, and equal objects hold the same elements in the same order, so they
      // always produce the same hash.
      int result = IndexInRange.GetHashCode() ^
                   Redundancy.GetHashCode();
      if (m_devicesSettings != null)
      {
        foreach (DeviceSettings deviceSetting in m_devicesSettings)
        {
          result ^= deviceSetting.GetHashCode();
        }
      }
      return result;
    }
    #endregion

    #region IDeepCloneable Members

    public object DeepClone()
    {
      // The copy carries over the index, the redundancy and the device array, so it compares equal
      // to this object.
      return new PortConfiguration(IndexInRange) { Redundancy = this.Redundancy, DevicesSettings = DevicesSettings };
    }

    #endregion
    #endregion // Methods
  }
}
