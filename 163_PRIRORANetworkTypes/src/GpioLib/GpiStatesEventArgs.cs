/*
 * Event argument pairing a GPIO port uid with a GpioCollection of states; the constructors set
 * both private fields, getters only read them, and serialization writes the fields directly.
 */
#region

using System;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.GpioLib
{
  [DataContract]
  [ProtoContract]
  public class GpiStatesEventArgs : EventArgs
  {
    #region Private Members

    [DataMember]
    [ProtoMember(1)]
    private int m_gpioPortUid;

    [ProtoMember(2)]
    [DataMember]
    private GpioCollection m_gpioCollection;

    #endregion Private Members

    #region Public Constructors

    /// <summary>
    /// The port uid stays at its default of 0 with this overload.
    /// </summary>
    public GpiStatesEventArgs(GpioCollection states)
    {
      m_gpioCollection = states;
    }

    public GpiStatesEventArgs(int gpioPortUid, GpioCollection gpioCollection)
    {
      m_gpioPortUid = gpioPortUid;
      m_gpioCollection = gpioCollection;
    }

    /// <summary>
    /// Used by serializers; both fields stay at their defaults, 0 and null, until deserialization
    /// fills them.
    /// </summary>
    public GpiStatesEventArgs()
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
