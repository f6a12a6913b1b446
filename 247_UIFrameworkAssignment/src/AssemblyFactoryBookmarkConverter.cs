/*
 * Leaf node of a bookmark tree that carries one control id and, optionally, a function id. Both
 * are fixed at construction.
 */
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment {
    internal class AssemblyFactoryBookmarkConverter : GroupLoaderBookmarkConverter {
        private readonly ControlId controlId;
        private readonly NetworkFunctionId functionId;

        public ControlId ControlId {
            get {
                return controlId;
            }
        }

        public NetworkFunctionId FunctionId {
            get {
                return functionId;
            }
        }

        /// <summary>
        /// A null function id is allowed; the tree walk substitutes GroupBuilder.NoFunctionId for
        /// it.
        /// </summary>
        public AssemblyFactoryBookmarkConverter(ControlId controlId, NetworkFunctionId functionId = null) {
            this.controlId = controlId;
            this.functionId = functionId;
        }

    }
}
