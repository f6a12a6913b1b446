namespace UIFramework.Assignment
{
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Represents <see cref="AssignmentNode"/> that contains child <see cref="AssignmentNode"/> objects.
    /// </summary>
    internal class ControlGroupNode : AssignmentNode
    {
        private          volatile  bool isDisposed = false;
        private List<AssignmentNode>? children           = null;

        private ControlGroupId controlGroupId;
        private FunctionGroupId?      functionGroupId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlGroupNode"/> class
        /// with the given <see cref="ControlGroupId"/> and <see cref="FunctionGroupId"/>.
        /// </summary>
        /// <param name="controlGroupId"><see cref="ControlGroupId"/> to create from.</param>
        /// <param name="functionGroupId"><see cref="FunctionGroupId"/> to create from.</param>
        public ControlGroupNode(
            ControlGroupId   controlGroupId,
            FunctionGroupId? functionGroupId = null)
        {
            this.controlGroupId           = controlGroupId;
            this.functionGroupId = functionGroupId;
        }

        /// <summary>
        /// Gets the <see cref="ControlGroupId"/> of this <see cref="ControlGroupNode"/>.
        /// </summary>
        public ControlGroupId ControlGroupId
        {
            get
            {
                this.ThrowIfDisposed();
                return this.controlGroupId;
            }
        }

        /// <summary>
        /// Gets the <see cref="FunctionGroupId"/> of this <see cref="ControlGroupNode"/>.
        /// </summary>
        public FunctionGroupId FunctionGroupId
        {
            get
            {
                this.ThrowIfDisposed();
                // The null-forgiving operator hides a null when the node was built without a
                // function group id; callers receive null despite the non-nullable type.
                return this.functionGroupId!;
            }
        }

        /// <summary>
        /// Adds given <see cref="AssignmentNode"/> to this <see cref="ControlGroupNode"/>.
        /// </summary>
        /// <param name="child"><see cref="AssignmentNode"/> to add.</param>
        public void AddChild(AssignmentNode child)
        {
            this.ThrowIfDisposed();
            // The list is created lazily, so a group that never receives a child allocates
            // nothing.
            this.children ??= new();
            this.children.Add(child);
        }

        /// <inheritdoc/>
        public override IEnumerable<AssignmentNode> Children
        {
            get
            {
                this.ThrowIfDisposed();
                // An empty sequence stands in for a list that was never created, so callers never
                // get null.
                return this.children ?? Enumerable.Empty<AssignmentNode>();
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Repeated or finalizer-driven calls stop here, but base disposal still runs
                // through the finally block.
                if (!canDisposeManagedResources || this.isDisposed)
                {
                    return;
                }

                // The flag is set before the fields are cleared so that any later accessor call
                // throws instead of seeing the nulled state.
                this.isDisposed      = true;
                this.children    = null;
                this.controlGroupId    = null!;
                this.functionGroupId = null;
            }
            finally
            {
                // Runs even on the early return, so the base class always sees every dispose call.
                base.Dispose(canDisposeManagedResources);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (this.isDisposed)
            {
                // The runtime type is reported, so a derived node's name shows in the exception.
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }
    }
}
