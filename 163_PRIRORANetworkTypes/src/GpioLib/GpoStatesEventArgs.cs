/*
 * Event argument pairing a GPIO port uid with a GpioCollection of output states; the two private
 * fields are assigned only in constructors and serialized directly, and the properties only read
 * them.
 */
#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.GpioLib
{
  [ProtoContract]
  [DataContract]
  public class GpoStatesEventArgs : EventArgs
  {
    #region Private Members

    [ProtoMember(1)]
    [DataMember]
    private int m_gpioPortUid;

    [DataMember]
    [ProtoMember(2)]
    private GpioCollection m_gpioCollection;

    #endregion Private Members

    #region Public Constructors

    /// <summary>
    /// With only the collection given, the port uid remains 0.
    /// </summary>
    public GpoStatesEventArgs(GpioCollection states)
    {
      m_gpioCollection = states;
    }

    public GpoStatesEventArgs(int gpioPortUid, GpioCollection gpioCollection)
    {
      m_gpioPortUid = gpioPortUid;
      m_gpioCollection = gpioCollection;
    }

    /// <summary>
    /// For serializers, which populate the private fields afterwards; until then the uid is 0 and
    /// the collection null.
    /// </summary>
    public GpoStatesEventArgs()
    {
    }

    #endregion Public Constructors

    #region Public Properties

    public int GpioPortUid
    {
      get { return m_gpioPortUid; }
    }

    public GpioCollection GpioCollection
    {
      get { return m_gpioCollection; }
    }

    #endregion Public Properties
  }
}
