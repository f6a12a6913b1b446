/*
 * Supplies a fixed list of three group names: the local host's grouping, the device manager's
 * default grouping and "Configured Network IO". The list is computed once when the shared instance
 * is constructed.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  [Export(typeof(ISpecifiesGroupNames))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class ServerInvokerEditorSerializer : ISpecifiesGroupNames
  {
    ServerInvokerEditorSerializer()
    {
      _groupNames = new[] { Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName, DeviceManager.DefaultGroupingId.GroupName, "Configured Network IO" };
    }

    IEnumerable<string> ISpecifiesGroupNames.GroupNames => _groupNames;
    private readonly string[] _groupNames;
  }
}
