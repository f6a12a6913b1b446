/*
 * Pairs a requested project item with its request scope and renders both as one label.
 */
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    class ActivityTree
    {
        public IProjectItem RequestedItem { get; set; }

        public FunctionScope ItemRequestType { get; set; }

        public override string ToString()
        {
            // Joins the item name and scope with a colon; RequestedItem must be set before this is
            // called.
            return RequestedItem.Name() + ":" + ItemRequestType;
        }

    }
}
