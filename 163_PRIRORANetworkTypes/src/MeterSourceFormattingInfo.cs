/*
 * Describes a rack module's meter source as a label, a component type and an x/y/z position. The
 * values are stored in private fields that carry the DataContract and protobuf attributes, and
 * get-only properties expose them. The constructor asserts that X lies in [-1, 1] and that Y and Z
 * lie in [0, 1].
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
  /// <summary>
  /// Specifies the metersource, component type and position of the rack module.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public struct MeterSourceFormattingInfo
  {
    /// <summary>
    /// This shared default has an empty label, the Xyz type and position (0, 0, 0), which passes
    /// every range assert.
    /// </summary>
    public static MeterSourceFormattingInfo FormatUnawareFormattingInfo { get; } = new MeterSourceFormattingInfo( string.Empty, FormatComponentType.Xyz, 0.0, 0.0, 0.0 );

    [DataMember]
    [ProtoMember( 1 )]
    private FormatComponentType m_componentType;

    public FormatComponentType ComponentType
    {
      get
      {
        return m_componentType;
      }
    }

    [DataMember]
    [ProtoMember( 2 )]
    private double m_xPos;

    public double XPos
    {
      get
      {
        return m_xPos;
      }
    }

    [DataMember]
    [ProtoMember( 3 )]
    private double m_yPos;

    public double YPos
    {
      get
      {
        return m_yPos;
      }
    }

    [DataMember]
    [ProtoMember( 4 )]
    private double m_zPos;

    public double ZPos
    {
      get
      {
        return m_zPos;
      }
    }

    [DataMember]
    [ProtoMember( 5 )]
    private string m_label;

    public string Label
    {
      get
      {
        return m_label;
      }
    }

    public MeterSourceFormattingInfo( string label, FormatComponentType formatComponentType, double xPos, double yPos, double zPos )
    {
      m_label = label;
      m_componentType = formatComponentType;
      m_xPos = xPos;
      m_yPos = yPos;
      m_zPos = zPos;

      // The asserts run after assignment and read back through the properties. For example, XPos
      // -0.5 passes while YPos -0.5 fails.
      PriroraAssert.Assert( XPos >= -1.0 );
      PriroraAssert.Assert( XPos <= 1.0 );
      PriroraAssert.Assert( YPos >= 0.0 );
      PriroraAssert.Assert( YPos <= 1.0 );
      PriroraAssert.Assert( ZPos >= 0.0 );
      PriroraAssert.Assert( ZPos <= 1.0 );
    }
  }
}
