/*
 * Gives three group names in a fixed order: the local host's grouping name, the device manager's
 * default grouping name and the literal "Configured Network IO". The names are read once, when the
 * single shared part is built.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.Groups;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
  [Export(typeof(ISpecifiesGroupNames)), PartCreationPolicy(CreationPolicy.Shared)]
  internal class GroupNamesSpecifier : ISpecifiesGroupNames
  {
    private readonly string[] groupNames;

    private GroupNamesSpecifier()
    {
      groupNames = new[]
      {
        Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName,
        DeviceManager.DefaultGroupingId.GroupName,
        "Configured Network IO"
      };
    }

    IEnumerable<string> ISpecifiesGroupNames.GroupNames
    {
      get
      {
        return groupNames;
      }
    }
  }
}
