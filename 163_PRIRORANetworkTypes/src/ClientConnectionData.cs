using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
  /// <summary>
  /// Both DataContract and protobuf-net serialise this type, so the member tags and the
  /// parameterless constructor must stay in step for both.
  /// </summary>
  [KnownType(typeof(PRIRORA.NetworkTypes.ClientConnectionData))]
  [DataContract]
  [ProtoContract]
  public class ClientConnectionData : EndpointConnectionData
  {
    //----------------------------------------------------------------
    //  Client side Copy Constructor
    //  Creates a copy of a ClientConnectionData object, including
    //  its client status, client command and execution context
    //----------------------------------------------------------------
    public ClientConnectionData( ClientConnectionData c )
      : base( c )
    {
       // Only the status, command and WCF context are copied here; ContactTickCount is not copied
       // and starts at zero in the copy.
       ClientStatus   = c.ClientStatus;
       ClientCommand  = c.ClientCommand;
       // The copy shares the same OperationContext reference, so Channel and ChannelOpen in the
       // copy report on the same live WCF channel.
       ExecutionContext = c.ExecutionContext;
    }

    //----------------------------------------------------------------
    //  Convert from EndpointConnectionData to ClientConnectionData
    //----------------------------------------------------------------
    public ClientConnectionData( EndpointConnectionData endpointConnectionData )
      : base( endpointConnectionData )
    {
    }

    //----------------------------------------------------------------
    //  Default constructor for serialising
    //----------------------------------------------------------------
    public ClientConnectionData()
      : base( ComponentType.UnSet, "Unset" )
    {
    }

    /// <summary>
    /// Proto tag numbers are part of the wire format; renumbering or reusing 1 or 2 breaks peers
    /// built against the current layout.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public ClientConnectionStatus ClientStatus { get; set; }  // Status of the client - authorisation, password etc.

    [DataMember]
    [ProtoMember(2)]
    public ClientConnectionCommand ClientCommand { get; set; }  // Command from server entity to client entity

    /// <summary>
    /// Null whenever no execution context has been attached, for example on an instance built by
    /// the deserialiser.
    /// </summary>
    public IContextChannel Channel
    {
      get { return ExecutionContext == null ? null : ExecutionContext.Channel; }
    }

    /// <summary>
    /// True only while the channel is in the Opened state; Faulted, Closing and Closed all read as
    /// not open.
    /// </summary>
    public bool ChannelOpen
    {
      get { return Channel != null && Channel.State == CommunicationState.Opened; }
    }

    /// <summary>
    /// Not a DataMember or ProtoMember, so it is never transmitted and is always null on a
    /// deserialised instance.
    /// </summary>
    public OperationContext ExecutionContext { get; set; } // The WCF side contract of the communication mechanism

    /// <summary>
    /// Not serialised either; it only has meaning on the side that sets it.
    /// </summary>
    public int ContactTickCount { get; set; }

    public bool IsLocalFrontPanel
    {
      get { return IsLocal && EndpointType == ComponentType.FrontPanel; }
    }

    public override string ToString()
    {
      return base.ToString() + string.Format( " Status={0} Command={1}", ClientStatus, ClientCommand );
    }

    public override void Show( string preamble )
    {
      Console.WriteLine( "{0}Client Status {1}",      preamble, ClientStatus );      // Status of the client - authorisation, password etc.    
      Console.WriteLine( "{0}Client Command {1}",     preamble, ClientCommand );     // Command from server entity to client entity     
      Console.WriteLine( "{0}Channel {1}",            preamble, Channel );
      Console.WriteLine( "{0}Channel Open {1}",       preamble, ChannelOpen );
      Console.WriteLine( "{0}Execution Context {1}",  preamble, ExecutionContext );  // The WCF side contract of the communication mechanism     
      Console.WriteLine( "{0}Contact Tick Count {1}", preamble, ContactTickCount );
      Console.WriteLine( "{0}EndpointConnectionData:", preamble );
      
      // The extra two spaces of indentation set the base class fields apart from this class's own
      // fields in the output.
      base.Show( preamble + "  " );
    }

  }
}
