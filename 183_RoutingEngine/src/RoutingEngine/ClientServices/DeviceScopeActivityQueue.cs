using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Base for classes that process updates as part of the <see cref="ControlProviderActivityQueue" />.
    /// </summary>
    internal abstract class UpdatesProcessor
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        protected UpdatesProcessor()
        {
        }

        /// <summary>
        /// Specifies whether a given type of update should be handled by this class.
        /// </summary>
        /// <param name="updateType">The type of update to handle.</param>
        /// <returns>Whether this class should handle the given type of update.</returns>
        public abstract bool CanProcess(Type updateType);

        /// <summary>
        /// Gets whether this class is skipped once an earlier processor in the same batch has returned true.
        /// </summary>
        public abstract bool SkipsClaimedUpdates { get; }

        /// <summary>
        /// Processes a given list of updates.
        /// </summary>
        /// <param name="updates">Updates to handle.</param>
        /// <param name="handler">Handles updates.</param>
        /// <returns>
        /// Whether updates remain to be processed by further processors (i.e. false if all updates have been handled)
        /// </returns>
        public abstract bool Process(IEnumerable<object> updates, IHandlesUpdates handler);
    }
}
