/*
 * Keeps a process-wide registry of streams keyed by their OrderAssembly string, guarded by one
 * lock. It raises wrapperDisposed after each successful add, outside the lock. The same file
 * defines MethodTreeServerLayout, a command/destination/data holder, and
 * ConditionEditorServerLayout, which lists op-code constants and checks whether a command is known
 * and whether a data length fits its allowed range.
 */
using System;
using System.Linq;
using System.Threading;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Parsers.Nvram;

using PRIRORA.Severity;

namespace SyncCard
{
    public sealed class ResourceSetServerLayout
    {
        /// <summary>
        /// Lazy built from a Func uses the ExecutionAndPublication mode, so the first read of
        /// DisconnectAspect creates exactly one instance even under concurrent access.
        /// </summary>
        private static readonly Lazy<ResourceSetServerLayout> instance;
        /// <summary>
        /// Private lock object guarding every read and write of streams.
        /// </summary>
        private readonly Object syncRoot = new Object();
        /// <summary>
        /// A key holds at most one stream, because GenerateDockingPane refuses duplicates instead
        /// of replacing them.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, StreamCollectionServerLayout> streams = new System.Collections.Generic.Dictionary<String, StreamCollectionServerLayout>();
        /// <summary>
        /// Backing delegate for wrapperDisposed, changed only through the compare-exchange loops in
        /// its accessors.
        /// </summary>
        private EventHandler<NetworkStreamServerLayout> streamAdded;
        /// <summary>
        /// Filled on first use of UncheckMethod. If two threads race, each stores a delegate to the
        /// same IsActive method.
        /// </summary>
        static private Func<StreamCollectionServerLayout, Boolean> isActiveFilter;
        static private Func<ResourceSetServerLayout> instanceFactory;

        private ResourceSetServerLayout()
        {

        }

        static ResourceSetServerLayout()
        {
            // instanceFactory is private and has no initializer, so it is always null here and
            // always becomes CreateInstance.
            if (instanceFactory == null)
            {
                instanceFactory = CreateInstance;
            }
            instance = new Lazy<ResourceSetServerLayout>(instanceFactory);

        }

