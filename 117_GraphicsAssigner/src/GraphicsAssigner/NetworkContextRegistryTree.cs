namespace GraphicsAssigner
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The function service.
    /// </summary>
    public abstract class NetworkContextRegistryTree
    {
        /// <summary>
        /// The clear.
        /// </summary>
        public event BuilderQueueRegistryTree urlList;

        /// <summary>
        /// The clear buffered event.
        /// </summary>
        public event ConfigAttributeRegistryTree cancelInitialized;

        /// <summary>
        /// Gets the type.
        /// </summary>
        public string RemoveResource
        {
            get
            {
                return this.parentVersion;
            }
        }

        /// <summary>
        /// Gets the function.
        /// </summary>
        public DomainStreamRegistryTree TestMethod
        {
            get
            {
                return this.childUrl;
            }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public int QuotePackage
        {
            get
            {
                return this.userDataID;
            }
        }

        /// <summary>
        /// The _type.
        /// </summary>
        protected string parentVersion;

        /// <summary>
        /// The _function.
        /// </summary>
        protected DomainStreamRegistryTree childUrl;

        /// <summary>
        /// -1 until a derived class assigns an id.
        /// </summary>
        protected int userDataID = -1;

        /// <summary>
        /// The raise clear.
        /// </summary>
        /// <param name="destinationControlId">
        /// The destination control id.
        /// </param>
        protected void FormatDomain(int destinationControlId)
        {
            // Copy the delegate first so an unsubscribe on another thread between the check and
            // the call cannot cause a null call.
            BuilderQueueRegistryTree handler = this.urlList;

            if (handler != null)
            {
                handler(destinationControlId);
            }
        }

        /// <summary>
        /// The raise clear buffered event.
        /// </summary>
        /// <param name="destinationControlId">
        /// The destination control id.
        /// </param>
        /// <param name="sourceType">
        /// The source type.
        /// </param>
        protected void ReduceFile(int destinationControlId, int sourceType)
        {
            // Same local-copy pattern as FormatDomain, for the two-argument event.
            ConfigAttributeRegistryTree handler = this.cancelInitialized;

            if (handler != null)
            {
                handler(destinationControlId, sourceType);
            }
        }
    }
}
