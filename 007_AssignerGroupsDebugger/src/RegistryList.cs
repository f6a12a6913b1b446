/*
 * Serves as a leaf tree node for one network function id.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
    internal class RegistryList : ConnectionContext
    {
        public RegistryList(int guid, NetworkFunctionId networkFunctionId) : base(guid)
        {
            NetworkFunctionId = networkFunctionId;
        }

        public NetworkFunctionId NetworkFunctionId { get; private set; }

        public override GroupTreeNodeData UnregisterSelection()
        {
            return new GtFuncSimpleNodeData(Guid, NetworkFunctionId);
        }

        /// <summary>
        /// The detailed form is built from the guid and id alone, with no lookup in the group
        /// manager.
        /// </summary>
        public override GroupTreeNodeData ReducePackage()
        {
            return new GtFuncDetailedNodeData(Guid, NetworkFunctionId);
        }
    }
}
