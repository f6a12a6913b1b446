/*
 * Stands for a nested group: a control-group id, an optional function-group id and an ordered list
 * of child tokens, which ReferenceTokenExtensions walks to build matching nested groups.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal class GroupReferenceToken : ReferenceToken
    {
        private readonly ControlGroupId controlGroupId;

        private readonly FunctionGroupId functionGroupId;

        /// <summary>
        /// Created on the first Add, so a group without children holds null here.
        /// </summary>
        private List<ReferenceToken> children;

        public GroupReferenceToken(ControlGroupId controlGroupId, FunctionGroupId functionGroupId = null)
        {
            this.controlGroupId = controlGroupId;
            this.functionGroupId = functionGroupId;
        }

        public ControlGroupId ControlGroupId => controlGroupId;

        public FunctionGroupId FunctionGroupId => functionGroupId;

        public void Add(ReferenceToken child)
        {
            if (this.children == null)
            {
                this.children = new List<ReferenceToken>();
            }

            this.children.Add(child);
        }

        /// <summary>
        /// Yields an empty sequence while no child was added, so callers can enumerate without a
        /// null check.
        /// </summary>
        public override IEnumerable<ReferenceToken> Children => children ?? Enumerable.Empty<ReferenceToken>();
    }
}
