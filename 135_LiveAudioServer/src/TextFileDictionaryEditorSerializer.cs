/*
 * Builds routed domain name servers for MADI ports. The shared exported controller receives each
 * primary MADI port and passes it, with its injected factory, to RegisterMadiRoutes. That method
 * builds a server from a context tied to the port and from named route points for every routable
 * input and output. It then registers each input as a source and each output as a destination,
 * both numbered from one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
  static class TextFileDictionaryEditorSerializer
  {
    static void RegisterMadiRoutes(RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver port)
    {
      var context = new MadiPortContext(port);
      var connector = port.MadiPortNetDomains.MadiConnector;
      var inputs = connector.AllRoutableInputs;
      var outputs = connector.AllRoutableOutputs;

      // Named points and registrations use the same one-based numbering, so the first input is
      // point 1 and routing source 1.
      var server = factory.Build(context,
        inputs.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)),
        outputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)),
        null);

      var number = 1;
      foreach (var input in inputs)
        server.RegisterRoutingSource(input, number++);

      number = 1;
      foreach (var output in outputs)
        server.RegisterRoutingDest(output, number++);
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlsMadiPorts))]
    sealed class MadiPortController : IControlsMadiPorts
    {
      readonly RoutedDomainNamesServer.Factory _factory;

      [ImportingConstructor]
      MadiPortController([Import] RoutedDomainNamesServer.Factory factory)
      {
        _factory = factory;
      }

      void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
      {
        RegisterMadiRoutes(_factory, port);
      }
    }

    class MadiPortContext : RoutedDomainNamesServer.IContext
    {
      public MadiPortContext(MadiPortDriver port)
      {
        _regularity = port.Host.Regularity;
        // Host and port indexes are zero-based but stored one-based, so host index 0 and port
        // index 2 give host 1, port 3.
        _hostNumber = port.Host.Index + 1;
        _portNumber = port.IndexOnHost + 1;
      }

      IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
      {
        get
        {
          // A MADI port context has no slave servers.
          yield break;
        }
      }

      FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
      {
        return new FunctionId(name + " " + index, _regularity, _hostNumber, _portNumber);
      }

      readonly AssignerRegularity _regularity;
      readonly int _hostNumber;
      readonly int _portNumber;
    }
  }
}
