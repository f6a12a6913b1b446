namespace UIFramework.Assignment {
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Leaf of an PRIRORA.NetworkTypes.NetworkFunctionGraph, which represents an individual function's
    /// PRIRORA.NetworkTypes.ControlId and its respective PRIRORA.NetworkTypes.NetworkFunctionId.
    /// </summary>
    internal class NetworkFunctionInfo : NetworkFunctionNode {
        private readonly ControlId controlId;
        private readonly NetworkFunctionId functionId;

        /// <summary>
        /// The PRIRORA.NetworkTypes.ControlId for this NetworkFunctionInfo.
        /// </summary>
        public ControlId ControlId { get { return this.controlId; } }

        /// <summary>
        /// The PRIRORA.NetworkTypes.NetworkFunctionId for this NetworkFunctionInfo.
        /// </summary>
        public NetworkFunctionId FunctionId { get { return this.functionId; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="controlId">The PRIRORA.NetworkTypes.ControlId for this NetworkFunctionInfo.</param>
        /// <param name="functionId">The PRIRORA.NetworkTypes.NetworkFunctionId for this NetworkFunctionInfo.</param>
        public NetworkFunctionInfo(ControlId controlId, NetworkFunctionId functionId = null) {
            // functionId may be null; when the tree is turned into groups it is replaced by
            // GroupBuilder.NoFunctionId.
            this.controlId = controlId;
            this.functionId = functionId;
        }
    }
}
