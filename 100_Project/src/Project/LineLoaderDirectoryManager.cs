/*
 * Pairs one requested project item with the type of request made for it, and renders the pair as
 * text in the form "name:type".
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class LineLoaderDirectoryManager
    {
        private IProjectItem requestedItem;
        private RequestType itemRequestType;

        public IProjectItem RequestedItem
        {
            get => requestedItem;
            set => requestedItem = value;
        }

        public RequestType ItemRequestType
        {
            get => itemRequestType;
            set => itemRequestType = value;
        }

        public override string ToString()
        {
            // The text is the item's Name() result, a colon, then the string form of
            // ItemRequestType.
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }
}
