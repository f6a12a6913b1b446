/*
 * Serves as a leaf tree node for one network control id and reports only simple node data built
 * from that id and its guid.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;

namespace AssignerGroups.Debugger
{
    internal class PathConverter : ConnectionContext
    {
        public PathConverter(int guid, NetworkControlId networkControlId) : base(guid)
        {
            NetworkControlId = networkControlId;
        }

        public NetworkControlId NetworkControlId { get; private set; }

        public override GroupTreeNodeData UnregisterSelection()
        {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }
    }
}
