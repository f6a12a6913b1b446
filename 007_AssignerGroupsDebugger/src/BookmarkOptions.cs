/*
 * Leaf node of the group tree that holds one NetworkControlId. ConnectConfig wraps the node's Guid
 * and that id in a GtContSimpleNodeData, and the node adds no children of its own.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class BookmarkOptions : SolutionEventArgs
    {
        public BookmarkOptions(int id, NetworkControlId controlId) : base(id)
        {
            NetworkControlId = controlId;
        }

        #region Public properties
        public NetworkControlId NetworkControlId { get; private set; }
        #endregion
        #region Overrides
        public override GroupTreeNodeData ConnectConfig()
        {
            return new GtContSimpleNodeData(Guid, NetworkControlId);
        }
        #endregion
    }
}
