namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    /// <summary>
    /// Sent to a remote client to dispatch a request.
    /// </summary>
    internal class ToolboxSiteEditorSerializer
    {
        /// <summary>
        /// The request from an Editor
        /// </summary>
        private IProjectItem requestedItem;

        /// <summary>
        /// The type of request (Connect, Disconnect, or TestConnection).
        /// </summary>
        private RequestType itemRequestType;

        /// <summary>
        /// Gets or sets the request from the editor.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the type of request (Connect, Disconnect, Test).
        /// </summary>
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

        public override string ToString()
        {
            // Throws when RequestedItem is null; the result has the form "name:RequestType".
            return RequestedItem.Name() + ":" + ItemRequestType;
        }
    }
}
