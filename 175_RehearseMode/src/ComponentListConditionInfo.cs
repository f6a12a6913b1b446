using System;
using System.Collections.Concurrent;

namespace RehearseMode
{
    /// <summary>
    /// Event data holding the old and new io pairs of a path.
    /// </summary>
    sealed class ComponentListConditionInfo : EventArgs
    {
        /// <summary>
        /// The event data only carries the two pairs; nothing here checks that they belong to the
        /// same path.
        /// </summary>
        private AspectAttributeConditionInfo oldPathIO;
        private AspectAttributeConditionInfo newPathIO;

        /// <summary>
        /// Both pairs start as null until they are set.
        /// </summary>
        public ComponentListConditionInfo() { }

        /// <summary>
        /// Gets or sets the old path io.
        /// </summary>
        public AspectAttributeConditionInfo OldPathIO
        {
            get { return this.oldPathIO; }
            set { this.oldPathIO = value; }
        }

        /// <summary>
        /// Gets or sets the new path io.
        /// </summary>
        public AspectAttributeConditionInfo NewPathIO
        {
            get { return this.newPathIO; }
            set { this.newPathIO = value; }
        }
    }
}
