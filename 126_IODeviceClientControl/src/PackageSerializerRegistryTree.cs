namespace IODevice.ClientControl
{
    using PRIRORA.IODevice.ClientControl;
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// A base class for retrieving request and response serializers from requested services.
    /// </summary>
    internal abstract class PackageSerializerRegistryTree : ClassificationsHandler
    {
        #region Protected Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSerializerRegistryTree"/> class.
        /// </summary>
        protected PackageSerializerRegistryTree()
        {
        }
        #endregion Protected Constructors

        #region Public Methods
        /// <summary>
        /// Handles the classification at index.
        /// </summary>
        /// <param name="classification">The classification.</param>
        /// <param name="index">The index.</param>
        /// <returns><c>true</c> if we can accept the classification because it matches our structure; otherwise <c>false</c>.</returns>
        public override bool HandleClassificationAtIndex(Classification classification, int index)
        {
            // Accepts every classification at every index without looking at either argument, so
            // this base never rejects a match; a derived tree that has to filter must override
            // this method.
            return true;
        }
        #endregion Public Methods
    }
}
