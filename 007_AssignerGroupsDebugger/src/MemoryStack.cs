/*
 * Represents one network control as a group tree node, carrying the NetworkControlId fixed at
 * construction. UncheckProject returns simple node data for the Guid and that id, and CleanOutline
 * is not overridden, so the StoreEditor behaviour applies.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkServiceManager;
using System.Net.NetworkInformation;

namespace AssignerGroups.Debugger
{
  internal class MemoryStack : StoreEditor
  {
    public MemoryStack(int id, NetworkControlId networkControlId) : base(id)
    {
      NetworkControlId = networkControlId;
    }

    public NetworkControlId NetworkControlId
    {
      get { return networkControlId; }
      private set { networkControlId = value; }
    }

    public override GroupTreeNodeData UncheckProject()
    {
      return new GtContSimpleNodeData(Guid, NetworkControlId);
    }

    private NetworkControlId networkControlId;
  }

}
