namespace PRIRORA.UtilsLib
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.UtilsLib.FileRotate;

	/// <summary>
	///  A class that supports concurrent enqueueing/dequeueing.
	/// </summary>
	public sealed class FileEventQueue
	{
		/// <summary>
		/// Holds one list per FileEvent value, so indexing by any defined FileEvent never misses.
		/// Every read and write of the lists locks this dictionary.
		/// </summary>
		private readonly Dictionary<FileEvent, LinkedList<QueueLoaderStubLoader>> buckets;

		/// <summary>
		///  Initialize a new instance of the <see cref="FileEventQueue"/> class that is empty.
		/// </summary>
		public FileEventQueue()
		{
			// Initialize and populate the dictionary.
			this.buckets = Enum.GetValues(typeof(FileEvent)).Cast<FileEvent>().ToDictionary(
				keySelector: x => x,
				elementSelector: _ => new LinkedList<QueueLoaderStubLoader>());
		}

		/// <summary>
		///  Initialize a new instance of the <see cref="FileEventQueue"/> class from
		///  the specified <see cref="FileEventQueue"/>. This is a copy constructor.
		/// </summary>
		/// <param name="queue"> The <see cref="FileEventQueue"/> whose buckets are to be copied. </param>
		public FileEventQueue(FileEventQueue queue)
		{
			// Copies the dictionary and every LinkedList, so an event added through either
			// queue shows up only in that queue.
			lock (queue.buckets)
			{
				this.buckets = queue.buckets.ToDictionary(
					keySelector: x => x.Key,
					elementSelector: x => new LinkedList<QueueLoaderStubLoader>(x.Value));
			}
		}

		/// <summary>
		///  Gets all events currently cached (in all buckets).
		/// </summary>
		/// <value>
		///  An array of <see cref="QueueLoaderStubLoader"/> containing all events in all buckets, ordered by sequence number.
		/// </value>
		public QueueLoaderStubLoader[] AllEvents
		{
			get
			{
				lock (buckets)
				{
					// The lock is held while the array is built, so callers get a snapshot that
					// later Enqueue calls do not change.
					return buckets.Values.SelectMany(x => x).OrderBy(e => e.UnregisterEditor).ToArray();
				}
			}
		}

		/// <summary>
		///  Gets the last (i.e. the most recent) <see cref="QueueLoaderStubLoader"/> in ordered dictionary. This is the youngest
		///  event residing in the cache.
		/// </summary>
		/// <value>
		///  An instance of the last <see cref="QueueLoaderStubLoader"/> residing in ordered dictionary  or null if the dictionary is
		///  empty.
		/// </value>
		public QueueLoaderStubLoader LastEvent
		{
			get
			{
				lock (buckets)
				{
					// Compares only the tail of each bucket, since Enqueue keeps every bucket in
					// non-decreasing sequence order; empty buckets are mapped to null first.
					return buckets.Values
						.Select(x => x.Count <= 0 ? null : x.Last)
						.TestStream()
						.Select(nd => nd.Value)
						.OrderByDescending(e => e.UnregisterEditor)
						.FirstOrDefault();
				}
			}
		}

		/// <summary>
		///  Gets the last (i.e. the most recent) <see cref="QueueLoaderStubLoader"/> in a given <paramref name="fileEvent"/> from ordered
		///  dictionary. This is the youngest event in the specified bucket.
		/// </summary>
		/// <param name="fileEvent"> The key identifying the bucket to retrieve the event from. </param>
		/// <returns>
		///  An instance of the last <see cref="QueueLoaderStubLoader"/> in bucket or null if the bucket is empty.
		/// </returns>
		public QueueLoaderStubLoader GetLast(FileEvent fileEvent)
		{
			// Throws KeyNotFoundException only for a FileEvent value outside the enum, since the
			// constructor fills a bucket for every defined value.
			lock (this.buckets)
			{
				var bucket = this.buckets[fileEvent];
				return bucket.Count > 0 ? bucket.Last.Value : null;
			}
		}

		/// <summary>
		///  Gets the first (i.e. the oldest) <see cref="QueueLoaderStubLoader"/> in a given <paramref name="fileEvent"/> from ordered
		///  dictionary. This is the oldest event in the specified bucket.
		/// </summary>
		/// <param name="fileEvent"> The key identifying the bucket to retrieve the event from. </param>
		/// <returns>
		///  An instance of the first <see cref="QueueLoaderStubLoader"/> in bucket or null if the bucket is empty.
		/// </returns>
		public QueueLoaderStubLoader GetFirst(FileEvent fileEvent)
		{
			lock (this.buckets)
			{
				var bucket = this.buckets[fileEvent];
				return bucket.Count > 0 ? bucket.First.Value : null;
			}
		}

		/// <summary>
		///  Gets a boolean value indicating whether a given bucket contains logs with
		///  specified event.
		/// </summary>
		/// <param name="fileEvent">
		///  The key identifying the bucket to test.
		/// </param>
		/// <returns>
		///  True if the bucket contains at least one event; false otherwise.
		/// </returns>
		public bool HasEvents(FileEvent fileEvent)
		{
			lock (this.buckets)
			{
				return this.buckets[fileEvent].Any();
			}
		}

		/// <summary>
		///  Enqueues a single <see cref="QueueLoaderStubLoader"/>.
		/// </summary>
		/// <param name="newEvent">
		///  An instance of <see cref="QueueLoaderStubLoader"/> to enqueue.
		/// </param>
		/// <exception cref="ArgumentException">
		///   Thrown if the <paramref name="newEvent"/>'s sequence number is smaller than the sequence
		///   number of the last <see cref="QueueLoaderStubLoader"/> in the dictionary.
		/// </exception>
		public void Enqueue(QueueLoaderStubLoader newEvent)
		{
			// The lock is re-entrant, so reading LastEvent inside it is allowed, and the check
			// plus the append happen as one step.
			lock (this.buckets)
			{
				var last = LastEvent;
				// An equal sequence number is accepted; only a strictly lower one is rejected. For
				// example, with last 7, 7 and 8 pass but 6 throws.
				if (last != null && last.UnregisterEditor > newEvent.UnregisterEditor)
				{
					string message = string.Format(
						"Sequence number ({0}) of event to be stored is lower than that of last event in " +
						"the history ({1}).",
						newEvent.UnregisterEditor,
						last.UnregisterEditor);
					throw new ArgumentException(message, "newEvent");
				}

				// Appends to the bucket chosen by the event's LoadControl, so each bucket stays
				// ordered by sequence number.
				this.buckets[newEvent.LoadControl].AddLast(newEvent);
			}
		}
	}
}
