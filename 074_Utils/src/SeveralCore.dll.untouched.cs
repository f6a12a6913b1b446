using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Wraps a ManagementEventWatcher that is started as soon as it is constructed. Its events keep
    /// arriving on the watcher's own thread until this object is disposed or CloseDirectory is
    /// called.
    /// </summary>
    public class TeltanexStack : IDisposable
    {
        private readonly TraceSource traceSource;
        private readonly ManagementEventWatcher watcher;
        
        private bool disposed;

        /// <summary>
        /// The query is WQL text and the handler is attached before Start, so no event is missed.
        /// No exception escapes this constructor, because any failure is only traced. An instance
        /// can therefore exist with a watcher that never started.
        /// </summary>
        public TeltanexStack(string query, EventArrivedEventHandler eventArrivedHandler, TraceSource traceSource)
        {
            this.traceSource = traceSource;

            // Initialise WMI Event Watcher:
            try
            {
                // If this line throws, the watcher field stays null. Dispose checks for that, but
                // ClearComponent and CloseDirectory then fail inside their own try blocks and only
                // trace the error.
                this.watcher = new ManagementEventWatcher();
                this.watcher.EventArrived += eventArrivedHandler;
                this.watcher.Query = new WqlEventQuery(query);

                // Start the event:
                this.watcher.Start();
            }
            catch (Exception ex)
            {
                this.traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when initialising WmiWatcher object {0}", ex);
            }
        }

        /// <summary>
        /// This may be called more than once. The disposed flag makes every call after the first do
        /// nothing.
        /// </summary>
        protected virtual void ExitContext(bool disposing)
        {
            if (this.disposed)
            {
                return; // We've already been called!
            }

            // If this is a dispose (not a Finalizer) then clean up anything that, even if in a Finalized object,
            // is still going to exist (i.e. managed objects):
            if (disposing)
            {
                // If the watcher exists, stop it. Then, dispose of it:
                if (this.watcher != null)
                {
                    // The watcher is stopped before it is disposed, so no handler runs while it is
                    // being torn down.
                    this.watcher.Stop();
                    this.watcher.Dispose();
                }
            }

            // The flag is set even when disposing is false, so a later call with true will not
            // stop the watcher.
            this.disposed = true;
        }

        #region IDisposable Members

        /// <summary>
        /// Frees all resources related to this object.
        /// </summary>
        /// <remarks>
        /// Dispose to stop the event watcher. If not, it will continue to work in the background.
        /// </remarks>
        public void Dispose()
        {
            // Dispose of both managed and unmanaged elements:
            ExitContext(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Start and Stop Watching Events

        /// <summary>
        /// Starts polling again (intended to be used if polling is intermittently stopped upon removable disk ejection)
        /// </summary>
        public void ClearComponent()
        {
            // Start polling:
            try
            {
                // Errors are traced and not rethrown, so a caller cannot tell whether polling
                // actually resumed.
                watcher.Start();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Start() {0}", ex);
            }
        }

        /// <summary>
        /// Stops polling (should only be used if you're keeping this object around, intermittently stopping polling if removable drives are ejected (not recommended))
        /// </summary>
        public void CloseDirectory()
        {
            // Stop polling:
            try
            {
                // As with Start, failures are only traced. Stopping a watcher that is not running
                // goes through the same path.
                watcher.Stop();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Stop() {0}", ex);
            }
        }

        #endregion
    }
    /// <summary>
    /// Pairs an attribute with a property value.
    /// </summary>
    /// <typeparam name="TAttribute"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class NetworkQueue<TAttribute, TValue>
        where TAttribute : Attribute
    {
        public readonly TAttribute nameInstance;
        public readonly TValue handlerHandle;

        public NetworkQueue(TAttribute attribute, TValue value)
        {
            this.nameInstance = attribute;
            this.handlerHandle = value;
        }
    }
    /// <summary>
    /// Caches the properties of types and the attributes of properties.
    /// </summary>
    public class TeltanexSerializer
    {
        /// <summary>
        /// Type properties cache lock.
        /// </summary>
        private readonly ReaderWriterLockSlim propertiesLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Type Property Cache: Stores the properties of the passed in type.
        /// </summary>
        private readonly Dictionary<Type, PropertyInfo[]> propertiesCache =
          new Dictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// Lock for the attribute cache.
        /// </summary>
        private readonly ReaderWriterLockSlim attributesLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Cache of attributes per property per type: <PropertyInfo, <Type, AttributeInfo>>
        /// </summary>
        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> attributesCache =
            new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

        #region Methods

        /// <summary>
        /// Returns the public properties of the type, fetched once per type and then served from
        /// the cache. The same array is returned on every call, so callers must not modify it.
        /// </summary>
        public IEnumerable<PropertyInfo> ClearComponent(Type type)
        {
            // Only one thread at a time can hold the upgradeable lock. The lookup and the insert
            // therefore cannot race, and GetProperties runs at most once per type.
            propertiesLock.EnterUpgradeableReadLock();
            try
            {
                PropertyInfo[] e;

                // Check the cache for our item
                if (!propertiesCache.TryGetValue(type, out e))
                {
                    // Not in cache; add it in
                    propertiesLock.EnterWriteLock();
                    try
                    {
                        // Perform the add
                        propertiesCache[type] = e = type.GetProperties();
                    }
                    finally
                    {
                        propertiesLock.ExitWriteLock();
                    }
                }

                // Return the property list
                return e;
            }
            finally
            {
                propertiesLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Returns the attributes of type TAttribute declared directly on the property, without
        /// inheritance, and caches them per property and attribute type. A property with no such
        /// attribute caches and returns an empty array, never null.
        /// </summary>
        public IEnumerable<TAttribute> CloseDirectory<TAttribute>(PropertyInfo propertyInfo) where TAttribute : Attribute
        {
            Type attributeType = typeof(TAttribute);
            attributesLock.EnterUpgradeableReadLock();
            try
            {
                Dictionary<Type, Array> typeAttributes;
                Array attributes;

                // Check the cache for our item
                if (!attributesCache.TryGetValue(propertyInfo, out typeAttributes))
                {
                    // Not in cache at all; add it in
                    attributesLock.EnterWriteLock();
                    try
                    {
                        // Fetch the actual attributes
                        TAttribute[] found = GetAttributes<TAttribute>(propertyInfo);

                        // Set the appropriate cache
                        // We do this manually since this is quicker than clobbering other entries
                        attributesCache[propertyInfo] = new Dictionary<Type, Array> { { attributeType, found } };

                        return found;
                    }
                    finally
                    {
                        attributesLock.ExitWriteLock();
                    }
                }
                
                // The property is already cached, but this attribute type is not yet. The
                // reflection call runs under the upgradeable lock, which is enough because no
                // other writer can get in meanwhile.
                if (!typeAttributes.TryGetValue(attributeType, out attributes))
                {
                    attributes = GetAttributes<TAttribute>(propertyInfo);

                    attributesLock.EnterWriteLock();
                    try
                    {
                        typeAttributes[attributeType] = attributes;
                    }
                    finally
                    {
                        attributesLock.ExitWriteLock();
                    }
                }

                // Every array stored under attributeType came from GetAttributes<TAttribute>, so
                // it is a TAttribute[] and this cast does not yield null.
                return attributes as TAttribute[];
            }
            finally
            {
                attributesLock.ExitUpgradeableReadLock();
            }
        }

        private static TAttribute[] GetAttributes<TAttribute>(PropertyInfo propertyInfo) where TAttribute : Attribute
        {
            // Cast must precede ToArray so the result is a TAttribute[] and not an object[]. The
            // cast at the return above relies on that.
            return propertyInfo.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray();
        }
        #endregion
    }
    /// <summary>
    /// Iteration over properties with specified NetworkAttribute.
    /// </summary>
    public static class AspectProvider
    {
        /// <summary>
        /// This one cache is shared by every caller in the process, so it is only ever added to.
        /// </summary>
        private static readonly TeltanexSerializer serializer = new TeltanexSerializer();

        /// <summary>
        /// Extension method for iterating specific properties inside an object that are marked with CustomAttribute.
        /// </summary>
        /// <typeparam name="TPropertyAttribute">CustomAttribute type</typeparam>
        /// <typeparam name="TValue">Value by specified property inside object</typeparam>
        /// <param name="instance">Source object.</param>
        /// <param name="property">Specified property.</param>
        /// <returns>Attribute and value of the property, or null if the property lacks the attribute.</returns>
        public static NetworkQueue<TPropertyAttribute, TValue> ChangeCondition<TPropertyAttribute, TValue>(this object instance, PropertyInfo property)
            where TPropertyAttribute : Attribute
        {
            // Only the first matching attribute is used when a property carries several of the
            // same type.
            var attribute = serializer.CloseDirectory<TPropertyAttribute>(property).FirstOrDefault();
            if (attribute == null)
                return null;
            object value = property.GetValue(instance, null);
            // If the value is null or not a TValue, default(TValue) is paired with the attribute
            // instead of an exception being thrown.
            return new NetworkQueue<TPropertyAttribute, TValue>(attribute, value is TValue ? (TValue)value : default(TValue));
        }
    }
    /// <summary>
    /// Maintains a stack of reusable instances and will return one when called upon. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DomainConverter<T> where T : TextFileSite, new()
    {
        private readonly bool exportDisposable;
        private readonly Stack<T> instances = new Stack<T>();
        private readonly object syncRoot = new object();

        #region Constructors

        /// <summary>
        /// Constructs a new DomainConverter.
        /// </summary>
        /// <param name="exportDisposable">Determines whether constructed objects should be exported.</param>
        public DomainConverter(bool exportDisposable = true)
        {
            this.exportDisposable = exportDisposable;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Requests an instance from the stack. If the stack is empty, it is created.
        /// </summary>
        /// <returns>An instance of T.</returns>
        public T ExitContext()
        {
            // Instances are handed out last in, first out. When the stack is empty a new T is
            // built, so this never blocks and never returns null.
            lock (syncRoot)
            {
                if (instances.Count == 0)
                {
                    //Return a new instance of T.
                    return new T();
                }
                else
                {
                    //Return an instance from the stack.
                    return instances.Pop();
                }
            }
        }

        /// <summary>
        /// Returns an instance back to the DomainConverter.
        /// </summary>
        /// <param name="instance">The instance being returned.</param>
        public void ClearComponent(T instance)
        {
            //Reset the instance.
            instance.Reset();

            // Reset runs before the lock, so the instance is only shareable once it is pushed. The
            // stack has no upper bound, and returning the same instance twice puts it on the stack
            // twice.
            lock (syncRoot)
            {
                //Put the instance back on the stack.
                instances.Push(instance);
            }
        }

        #endregion
    }
    /// <summary>
    /// This is an implementation of a fast mixing hash function. It is fast and has good uniformity, but provides 
    /// limited collision avoidance.
    /// </summary>
    public static class FunctionDesigner
    {
        /// <summary>
        /// Generates a 64-bit hash value based upon a string key.
        /// </summary>
        /// <param name="key">Text to hash.</param>
        /// <param name="seed">Seed text; its first two characters are mixed into the initial state.</param>
        /// <param name="initial1">First initial hash value.</param>
        /// <param name="initial2">Second initial hash value.</param>
        /// <remarks>
        /// Note that if you generate your hash using non-zero initial value(s), you will need to pass the same
        /// value(s) to verify it.
        /// </remarks>
        public static ulong ReplaceCondition(string key, string seed, int initial1, int initial2)
        {
            // Set up the internal state
            uint first, second;
            // All three state words are uint. The additions and subtractions here and in Mix wrap
            // modulo 2^32 in the default unchecked context.
            first = second = 0x9e3779b9;
            uint third = 0xdeadbeef;

            // The seed must have at least two characters, or this line throws
            // IndexOutOfRangeException. Only those two characters affect the result.
            first += (uint)(seed[0] | (seed[1] << 16));
            third += (uint)initial1;
            second += (uint)initial2;

            Mix(ref first, ref second, ref third);

            // The length is counted in bytes, two per UTF-16 char, so it and remaining are always
            // even. Each loop pass takes 6 chars (12 bytes). For a 7-char key, length is 14, one
            // pass consumes chars 0 to 5, and case 2 adds char 6.
            int length = (key.Length * 2);
            int remaining = length;
            int index = 0;

            while (remaining >= 12)
            {
                // Each statement packs two chars into one uint, the first in the low 16 bits and
                // the second in the high 16 bits. index advances left to right within the
                // expression.
                first += (key[index++] | ((uint)key[index++] << 16));
                second += (key[index++] | ((uint)key[index++] << 16));
                third += (key[index++] | ((uint)key[index++] << 16));
                Mix(ref first, ref second, ref third);
                remaining -= 12;
            }

            // Adding the byte length makes keys that differ only in trailing zero chars hash
            // differently.
            third += (uint)length;
            switch (remaining)
            {
                case 10:
                    first += (key[index++] | ((uint)key[index++] << 16));
                    second += (key[index++] | ((uint)key[index++] << 16));
                    third += ((uint)key[index] << 8);
                    // Each non-zero case falls through to case 0, so exactly one final Mix runs
                    // whatever the remainder is.
                    goto case 0;
                case 8:
                    first += (key[index++] | ((uint)key[index++] << 16));
                    second += (key[index++] | ((uint)key[index] << 16));
                    goto case 0;
                case 6:
                    first += (key[index++] | ((uint)key[index++] << 16));
                    second += key[index];
                    goto case 0;
                case 4:
                    first += (key[index++] | ((uint)key[index] << 16));
                    goto case 0;
                case 2:
                    first += key[index];
                    goto case 0;
                case 0:
                    Mix(ref first, ref second, ref third);
                    break;
                default:
                    throw new Exception("Unhandled remainder.");
            }

            // The result has second in the high 32 bits and third in the low 32 bits. first does
            // not appear in the output directly.
            return ((ulong)second << 32 | (ulong)third);
        }

        /// <summary>
        /// This is a fixed sequence of subtract, xor and shift steps. Changing any shift amount or
        /// the order of steps changes every hash, and stored hashes would no longer verify.
        /// </summary>
        private static void Mix(ref uint first, ref uint second, ref uint third)
        {
            first -= second;
            first -= third;
            first ^= (third >> 13);
            second -= third;
            second -= first;
            second ^= (first << 8);
            third -= first;
            third -= second;
            third ^= (second >> 13);
            first -= second;
            first -= third;
            first ^= (third >> 12);
            second -= third;
            second -= first;
            second ^= (first << 16);
            third -= first;
            third -= second;
            third ^= (second >> 5);
            first -= second;
            first -= third;
            first ^= (third >> 3);
            second -= third;
            second -= first;
            second ^= (first << 10);
            third -= first;
            third -= second;
            third ^= (second >> 15);
        }
    }
    /// <summary>
    /// Encapsulates a file rotator event
    /// </summary>
    public class ActionConverter
    {
        /// <summary>
        /// Next sequence number to use.
        /// </summary>
        private static uint nextSequenceNumber = 1;
        /// <summary>
        /// Lock for the next sequence number to use.
        /// </summary>
        private static readonly object sequenceLock = new object();

        /// <summary>
        /// Sequence numbers come from one static counter shared by all instances, so they give a
        /// process-wide order of creation. The Time value plays no part in that order.
        /// </summary>
        private readonly uint sequenceNumber;
        private readonly string filePath;
        private readonly PRIRORA.UtilsLib.FileRotate.FileEvent fileEvent;
        private readonly DateTime time;

        public ActionConverter(string filePath, PRIRORA.UtilsLib.FileRotate.FileEvent fileEvent, DateTime? time = null)
        {
            // A null path is rejected before any sequence number is consumed.
            NetworkInvoker.ExitContext(filePath != null);

            // Save off the parameters to their fields:
            this.filePath = filePath;
            this.fileEvent = fileEvent;

            this.sequenceNumber = NextSequenceNumber;

            // The stored time is local time, not UTC.
            this.time = time ?? DateTime.Now;
        }

        /// <summary>
        /// Sequence number of this event.
        /// </summary>
        public uint SequenceNumber { get { return sequenceNumber; } }
        /// <summary>
        /// File path that the event is tied to.
        /// </summary>
        public string FilePath { get { return filePath; } }
        /// <summary>
        /// Event type.
        /// </summary>
        public PRIRORA.UtilsLib.FileRotate.FileEvent Event { get { return fileEvent; } }
        /// <summary>
        /// Time that the event occurred.
        /// </summary>
        public DateTime Time { get { return time; } }

        /// <summary>
        /// Gets information on the event (for debugging purposes).
        /// </summary>
        /// <returns>Information on the event.</returns>
        public override string ToString()
        {
            return new StringBuilder().Append(Event).Append(" ").Append("[seq: ").Append(SequenceNumber).Append("]").Append("[").Append(FilePath).Append("]").Append("[").Append(Time).Append("]").ToString();
        }

        /// <summary>
        /// Gets the next sequence number to use.
        /// </summary>
        private static uint NextSequenceNumber
        {
            get
            {
                lock (sequenceLock)
                {
                    // The post-increment runs under the lock, so two events never receive the same
                    // number. The first number handed out is 1.
                    return nextSequenceNumber++;
                }
            }
        }
    }
    /// <summary>
    /// Stores in memory a list of events for each event type.
    /// </summary>
    public sealed class ToolboxAttribute
    {
        /// <summary>
        /// Dictionary of events for each event type; <event, sequence number>
        /// </summary>
        private readonly Dictionary<PRIRORA.UtilsLib.FileRotate.FileEvent, LinkedList<ActionConverter>> eventLists;

        /// <summary>
        /// Constructs a new file event history store.
        /// </summary>
        public ToolboxAttribute()
        {
            // Create the eventLists internal dictionary and populate it.
            eventLists = Enum.GetValues(typeof(PRIRORA.UtilsLib.FileRotate.FileEvent)).Cast<PRIRORA.UtilsLib.FileRotate.FileEvent>().ToDictionary(e => e,
                e => new LinkedList<ActionConverter>());
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="history">Instance to copy.</param>
        public ToolboxAttribute(ToolboxAttribute history)
        {
            // The copy shares the source's dictionary and its LinkedList values, so events added
            // through either instance appear in both. Both instances also lock on the same
            // dictionary.
            this.eventLists = history.eventLists;
        }

        /// <summary>
        /// List of events, ordered by ascending sequence number.
        /// </summary>
        public ActionConverter[] ChangeCondition
        {
            get
            {
                lock (eventLists)
                {
                    // Merging all per-type lists and sorting them by sequence number rebuilds one
                    // chronological history.
                    return eventLists.Values.SelectMany(e => e).OrderBy(f => f.SequenceNumber).ToArray();
                }
            }
        }

        /// <summary>
        /// Most recent event
        /// </summary>
        public ActionConverter SaveStore
        {
            get
            {
                lock (eventLists)
                {
                    // Only the last node of each non-empty list is considered. That is enough
                    // because FormatFile keeps every list in ascending sequence order.
                    return FileToken.ReplaceCondition(eventLists.Values.Select(e => e.Count == 0 ? null : e.Last)).Select(node => node.Value).OrderByDescending(e => e.SequenceNumber).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets the most recent event for the requested event type, if one exists
        /// </summary>
        /// <param name="eventType">Event to retrieve the last event of.</param>
        /// <returns>Most recent event for the requested event type, or null if none exist.</returns>
        public ActionConverter ExitContext(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            lock (eventLists)
            {
                // Every enum value gets a list in the constructor, so this indexer does not throw
                // for any declared FileEvent value.
                var events = eventLists[eventType];

                if (events.Count == 0)
                {
                    return null;
                }

                return events.Last.Value;
            }
        }

        /// <summary>
        /// Gets the first event for the requested event type, if one exists
        /// </summary>
        /// <param name="eventType">Event to retrieve the first event of.</param>
        /// <returns>First event for the requested event type, or null if none exist.</returns>
        public ActionConverter ClearComponent(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            lock (eventLists)
            {
                var events = eventLists[eventType];

                if (events.Count == 0)
                {
                    return null;
                }

                return events.First.Value;
            }
        }

        /// <summary>
        /// Checks whether an event of the specified type has been recorded yet.
        /// </summary>
        /// <param name="eventType">Event to search history for.</param>
        /// <returns>True if at least once instance of the requested event has been recorded.</returns>
        public bool CloseDirectory(PRIRORA.UtilsLib.FileRotate.FileEvent eventType)
        {
            lock (eventLists)
            {
                return eventLists[eventType].Count > 0;
            }
        }

        /// <summary>
        /// Number of event types held in the history store.
        /// </summary>
        public int ViewAction
        {
            get
            {
                lock (eventLists)
                {
                    // This counts event types, which is the number of FileEvent values, not the
                    // number of recorded events.
                    return eventLists.Count;
                }
            }
        }

        /// <summary>
        /// Records a new event in the event history.
        /// </summary>
        /// <param name="newEvent">New event to record.</param>
        public void FormatFile(ActionConverter newEvent)
        {
            // SaveStore locks eventLists again. Monitor locks are reentrant, so this does not
            // deadlock.
            lock (eventLists)
            {
                // Check that new event isn't older than the youngest event currently in the system:
                ActionConverter lastEvent = SaveStore;
                // An event must not have a lower sequence number than the newest one stored, so
                // every list stays sorted. An event created earlier but recorded later than
                // another throws here.
                if (lastEvent != null && lastEvent.SequenceNumber > newEvent.SequenceNumber)
                {
                    throw new ArgumentException(String.Format(
                        "Sequence number ({0}) of event to be stored is lower than that of last event in the history ({1}).",
                        newEvent.SequenceNumber, lastEvent.SequenceNumber), "newEvent");
                }

                eventLists[newEvent.Event].AddLast(newEvent);
            }
        }
    }
    /// <summary>
    /// Manages a test's settings.
    /// </summary>
    public sealed class StoreSettings
    {
        /// <summary>
        /// File path composer.
        /// </summary>
        private readonly TreeNodeDictionary filePathsComposer;
        /// <summary>
        /// Gets TraceSource.
        /// </summary>
        private readonly TraceSource traceSource;
        /// <summary>
        /// Details of the files being monitored:
        /// </summary>
        private readonly ViewQueue[] trackers;

        /// <summary>
        /// Constructs a new test settings object, using the specified logger.
        /// </summary>
        /// <param name="filePathsComposer">File path composer</param>
        /// <param name="cycledFileCount">Number of files being monitored.</param>
        /// <param name="traceSource">Trace source to use for logging.</param>
        public StoreSettings(TreeNodeDictionary filePathsComposer, uint cycledFileCount, TraceSource traceSource)
        {
            // Validate parameters:
            NetworkInvoker.ExitContext(filePathsComposer != null, "filePathsComposer != null");
            // At least one tracker is required. ExitContext and ViewAction both assume the array
            // is not empty.
            NetworkInvoker.ExitContext(cycledFileCount != 0, "cycledFileCount > 0");
            NetworkInvoker.ExitContext(traceSource != null, "traceSource != null");

            // Store the output logger & file path composer:
            this.filePathsComposer = filePathsComposer;
            this.traceSource = traceSource;

            // Initialise file trackers.
            this.trackers = new ViewQueue[cycledFileCount];
            for (uint trackerIndex = 0; trackerIndex < cycledFileCount; trackerIndex++)
            {
                this.trackers[trackerIndex] = new ViewQueue(this.traceSource);
            }
        }

        /// <summary>
        /// Determines which tracking objects represent the most advanced file rotators; the ones that should be tracked, along with main log and .active marker file.
        /// </summary>
        public void ExitContext()
        {
            // The put the trackers that need to be tracked (most advanced trackers) in the track list
            uint index = 0;
            // The highest distinct sequence numbers go to trackers in descending order, with
            // tracker 0 getting the newest. If there are fewer sequences than trackers, the
            // remaining trackers keep their previous numbers.
            foreach (ulong sequence in filePathsComposer.ReplaceCondition.Distinct().OrderByDescending(f => f).Take(trackers.Length))
            {
                trackers[index++].ExitContext(sequence);
            }
        }

        /// <summary>
        /// Gets the trackers for each file that should be monitored currently.
        /// </summary>
        public IEnumerable<ViewQueue> ClearComponent
        {
            get
            {
                // Each tracker is returned as a copy. The copies share their event lists with the
                // originals, so recording events through them still changes the live history.
                return trackers.Select(tracker => new ViewQueue(tracker)).ToArray();
            }
        }

        /// <summary>
        /// Loads up the details of all tracked files.
        /// </summary>
        /// <param name="dataItemFactory">Data item factory to use.</param>
        /// <param name="mainLogSequence">Set to sequence number of main log file.</param>
        /// <param name="mainLogFile">Set to log file that data files are cut from.</param>
        /// <returns>All data items for these data files.</returns>
        public TDataItem CloseDirectory<TDataItem>(ToolbarCollection<TDataItem> dataItemFactory, out ulong mainLogSequence, out string mainLogFile) where TDataItem : class
        {
            NetworkInvoker.ExitContext(dataItemFactory != null);

            // Load up the files managed by each tracker that isn't flagged:
            ViewQueue[] trackedFiles = ReferenceOptions.ReplaceCondition(trackers).Where(tracker => !tracker.ClearComponent).ToArray();
            // The factory receives only the trackers whose ClearComponent is false. Flagged
            // trackers are handled separately below.
            TDataItem result = dataItemFactory.SortForm(trackedFiles, filePathsComposer, out mainLogSequence, out mainLogFile);

            // Tell trackers to discard any tracked file - they've just been loaded up and validated!
            FileToken.ViewFunction(trackers.Where(tracker => tracker.ClearComponent), delegate(ViewQueue corruptTracker)
            {
                // Cannot be tracking this file as it's corrupt!
                String filePath = filePathsComposer.ChangeCondition(corruptTracker.CurrentSequenceNumber.Value);
                traceSource.TraceEvent(TraceEventType.Warning, 0, "File rotator file '{0}' detected as corrupt: deleting", filePath);

                if (dataItemFactory.FormatFile(corruptTracker, filePath))
                {
                    // The tracker is cleared only when FormatFile reports success. Otherwise it
                    // keeps its number and stays flagged for the next call.
                    corruptTracker.ExitContext(null);
                };
            });

            return result;
        }

        public bool ViewAction<TDataItem>(EditorTree<TDataItem> dataItemProcessor) where TDataItem : class
        {
            NetworkInvoker.ExitContext(dataItemProcessor != null);

            // A flagged tracker whose sequence number matches the processor is preferred.
            // Otherwise the first tracker from ReferenceOptions is used.
            var tracked = trackers.FirstOrDefault(delegate(ViewQueue t)
            {
                if (t.ClearComponent)
                {
                    return t.CurrentSequenceNumber.Value == dataItemProcessor.SequenceNumber;
                }
                return false;
            });

            if (tracked == null)
            {
                tracked = ReferenceOptions.ChangeCondition(trackers).FirstOrDefault();
            }

            NetworkInvoker.ExitContext(tracked != null);

            // State is captured before SelectForm, because SelectForm may move the tracker to
            // another sequence number.
            bool wasTracking = tracked.ClearComponent;
            ulong? previousSequenceNumber = tracked.CurrentSequenceNumber;
            bool removed = dataItemProcessor.SelectForm(tracked, filePathsComposer);
            if (!removed)
            {
                return false;
            }

            ulong? currentSequenceNumber = tracked.CurrentSequenceNumber;

            // The data item processor has removed the item, but we must also make sure we delete the file and report on it:
            if (((previousSequenceNumber != null) && (currentSequenceNumber != null)) && ((currentSequenceNumber != previousSequenceNumber) && (wasTracking || removed)))
            {
                String filePath = filePathsComposer.ChangeCondition(previousSequenceNumber.Value);
                traceSource.TraceEvent(TraceEventType.Information, 0, "File rotator file '{0}' going out of rotation: deleting", filePath);
                dataItemProcessor.FormatFile(tracked, filePath);
            }

            return removed;
        }
    }
    /// <summary>
    /// Tracks whether files have been updated yet, and keeps a history, in memory, of their contents.
    /// </summary>
    public sealed class ViewQueue
    {
        /// <summary>
        /// Trace source for debug output.
        /// </summary>
        private readonly TraceSource traceSource;
        /// <summary>
        /// Sequence number of the file we're currently tracking (watching etc)
        /// </summary>
        private ulong? currentSequenceNumber;
        /// <summary>
        /// Details of the events raised by the file used.
        /// </summary>
        private readonly ToolboxAttribute eventsLog;

        /// <summary>
        /// Constructs a new file state tracking object.
        /// </summary>
        public ViewQueue(TraceSource traceSource)
        {
            this.traceSource = traceSource;
            eventsLog = new ToolboxAttribute();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="toCopy">File rotator tracker to copy.</param>
        public ViewQueue(ViewQueue toCopy)
        {
            currentSequenceNumber = toCopy.CurrentSequenceNumber;
            this.traceSource = toCopy.traceSource;
            eventsLog = new ToolboxAttribute(toCopy.EventsLog);
        }

        /// <summary>
        /// Gets or sets the current sequence number (or null) for the rotator
        /// </summary>
        public ulong? CurrentSequenceNumber
        {
            get
            {
                return currentSequenceNumber;
            }
            private set
            {
                this.currentSequenceNumber = value;
            }
        }

        internal void ExitContext(ulong? sequenceNumber)
        {
            this.traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Replacing sequence number {0} with {1}.",
                     CurrentSequenceNumber.HasValue ? CurrentSequenceNumber.Value.ToString() : "<unset>",
                    sequenceNumber.HasValue ? sequenceNumber.Value.ToString() : "<unset>");

            CurrentSequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// Gets the history of events raised by the file rotator.
        /// </summary>
        public ToolboxAttribute EventsLog
        {
            get
            {
                return eventsLog;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not this file is being tracked yet.
        /// </summary>
        public bool ClearComponent
        {
            get
            {
                // With no sequence number the tracker is never flagged.
                if (!CurrentSequenceNumber.HasValue)
                {
                    return false;
                }

                // Check for "FailedRead" event, so we can get data from file we are currently TRACKING:
                ActionConverter lastFailedRead = EventsLog.ExitContext(PRIRORA.UtilsLib.FileRotate.FileEvent.FailedRead);
                if (lastFailedRead == null)
                {
                    return false;
                }

                // If we have data on the file as well, since the tracker currently exists, it's being tracked!
                ActionConverter lastWrite = EventsLog.ExitContext(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulWrite);
                if (lastWrite == null)
                {
                    return true;
                }

                return lastWrite.SequenceNumber < lastFailedRead.SequenceNumber;
            }
        }

        /// <summary>
        /// Records an event raised on a file.
        /// </summary>
        /// <returns>Always true.</returns>
        public bool CloseDirectory(PRIRORA.UtilsLib.FileRotate.FileEvent fileEvent, string filePath)
        {
            // FormatFile throws if an event with a higher sequence number was recorded first. The
            // return value is therefore true whenever this returns normally.
            EventsLog.FormatFile(new ActionConverter(filePath, fileEvent, DateTime.Now));

            return true;
        }
    }  
}
