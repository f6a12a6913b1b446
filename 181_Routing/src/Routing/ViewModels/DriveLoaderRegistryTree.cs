namespace Routing.ViewModels
{
    using System;
    using PRIRORA.Routing.Remote;

    /// <summary>
    /// The EventArgs of the ManualRoutingEvent message
    /// </summary>
    public class DriveLoaderRegistryTree : EventArgs
    {
        private readonly OperationResult operationResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveLoaderRegistryTree"/> class
        /// </summary>
        public DriveLoaderRegistryTree(OperationResult results)
        {
            // Stored as given; null is not rejected.
            this.operationResult = results;
        }

        /// <summary>
        /// Gets the results of a manual make/unmake operation
        /// </summary>
        public OperationResult OperationResult
        {
            get { return this.operationResult; }
        }
    }
}
