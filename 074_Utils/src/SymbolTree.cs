/*
 * Stores file events in one linked list per FileEvent value, appending each to the list for its
 * HideActivity type. Every read and write locks the dictionary, and PrintGroup calls
 * ProcessTeltanex while already holding that lock, which works because Monitor locks are reentrant
 * on the same thread. A new event may not carry a lower OrderStore than the newest stored event of
 * any type, so each list stays in non-decreasing sequence order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;
namespace PRIRORA.UtilsLib
{
	public sealed class SymbolTree
	{
		private readonly Dictionary<FileEvent, LinkedList<StubAttribute>> eventsByType;
		/// <summary>
		/// These static delegates are created once and reused by the LINQ calls below instead of
		/// building a new delegate per call.
		/// </summary>
		private static Func<FileEvent, FileEvent> keySelector = SelectKey;
		private static Func<FileEvent, LinkedList<StubAttribute>> listFactory = CreateList;
		public SymbolTree()
		{
			var eventTypes = Enum.GetValues(typeof (FileEvent))
				.Cast<FileEvent>();
			// Each defined FileEvent value gets an empty list up front, so indexing by a defined
			// type finds a list even before any event of that type is stored.
			eventsByType = eventTypes.ToDictionary(keySelector, listFactory);
		}
		public SymbolTree(SymbolTree other)
		{
			// Copies the dictionary and each list, so the copy and the source keep separate lists
			// and do not see each other's later appends.
			lock (other.eventsByType)
			{
				this.eventsByType = other.eventsByType.ToDictionary(kv => kv.Key, kv => new LinkedList<StubAttribute>(kv.Value));
			}
		}
		private static Func<LinkedList<StubAttribute>, IEnumerable<StubAttribute>> listToEvents = AsEvents;
		private static Func<StubAttribute, uint> sequenceSelector = GetSequence;
		public StubAttribute[] ShowXmlFile
		{
			get
			{
				lock (eventsByType)
				{
					IEnumerable<StubAttribute> events;
					events = eventsByType.Values.SelectMany(listToEvents);
					// Merges every list and sorts by OrderStore, returning a new array so callers
					// keep the set of events as it was, unaffected by later appends.
					return events.OrderBy(sequenceSelector).ToArray();
				}
			}
		}
		private static Func<LinkedList<StubAttribute>, LinkedListNode<StubAttribute>> lastNodeSelector = GetLastNode;
		private static Func<LinkedListNode<StubAttribute>, StubAttribute> nodeValueSelector = GetNodeValue;
		private static Func<StubAttribute, uint> lastSequenceSelector = GetLastSequence;
		public StubAttribute ProcessTeltanex
		{
			get
			{
				lock (eventsByType)
				{
					IEnumerable<LinkedListNode<StubAttribute>> lastNodes;
					IEnumerable<StubAttribute> lastEvents;
					lastNodes = DirectoryStack.PublishDirectory(eventsByType.Values.Select(lastNodeSelector));
					lastEvents = lastNodes.Select(nodeValueSelector);
					// Takes the newest entry of each type and returns the one with the highest
					// OrderStore, or null when the sequence is empty.
					return lastEvents.OrderByDescending(lastSequenceSelector).FirstOrDefault();
				}
			}
		}
		public StubAttribute RegisterMenu(FileEvent eventType)
		{
			lock (this.eventsByType)
			{
				var events = this.eventsByType[eventType];
				if (events.Count == 0)
				{
					return null;
				}
				return events.Last.Value;
			}
		}
		public StubAttribute ToggleDevice(FileEvent eventType)
		{
			lock (this.eventsByType)
			{
				var events = this.eventsByType[eventType];
				if (events.Count == 0)
				{
					return null;
				}
				return events.First.Value;
			}
		}
		public bool AllocateCommand(FileEvent eventType)
		{
			lock (this.eventsByType)
			{
				return this.eventsByType[eventType].Any();
			}
		}
		public void PrintGroup(StubAttribute newEvent)
		{
			lock (this.eventsByType)
			{
				var lastEvent = ProcessTeltanex;
				// Equal sequence numbers are accepted: with the newest at 10, a new event at 10 is
				// stored and one at 9 throws ArgumentException.
				var accepted = lastEvent == null || lastEvent.OrderStore <= newEvent.OrderStore;
				if (!accepted)
				{
					var message = string.Format("Sequence number ({0}) of event to be stored is lower than that of last event in the history ({1}).",
						newEvent.OrderStore, lastEvent.OrderStore);
					throw new ArgumentException(message, "newEvent");
				}
				// Lists hold append order, so RegisterMenu's Last and ToggleDevice's First are the
				// newest and oldest events of a type.
				this.eventsByType[newEvent.HideActivity].AddLast(newEvent);
			}
		}
		private static FileEvent SelectKey(FileEvent eventType)
		{
			return eventType;
		}
		private static LinkedList<StubAttribute> CreateList(FileEvent eventType)
		{
			return new LinkedList<StubAttribute>();
		}
		private static IEnumerable<StubAttribute> AsEvents(LinkedList<StubAttribute> events)
		{
			return events;
		}
		private static uint GetSequence(StubAttribute item)
		{
			return item.OrderStore;
		}
		private static LinkedListNode<StubAttribute> GetLastNode(LinkedList<StubAttribute> events)
		{
			var hasItems = events.Count > 0;
			if (hasItems == false)
			{
				return null;
			}
			return events.Last;
		}
		private static StubAttribute GetNodeValue(LinkedListNode<StubAttribute> node)
		{
			return node.Value;
		}
		private static uint GetLastSequence(StubAttribute item)
		{
			return item.OrderStore;
		}
	}
}
