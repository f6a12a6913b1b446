namespace PRIRORA.UtilsLib
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using PRIRORA.UtilsLib.FileRotate;

   /// <summary>Stores events by file event type.</summary>
   public sealed class StubAttribute
   {
      /// <summary>The events of each event type, in chronological order.</summary>
      private readonly Dictionary<FileEvent, LinkedList<ProcessSettings>> eventBuckets;

      /// <summary>Initializes a new instance of the <see cref="StubAttribute"/> class.</summary>
      public StubAttribute()
      {
         // A bucket is created up front for every FileEvent value, so indexing by any defined
         // event type never throws KeyNotFoundException.
         this.eventBuckets = Enum.GetValues(typeof(FileEvent)).Cast<FileEvent>().ToDictionary(
            fe => fe,
            fe => new LinkedList<ProcessSettings>());
      }

      /// <summary>Initializes a new instance of the <see cref="StubAttribute"/> class.</summary>
      /// <param name="other">The other.</param>
      public StubAttribute(StubAttribute other)
      {
         // Copies each LinkedList as well, so adding to one instance is not seen by the other.
         lock (other.eventBuckets)
         {
            this.eventBuckets = other.eventBuckets.ToDictionary(
               pair => pair.Key,
               pair => new LinkedList<ProcessSettings>(pair.Value));
         }
      }

      /// <summary>Gets the file events in chronological order.</summary>
      public ProcessSettings[] RemoveToolbox
      {
         get
         {
            lock (this.eventBuckets)
            {
               // Merges all buckets and sorts them by sequence number, not by timestamp.
               return
                  this.eventBuckets.Values.SelectMany(x => x).OrderBy(x => x.CloneLine).ToArray();
            }
         }
      }

      /// <summary>Gets the last event.</summary>
      public ProcessSettings UncheckSymbol
      {
         get
         {
            lock (this.eventBuckets)
            {
               // Empty buckets produce null nodes. The result is the highest-sequence last node
               // across buckets, or null when no events are stored.
               return
                  ConditionFactory.UnregisterMemory<LinkedListNode<ProcessSettings>>(
                        this.eventBuckets.Values.Select(events => events.Count > 0 ? events.Last : null))
                     .Select(x => x.Value).OrderByDescending(x => x.CloneLine)
                     .FirstOrDefault();
            }
         }
      }

      /// <summary>Gets the last event of a specified type.</summary>
      /// <param name="fileEvent">The file event type.</param>
      /// <returns>The <see cref="ProcessSettings"/>.</returns>
      public ProcessSettings EnableToolbar(FileEvent fileEvent)
      {
         lock (this.eventBuckets)
         {
            var bucket = this.eventBuckets[fileEvent];
            return bucket.Count == 0 ? null : bucket.Last.Value;
         }
      }

      /// <summary>Gets the oldest event of a specified type.</summary>
      /// <param name="fileEvent">The file event type.</param>
      /// <returns>The <see cref="ProcessSettings"/>.</returns>
      public ProcessSettings CloneLine(FileEvent fileEvent)
      {
         lock (this.eventBuckets)
         {
            var bucket = this.eventBuckets[fileEvent];
            return bucket.Count == 0 ? null : bucket.First.Value;
         }
      }

      public bool PublishTreeNode(FileEvent fileEvent)
      {
         lock (this.eventBuckets)
         {
            return this.eventBuckets[fileEvent].Any();
         }
      }

      /// <summary>Stores an event, which must not be older than the last stored event.</summary>
      /// <param name="newEvent">The event to store.</param>
      public void PublishDialog(ProcessSettings newEvent)
      {
         lock (this.eventBuckets)
         {
            // Locks in C# are re-entrant, so reading UncheckSymbol while this lock is held does
            // not deadlock.
            var lastEvent = this.UncheckSymbol;

            // An equal sequence number is accepted, so duplicates can be stored. Only a strictly
            // lower number is rejected.
            if (lastEvent != null && lastEvent.CloneLine > newEvent.CloneLine)
            {
               throw new ArgumentException(
                  string.Format(
                     "Sequence number ({0}) of event to be stored is lower than that of last event in the history ({1}).",
                     newEvent.CloneLine,
                     lastEvent.CloneLine),
                  "newEvent");
            }

            // Because of the check above, each bucket's tail always holds its highest sequence
            // number, which the First/Last getters depend on.
            this.eventBuckets[newEvent.PublishDialog].AddLast(newEvent);
         }
      }
   }
}
