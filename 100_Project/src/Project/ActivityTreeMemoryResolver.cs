/*
 * Pairs a project item with a request type (add or remove), forming one pending child change that
 * EditorHelperMemoryResolver queues and matches by item name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;


namespace Project {

    internal class ActivityTreeMemoryResolver {

        IProjectItem requestedItem;
        RequestType itemRequestType;

        public IProjectItem RequestedItem {
            get { return requestedItem; }
            set { requestedItem = value; }
        }

        public RequestType ItemRequestType {
            get { return itemRequestType; }
            set { itemRequestType = value; }
        }

        public override string ToString() {
            // RequestedItem must be set first, because the item name is read here.
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }
}
