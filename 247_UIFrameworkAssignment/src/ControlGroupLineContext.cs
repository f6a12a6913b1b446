using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace UIFramework.Assignment {
    /// <summary>
    /// A processing context containing a ControlGroupId and the FunctionGroupId that is in a reference to the ControlGroup (can be null).
    /// </summary>
    internal class ControlGroupLineContext : LineContext {
        /// <summary>
        /// Stays null until SaveReference is first called; Children covers the null case.
        /// </summary>
        private List<LineContext> children;
        private readonly ControlGroupId controlGroupId;
        private readonly FunctionGroupId functionGroupId;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="controlGroupId">The ControlGroupId needed to be stored.</param>
        /// <param name="functionGroupId">The FunctionGroupId that will be added to the ControlGroup with the ControlGroupId (if it exists).</param>
        public ControlGroupLineContext(ControlGroupId controlGroupId, FunctionGroupId functionGroupId = null) {
            this.controlGroupId = controlGroupId;
            // A null function group is allowed here, but AddToGroups later passes this value
            // straight to the FunctionGroup constructor.
            this.functionGroupId = functionGroupId;
        }

        /// <summary>
        /// The ControlGroupId stored in this context.
        /// </summary>
        public ControlGroupId ControlGroupId => controlGroupId;

        /// <summary>
        /// The FunctionGroupId (if it exists) stored in this context.
        /// </summary>
        public FunctionGroupId FunctionGroupId => functionGroupId;

        /// <summary>
        /// Saves another line context into this context.
        /// </summary>
        public void SaveReference(LineContext child) {
            // The list is created on the first save, so a group with no children never allocates
            // one.
            if(children == null)
                children = new List<LineContext>();
            // Children keep the order in which they are saved, and adding the same context twice
            // yields it twice.
            children.Add(child);
        }

        /// <summary>
        /// Returns all the LineContexts inside of itself.
        /// </summary>
        public override IEnumerable<LineContext> Children => children ?? Enumerable.Empty<LineContext>();
    }
}
