using System;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.ProcessPackageLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Holds one unbanked pending value plus banked values grouped into fixed-capacity lists, so
    /// that they can be enumerated in time order and saved with the project.
    /// </summary>
    internal class NetworkLoader
    {
        /// <summary>
        /// Backing store for <see cref="AnyUnsavedPendingData"/>.
        /// </summary>
        private static bool queryHeader;

        /// <summary>
        /// Synchronisation object for the pending data.
        /// </summary>
        private readonly object currentKeywords = new object();

        /// <summary>
        /// The latest pending value that has not yet been banked.
        /// </summary>
        private ValueEventArgs firstUserData;

        /// <summary>
        /// Backing store for <see cref="PendingDataInWrite"/>.
        /// </summary>
        private bool timerMap;

        /// <summary>
        /// The time of the latest pending value.
        /// </summary>
        private int nodeLength;

        /// <summary>
        /// The list currently receiving banked values.
        /// </summary>
        private List<StubCollection> nextReason;

        /// <summary>
        /// Only created once a second list is needed; while there is only one list, nextReason
        /// holds all banked values.
        /// </summary>
        private LinkedList<List<StubCollection>> parentQuery;
        private readonly DriveDictionary previousOutput;

        public NetworkLoader(DriveDictionary queryHeader)
        {
            previousOutput = queryHeader;
        }

        /// <summary>
        /// The last saved list becomes the one receiving new values. A single saved list is kept
        /// only in nextReason, matching the shape CloneView builds.
        /// </summary>
        public NetworkLoader(StubCollection? queryHeader, List<List<StubCollection>> currentKeywords, DriveDictionary firstUserData)
        {
            previousOutput = firstUserData;
            if (queryHeader != null)
            {
                nodeLength = queryHeader.Value.FrameCount;
                this.firstUserData = queryHeader.Value.Value;
            }

            if (currentKeywords != null)
            {
                // A single list needs no chain, because ClosePartition and SelectQueue fall back
                // to nextReason when parentQuery is null.
                if (currentKeywords.Count > 1)
                {
                    parentQuery = new LinkedList<List<StubCollection>>(currentKeywords);
                }

                // An empty outer list throws here, because the index would be -1.
                nextReason = currentKeywords[currentKeywords.Count - 1];
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is any pending data.
        /// </summary>
        public static bool AnyUnsavedPendingData
        {
            // Static, so this flag is shared by every holder and a single AllocateImage call
            // clears it for all of them.
            get => queryHeader;

            private set => queryHeader = value;
        }

        /// <summary>
        /// Gets a value indicating whether there is pending data.
        /// </summary>
        public bool PendingDataInWrite
        {
            get => timerMap;

            private set => timerMap = value;
        }

        /// <summary>
        /// Enumerates all pending data and completed blocks of pending data
        /// </summary>
        /// <returns>The <see cref="IEnumerable{T}"/>.</returns>
        public IEnumerable<StubCollection> ClosePartition()
        {
            // The lock is held for the whole enumeration, including the time the caller spends
            // between items.
            lock (currentKeywords)
            {
                // When the chain exists its last node is nextReason, so nextReason must not be
                // enumerated again here.
                if (parentQuery != null)
                {
                    foreach (List<StubCollection> keyword in parentQuery)
                    {
                        foreach (StubCollection stub in keyword)
                        {
                            yield return stub;
                        }
                    }
                }
                else if (nextReason != null)
                {
                    foreach (StubCollection stub in nextReason)
                    {
                        yield return stub;
                    }
                }

                // The unbanked value always comes last, since its time is never earlier than any
                // banked entry.
                if (firstUserData != null)
                {
                    yield return new StubCollection(nodeLength, firstUserData);
                }
            }
        }

        /// <summary>
        /// Handles pending data-setting requests
        /// </summary>
        /// <param name="queryHeader">
        /// The value to set.
        /// </param>
        /// <param name="currentKeywords">
        /// The time in audio samples the value will take effect.
        /// </param>
        private void IncreasePlugin(ValueEventArgs queryHeader, int currentKeywords)
        {
            lock (this.currentKeywords)
            {
                // A new value at the same time replaces the pending one without banking it. An
                // earlier time only asserts, and the value is still overwritten.
                if (firstUserData != null)
                {
                    if (currentKeywords > nodeLength)
                    {
                        // next entry - bank it.
                        CloneView();
                    }
                    else if (currentKeywords < nodeLength)
                    {
                        PriroraAssert.Assert(false, "PendingDataHolder: Attempt to AddEvent at an earlier time that current pending data.");
                    }
                }

                firstUserData = queryHeader;
                nodeLength = currentKeywords;
                AnyUnsavedPendingData = true;
            }
        }

        /// <summary>
        /// Adds a pending value and marks the data as being written.
        /// </summary>
        public void ClearView(ValueEventArgs queryHeader, int currentKeywords)
        {
            IncreasePlugin(queryHeader, currentKeywords);

            if (!PendingDataInWrite)
            {
                previousOutput?.DisableOutline();
            }

            PendingDataInWrite = true;
        }

        /// <summary>
        /// Records a value built by TeltanexStream.BuildAssistant at the given time, and leaves
        /// write mode if it was on.
        /// </summary>
        public void ClearStore(int queryHeader)
        {
            IncreasePlugin(TeltanexStream.BuildAssistant(), queryHeader);

            // DisableOutline is called only when the write state changes, mirroring ClearView.
            if (PendingDataInWrite)
            {
                previousOutput?.DisableOutline();
            }

            PendingDataInWrite = false;
        }

        /// <summary>
        /// Banks the latest pending value.
        /// </summary>
        private void CloneView()
        {
            lock (currentKeywords)
            {
                // create list if not already created:
                if (nextReason == null)
                {
                    // Starts small, so a parameter with only a few banked changes does not take
                    // much memory.
                    nextReason = new List<StubCollection>(10);
                }
                else if (nextReason.Count == nextReason.Capacity)
                {
                    // A full list is never grown; a new list is chained instead, so entries
                    // already stored are not copied again.
                    if (parentQuery == null)
                    {
                        parentQuery = new LinkedList<List<StubCollection>>();
                        parentQuery.AddLast(nextReason);
                    }

                    // not an endless supply of cheap memory - make bigger steps
                    nextReason = new List<StubCollection>(100);
                    parentQuery.AddLast(nextReason);
                }

                nextReason.Add(new StubCollection(nodeLength, firstUserData));
                // This clears the pending value, so ClosePartition and SelectQueue do not report
                // it twice.
                firstUserData = default(ValueEventArgs);
            }
        }

        /// <summary>
        /// Clears the flag indicating unsaved pending data.
        /// </summary>
        internal static void AllocateImage()
        {
            AnyUnsavedPendingData = false;
        }

        /// <summary>
        /// Creates status Object containing a snapshot of this automatedEntity's pending data
        /// to save with the project.
        /// </summary>
        /// <returns>
        /// The <see cref="SelectionSettings"/>.
        /// </returns>
        public SelectionSettings SelectQueue()
        {
            // Both values stay null when there is nothing to save, and SelectionSettings keeps
            // them null.
            StubCollection? queryHeader = null;
            List<SelectionSettings.FunctionContext> currentKeywords = null;

            // synchronise the creation of the new pending data record to ensure a consistent state
            lock (this.currentKeywords)
            {
                // get the latest pending datum, if it exists
                if (firstUserData != null)
                {
                    queryHeader = new StubCollection(nodeLength, firstUserData);
                }

                // get any backed-up records
                if (nextReason != null)
                {
                    // The live list is copied because it can keep growing after the lock is
                    // released. Full lists are no longer added to, so they are shared as they are.
                    SelectionSettings.FunctionContext last = new SelectionSettings.FunctionContext(
                        new List<StubCollection>(nextReason));

                    if (parentQuery != null)
                    {
                        int count = parentQuery.Count;
                        int index = 0;

                        currentKeywords = new List<SelectionSettings.FunctionContext>(count);
                        foreach (List<StubCollection> keyword in parentQuery)
                        {
                            // The last chain node is nextReason itself, so it is replaced by the
                            // copy taken above.
                            currentKeywords.Add(index < count - 1 ? new SelectionSettings.FunctionContext(keyword) : last);
                            index++;
                        }
                    }
                    else
                    {
                        currentKeywords = new List<SelectionSettings.FunctionContext>
                                                 {
                                                     last
                                                 };
                    }
                }
            }

            return new SelectionSettings(queryHeader, currentKeywords);
        }

        /// <summary>
        /// Creates a holder from a saved snapshot.
        /// </summary>
        public static NetworkLoader DeleteNetwork(SelectionSettings queryHeader, DriveDictionary currentKeywords)
        {
            // This is null when nothing had been banked; the constructor then leaves both the list
            // and the chain unset.
            List<SelectionSettings.FunctionContext> firstUserData = queryHeader.FreeCondition;
            List<List<StubCollection>> timerMap;

            if (firstUserData == null)
            {
                timerMap = null;
            }
            else
            {
                timerMap = new List<List<StubCollection>>(firstUserData.Count);

                foreach (SelectionSettings.FunctionContext keyword in firstUserData)
                {
                    timerMap.Add(keyword.TimeAndValueList);
                }
            }

            return new NetworkLoader(queryHeader.BuildAssistant, timerMap, currentKeywords);
        }

        [ProtoContract]
        public struct StubCollection
        {
            #region Fields

            /// <summary>
            /// Backing store for <see cref="FrameCount"/>.
            /// </summary>
            private int queryHeader;

            /// <summary>
            /// Backing store for <see cref="Value"/>.
            /// </summary>
            private ValueEventArgs currentKeywords;

            #endregion Fields

            #region Constructors

            public StubCollection(int queryHeader, ValueEventArgs currentKeywords)
            {
                FrameCount = queryHeader;
                Value = currentKeywords;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// The protobuf field numbers form the saved-project format, so changing them breaks
            /// loading existing projects.
            /// </summary>
            [ProtoMember(1)]
            public int FrameCount
            {
                get => queryHeader;

                private set => queryHeader = value;
            }

            [ProtoMember(2)]
            public ValueEventArgs Value
            {
                get => currentKeywords;

                private set => currentKeywords = value;
            }

            #endregion Properties
        }

        [ProtoContract]
        public class SelectionSettings
        {
            #region Fields

            /// <summary>
            /// Next (if defined), otherwise holds the values that have not yet been banked.
            /// </summary>
            [ProtoMember(1)]
            private readonly StubCollection? queryHeader;

            /// <summary>
            /// The records that have already been banked.
            /// </summary>
            [ProtoMember(2)]
            private readonly List<FunctionContext> currentKeywords;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="SelectionSettings"/> class.
            /// </summary>
            /// <param name="queryHeader">
            /// The next.
            /// </param>
            /// <param name="currentKeywords">
            /// The records.
            /// </param>
            public SelectionSettings(StubCollection? queryHeader, List<FunctionContext> currentKeywords)
            {
                this.queryHeader = queryHeader;
                this.currentKeywords = currentKeywords;
            }

            /// <summary>
            /// Parameterless constructor for protobuf-net deserialisation. Fields not present in
            /// the data stay null.
            /// </summary>
            public SelectionSettings()
            {
            }

            #endregion Constructors

            #region Properties

            public StubCollection? BuildAssistant => queryHeader;

            public List<FunctionContext> FreeCondition => currentKeywords;

            #endregion Properties

            [ProtoContract]
            public class FunctionContext
            {
                #region Fields

                private List<StubCollection> queryHeader;

                #endregion Fields

                #region Constructors

                /// <summary>
                /// A deserialised record then starts with an empty list instead of null.
                /// </summary>
                public FunctionContext()
                {
                    TimeAndValueList = new List<StubCollection>();
                }

                public FunctionContext(List<StubCollection> queryHeader)
                {
                    TimeAndValueList = queryHeader;
                }

                #endregion Constructors

                #region Properties

                [ProtoMember(1)]
                public List<StubCollection> TimeAndValueList
                {
                    get => queryHeader;

                    private set => queryHeader = value;
                }

                #endregion Properties
            }
        }
    }
}
