using PRIRORA.Assigner;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace EventManagement
{
    /// <summary>
    /// Method tree for listing the Sources in the Event.
    /// </summary>
    internal class TextFileInvokerMethodTree : ActivatorQueueMethodTree<EventSource, EventSourceType>
    {
        private const string name = "ListSources";

        private const string description = "List Event Sources in the Event.";

        /// <summary>
        /// Method table for the Event
        /// </summary>
        public TextFileInvokerMethodTree(CmdLevel outputCollection, int childWrapper) : base(name, description, outputCollection, childWrapper)
        {
        }

        /// <summary>
        /// Null when no event has this uid, for example after it was removed since the last
        /// refresh.
        /// </summary>
        protected override VectorDesignerMethodTree<EventSourceType, EventSource> CopyConnection => Singleton<EventManager>.Instance.FindEventByUniqueId(outputCollection)?.SourceManager;
    }
}
