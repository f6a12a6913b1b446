/*
 * Leaf tree node for a single network control; EditSymbol reports its Guid together with the
 * NetworkControlId. The attribute class here accepts a string and discards it.
 */
using System;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AssignerGroups.Debugger
{
    class DockingPaneStream : ToolboxProvider
    {

        public DockingPaneStream(int id, NetworkControlId controlId)
            : base(id)
        {
            NetworkControlId = controlId;
        }

        public NetworkControlId NetworkControlId { get; private set; }

        public override GroupTreeNodeData EditSymbol()
        {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }


    }

    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
