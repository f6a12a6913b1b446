/*
 * Registers every routable input and output of a primary MADI port's connector with a routed
 * domain names server. The exported controller gets the factory by import. For each port passed to
 * ProcessPort, it builds a server whose names come from a per-port context. That context makes
 * function ids tagged with the port's host and port numbers, and it has no slave servers.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Addressing;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  internal static class MadiPortRouting
  {
    private static void RegisterMadiPortRouting(RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver portDriver)
    {
      var namesContext = new MadiPortContext(portDriver);
      MadiConnector madiCard = portDriver.MadiPortNetDomains.MadiConnector;
      RoutableDspCardInput[] routableInputs = madiCard.AllRoutableInputs;
      RoutableDspCardOutput[] routableOutputs = madiCard.AllRoutableOutputs;

      RoutedDomainNamesServer madiConnectorRouting =
        factory.Build(namesContext, routableInputs.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)), routableOutputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)), null);

      // Sources are numbered to match the route points built above, so the input at array index 0
      // is source 1 and index 1 is source 2.
      int sourceIndex = 1;
      foreach (RoutableDspCardInput routableInput in routableInputs)
      {
        madiConnectorRouting.RegisterRoutingSource(routableInput, sourceIndex++);
      }

      // The counter is reset, so outputs are also numbered from 1 in array order.
      sourceIndex = 1;
      foreach (RoutableDspCardOutput routableOutput in routableOutputs)
      {
        madiConnectorRouting.RegisterRoutingDest(routableOutput, sourceIndex++);
      }
    }

    #region Nested

    [Export(typeof(IControlsMadiPorts)), PartCreationPolicy(CreationPolicy.Shared)]
    private sealed class MadiPortRoutingController : IControlsMadiPorts
    {
      private readonly RoutedDomainNamesServer.Factory factory;

      [ImportingConstructor]
      private MadiPortRoutingController([Import] RoutedDomainNamesServer.Factory factory)
      {
        this.factory = factory;
      }

      void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver portDriver)
      {
        RegisterMadiPortRouting(factory, portDriver);
      }
    }

    private class MadiPortContext : RoutedDomainNamesServer.IContext
    {
      private readonly AssignerRegularity regularity;
      private readonly int hostNumber;
      private readonly int portNumber;

      public MadiPortContext(MadiPortDriver portDriver)
      {
        regularity = portDriver.Host.Regularity;
        // Host and port indexes are zero-based and are stored as one-based numbers, so host index
        // 0 with port index 2 gives host 1, port 3.
        hostNumber = portDriver.Host.Index + 1;
        portNumber = portDriver.IndexOnHost + 1;
      }

      #region IContext Members

      IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
      {
        get
        {
          // Yields nothing, so a MADI port context has no slave servers.
          yield break;
        }
      }

      FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int number)
      {
        // The name and number are joined with a space, so a name "Input" with number 5 gives
        // "Input 5".
        return new FunctionId(name + " " + number, regularity, hostNumber, portNumber);
      }
      #endregion
    }
    #endregion
  }
}