        public static ResourceSetServerLayout DisconnectAspect
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Returns a copy of the registered streams taken under the lock, so callers can iterate it
        /// while other threads add or remove entries.
        /// </summary>
        public StreamCollectionServerLayout[] QuoteReference
        {
            get
            {
                Boolean lockTaken = false;
                StreamCollectionServerLayout[] result;

                try
                {
                    // The ref lockTaken overload sets the flag only once the lock is held, so the
                    // finally block calls Exit only when Enter succeeded.
                    Monitor.Enter(syncRoot, ref lockTaken);
                    result = streams.Values.ToArray();
                }
                finally
                {
                    if (true == lockTaken)
                        Monitor.Exit(syncRoot);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns a snapshot of the registered streams whose ConnectActivator is true.
        /// </summary>
        public StreamCollectionServerLayout[] UncheckMethod
        {
            get
            {
                Boolean lockTaken = false;
                StreamCollectionServerLayout[] result;

                try
                {
                    Monitor.Enter(syncRoot, ref lockTaken);
                    result = streams.Values.Where((isActiveFilter != null) ? isActiveFilter : (isActiveFilter = IsActive)).ToArray();
                }
                finally
                {
                    if (true == lockTaken)
                        Monitor.Exit(syncRoot);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns false and leaves the existing entry untouched when the key is already present;
        /// the early return still releases the lock through the finally block. A null stream throws
        /// when OrderAssembly is read.
        /// </summary>
        internal bool GenerateDockingPane(StreamCollectionServerLayout stream)
        {
            Boolean lockTaken = false;

            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                if (streams.ContainsKey(stream.OrderAssembly))
                    return false;
                else
                    streams.Add(stream.OrderAssembly, stream);
            }
            finally
            {
                if (true == lockTaken)
                    Monitor.Exit(syncRoot);
            }

            // Raised only for a successful add and after the lock is released, so handlers run
            // without holding syncRoot.
            OnStreamAdded(new NetworkStreamServerLayout(stream));
            return true;
        }

        /// <summary>
        /// Returns true only if the key was present and removed. Removing raises no event, and a
        /// null key makes the Dictionary throw ArgumentNullException.
        /// </summary>
        internal Boolean DisableWindow(String key)
        {

            Boolean lockTaken = false;
            StreamCollectionServerLayout result;


            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);

                if (streams.TryGetValue(key, out result))
                    streams.Remove(key);
                else
                    return false;
            }
            finally
            {
                if (true == lockTaken)
                    Monitor.Exit(syncRoot);

            }
            return true;
        }

        /// <summary>
        /// Returns the stream for the key, or null when it is absent.
        /// </summary>
        internal StreamCollectionServerLayout ExitActivator(String key)
        {
            Boolean lockTaken = false;
            StreamCollectionServerLayout result;

            try
            {
                Monitor.Enter(syncRoot, ref lockTaken);
                result = streams.ContainsKey(key) ? streams[key] : null;
            }
            finally
            {
                if (true == lockTaken)
                    Monitor.Exit(syncRoot);
            }
            return result;
        }

        /// <summary>
        /// Lock-free accessors. Each one reads the current delegate, builds a combined or reduced
        /// copy, and stores it only if the field still holds the value it read. If another thread
        /// changed the field in between, it retries with the new value.
        /// </summary>
        public event EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout> wrapperDisposed
        {
            add
            {
                EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout> topSubscribers = streamAdded;
                EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout> target;
                do
                {
                    target = topSubscribers;
                    EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout> setter = (EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout>)Delegate.Combine(target, value);
                    topSubscribers = Interlocked.CompareExchange(ref streamAdded, setter, target);
                } while (topSubscribers != target);
            }
            remove
            {
                EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout> topSubscribers = streamAdded;
                EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout> target;
                do
                {
                    target = topSubscribers;
                    EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout> setter = (EventHandler<ResourceSetServerLayout.NetworkStreamServerLayout>)Delegate.Remove(target, value);
                    topSubscribers = Interlocked.CompareExchange(ref streamAdded, setter, target);
                } while (topSubscribers != target);
            }
        }

        private void OnStreamAdded(NetworkStreamServerLayout args)
        {
            {
                // The local copy keeps a concurrent unsubscribe that clears streamAdded from
                // causing a null call between the check and the invocation.
                EventHandler<NetworkStreamServerLayout> localHandler = streamAdded;

                if (null != localHandler)
                    localHandler(this, args);
            }
        }

        private static bool IsActive(StreamCollectionServerLayout stream)
        {
            return stream.ConnectActivator;
        }

        private static ResourceSetServerLayout CreateInstance()
        {
            return new ResourceSetServerLayout();
        }

        /// <summary>
        /// Event arguments carrying the stream that was just added.
        /// </summary>
        public class NetworkStreamServerLayout : EventArgs
        {
            private readonly StreamCollectionServerLayout stream;
            public NetworkStreamServerLayout(StreamCollectionServerLayout stream)
            {
                this.stream = stream;
            }

            public StreamCollectionServerLayout LoadPage
            {
                get { return this.stream; }
            }
        }
    }

    /// <summary>
    /// Command and destination are fixed at construction and Data starts null. The constructor
    /// takes the command first, in the opposite order to how it assigns them.
    /// </summary>
    public class MethodTreeServerLayout
    {
        private byte destination;
        private byte command;
        private byte[] data;

        public MethodTreeServerLayout(byte command, byte destination)
        {
            this.Destination = destination;
            this.Command = command;
            this.Data = null;
        }
        public byte Destination
        {
            get { return this.destination; }
            private set { this.destination = value; }
        }
        public byte Command
        {
            get { return this.command; }
            private set { this.command = value; }
        }
        public byte[] Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

    }
    /// <summary>
    /// Holds numeric and op-code constants, plus tables that decide which commands FreeNode accepts
    /// and which data lengths BuildDomain allows for each one.
    /// </summary>
    public class ConditionEditorServerLayout
    {
        public const int nextPropStore = 3;
        public const int syncObjectCache = 256;
        public const byte activeManager = 252;
        public const int wrapperDisposed = 0;
        public const int firstName = 1;
        public const int filterInitialized = 2;

        #region Builtin Op-Codes
        public const byte timerInstance = 0x00;
        public const byte firstKeywords = 0x01;
        public const byte outputLength = 0x02;
        public const byte handlerDisposed = 0x03;
        public const byte lastUri = 0x04;
		public const byte idHandle = 0x05;
		public const byte nextLock = 0x06;
		public const byte line = 0x07;
		public const byte syncObjectAvailable = 0x08;
		public const byte queryInstance = 0x09;

		/// <summary>
		/// 0x27 lies in the range of the customer codes, between 0x26 and 0x28.
		/// </summary>
		public const byte parentSyncObject = 0x27;
        #endregion

        #region Customer op-codes
        public const byte lastReason = 0x21;
        public const byte namesInstance = 0x22;
        public const byte lastWrapper = 0x23;
        public const byte querySet = 0x24;
        public const byte urlMap = 0x25;
        public const byte valuesID = 0x26;
		public const byte userDataToken = 0x20;

		public const byte sessionEnabled = 0x28;
		public const byte colorLength = 0x29;
		public const byte lockHeader = 0x2A;
        public const byte syncObjectCollection = 0x2B;

        //other op-codes
        public const byte idCollection = 0x70;
        public const byte keywordsMap = 0x71;
        public const byte filterAvailable = 0x72;
        public const byte managerToken = 0x73;
        public const byte propStoreCache = 0x74;
        public const byte messageMap = 0x75;

        public const byte activeOutput = 0xF0;

		public const byte containerCollection = 0x80;
		public const byte valuesCache = 0x81;
		public const byte sessionInitialized = 0x82;
		public const byte cancelToken = 0x83;
		public const byte activeNames = 0x84;
		public const byte wrapperPosition = 0x85;
		public const byte outputSet = 0x86;
		public const byte captionInstance = 0x87;
		public const byte childLine = 0x88;
		public const byte keywordsPosition = 0x89;
		public const byte firstSession = 0x8A;
		public const byte variableDisposed = 0x8B;
		public const byte syncObjectList = 0x8C;
        public const byte keywordsSet = 0x8D;

		public const byte currentName = 0x90;
		public const byte parentColor = 0x91;
		public const byte rootTimer = 0x92;
		public const byte keywordsID = 0x93;

		public const byte previousKeywords = 0xFF;

        /// <summary>
        /// Same value as lastUri (0x04).
        /// </summary>
        public const byte pathID = 0x04;
        #endregion

        public ConditionEditorServerLayout()
        {

        }

        /// <summary>
        /// Twenty commands: 0x80-0x8D, 0x90-0x93, 0xF0 and 0xFF. None of the built-in, 0x20-0x2B or
        /// 0x70-0x75 codes are included, so FreeNode returns false for them.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<byte> knownCommands = new System.Collections.Generic.HashSet<byte>
        {
            containerCollection,
            valuesCache,
            sessionInitialized,
			cancelToken,
			activeNames,
			wrapperPosition,
			outputSet,
			captionInstance,
			childLine,
			keywordsPosition,
			firstSession,
			variableDisposed,
			syncObjectList,
            keywordsSet,
            currentName,
            parentColor,
            rootTimer,
            keywordsID,
            activeOutput,
            previousKeywords
        };

		/// <summary>
		/// Has exactly the same twenty keys as knownCommands. Fixed-size commands have equal
		/// minimum and maximum, for example containerCollection at 5, and variable ones allow 1 to
		/// 252.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<byte, byte> maxDataLengths = new System.Collections.Generic.Dictionary<byte, byte>
		{
			{containerCollection, 5},
			{valuesCache, 9},
			{sessionInitialized, 4},
			{cancelToken, 4},
            {activeNames, 4},
			{wrapperPosition, 4},
            {outputSet, 8},
			{captionInstance, 252},
			{childLine, 252},
			{keywordsPosition, 252},
			{firstSession, 252},
			{variableDisposed, 0x1},
			{syncObjectList, 6},
            {keywordsSet, 252},

            {currentName, 8},
            {parentColor, 252},
            {rootTimer, 252},
            {keywordsID, 0x01},

            {activeOutput, 0x05},
            {previousKeywords, 0x01}
		};

		private static readonly System.Collections.Generic.Dictionary<byte, byte> minDataLengths = new System.Collections.Generic.Dictionary<byte, byte>
		{
			{containerCollection, 5},
			{valuesCache, 9},
			{sessionInitialized, 4},
			{cancelToken, 4},
            {activeNames, 4},
			{wrapperPosition, 4},
            {outputSet, 8},
			{captionInstance, 1},
			{childLine, 1},
			{keywordsPosition, 1},
			{firstSession, 1},
			{variableDisposed, 0x1},
			{syncObjectList, 6},
            {keywordsSet, 1},

            {currentName, 8},
            {parentColor, 1},
            {rootTimer, 1},
            {keywordsID, 0x01},

            {activeOutput, 0x05},
            {previousKeywords, 0x01}
		};

        public static Boolean FreeNode(byte command)
        {
            return knownCommands.Contains(command);
        }

        /// <summary>
        /// Precondition: the command must be one that FreeNode accepts, because the Dictionary
        /// indexer throws KeyNotFoundException for any other key. Example: captionInstance (0x87)
        /// with length 0 returns false, 10 returns true and 253 returns false, while valuesCache
        /// (0x81) accepts only 9.
        /// </summary>
        public static Boolean BuildDomain(byte command, byte length)
        {
            if(length > maxDataLengths[command])
            {
                return false;
            }

            if(length < minDataLengths[command])
            {
                return false;
            }

            return true;
        }

    }
}
