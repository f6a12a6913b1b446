using System.Collections.Generic;

namespace UIFramework.Assignment {
    /// <summary>
    /// An abstract base class for processing contexts.
    /// </summary>
    internal abstract class LineContext {
        /// <summary>
        /// Protected, so only derived contexts can be created.
        /// </summary>
        protected LineContext() {
        }

        /// <summary>
        /// Returns all the LineContexts inside of itself.
        /// </summary>
        /// <remarks>If the object doesn't have child objects, it returns an empty list.</remarks>
        public virtual IEnumerable<LineContext> Children {
            get {
                // An iterator that yields nothing, so leaf contexts report no children without a
                // stored list.
                yield break;
            }
        }
    }
}
