/*
 * At composition time, the local resource, GPI and MIDI client stream layouts are registered with
 * the injected net router under this host's local ID. The class is exported as a shared
 * FileListServerLayout and does nothing after construction.
 */
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using MidiIO;
using PRIRORA.UtilsLib;
using DspIO;
using PRIRORA.RoutingEngine;
using System.ComponentModel.Composition;

namespace ConsoleRouting
{
  [Export(typeof(FileListServerLayout))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class RegistrySerializer : FileListServerLayout
  {
    [ImportingConstructor]
    RegistrySerializer(NetManager netManager, DeploymentServerLayout netRouter, Resource local, EmulatorSite GPI, AssemblyEditorServerLayout MIDI)
    {
      // Every one of the three routers is registered under this same host ID.
      var hostID = netManager.LocalID;

      // Add native stuff directly to net router.
      foreach (var router in new ClientStreamServerLayout[]{ local, GPI, MIDI })
        netRouter.UncheckMethod(hostID, router);
    }
  }
}
