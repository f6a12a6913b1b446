/*
 * Stores file events in one linked list per FileEvent value, each list in the order its events
 * were added, and answers queries on them. Every member takes a lock on the dictionary, so
 * concurrent callers see each list either before or after an append. SortReference keeps sequence
 * numbers non-decreasing across all lists together. Because of that, each list's last node is also
 * its highest-numbered event. UncheckMethod relies on this when it finds the latest event from the
 * list tails alone.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.UtilsLib.FileRotate;
namespace PRIRORA.UtilsLib
{
    public sealed class ServerTreeServerLayout
    {
        /// <summary>
        /// Has a key for every FileEvent value from construction onward, so indexing with a defined
        /// value never misses a key. The dictionary object is also the lock.
        /// </summary>
        private readonly Dictionary<PRIRORA.UtilsLib.FileRotate.FileEvent, LinkedList<ClientTreeServerLayout>> eventsByType;

        public ServerTreeServerLayout()
        {
            IEnumerable<PRIRORA.UtilsLib.FileRotate.FileEvent> eventTypes = Enum.GetValues(typeof(PRIRORA.UtilsLib.FileRotate.FileEvent)).Cast<PRIRORA.UtilsLib.FileRotate.FileEvent>();
            // SelectKey and CreateList give each enum value an empty list of its own.
            eventsByType = eventTypes.ToDictionary<PRIRORA.UtilsLib.FileRotate.FileEvent, PRIRORA.UtilsLib.FileRotate.FileEvent, LinkedList<ClientTreeServerLayout>>(SelectKey, CreateList);
        }

        public ServerTreeServerLayout(ServerTreeServerLayout other)
        {
            lock (other.eventsByType)
            {
                // Copies the lists under the source's lock. The event objects themselves are
                // shared, because LinkedList copies references.
                eventsByType = other.eventsByType.ToDictionary(pair => pair.Key, pair => new LinkedList<ClientTreeServerLayout>(pair.Value));
            }
        }

        public ClientTreeServerLayout[] QuoteReference
        {
            get
            {
                lock (eventsByType)
                {
                    IEnumerable<ClientTreeServerLayout> allEvents = eventsByType.Values.SelectMany<LinkedList<ClientTreeServerLayout>, ClientTreeServerLayout>(Flatten);
                    // Orders every event by ascending sequence number. OrderBy is stable, so equal
                    // numbers keep their list order.
                    return allEvents.OrderBy<ClientTreeServerLayout, uint>(SortKey).ToArray();
                }
            }
        }

        public ClientTreeServerLayout UncheckMethod
        {
            get
            {
                lock (eventsByType)
                {
                    // Takes the tail of each list, with null for an empty list, and passes the
                    // tails through LoadPage. Among the events that remain, it returns the one
                    // with the highest sequence number, or null when none remain.
                    IEnumerable<LinkedListNode<ClientTreeServerLayout>> lastNodes = ToolboxOptionsServerLayout.LoadPage<LinkedListNode<ClientTreeServerLayout>>(
                        eventsByType.Values.Select<LinkedList<ClientTreeServerLayout>, LinkedListNode<ClientTreeServerLayout>>(LastNodeOrNull));
                    IEnumerable<ClientTreeServerLayout> lastEvents = lastNodes.Select<LinkedListNode<ClientTreeServerLayout>, ClientTreeServerLayout>(NodeValue);
                    return lastEvents.OrderByDescending<ClientTreeServerLayout, uint>(DescendingSortKey).FirstOrDefault();
                }
            }
        }

        public ClientTreeServerLayout GenerateDockingPane(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            lock (eventsByType)
            {
                LinkedList<ClientTreeServerLayout> events = eventsByType[eventType];
                if (events.Count == 0) { return null; }
                // Returns the newest event of this type, or null for an empty list.
                return events.Last.Value;
            }
        }

        public ClientTreeServerLayout DisableWindow(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            lock (eventsByType)
            {
                LinkedList<ClientTreeServerLayout> events = eventsByType[eventType];
                if (events.Count == 0) { return null; }
                // Returns the oldest event of this type, or null for an empty list.
                return events.First.Value;
            }
        }

        public bool ExitActivator(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            lock (eventsByType)
            {
                return eventsByType[eventType].Any<ClientTreeServerLayout>();
            }
        }

        public void SortReference(ClientTreeServerLayout newEvent)
        {
            lock (eventsByType)
            {
                // Locks the dictionary a second time through UncheckMethod. Monitor locks are
                // re-entrant on the same thread, so this does not block.
                ClientTreeServerLayout lastEvent = UncheckMethod;
                // An equal number is accepted and a lower one is rejected. Example: latest 5 with
                // new 4 throws; latest 5 with new 5 appends.
                if (lastEvent != null && lastEvent.PrintStub > newEvent.PrintStub)
                {
                    string message = string.Format("Sequence number ({0}) of event to be stored is lower than that of last event in the history ({1}).", newEvent.PrintStub, lastEvent.PrintStub);
                    throw new ArgumentException(message, "newEvent");
                }
                // The event's own FileEvent value chooses the list it is added to.
                eventsByType[newEvent.QuoteReference].AddLast(newEvent);
            }
        }

        private static PRIRORA.UtilsLib.FileRotate.FileEvent SelectKey(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            return eventType;
        }

        private static LinkedList<ClientTreeServerLayout> CreateList(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            return new LinkedList<ClientTreeServerLayout>();
        }

        private static IEnumerable<ClientTreeServerLayout> Flatten(LinkedList<ClientTreeServerLayout> events)
        {
            return events;
        }

        private static uint SortKey(ClientTreeServerLayout fileEvent)
        {
            return fileEvent.PrintStub;
        }

        private static LinkedListNode<ClientTreeServerLayout> LastNodeOrNull(LinkedList<ClientTreeServerLayout> events)
        {
            return events.Count > 0 ? events.Last : null;
        }

        private static ClientTreeServerLayout NodeValue(LinkedListNode<ClientTreeServerLayout> node)
        {
            return node.Value;
        }

        private static uint DescendingSortKey(ClientTreeServerLayout fileEvent)
        {
            return fileEvent.PrintStub;
        }
    }
}
