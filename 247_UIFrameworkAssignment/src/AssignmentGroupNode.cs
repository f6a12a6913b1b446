/*
 * Interior node of an assignment tree that holds a control group id, an optional function group id
 * and a child list created on first use. Every public member checks the disposed flag first and
 * throws ObjectDisposedException once Dispose(true) has run. Disposal clears the ids and the child
 * list but still calls the base Dispose.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UIFramework.Assignment
{
    internal class AssignmentGroupNode : AssignmentNode
    {
        /// <summary>
        /// Volatile, so a dispose on one thread is seen by reads on another; it does not make the
        /// check-then-read steps atomic.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Stays null until the first AddChild, so a node without children allocates no list.
        /// </summary>
        private List<AssignmentNode> children;
        private ControlGroupId controlGroupId;
        private FunctionGroupId functionGroupId;

        public AssignmentGroupNode(ControlGroupId controlGroupId, FunctionGroupId functionGroupId = null)
        {
            this.controlGroupId = controlGroupId;
            this.functionGroupId = functionGroupId;
        }

        public ControlGroupId ControlGroupId
        {
            get
            {
                this.ThrowIfDisposed();
                return this.controlGroupId;
            }
        }

        public FunctionGroupId FunctionGroupId
        {
            get
            {
                this.ThrowIfDisposed();
                return this.functionGroupId;
            }
        }

        public void AddChild(AssignmentNode child)
        {
            this.ThrowIfDisposed();
            if (this.children == null)
            {
                this.children = new List<AssignmentNode>();
            }

            this.children.Add(child);
        }

        public override IEnumerable<AssignmentNode> Children
        {
            get
            {
                this.ThrowIfDisposed();
                // Returns the live list rather than a copy, so adding a child while enumerating
                // makes List throw; an empty sequence stands in for a null list.
                return this.children ?? Enumerable.Empty<AssignmentNode>();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The finalizer path (disposing false) and repeat calls skip the cleanup, but
                // base.Dispose still runs in both cases through the finally block.
                if (!disposing || this.disposed)
                {
                    return;
                }

                this.disposed = true;
                this.children = null;
                this.controlGroupId = null;
                this.functionGroupId = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        [System.Diagnostics.DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().ToString());
            }
        }
    }
}
