namespace BulkIO
{
  using System;
  using System.Linq;

  using PRIRORA.IODevice;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Connections;
  using PRIRORA.NetworkTypes.IODevice;

  using Utils;

  /// <summary>
  /// Provides a representation of a Blacklight card as a device.
  /// </summary>
  internal class BlacklightDeviceInfo : MemoryInfo
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BlacklightDeviceInfo"/> class.
    /// </summary>
    /// <param name="attributes">
    /// The attributes used to create this resource.
    /// </param>
    public BlacklightDeviceInfo(ResourceType attributes)
      : base(attributes)
    {
    }

    /// <summary>
    /// Gets the Blacklight card's communication protocol as a convenience property.
    /// </summary>
    private CommunicationsProtocol Protocol
    {
      get
      {
        // Throws rather than returning null, so building a connection without a driver or protocol
        // fails loudly instead of registering an incomplete connection.
        ResourceType attributes = this.DeviceDriver;

        if (null == attributes)
        {
          throw new InvalidOperationException("Device driver is null");
        }

        CommunicationsProtocol communicationsProtocol = attributes.CommunicationsProtocol;
        if (null == communicationsProtocol)
        {
          throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because communications protocol is not set.", attributes));
        }

        return communicationsProtocol;
      }
    }

    /// <summary>
    /// Gets the ID of the Blacklight card's host.
    /// </summary>
    public int HostID
    {
      get
      {
        ResourceType attributes = this.DeviceDriver;
        if (null == attributes)
        {
          throw new InvalidOperationException("Device driver is null");
        }

        // The host is the driver's parent node; a driver with no parent cannot be connected, so
        // this throws.
        TreeNodeDictionary host = this.DeviceDriver.Parent;
        if (null == host)
        {
          throw new InvalidOperationException(string.Format("Can not build connections for \"{0}\" because it has no host.", this.DeviceDriver));
        }

        return host.Id;
      }
    }

    /// <summary>
    /// Removes the connections that are switched off for this Blacklight card and creates the ones that are switched on.
    /// </summary>
    /// <param name="framework">
    /// The solution's framework facade.
    /// </param>
    public void ConnectDevice(VectorResolver framework)
    {
      IManagesNetwork networkManager = framework.Services.ResolveService<IManagesNetwork>();
      IManagesConnections connectionManager = networkManager.Connections;

      // A switched-off connection is deregistered by its ID, so one registered while it was
      // switched on does not linger. This runs before CreateConnections, which only adds
      // switched-on connections and never removes any.
      if (false == this.IsCheckerEnabled)
      {
        ConnectionID id = this.GetConnectionID(framework);
        connectionManager.Deregister(id);
      }

      if (false == this.IsExecuterEnabled)
      {
        ConnectionID id = this.GetRetransmitEntryID(framework);
        connectionManager.Deregister(id);
      }

      // Registration happens after the deregistrations so a connection switched off and one
      // switched on are never both left in place for the same card.
      this.CreateConnections(framework);
    }

    /// <summary>
    /// Creates connections that can be established between the Blacklight card and its host.
    /// </summary>
    /// <param name="framework">
    /// The framework facade.
    /// </param>
    /// <returns>
    /// True if the networking manager has registered all connections.
    /// </returns>
    public bool CreateConnections(VectorResolver framework)
    {
      Connection checkerPort = this.CreateCheckerConnection(framework);
      Connection executerPort = this.CreateExecuterConnection(framework);
      Connection[] result = new Connection[] { checkerPort, executerPort };

      // Switched-off connections come back as null and are dropped here, so Register only receives
      // built connections.
      Connection[] connections = result.SupressNull().ToArray();
      // With both connections switched off there is nothing to register, and this counts as full
      // success.
      if (0 == connections.Length)
      {
        return true;
      }

      IManagesNetwork networkManager = framework.Services.ResolveService<IManagesNetwork>();
      // Register returns a non-empty sequence when something was not registered; any element makes
      // this method report false.
      return false == networkManager.Connections.Register(connections).Any();
    }

    /// <summary>
    /// Gets the identifier of the connection from the Blacklight card to port 0 of its host.
    /// </summary>
    /// <param name="framework">
    /// The framework facade.
    /// </param>
    /// <returns>
    /// The connection ID.
    /// </returns>
    private ConnectionID GetConnectionID(VectorResolver framework)
    {
      ImageFactory imageFactory = framework.Services.ResolveService<ImageFactory>();

      Terminal checkerTerminal = imageFactory.DeployCommand(this.HostID);
      // Port 0 of the host is the receiving end of the card-to-host connection.
      Terminal executerTerminal = new Terminal(this.ShowDevice.HostID, (short)0);

      // The ID is built the same way for deregistering and for building, so a deregistered ID
      // matches the one built while the connection was switched on.
      return new ConnectionID(checkerTerminal, executerTerminal, SignalFlows.Checker);
    }

    /// <summary>
    /// Gets the identifier of the connection from port 1 of the host to the Blacklight card.
    /// </summary>
    /// <param name="framework">
    /// The framework facade.
    /// </param>
    /// <returns>
    /// The connection ID.
    /// </returns>
    private ConnectionID GetRetransmitEntryID(VectorResolver framework)
    {
      // Port 1 of the host is the sending end of the host-to-card connection, so the two
      // directions never share a host port.
      Terminal checkerTerminal = new Terminal(this.ShowDevice.HostID, (short)1);

      ImageFactory imageFactory = framework.Services.ResolveService<ImageFactory>();
      Terminal executerTerminal = imageFactory.DeployCommand(this.HostID);

      // Both directions are tagged with the same signal flow; they differ only in which end is the
      // card and which port of the host is used.
      return new ConnectionID(checkerTerminal, executerTerminal, SignalFlows.Checker);
    }

    /// <summary>
    /// Builds the connection from the Blacklight card to its host.
    /// </summary>
    /// <param name="framework">
    /// The framework facade.
    /// </param>
    /// <returns>
    /// The Connection, or null if this connection is switched off.
    /// </returns>
    private Connection CreateCheckerConnection(VectorResolver framework)
    {
      if (false == this.IsCheckerEnabled)
      {
        return null;
      }

      ConnectionID id = this.GetConnectionID(framework);
      return this.Protocol.BuildConnection(id, RedundancyRank.Primary);
    }

    /// <summary>
    /// Builds the connection from the host to the Blacklight card.
    /// </summary>
    /// <param name="framework">
    /// The framework facade.
    /// </param>
    /// <returns>
    /// The Connection, or null if this connection is switched off.
    /// </returns>
    private Connection CreateExecuterConnection(VectorResolver framework)
    {
      if (false == this.IsExecuterEnabled)
      {
        return null;
      }

      ConnectionID id = this.GetRetransmitEntryID(framework);
      return this.Protocol.BuildConnection(id, RedundancyRank.Primary);
    }
  }
}
