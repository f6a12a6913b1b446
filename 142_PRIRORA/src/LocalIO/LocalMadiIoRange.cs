/*
 * Sets up MADI connector handling from the audio engine's built-in connector, lock-status and
 * redundancy-status index tables, using console sample-rate status and a fixed TDM scheme. It then
 * creates one router card host for each connector found.
 */
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.LocalIO;

namespace LocalIO
{
   /// <summary>
   /// Management of Madi connections and redundancy
   /// </summary>
   sealed class LocalMadiIoRange : MadiIoRange
   {
      readonly IEnvironment environment;

      public LocalMadiIoRange(IEnvironment parentIoModel)
         : base(
            AudioEngine.InternalMadiConnectorIndices,
            AudioEngine.InternalLockStatusIndices,
            AudioEngine.InternalRedundancyStatusIndices,
            ConsoleSampleRateStatus.Instance,
            TdmScheme.TdmFixedMode)
      {
         environment = parentIoModel;
      }

      public RouterCardHost[] CreateRouterCardHosts()
      {
         // Each host is given its connector's position, the shared environment and the connector
         // itself.
         return MadiConnectors.Select(CreateRouterCardHost).ToArray();
      }

      RouterCardHost CreateRouterCardHost(MadiConnector n, int i)
      {
         return new RouterCardHost(i, environment, n);
      }
   }
}
