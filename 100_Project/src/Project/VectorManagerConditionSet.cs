/*
 * Pairs a requested project item with its request type. ToString formats the pair as the item's
 * Name(), a colon, then the type.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class VectorManagerConditionSet
    {
        public VectorManagerConditionSet()
        {
        }
        public IProjectItem RequestedItem { get; set; }

        public RequestType ItemRequestType { get; set; }

        public override string ToString()
        {
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }
}
