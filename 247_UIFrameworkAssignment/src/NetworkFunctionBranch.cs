namespace UIFramework.Assignment {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Branch of an PRIRORA.NetworkTypes.NetworkFunctionGraph, representing either an individual
    /// PRIRORA.NetworkTypes.NetworkFunction or a branch graph of a deeper level.
    /// </summary>
    internal class NetworkFunctionBranch : NetworkFunctionNode {
        /// <summary>
        /// Volatile so that a dispose on one thread is seen by ThrowIfDisposed on another without a
        /// stale read.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Stays null until the first AddChild, so a branch with no children allocates no list.
        /// </summary>
        private List<NetworkFunctionNode> children; // Stack of NetworkFunctionNode objects contained by this branch.
        private ControlGroupId baseControlGroupId; // Base control to be referenced by this branch.
        private FunctionGroupId baseFunctionGroupId; // Base function group for this branch.

        /// <summary>
        /// Constructor for a new NetworkFunctionBranch, with
        /// a base PRIRORA.NetworkTypes.ControlGroupId and a base PRIRORA.NetworkTypes.FunctionGroupId.
        /// <para>Further nodes can be added using the AddChild method.</para>
        /// </summary>
        /// <param name="controlGroupId">Base PRIRORA.NetworkTypes.ControlGroupId for this branch.</param>
        /// <param name="functionGroupId">Base PRIRORA.NetworkTypes.FunctionGroupId for this branch.</param>
        public NetworkFunctionBranch(ControlGroupId controlGroupId, FunctionGroupId functionGroupId = null) {
            this.baseControlGroupId = controlGroupId;
            // May be null when no function group is given; AddTo then builds its FunctionGroup
            // from a null id.
            this.baseFunctionGroupId = functionGroupId;
        }

        /// <summary>
        /// The base PRIRORA.NetworkTypes.ControlGroupId for this branch.
        /// </summary>
        public ControlGroupId BaseControlGroupId { 
            get {
                ThrowIfDisposed();
                return this.baseControlGroupId; 
            } 
        }

        /// <summary>
        /// The base PRIRORA.NetworkTypes.FunctionGroupId for this branch.
        /// </summary>
        public FunctionGroupId BaseFunctionGroupId { 
            get {
                ThrowIfDisposed();
                return this.baseFunctionGroupId; 
            } 
        }

        /// <summary>
        /// Adds a NetworkFunctionNode to the graph as a child of this branch.
        /// </summary>
        /// <param name="child">NetworkFunctionNode to be added as a child of this branch.</param>
        public void AddChild(NetworkFunctionNode child) {
            ThrowIfDisposed();
            // Created lazily; Children relies on this field being null for an empty branch.
            if(this.children == null) {
                this.children = new List<NetworkFunctionNode>();
            }
            // Children keep insertion order and duplicates are not rejected.
            this.children.Add(child);
        }

        /// <summary>
        /// The stack of NetworkFunctionNode objects contained by this branch.
        /// </summary>
        public override IEnumerable<NetworkFunctionNode> Children {
            get {
                ThrowIfDisposed();
                IEnumerable<NetworkFunctionNode> a = this.children;
                // An empty sequence is returned for a branch with no children, so callers can
                // enumerate without a null check.
                return a ?? Enumerable.Empty<NetworkFunctionNode>();
            }
        }

        protected override void Dispose(bool disposing) {
            try {
                // Only the first disposing call clears state; repeated calls and finalizer calls
                // skip straight to the base dispose.
                if(!disposing || disposed) {
                    return;
                }
                this.disposed = true;
                this.children = null;
                this.baseControlGroupId = null;
                this.baseFunctionGroupId = null;
            } finally {
                // In finally so the base class is always disposed, even if clearing the fields
                // throws.
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed() {
            if(disposed) {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }
    }
}
