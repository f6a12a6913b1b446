/*
 * Leaf node of an assignment tree that pairs a control id with an optional function id, both fixed
 * at construction.
 */
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal class AssignmentControlNode : AssignmentNode
    {

        private readonly ControlId controlId;
        private readonly NetworkFunctionId functionId;

        public AssignmentControlNode(ControlId controlId, NetworkFunctionId functionId = null)
        {
            this.controlId = controlId;
            this.functionId = functionId;
        }

        public ControlId ControlId
        {
            get { return this.controlId; }
        }

        /// <summary>
        /// Null when no function was given; AssignmentGroupBuilder then uses
        /// GroupBuilder.NoFunctionId instead.
        /// </summary>
        public NetworkFunctionId FunctionId
        {
            get { return this.functionId; }
        }
    }
}
