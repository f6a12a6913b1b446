using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    /// <typeparam name="T">
    ///     The type of session updates that can be processed.
    /// </typeparam>
    internal abstract class TreeNodeEventArgsConditionInfo<T> : PackageOptionsConditionInfo
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="TreeNodeEventArgsConditionInfo{T}"/> class.
        /// </summary>
        protected TreeNodeEventArgsConditionInfo(System.Diagnostics.TraceSource traceSource) : base(traceSource)
        { }

        /// <summary>
        ///     Processes the provided batch of session updates.
        /// </summary>
        /// <param name="updates">The batch of session updates that must be processed.</param>
        /// <param name="session">The query session to update.</param>
        public override void ReplaceContextAndDisconnectNetwork(IEnumerable<object> updates, QuerySession session)
        {
            // Keeps only the updates of type T, so one mixed batch can be shared by several typed
            // processors.
            var matchingUpdates = updates.OfType<T>().ToArray();

            // Subclasses are never called with an empty array. A batch with no T items does
            // nothing.
            if (matchingUpdates.Length > 0)
            {
                NavigateMethodAndDisconnectNetwork(matchingUpdates, session);
            }
        }

        /// <summary>
        ///     Processes the provided updates of type <typeparamref name="T"/>.
        /// </summary>
        /// <param name="updates">The batch of session updates that must be processed.</param>
        /// <param name="session">The query session to update.</param>
        protected abstract void NavigateMethodAndDisconnectNetwork(T[] updates, QuerySession session);
    }

    /// <typeparam name="T">
    ///     The type of session updates that can be processed.
    /// </typeparam>
    internal abstract class DialogSettingsConditionInfo<T> : TreeNodeEventArgsConditionInfo<T>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DialogSettingsConditionInfo{T}"/> class.
        /// </summary>
        protected DialogSettingsConditionInfo() : base(null)
        { }

        /// <summary>
        /// No-op handling: matching updates are filtered out and then discarded. This base also
        /// passes a null trace source.
        /// </summary>
        protected override void NavigateMethodAndDisconnectNetwork(T[] updates, QuerySession session)
        { }
    }
}
