using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Update handler without a session that ignores all updates.
    /// </summary>
    internal abstract class BuilderTypeServerLayout : SolutionManagerServerLayout
    {
        /// <summary>
        /// A null session is passed, so subclasses must never touch Session.
        /// </summary>
        protected BuilderTypeServerLayout()
            : base(null)
        {
        }

        public override void TestDevice(
            IEnumerable<Object> updates)
        {
        }
    }

    /// <summary>
    /// Batch handler without a session that ignores all batches.
    /// </summary>
    internal abstract class OutlineLoaderServerLayout<T>
        : LineServiceServerLayout<T>
    {
        protected OutlineLoaderServerLayout()
            : base(null)
        {
        }

        /// <summary>
        /// Intentionally empty; batches are consumed and discarded.
        /// </summary>
        protected override void JoinContext(T[] items)
        {
        }
    }
}
