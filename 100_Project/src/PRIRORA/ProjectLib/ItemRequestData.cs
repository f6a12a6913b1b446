/*
 * Pairs a project item with the type of request made for it, and formats the pair as the item's
 * name, a colon and the request type.
 */
using PRIRORA.NetworkTypes;
namespace PRIRORA.ProjectLib
{
    internal class ItemRequestData
    {
        #region Constructors and Destructors

        public ItemRequestData()
        {
        }
        #endregion

        #region Public Properties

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

        public RequestType ItemRequestType
        {
            get
            {
                return itemRequestType;
            }

            set
            {
                itemRequestType = value;
            }
        }
        #endregion

        #region Public Methods

        public override string ToString()
        {
            // Uses whatever RequestedItem holds at the time it is called, because both properties
            // can be changed at any point.
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
        #endregion

        #region Fields

        private IProjectItem requestedItem;

        private RequestType itemRequestType;
        #endregion
    }
}
