/*
 * Reads the local host ID once, when the class is first initialized, by calling GetLocalHostId on
 * the shared net query service.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.RemotingFramework;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
  internal static class ActionScopeEditorSerializer
  {
    internal static HostID LocalHostId { get; } =
      Imports.Instance.AccessService((INetQueryService s) => s.GetLocalHostId());
  }
}
