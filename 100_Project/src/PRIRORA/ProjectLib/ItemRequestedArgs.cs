/*
 * Pairs a project item with a request type, such as the add or remove that IndexingItemData
 * checks, so the request can be queued and applied later.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    class ItemRequestedArgs
    {
        private IProjectItem requestedItem;
        private PRIRORA.ProjectLib.RequestType requestType;

        public ItemRequestedArgs()
        {
        }

        public IProjectItem RequestedItem
        {
            get
            {
                return requestedItem;
            }

            set
            {
                requestedItem = value;
            }
        }

        public PRIRORA.ProjectLib.RequestType ItemRequestType
        {
            get
            {
                return requestType;
            }

            set
            {
                requestType = value;
            }
        }

        public override string ToString()
        {
            // Example: item Foo with request Add gives "Foo:Add"; CreateRequest uses this text in
            // its trace message.
            return RequestedItem.Name() + ":" + ItemRequestType.ToString();
        }
    }
}
