using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Defines an interface for update processors. (This is NOT a classic action processor as 
    /// each result is dependent on the different types of update args.)
    /// </summary>
    internal abstract class UpdatesProcessor
    {
        /// <summary>
        /// Receives the exact runtime type of a run of updates.
        /// </summary>
        public abstract bool CanProcess(Type type);

        /// <summary>
        /// Whether the processor is skipped once an earlier update of the same batch has been handled.
        /// </summary>
        public abstract bool CanBeSkipped { get; }

        /// <summary>
        /// Returns true when the run counts as handled, which suppresses later skippable processors
        /// in the same batch.
        /// </summary>
        public abstract bool Process(
            IEnumerable<object> updateArgs, IHandlesUpdates updatesHandler);
    }
}
