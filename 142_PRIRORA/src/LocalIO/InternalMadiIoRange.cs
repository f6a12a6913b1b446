/*
 * Represents the range of internal MADI connectors, set up from the engine's internal connector,
 * lock-status and redundancy-status indices and the console sample-rate status. It keeps the
 * environment so that each connector can be wrapped in a RouterCardHost on request.
 */
using PRIRORA.IODevice;
using PRIRORA.LocalIO.Properties;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;

namespace LocalIO
{
  internal sealed class InternalMadiIoRange : MadiIoRange
  {
    private readonly IEnvironment environment;

    public InternalMadiIoRange(IEnvironment environment)
      : base(AudioEngine.InternalMadiConnectorIndices, AudioEngine.InternalLockStatusIndices, AudioEngine.InternalRedundancyStatusIndices, ConsoleSampleRateStatus.Instance, 0)
    {
      this.environment = environment;
    }

    public PRIRORA.LocalIO.RouterCardHost[] CreateRouterCardHosts()
    {
      // One host is made per connector, in MadiConnectors order, and the host index is the
      // connector's position; for example, the third connector gets index 2.
      return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(base.MadiConnectors, new System.Func<PRIRORA.BulkIO.MadiConnector, int, PRIRORA.LocalIO.RouterCardHost>(CreateRouterCardHost)));
    }

    private PRIRORA.LocalIO.RouterCardHost CreateRouterCardHost(PRIRORA.BulkIO.MadiConnector connector, int index)
    {
      return new PRIRORA.LocalIO.RouterCardHost(index, this.environment, connector);
    }
  }
}
