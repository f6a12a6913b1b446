/*
 * Builds the DeviceIO array for a slot by passing settings supplied by derived classes to a
 * ContiguousDeviceIOBuilder. Those settings are the first value, the signal flags, a card count
 * for the I/O style and a SummingCount. When the slot's host is not the local NetManager, it then
 * registers one stream for each net component of each DeviceIO. The kind of stream depends on the
 * I/O style. The environment is cleared by Dispose, so BuildDeviceIO needs to run before then.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.RoutingEngine.Streaming;

namespace RouterCard
{
  /// <summary>
  /// Base class for the DeviceIO builders that produce the RouterCard DeviceIO with MADI transport.
  /// </summary>
  abstract class PathHelperOutlineAttribute : DeviceIOBuilder
  {
    /// <summary>
    /// Gives access to the NetManager service for the local host check; it is set to null on
    /// Dispose(true).
    /// </summary>
    private IEnvironment environment;

    protected PathHelperOutlineAttribute(IEnvironment environment)
    {
      this.environment = environment;
    }

    public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
    {
      // The derived card count is cast to ushort before it is passed to ContiguousDeviceIOBuilder
      // as the rack load size.
      var rackloadsize = (ushort)RebuildMenuAndReplacePage(ioFamilyProfile.IoStyle);
      var deviceIOs = new ContiguousDeviceIOBuilder(AttachMethodAndReplacePage,
                                                    DisposePaneAndReplacePage,
                                                    rackloadsize,
                                                    // Addressing is fixed
                                                    null, null)
                      {
                        SummingCount = firstWrapperAnduserDataMap
                      }
                      .BuildDeviceIO(ioFamilyProfile);

      // Streams are registered only for slots whose host ID differs from the local NetManager's
      // LocalId.
      if (!IsLocalHost(ioFamilyProfile))
      {
        foreach (var deviceIO in deviceIOs)
          RegisterStreams(deviceIO);
      }

      return deviceIOs;
    }

    private bool IsLocalHost(IoFamilyProfile ioFamilyProfile)
    {
      return environment.Services.Get<NetManager>().LocalId ==
             ioFamilyProfile.Slot.Address.HostID;
    }

    void RegisterStreams(DeviceIO deviceIO)
    {
      var hostId = deviceIO.NetIO.Address.HostID;

      Func<Component, Stream> createStream;

      // ScrollPage makes OriginStreams on terminal 1 of the host, and AttachPage makes
      // TerminalStreams on terminal 0. Both use the component's index and address with the MADI
      // protocol. GeneratePage throws InvalidOperationException, and any other style throws
      // ArgumentOutOfRangeException before a stream is made.
      switch (deviceIO.NetIO.IOStyle)
      {
      case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.GeneratePage:
        throw new InvalidOperationException();
      case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.ScrollPage:
        createStream = component =>
                       {
                         var portSpec = new TerminalSpecifier(new Terminal(hostId, 1),
                                                              (short)component.Index,
                                                              MadiCommunicationsProtocol.Instance,
                                                              component.Address);

                         return new OriginStream(hostId,
                                                 DisposePaneAndReplacePage,
                                                 portSpec);
                       };
        break;
      case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.AttachPage:
        createStream = component =>
                       {
                         var portSpec = new TerminalSpecifier(new Terminal(hostId, 0),
                                                              (short)component.Index,
                                                              MadiCommunicationsProtocol.Instance,
                                                              component.Address);

                         return new TerminalStream(hostId,
                                                   DisposePaneAndReplacePage,
                                                   portSpec);
                       };
        break;
      default:
        throw new ArgumentOutOfRangeException();
      }

      // The streams are registered together as one array, in the order of NetComponents.
      var nets = deviceIO.NetComponents.Select(createStream).ToArray();
      deviceIO.Components.Register(nets);
    }

    protected override void Dispose(bool disposing)
    {
      try
      {
        if (disposing)
        {
          // Release managed resources
          environment = null;
        }
      }
      finally
      {
        // Runs in finally so the base builder is disposed even if the release step throws.
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Get the signal flags used for the DeviceIO and its streams
    /// </summary>
    public abstract Signals DisposePaneAndReplacePage { get; }

    public abstract ushort AttachMethodAndReplacePage { get; }

    /// <summary>
    /// Get the necessary value for SummingCount
    /// </summary>
    public abstract uint firstWrapperAnduserDataMap { get; }

    /// <summary>
    /// Get the number of cards for a configuration
    /// </summary>
    /// <param name="ioStyle">The I/O style</param>
    /// <returns>The number of cards</returns>
    protected abstract int RebuildMenuAndReplacePage(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle);
  }
}
