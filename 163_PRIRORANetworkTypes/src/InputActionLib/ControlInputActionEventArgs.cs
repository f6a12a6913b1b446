using ProtoBuf;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.InputActionLib
{
  #region InputActionEventArgs

  /// <summary>
  /// Base type for describing a command to an input controller.  Derived types contain the actual input data
  /// </summary>
  [ProtoContract]
  [KnownType(typeof(InputActionCmdDataDelete))]
  [KnownType(typeof(InputActionCmdDataSet))]
  [KnownType(typeof(InputActionCmdDataSetOneShot))]
  [KnownType(typeof(InputActionCmdDataSetEnabled))]
  [ProtoInclude(100, typeof(InputActionCmdDataSet))]
  [ProtoInclude(101, typeof(InputActionCmdDataDelete))]
  [ProtoInclude(102, typeof(InputActionCmdDataSetEnabled))]
  [ProtoInclude(103, typeof(InputActionCmdDataSetOneShot))]
  [DataContract]
  public abstract class InputActionCmdData
  {
    /// <summary>
    /// Abstract command base. Tags 100 to 103 pick the concrete command type in protobuf, and
    /// KnownType does the same for the data contract serializer; a new command needs both.
    /// </summary>
    protected InputActionCmdData() { }
  }

  /// <summary>
  /// Command to set (or add and set, if it doesn't exist already) the input action with the same binding type data
  /// Binding types must be recognized by the server(Type recognization is done via protobuff 
  /// annotations. Only types annotated like the ones in this file will be recognized and sent).
  /// Binding types must derive from InputActionEventArgs. Only this type (and the 3-4 derived types)
  /// can be sent through this command.
  /// </summary>
  [ProtoContract]
  [DataContract]
  public class InputActionCmdDataSet : InputActionCmdData
  {

    [DataMember]
    [ProtoMember(1)]
    private readonly InputActionEventArgs m_inputAction;

    #region Methods and Properties

    #region Constructors
    public InputActionCmdDataSet(InputActionEventArgs inputAction)
    {
      m_inputAction = inputAction;
    }

    /// <summary>
    /// Parameterless constructor used when deserializing; InputAction is null until it is filled.
    /// </summary>
    public InputActionCmdDataSet()
    {
      m_inputAction = null;
    }
    #endregion // Constructors

    public InputActionEventArgs InputAction { get { return m_inputAction; } }

    #endregion // Methods
  }



  /// <summary>
  /// Command to delete an input action with the same binding type data.
  /// Binding types must be recognized by the server.
  /// Binding types must derive from InputActionEventArgs. Only this type (and the 3-4 derived types)
  /// can be sent through this command.
  /// </summary>
  [ProtoContract]
  [DataContract]
  public class InputActionCmdDataDelete : InputActionCmdData
  {
    /// <summary>
    /// This function is used internaly to reconstruct the object after serialization. It should
    /// never be called directly.
    /// </summary>
    public InputActionCmdDataDelete() { }
  }

  /// <summary>
  /// Sets the enabled state of an input action. If an input action of the specified type does not exist,
  /// then nothing happens. To create and enable an input action, use InputActionCmdDataSet.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class InputActionCmdDataSetEnabled : InputActionCmdData
  {
    #region Methods and Properties
    [DataMember]
    [ProtoMember(1)]
    private readonly bool m_enabled;

    #region Constructors
    public InputActionCmdDataSetEnabled(bool enabled)
    {
      m_enabled = enabled;
    }


    /// <summary>
    /// Parameterless constructor used when deserializing; the value defaults to disabled.
    /// </summary>
    public InputActionCmdDataSetEnabled()
    {
      m_enabled = false;
    }
    #endregion // Constructors

    public bool Enabled { get { return m_enabled; } }

    #endregion // Methods
  }

  /// <summary>
  /// Command that sets whether an input action fires once.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class InputActionCmdDataSetOneShot : InputActionCmdData
  {
    [DataMember]
    [ProtoMember(1)]
    private readonly bool m_oneShot;

    public InputActionCmdDataSetOneShot(bool oneShot)
    {
      m_oneShot = oneShot;
    }

    public InputActionCmdDataSetOneShot()
    {
      m_oneShot = false;
    }

    #region Methods and Properties

    public bool OneShot { get { return m_oneShot; } }

    #endregion //Methods
  }


  /// <summary>
  /// Tags 100 to 103 and the KnownType list must both name every trigger kind. Derived types number
  /// their own fields from 1; this does not clash with the base fields because protobuf-net writes
  /// each subtype's fields in its own nested message.
  /// </summary>
  [ProtoContract]
  [KnownType(typeof(GpioInputActionEventArgs))]
  [KnownType(typeof(MidiInputActionEventArgs))]
  [KnownType(typeof(TimecodeInputActionEventArgs))]
  [KnownType(typeof(EventInputActionEventArgs))]
  [ProtoInclude(100, typeof(TimecodeInputActionEventArgs))]
  [ProtoInclude(101, typeof(MidiInputActionEventArgs))]
  [ProtoInclude(102, typeof(GpioInputActionEventArgs))]
  [ProtoInclude(103, typeof(EventInputActionEventArgs))]
  [DataContract]
  public abstract class InputActionEventArgs
  {
    #region Methods and Properties
    protected InputActionEventArgs() { }

    /// <summary>
    /// The three-argument form chains to the two-argument one, so all three flags are set. The
    /// two-argument form leaves HasFired false.
    /// </summary>
    protected InputActionEventArgs(bool armed, bool oneShot, bool hasFired) : this(armed, oneShot)
    {
      m_hasFired = hasFired;
    }

    protected InputActionEventArgs(bool armed, bool oneShot)
    {
      m_armed = armed;
      m_oneShot = oneShot;
    }

    [DataMember]
    [ProtoMember(1)]
    private bool m_armed;
    [DataMember]
    [ProtoMember(2)]
    private bool m_oneShot;
    [DataMember]
    [ProtoMember(3)]
    private bool m_hasFired;

    public bool Armed { get { return m_armed; } }
    public bool OneShot { get { return m_oneShot; } }
    public bool HasFired { get { return m_hasFired; } }

    /// <summary>
    /// Base triggers are always treated as valid. MIDI overrides this to require a message that is
    /// itself valid.
    /// </summary>
    public virtual bool Valid { get { return true; } }
    #endregion // Methods
  }

  /// <summary>
  /// Specification for a midi message handler
  /// </summary>
  [DataContract]
  [ProtoContract]
  public sealed class MidiInputActionEventArgs : InputActionEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private readonly MidiMessage m_message;
    [DataMember]
    [ProtoMember(2)]
    private readonly bool m_respondToAllChannels;

    #region Methods and Properties

    #region Constructors
    public MidiInputActionEventArgs()
    {
      m_message = null;
    }


    /// <summary>
    /// The enabled argument is stored as the base Armed flag.
    /// </summary>
    public MidiInputActionEventArgs(MidiMessage message, bool enabled, bool oneShot, bool hasFired, bool respondToAllChannels) : base(enabled, oneShot, hasFired)
    {
      m_message = message;
      m_respondToAllChannels = respondToAllChannels;
    }

    public MidiInputActionEventArgs(MidiMessage message, bool enabled, bool oneShot, bool respondToAllChannels) : base(enabled, oneShot)
    {
      m_message = message;
      m_respondToAllChannels = respondToAllChannels;
    }
    #endregion // Constructors    

    public MidiMessage Message { get { return m_message; } }
    public bool RespondToAllChannels { get { return m_respondToAllChannels; } }

    public override bool Valid { get { return (m_message != null) && m_message.Valid; } }

    public override string ToString()
    {
      // Prints a marker instead of throwing when the message is null.
      return "MidiInputActionEventArgs: Respond to all channels:" + m_respondToAllChannels.ToString() + " Message:[" + (m_message != null ? m_message.ToString() : "NULL MESSAGE!") + "]";
    }
    #endregion // Methods
  }

  [DataContract]  
  [ProtoContract]
  public sealed class GpioInputActionEventArgs : InputActionEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private readonly GpiCollection m_message;

    public GpioInputActionEventArgs()
    {
      m_message = null;
    }

    /// <summary>
    /// The enabled argument is stored as the base Armed flag.
    /// </summary>
    public GpioInputActionEventArgs(GpiCollection message, bool enabled, bool oneShot, bool hasFired) : base(enabled, oneShot, hasFired)
    {
      m_message = message;
    }

    public GpioInputActionEventArgs(GpiCollection message, bool enabled, bool oneShot) : base(enabled, oneShot)
    {
      m_message = message;
    }

    public GpiCollection Message { get { return m_message; } }
  }

  [DataContract]
  [ProtoContract]
  public class EventInputActionEventArgs : InputActionEventArgs
  {
    #region Methods and Properties
    [DataMember]
    [ProtoMember(1)]
    private readonly EventInfo m_message;

    #region Constructors
    public EventInputActionEventArgs() { }

    public EventInputActionEventArgs(EventInfo message, bool enabled, bool oneShot, bool hasFired) : base(enabled, oneShot, hasFired)
    {
      m_message = message;
    }

    public EventInputActionEventArgs(EventInfo message, bool enabled, bool oneShot) : base(enabled, oneShot)
    {
      m_message = message;
    }
    #endregion // Constructors    

    public EventInfo Message { get { return m_message; } }
    #endregion // Methods
  }


  [DataContract]
  [ProtoContract]
  public sealed class TimecodeInputActionEventArgs : InputActionEventArgs
  {
    [DataMember]
    [ProtoMember(1)]
    private readonly PRIRORA.NetworkTypes.TimecodeLib.Timecode m_timecode;

    public TimecodeInputActionEventArgs()
    {
      m_timecode = null;
    }
    public TimecodeInputActionEventArgs(PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode, bool armed, bool oneShot, bool hasFired) : base(armed, oneShot, hasFired)
    {
      m_timecode = timecode;
    }
    
    /// <summary>
    /// oneShot defaults to false, and HasFired is left false by this overload.
    /// </summary>
    public TimecodeInputActionEventArgs(PRIRORA.NetworkTypes.TimecodeLib.Timecode timecode, bool armed, bool oneShot = false) : base(armed, oneShot)
    {
      m_timecode = timecode;
    }

    public PRIRORA.NetworkTypes.TimecodeLib.Timecode Timecode { get { return m_timecode; } }
  }
  #endregion // InputActionEventArgs
}
