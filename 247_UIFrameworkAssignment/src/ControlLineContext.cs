using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment {
    /// <summary>
    /// A processing context containing a ControlId and the FunctionId (can be null) that is in a reference to the Control.
    /// </summary>
    internal class ControlLineContext : LineContext {
        /// <summary>
        /// Set once in the constructor and never replaced.
        /// </summary>
        private readonly ControlId controlId;
        private readonly NetworkFunctionId functionId;

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="controlId">The ControlId that needs to be stored in this context.</param>
        /// <param name="functionId">The FunctionId (if it exists) that will be added to the Control with the ControlId.</param>
        public ControlLineContext(ControlId controlId, NetworkFunctionId functionId = null) {
            // The control id is stored as given; nothing here checks it for null.
            this.controlId = controlId;
            // May be null; the group builder substitutes GroupBuilder.NoFunctionId in that case.
            this.functionId = functionId;
        }

        /// <summary>
        /// The ControlId of the object.
        /// </summary>
        public ControlId ControlId => controlId;

        /// <summary>
        /// If the Function exists, the FunctionId of the object.
        /// </summary>
        public NetworkFunctionId FunctionId => functionId;
    }
}
