namespace UIFramework.Assignment {
    using System.Collections.Generic;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Base class for main directed graph branches; includes NetworkFunctionInfo and NetworkFunctionBranch.
    /// </summary>
    internal abstract class NetworkFunctionNode : EphemeralObject {
        protected NetworkFunctionNode() { }

        /// <summary>
        /// Property to be overridden to return the Children collection of a NetworkFunctionBranch.
        /// </summary>
        public virtual IEnumerable<NetworkFunctionNode> Children {
            get {
                // Leaves have no children, so the default yields an empty sequence rather than
                // null.
                yield break;
            }
        }
    }
}
