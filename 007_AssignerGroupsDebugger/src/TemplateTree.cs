/*
 * Leaf node for one NetworkFunctionId, created by ProjectLoader for each function in a group.
 * ConnectConfig and QuoteFile return simple and detailed node data built from the node's Guid and
 * that id, and the node adds no children itself.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class TemplateTree : SolutionEventArgs
    {
        public TemplateTree(int id, NetworkFunctionId functionId) : base(id)
        {
            NetworkFunctionId = functionId;
        }

        #region Public properties
        public NetworkFunctionId NetworkFunctionId { get; private set; }
        #endregion
        #region Overrides
        public override GroupTreeNodeData ConnectConfig()
        {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        public override GroupTreeNodeData QuoteFile()
        {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
        #endregion
    }
}
