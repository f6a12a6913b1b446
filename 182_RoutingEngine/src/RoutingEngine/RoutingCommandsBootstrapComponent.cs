/*
 * MEF exports a single shared instance of this bootstrap component. The container builds it with
 * the imported routing context and streamer registry, and its constructor registers a ROUTER level
 * on the interpreter singleton. That level holds a Route sublevel with four commands and a
 * Streaming sublevel with two, each command taken from an object built from the context.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class RoutingCommandsBootstrapComponent : ServerBootstrapComponent
  {
    #region construction

    [ImportingConstructor]
    private RoutingCommandsBootstrapComponent(IRoutingContext context, SignalTypeStreamerRegistry streamerList)
    {
      var loggerCommandLevel = new CmdLevel("ROUTER", "Routing engine commands");
      Singleton<Interp>.Instance.AddCmd(loggerCommandLevel);
      // FindOrAddLevel reuses an existing "Route" level rather than adding a duplicate.
      CmdBase routeCommandLevel = loggerCommandLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes");
      // AddCmd returns the level, so the calls chain onto the same sublevel.
      routeCommandLevel.AddCmd(new DriveEventArgsGroupAttribute(context).ShowTreeNode)
    .AddCmd(new PathFactoryGroupAttribute(context).ClearServer)
    .AddCmd(new TeltanexScopeGroupAttribute(context).ViewPath)
    .AddCmd(new RouteFileCommand(context).ClearServer);

      CmdBase serverCommandLevel = loggerCommandLevel.FindOrAddLevel("Streaming", "Interrogate streaming components");
      serverCommandLevel.AddCmd(new LineHelperGroupAttribute(context).CloseFile)
        .AddCmd(new NetworkStreamGroupAttribute(context, streamerList).ShowTreeNode);
    }

    #endregion
  }
}
