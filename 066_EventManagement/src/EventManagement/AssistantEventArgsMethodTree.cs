/*
 * Lists the destination modules of one Event by plugging the event's DestinationManager into the
 * shared listing base, which handles the failed lookup and all printing.
 */
using PRIRORA.Assigner;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace EventManagement
{
    /// <summary>
    /// Method tree for listing the Destinations in the Event.
    /// </summary>
    internal class AssistantEventArgsMethodTree : ActivatorQueueMethodTree<EventDestination, EventDestinationType>
    {
        private const string name = "ListDests";

        private const string description = "List Event Destinations in the Event.";

        /// <summary>
        /// Method table for the Event
        /// </summary>
        public AssistantEventArgsMethodTree(CmdLevel outputCollection, int childWrapper) : base(name, description, outputCollection, childWrapper)
        {
        }

        /// <summary>
        /// The null-conditional yields null when no Event matches the identifier, and the base then
        /// reports an error instead of throwing.
        /// </summary>
        protected override VectorDesignerMethodTree<EventDestinationType, EventDestination> CopyConnection => Singleton<EventManager>.Instance.FindEventByUniqueId(outputCollection)?.DestinationManager;
    }
}
