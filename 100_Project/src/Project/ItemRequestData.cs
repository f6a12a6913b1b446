/*
 * Pairs a project item with the kind of request made for it. The pair is rendered as the item's
 * name, a colon and the request type.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ItemRequestData
    {
        private IProjectItem requestedItem;
        private RequestType itemRequestType;

        public ItemRequestData()
        {
        }

        public IProjectItem RequestedItem
        {
            get { return requestedItem; }
            set { requestedItem = value; }
        }

        public RequestType ItemRequestType
        {
            get { return itemRequestType; }
            set { itemRequestType = value; }
        }

        public override string ToString()
        {
            // RequestedItem must be set before this is called, because its Name() is read
            // directly.
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }
}
