/*
 * Sets up the internal MADI range from the audio engine's fixed internal connector, lock and
 * redundancy status indices, and turns each of its MADI connectors into a router card host.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using System.Linq;

namespace LocalIO;

/// <summary>
/// Represents the internal MADI IO range.
/// </summary>
internal sealed class InternalMadiIoRange :

  MadiIoRange

{
  private readonly IEnvironment environment;

  /// <summary>
  /// New instance of <c>InternalMadiIoRange</c>.
  /// </summary>
  /// <param name="environment">An environment.</param>
  public InternalMadiIoRange(IEnvironment environment)
      : base(AudioEngine.InternalMadiConnectorIndices, AudioEngine.InternalLockStatusIndices, AudioEngine.InternalRedundancyStatusIndices, ConsoleSampleRateStatus.Instance, TdmScheme.Madi) => this.environment = environment;

  public PRIRORA.LocalIO.RouterCardHost[] CreateRouterCardHosts()
  {
    // The method group binds to the indexed overload of Select, so each host's slot index is its
    // connector's position in MadiConnectors.
    return MadiConnectors.Select(CreateRouterCardHost).ToArray();
  }

  private PRIRORA.LocalIO.RouterCardHost CreateRouterCardHost(MadiConnector connector, int slotIndex) => new
       (
       slotIndex,
       environment,
       connector
       );
}
