/*
 * Represents one network function as a group tree node, keyed by the Guid from StoreEditor and the
 * NetworkFunctionId fixed at construction. UncheckProject and CleanOutline build the simple and
 * the detailed node data for that same pair, and this class adds no child-building override of its
 * own.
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
  internal class AspectStream : StoreEditor
  {
    public AspectStream(int id, NetworkFunctionId networkFunctionId) : base(id)
    {
      NetworkFunctionId = networkFunctionId;
    }

    public NetworkFunctionId NetworkFunctionId
    {
      get { return networkFunctionId; }
      private set { networkFunctionId = value; }
    }

    public override GroupTreeNodeData UncheckProject()
    {
      return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
    }

    public override GroupTreeNodeData CleanOutline()
    {
      return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
    }

    private NetworkFunctionId networkFunctionId;
  }

}
