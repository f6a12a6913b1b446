namespace UIFramework.Assignment
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Represents <see cref="AssignmentNode"/> that does not have any child <see cref="AssignmentNode"/> objects.
    /// </summary>
    internal class ControlNode : AssignmentNode
    {
        private readonly ControlId       controlId;
        /// <summary>
        /// Null means the control has no assigned function; when the tree is copied into groups,
        /// the no-function id takes its place.
        /// </summary>
        private readonly NetworkFunctionId? functionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlNode"/> class
        /// with the given <see cref="ControlId"/> and <see cref="NetworkFunctionId"/>.
        /// </summary>
        /// <param name="controlId"><see cref="ControlId"/> to create from.</param>
        /// <param name="functionId"><see cref="NetworkFunctionId"/> to create from.</param>
        public ControlNode(
            ControlId        controlId,
            NetworkFunctionId? functionId = null)
        {
            // Neither id is checked for null here; a null function id is allowed and handled later
            // when the node is added to a group.
            this.controlId = controlId;
            this.functionId = functionId;
        }

        /// <summary>
        /// Gets the <see cref="ControlId"/> of this <see cref="ControlNode"/>.
        /// </summary>
        public ControlId ControlId => this.controlId;

        /// <summary>
        /// Gets the <see cref="NetworkFunctionId"/> of this <see cref="ControlNode"/>.
        /// </summary>
        public NetworkFunctionId? FunctionId => this.functionId;
    }
}
