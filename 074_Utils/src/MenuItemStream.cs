/*
 * Keeps a log of file events split into one linked list per FileEvent kind, with every access
 * locked on the dictionary. An append must not go below the highest DeployAddin already stored, so
 * each list stays in non-decreasing order and its last node is that kind's latest event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public sealed class MenuItemStream
    {
        private readonly Dictionary<FileEvent, LinkedList<LineTree>> history;

        public MenuItemStream()
        {
            // Pre-creates an empty list for every FileEvent value, so indexing by any kind never
            // throws KeyNotFoundException.
            history = Enum.GetValues(typeof(FileEvent)).Cast<FileEvent>().ToDictionary(fileEvent => fileEvent, fileEvent => new LinkedList<LineTree>());
        }

        /// <summary>
        /// The lists are copied as well, so events added through either instance are not seen by
        /// the other.
        /// </summary>
        public MenuItemStream(MenuItemStream other)
        {
            lock (other.history)
            {
                this.history = other.history.ToDictionary(pair => pair.Key, pair => new LinkedList<LineTree>(pair.Value));
            }
        }

        public LineTree[] CloneDevice
        {
            get
            {
                lock (history)
                {
                    // Merges all kinds into one array sorted by DeployAddin; OrderBy is stable, so
                    // equal numbers keep their dictionary-then-list order.
                    return history.Values.SelectMany(events => events).OrderBy(entry => entry.DeployAddin).ToArray();
                }
            }
        }

        public LineTree SelectPartition
        {
            get
            {
                lock (history)
                {
                    // Takes the tail of each list, null for an empty list, and then keeps the one
                    // with the highest DeployAddin.
                    var lastNodes = history.Values.Select(events => events.Count > 0 ? events.Last : null);
                    return TextFileService.RemoveImage<LinkedListNode<LineTree>>(lastNodes).Select(node => node.Value).OrderByDescending(entry => entry.DeployAddin).FirstOrDefault();
                }
            }
        }

        public LineTree CheckPartition(FileEvent fileEvent)
        {
            lock (this.history)
            {
                var definition = this.history[fileEvent];
                return definition.Count == 0 ? null : definition.Last.Value;
            }
        }

        public LineTree DeployAddin(FileEvent fileEvent)
        {
            lock (this.history)
            {
                var definition = this.history[fileEvent];
                // Oldest event of the kind, or null when none has been recorded.
                return definition.Count == 0 ? null : definition.First.Value;
            }
        }

        public bool CloneOptions(FileEvent fileEvent)
        {
            lock (this.history)
            {
                return this.history[fileEvent].Any();
            }
        }

        public void CopyComponent(LineTree newEvent)
        {
            lock (this.history)
            {
                // The lock is re-entrant, so reading SelectPartition inside it does not block.
                // Equal numbers are accepted: with a latest event at 7, a new event at 7 is
                // appended and one at 5 throws ArgumentException.
                var mostRecentEvent = SelectPartition;
                if (mostRecentEvent != null && mostRecentEvent.DeployAddin > newEvent.DeployAddin)
                    throw new ArgumentException(string.Format("Sequence number ({0}) of event to be stored is lower than that of last event in the history ({1}).", newEvent.DeployAddin, mostRecentEvent.DeployAddin), "newEvent");
                this.history[newEvent.CopyComponent].AddLast(newEvent);
            }
        }
    }
}
