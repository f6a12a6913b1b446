/*
 * Keeps per-entity pending automation values, saves and restores them, and turns them into mix
 * passes. OptionsToken records values for one entity frame by frame and moves earlier values into
 * chunked history. DomainFactory maps each entity to its OptionsToken and raises an event when
 * "any pending" changes. It saves all of this into the protobuf MemorySet memento, and on restore
 * it resolves function ids back to entities and combines the data with a mix pass. FormEventArgs
 * builds a pass from each entity's current non-default value, and ConnectionManager supplies the
 * shared release marker that UpdateStub records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.UtilsLib;
using ProtoBuf;
using PRIRORA.AudioServer.Automation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.OscControl;
using DiskConverter = AudioServer.MixPass;
using DockingPaneProvider = AudioServer.AutoPacket;
using Resource = AudioServer.MixDataCombiner;

namespace AudioServer
{
    /// <summary>
    /// A processing block whose constructor also creates a TextFileResolver given this block; the
    /// created resolver is not kept in a field here.
    /// </summary>
    internal class MethodDictionary : ProcessingBlock
    {
        public MethodDictionary(AssignerRegularity nameToken, int reasonCount)
            : base( nameToken, reasonCount, (AutoSection) 50, (LedColourType) 5, false, false )
        {
            new TextFileResolver( nameToken, reasonCount, this );
        }
    }

    /// <summary>
    /// Supplies one shared release marker value and a type test for it; OptionsToken.UpdateStub
    /// records this marker to end a write.
    /// </summary>
    internal static class ConnectionManager
    {
        /// <summary>
        /// One instance reused for every release, so every recorded release refers to the same
        /// object.
        /// </summary>
        private static readonly ValueEventArgs nameToken = new AutomationReleaseValueEventArgs();

        public static bool AddCommand( this ValueEventArgs nameToken )
        {
            // Tests by type, so any AutomationReleaseValueEventArgs counts, not only the shared
            // instance.
            return nameToken is AutomationReleaseValueEventArgs;
        }

        public static ValueEventArgs CheckComponent()
        {
            return nameToken;
        }
    }

    /// <summary>
    /// Pending data for one entity: the latest value waits in syncObjectLength until a value at a
    /// later frame arrives, and is then committed as a (frame, value) pair into chunked history.
    /// History and pending value are read and changed under the reasonCount lock.
    /// </summary>
    internal class OptionsToken
    {
        #region Struct & Class Definitions for Tournament

        /// <summary>
        /// Immutable (frame, value) pair; protobuf fields 1 and 2 carry the frame count and the
        /// value.
        /// </summary>
        [ProtoContract]
        public struct FileTree
        {
            /// <summary>
            /// Chaining to this() makes the struct fully assigned before the auto-property setters
            /// run, which the compiler requires in a struct constructor.
            /// </summary>
            public FileTree( int nameToken, ValueEventArgs reasonCount )
                : this()
            {
                FrameCount = nameToken;
                Value = reasonCount;
            }

            [ProtoMember( 1 )]
            public int FrameCount { get; private set; }

            [ProtoMember( 2 )]
            public ValueEventArgs Value { get; private set; }
        }

        /// <summary>
        /// Serializable snapshot of an OptionsToken: the still-pending pair, if any, plus the
        /// committed history as an ordered list of chunks.
        /// </summary>
        [ProtoContract]
        public class DomainToken
        {
            #region class DirectoryEditor Definition

            /// <summary>
            /// Wraps one chunk's list so a list of chunks can be written, since protobuf cannot
            /// represent a list of lists directly.
            /// </summary>
            [ProtoContract]
            public class DirectoryEditor
            {
                /// <summary>
                /// Starts with an empty list rather than null.
                /// </summary>
                public DirectoryEditor()
                {
                    TimeAndValueList = new List<FileTree>();
                }

                /// <summary>
                /// Keeps the passed list itself; IncreaseProject relies on this to wrap earlier
                /// chunks without copying.
                /// </summary>
                public DirectoryEditor(List<FileTree> nameToken)
                {
                    TimeAndValueList = nameToken;
                }

                [ProtoMember( 1 )]
                public List<FileTree> TimeAndValueList { get; private set; }
            }
            #endregion


            /// <summary>
            /// Field 1: the pending pair, or null when nothing is pending.
            /// </summary>
            [ProtoMember( 1 )]
            private readonly FileTree? nameToken;

            /// <summary>
            /// Field 2: committed chunks, or null when nothing was ever committed.
            /// </summary>
            [ProtoMember( 2 )]
            private readonly List<DirectoryEditor> reasonCount;

            public DomainToken( FileTree? nameToken, List<DirectoryEditor> reasonCount )
            {
                this.nameToken = nameToken;
                this.reasonCount = reasonCount;
            }

            public DomainToken()
            {
            }

            public FileTree? CheckComponent
            {
                get { return nameToken; }
            }

            public List<DirectoryEditor> CleanAspect
            {
                get { return reasonCount; }
            }
        }
        #endregion class DirectoryEditor Definition

        #region Static Fields

        /// <summary>
        /// Shared by every OptionsToken: set whenever any token records a value and cleared only by
        /// CopyCondition, so it reports unsaved data across all entities.
        /// </summary>
        private static bool nameToken;

        #endregion Static Fields

        #region Instance Fields

        /// <summary>
        /// Value waiting to be committed, or null when nothing is pending; its frame is held in
        /// activeNames.
        /// </summary>
        private ValueEventArgs syncObjectLength;
        /// <summary>
        /// Backs PendingDataInWrite: true between ReplacePage and the following UpdateStub.
        /// </summary>
        private bool activeKeywords;
        private int activeNames;

        // Recreating a list every time an add happens was too slow for the case of 
        // recording info for a lot of keys, so it is built up gradually in chunks.
        private List<FileTree> colorEnabled;
        /// <summary>
        /// Holds every chunk, with colorEnabled as its last node, once more than one chunk exists;
        /// null while colorEnabled is the only chunk. Readers rely on this, so colorEnabled is not
        /// read separately when this is set.
        /// </summary>
        private LinkedList<List<FileTree>> reasonInstance;

        /// <summary>
        /// Notified through EditProject when a write starts or ends; may be null, as for tokens
        /// rebuilt by ConnectPath.
        /// </summary>
        private readonly TextFileResolver keywords;
        /// <summary>
        /// Lock for the pending value and history; the static flag and PendingDataInWrite are also
        /// changed outside it.
        /// </summary>
        private readonly object reasonCount = new object();

        #endregion Instance Fields

        #region Constructor

        public OptionsToken( TextFileResolver nameToken )
        {
            keywords = nameToken;
        }

        /// <summary>
        /// Rebuilds a token from snapshot parts. A non-null chunk list must hold at least one
        /// chunk: its last entry becomes colorEnabled, and with two or more chunks all of them, the
        /// last included, go into the linked list so the reasonInstance invariant holds.
        /// </summary>
        public OptionsToken( FileTree? nameToken, List<List<FileTree>> reasonCount,
                                    TextFileResolver syncObjectLength )
        {
            keywords = syncObjectLength;

            if( nameToken != null )
            {
                activeNames = nameToken.Value.FrameCount;
                this.syncObjectLength = nameToken.Value.Value;
            }

            if( reasonCount != null )
            {
                if( reasonCount.Count > 1 )
                {
                    reasonInstance = new LinkedList<List<FileTree>>( reasonCount );
                }

                colorEnabled = reasonCount[reasonCount.Count - 1];
            }
        }

        #endregion Constructor

        #region Movement Properties

        /// <summary>
        /// Static and shared by all tokens; set only through DeployCommand.
        /// </summary>
        public static bool AnyUnsavedPendingData
        {
            get { return nameToken; }
            private set { nameToken = value; }
        }

        public bool PendingDataInWrite
        {
            get { return activeKeywords; }
            private set { activeKeywords = value; }
        }

        #endregion Movement Properties

        #region Public Methods

        /// <summary>
        /// Enumerates committed pairs in order, then the pending pair. As this is an iterator, the
        /// lock is taken on the first MoveNext and kept by the enumerating thread until enumeration
        /// ends or the enumerator is disposed, so other threads recording values wait until then.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Method does logic. (O(n) complexity)" )]
        public IEnumerable<FileTree> BatchBuildEmulator()
        {
            lock( reasonCount )
            {
                if( reasonInstance != null )
                {
                    foreach( List<FileTree> chunk in reasonInstance )
                    {
                        foreach( FileTree entry in chunk )
                        {
                            yield return entry;
                        }
                    }
                }

                // With reasonInstance set, colorEnabled was already yielded as its last node, so
                // it is read on its own only when no linked list exists.
                if( reasonInstance == null && colorEnabled != null )
                {
                    foreach( FileTree entry in colorEnabled )
                    {
                        yield return entry;
                    }
                }

                // The pending value is yielded last with its frame, even though it is not yet
                // committed.
                if( syncObjectLength != null )
                {
                    yield return new FileTree( activeNames, syncObjectLength );
                }
            }
        }

        /// <summary>
        /// Records a value at a frame. A pending value at an earlier frame is committed first, and
        /// one at the same frame is overwritten. Example: A pending at 10, then B at 12 commits
        /// (10, A) and leaves B pending at 12; then C at 12 replaces B. A frame earlier than the
        /// pending one fails the assert.
        /// </summary>
        private void DeployCommand( ValueEventArgs nameToken, int reasonCount )
        {
            lock( this.reasonCount )
            {
                if( syncObjectLength != null )
                {
                    if( reasonCount > activeNames )
                    {
                        // Runs while this thread already holds the lock; the lock in
                        // InsertEmulator re-enters the same monitor.
                        InsertEmulator();
                    }
                    else if( reasonCount < activeNames )
                    {
                        PriroraAssert.Assert( false, "PendingDataHolder: Attempt to AddEvent at an earlier time that current pending data." );
                    }
                }

                syncObjectLength = nameToken;
                activeNames = reasonCount;
                AnyUnsavedPendingData = true;
            }
        }

        /// <summary>
        /// Starts or continues a write: records the value and calls EditProject only on the change
        /// into the write state, so many values during one write notify the resolver once.
        /// </summary>
        public void ReplacePage( ValueEventArgs nameToken, int reasonCount )
        {
            DeployCommand( nameToken, reasonCount );

            if( !PendingDataInWrite && keywords != null )
            {
                keywords.EditProject();
            }

            PendingDataInWrite = true;
        }

        /// <summary>
        /// Ends a write by recording the shared release marker at the given frame; the resolver is
        /// notified only if a write was in progress.
        /// </summary>
        public void UpdateStub( int nameToken )
        {
            DeployCommand( ConnectionManager.CheckComponent(), nameToken );

            if( PendingDataInWrite && keywords != null )
            {
                keywords.EditProject();
            }

            PendingDataInWrite = false;
        }

        /// <summary>
        /// Commits the pending value as a pair. The first chunk has capacity 10. When the current
        /// chunk's Count reaches its Capacity, the linked list is created holding it if needed and
        /// a new 100-entry chunk is appended, so Add never has to grow a list. Example: the 11th
        /// commit starts the second chunk, and the linked list then has two nodes. The caller
        /// ensures syncObjectLength is non-null; it is cleared afterwards.
        /// </summary>
        private void InsertEmulator()
        {
            lock( reasonCount )
            {
                if( colorEnabled == null )
                {
                    colorEnabled = new List<FileTree>( 10 );
                }
                else if( colorEnabled.Count == colorEnabled.Capacity )
                {
                    if( reasonInstance == null )
                    {
                        reasonInstance = new LinkedList<List<FileTree>>();
                        reasonInstance.AddLast( colorEnabled );
                    }

                    colorEnabled = new List<FileTree>( 100 );
                    reasonInstance.AddLast( colorEnabled );
                }

                colorEnabled.Add( new FileTree( activeNames, syncObjectLength ) );
                syncObjectLength = null;
            }
        }

        /// <summary>
        /// Clears the shared unsaved flag; reached through DomainFactory.ExitPackage.
        /// </summary>
        internal static void CopyCondition()
        {
            AnyUnsavedPendingData = false;
        }

        /// <summary>
        /// Builds a snapshot under the lock. Earlier chunks are wrapped without copying, since
        /// appends only go to colorEnabled. The last chunk is copied so later appends do not change
        /// the snapshot. Example: with three chunks, indexes 0 and 1 are wrapped as they are, and
        /// index 2, which is colorEnabled, is swapped for the copy.
        /// </summary>
        public DomainToken IncreaseProject()
        {
            FileTree? current = null;
            List<DomainToken.DirectoryEditor> chunks = null;

            lock( reasonCount )
            {
                if( syncObjectLength != null )
                {
                    current = new FileTree( activeNames, syncObjectLength );
                }

                if( colorEnabled != null )
                {
                    DomainToken.DirectoryEditor lastChunk = new DomainToken.DirectoryEditor( new List<FileTree>( colorEnabled ) );

                    if( reasonInstance != null )
                    {
                        int chunkCount = reasonInstance.Count;
                        int index = 0;

                        chunks = new List<DomainToken.DirectoryEditor>( chunkCount );

                        foreach( List<FileTree> list in reasonInstance )
                        {
                            chunks.Add( ( index < ( chunkCount - 1 ) ) ? new DomainToken.DirectoryEditor( list ) : lastChunk );
                            index++;
                        }
                    }
                    else
                    {
                        chunks = new List<DomainToken.DirectoryEditor> { lastChunk };
                    }
                }
            }

            // Built outside the lock from the captured pieces, either of which may be null.
            return new DomainToken( current, chunks );
        }

        /// <summary>
        /// Inverse of IncreaseProject: unwraps each chunk back to its list and rebuilds the token
        /// with the given resolver. A null chunk list stays null, giving a token with no history.
        /// </summary>
        public static OptionsToken ListMemory( DomainToken nameToken, TextFileResolver reasonCount )
        {
            List<DomainToken.DirectoryEditor> chunks = nameToken.CleanAspect;
            List<List<FileTree>> lists = chunks == null ? null : new List<List<FileTree>>( chunks.Count );

            if( chunks != null )
            {
                foreach( DomainToken.DirectoryEditor chunk in chunks )
                {
                    lists.Add( chunk.TimeAndValueList );
                }
            }

            return new OptionsToken( nameToken.CheckComponent, lists, reasonCount );
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Tracks which entities hold pending data and raises an event when that state changes. It also
    /// saves or restores all pending data through MemorySet, and uses its dictionary as its own
    /// lock.
    /// </summary>
    internal class DomainFactory
    {
        #region Instance Fields

        private readonly AutomationSystem reasonCount;
        private readonly Resource syncObjectLength;
        /// <summary>
        /// Dirty flag, set by any add, take or removal; ListMemory reports it and ExitPackage
        /// clears it.
        /// </summary>
        private bool activeKeywords;
        /// <summary>
        /// Backs BatchBuildEmulator: whether any entity currently has pending data.
        /// </summary>
        private bool colorEnabled;
        private Dictionary<AutomatedEntity, OptionsToken> reasonInstance = new Dictionary<AutomatedEntity, OptionsToken>();

        #endregion Instance Fields

        #region Static Fields

        private static readonly SeverityTraceSource nameToken = new SeverityTraceSource( "PendingDataManager", SourceLevels.Information );

        #endregion Static Fields

        #region Events

        /// <summary>
        /// Raised by DisposeStream each time BatchBuildEmulator changes value.
        /// </summary>
        public event EventHandler activeNames;

        #endregion Events

        #region Constructor

        public DomainFactory( AutomationSystem nameToken )
        {
            reasonCount = nameToken;
            syncObjectLength = new Resource();
        }

        #endregion Constructor

        #region Methods

        private void DisposeStream()
        {
            // Copying the delegate first stops a concurrent unsubscribe between the null check and
            // the call from causing a NullReferenceException.
            var handler = activeNames;

            if( handler != null )
            {
                handler( this, EventArgs.Empty );
            }
        }

        #endregion Methods

        #region State Properties

        /// <summary>
        /// Assigning the current value does nothing, so the event fires only on a real change; it
        /// is set outside any lock.
        /// </summary>
        public bool BatchBuildEmulator
        {
            get { return colorEnabled; }
            set
            {
                if( value != colorEnabled )
                {
                    colorEnabled = value;
                    DisposeStream();
                }
            }
        }

        #endregion State Properties

        #region Public Methods

        /// <summary>
        /// Adds or replaces the token for an entity; a second call for the same entity overwrites
        /// the first.
        /// </summary>
        internal void DeployCommand( AutomatedEntity nameToken, OptionsToken reasonCount )
        {
            lock( reasonInstance )
            {
                reasonInstance[nameToken] = reasonCount;
            }

            BatchBuildEmulator = true;
            activeKeywords = true;
        }

        /// <summary>
        /// Takes every pending token and empties the map in one locked step, so entries added
        /// afterwards belong to the next take. ResetPendingData is called on each entity outside
        /// the lock.
        /// </summary>
        internal Dictionary<AutomatedEntity, OptionsToken> ReplacePage()
        {
            Dictionary<AutomatedEntity, OptionsToken> pending;
            lock( reasonInstance )
            {
                pending = new Dictionary<AutomatedEntity, OptionsToken>( reasonInstance );
                reasonInstance.Clear();
            }
            BatchBuildEmulator = false;

            foreach( KeyValuePair<AutomatedEntity, OptionsToken> pair in pending )
            {
                pair.Key.ResetPendingData();
            }

            activeKeywords = true;
            return pending;
        }

        /// <summary>
        /// Returns a copied key array, so the caller can iterate while the map changes.
        /// </summary>
        internal IReadOnlyList<AutomatedEntity> UpdateStub()
        {
            AutomatedEntity[] keys;

            lock( reasonInstance )
            {
                keys = reasonInstance.Keys.ToArray();
            }

            return keys;
        }

        /// <summary>
        /// Removes one entity's token. The flag is cleared whenever the map is left empty, even if
        /// the entity was absent. The entity is reset and the dirty flag set only when something
        /// was removed.
        /// </summary>
        internal void InsertEmulator( AutomatedEntity nameToken )
        {
            bool anyLeft;
            bool removed;

            lock( reasonInstance )
            {
                removed = reasonInstance.Remove( nameToken );
                anyLeft = ( reasonInstance.Count > 0 );
            }

            if( !anyLeft )
            {
                BatchBuildEmulator = false;
            }

            if( removed )
            {
                nameToken.ResetPendingData();
                activeKeywords = true;
            }
        }

        /// <summary>
        /// Name of a pass rebuilt from saved data: for a pass named Main it gives
        /// Recovered:"Main"+Pending followed by the time in DateTime's default string form.
        /// </summary>
        private string CopyCondition( string nameToken, DateTime reasonCount )
        {
            return "Recovered:\"" + nameToken + "\"+Pending " + reasonCount;
        }

        /// <summary>
        /// Applies restored pending data. Returns early, with a trace, when there is no data, no
        /// current mix pass or no start frame (activeNames). Otherwise it adds entities without a
        /// tournament index to the tournament and has the combiner merge the data with the given
        /// pass from that start frame. The result is stored together with the modes and the bool[]
        /// map. From InsertControl, activeNames is PublishDockingPane, colorEnabled is
        /// ClearDatabase, reasonInstance is SplitAction and keywords is the save time.
        /// </summary>
        private void IncreaseProject( IReadOnlyDictionary<AutomatedEntity, OptionsToken> nameToken, DiskConverter reasonCount,
                                               IReadOnlyDictionary<AutoBlock, AutomationMode> syncObjectLength,
                                               IReadOnlyDictionary<AssignerRegularity, bool[]> activeKeywords,
                                               int? activeNames, int? colorEnabled, int reasonInstance, DateTime keywords )
        {
            if( nameToken == null || nameToken.Count == 0 )
            {
                DomainFactory.nameToken.TraceEvent( TraceEventType.Verbose, 0, "ProcessLoadedPendingData found no pending values to process." );
                return;
            }

            if( reasonCount == null )
            {
                DomainFactory.nameToken.TraceEvent( TraceEventType.Warning, 0, "ProcessLoadedPendingData has pending data, but no Current MixPass." );
                return;
            }

            if( !activeNames.HasValue )
            {
                DomainFactory.nameToken.TraceEvent( TraceEventType.Information, 0, "ProcessLoadedPendingData has pending data, but no Pass Start Time." );
                return;
            }

            // Checked only after the early returns, so a missing mode map is allowed when there is
            // nothing to combine.
            PriroraAssert.Assert( syncObjectLength != null );

            List<AutomatedEntity> unassigned = new List<AutomatedEntity>();

            foreach( AutomatedEntity entity in nameToken.Keys )
            {
                // TournamentIndex -1 marks an entity not yet in the tournament; such entities are
                // added before combining.
                if( entity.TournamentIndex == -1 )
                {
                    unassigned.Add( entity );
                }
            }

            {
                int count;
                // The added count is not used.
                this.reasonCount.Tournament.AddElements( unassigned, out count );

                string passName = CopyCondition( reasonCount.MixPassName, keywords );

                DiskConverter mixPass = this.syncObjectLength.CombinePendingData( reasonCount, nameToken, activeNames.Value, reasonInstance, colorEnabled,
                                                                    syncObjectLength, passName );
                this.reasonCount.MixPassStore.ReplaceVector( mixPass, syncObjectLength, activeKeywords );

                DomainFactory.nameToken.TraceEvent( TraceEventType.Information, 0,
                                           "ProcessLoadedPendingData combined loaded pending values for {0} stream(s) with '{1}' to make MixPass '{2}'.",
                                           nameToken.Count, reasonCount.MixPassName, passName );
            }
        }

        /// <summary>
        /// True when this manager changed, or any OptionsToken recorded a value, since the last
        /// ExitPackage.
        /// </summary>
        internal bool ListMemory()
        {
            return ( activeKeywords || OptionsToken.AnyUnsavedPendingData );
        }

        /// <summary>
        /// Clears both flags that ListMemory reads.
        /// </summary>
        internal void ExitPackage()
        {
            activeKeywords = false;
            OptionsToken.CopyCondition();
        }

        /// <summary>
        /// Restores from a memento: resolves its entries to entities, then passes the memento's
        /// fields to IncreaseProject. A null memento throws here.
        /// </summary>
        internal void InsertControl( MemorySet nameToken, DiskConverter reasonCount )
        {
            if( nameToken == null )
            {
                throw new NullReferenceException( "PendingDataManager: Memento is null." );
            }

            IncreaseProject( ConnectPath( nameToken ), reasonCount, nameToken.ProcessStub, nameToken.OpenProject, nameToken.PublishDockingPane, nameToken.ClearDatabase,
                                nameToken.SplitAction, nameToken.OrderProcess );
        }

        /// <summary>
        /// Drops all pending data, resetting each entity; the taken map is discarded.
        /// </summary>
        internal void FormatStream()
        {
            ReplacePage();
        }

        #endregion Public Methods

        #region Mementos

        /// <summary>
        /// Copies the pending map under the lock, then snapshots each token outside it, and each
        /// IncreaseProject call takes that token's own lock. The memento also stores the block
        /// modes, TextFileResolver's bool[] map, the player's ExitPackage value, the section start
        /// and current frame counts, and the local time.
        /// </summary>
        public MemorySet ExtractControl()
        {
            Dictionary<AutomatedEntity, OptionsToken> snapshot;

            lock( reasonInstance )
            {
                snapshot = new Dictionary<AutomatedEntity, OptionsToken>( reasonInstance );
            }

            List<KeyValuePair<FunctionId, OptionsToken.DomainToken>> entries = new List<KeyValuePair<FunctionId, OptionsToken.DomainToken>>( snapshot.Count );

            foreach( KeyValuePair<AutomatedEntity, OptionsToken> pair in snapshot )
            {
                entries.Add( new KeyValuePair<FunctionId, OptionsToken.DomainToken>( pair.Key.GetFunctionId(), pair.Value.IncreaseProject() ) );
            }

            AutomationSystem system = reasonCount;

            return new MemorySet( entries, system.AutomationModeManager.GetModesForBlocks(), TextFileResolver.DisconnectFunction(), system.AutomationPlayer.ExitPackage,
                                            reasonCount.SectionStartFrameCount, reasonCount.CurrentFrameCount, DateTime.Now );
        }

        /// <summary>
        /// Rebuilds the entity map from a memento. Entries whose FunctionId no longer resolves are
        /// traced and skipped. Tokens are rebuilt without a resolver, so they never call
        /// EditProject. Dictionary.Add throws if two entries resolve to the same entity.
        /// </summary>
        public static Dictionary<AutomatedEntity, OptionsToken> ConnectPath( MemorySet nameToken )
        {
            List<KeyValuePair<FunctionId, OptionsToken.DomainToken>> entries = nameToken.DisconnectPartition;
            Dictionary<AutomatedEntity, OptionsToken> result = new Dictionary<AutomatedEntity, OptionsToken>( entries.Count );

            foreach( KeyValuePair<FunctionId, OptionsToken.DomainToken> pair in entries )
            {
                FunctionId functionId = pair.Key;
                OptionsToken.DomainToken data = pair.Value;

                string error;
                AutomatedEntity entity = WindowTable.OrderResource( functionId, out error );

                if( entity == null )
                {
                    DomainFactory.nameToken.TraceEvent( TraceEventType.Verbose, 0, "BuildPendingDataFromMemento failed to find AutomatedEntity for {0}: {1}.", functionId, error );
                    continue;
                }

                result.Add( entity, OptionsToken.ListMemory( data, null ) );
            }

            return result;
        }

        #region class MemorySet Definition

        /// <summary>
        /// Protobuf memento of all pending data: members 1 to 7 are the fields below, and the
        /// properties expose them for IncreaseProject.
        /// </summary>
        [ProtoContract]
        public class MemorySet : ProjectMemento
        {
            #region Instance Fields

            /// <summary>
            /// Entity id and token snapshot pairs, kept as a list in capture order.
            /// </summary>
            [ProtoMember( 1 )]
            private readonly List<KeyValuePair<FunctionId, OptionsToken.DomainToken>> nextKeywords;

            [ProtoMember( 2 )]
            private readonly Dictionary<AutoBlock, AutomationMode> nameInstance;

            /// <summary>
            /// From AutomationPlayer.ExitPackage; read back as PublishDockingPane and used as the
            /// start frame, so null skips the restore.
            /// </summary>
            [ProtoMember( 3 )]
            private int? windowCollection;

            /// <summary>
            /// Section start frame count, read back as ClearDatabase.
            /// </summary>
            [ProtoMember( 4 )]
            private int? generatorList;

            /// <summary>
            /// Current frame count, read back as SplitAction.
            /// </summary>
            [ProtoMember( 5 )]
            private int managerList;

            /// <summary>
            /// Local save time, used in the recovered pass name.
            /// </summary>
            [ProtoMember( 6 )]
            private DateTime uriInitialized;

            [ProtoMember( 7 )]
            private Dictionary<AssignerRegularity, bool[]> activeSyncObject;

            #endregion Instance Fields

            public MemorySet( List<KeyValuePair<FunctionId, OptionsToken.DomainToken>> nameToken, Dictionary<AutoBlock, AutomationMode> reasonCount,
                              Dictionary<AssignerRegularity, bool[]> syncObjectLength, int? activeKeywords, int? activeNames, int colorEnabled,
                              DateTime reasonInstance )
            {
                nextKeywords = nameToken;
                nameInstance = reasonCount;
                activeSyncObject = syncObjectLength;
                windowCollection = activeKeywords;
                generatorList = activeNames;
                managerList = colorEnabled;
                uriInitialized = reasonInstance;
            }

            /// <summary>
            /// Starts with empty collections and DateTime.MinValue; both nullable frame fields stay
            /// null, so restoring a memento left at these defaults does nothing.
            /// </summary>
            public MemorySet()
            {
                nextKeywords = new List<KeyValuePair<FunctionId, OptionsToken.DomainToken>>();
                nameInstance = new Dictionary<AutoBlock, AutomationMode>();
                activeSyncObject = new Dictionary<AssignerRegularity, bool[]>();
                managerList = -1073741824;
                uriInitialized = DateTime.MinValue;
            }

            #region Movement Properties

            public List<KeyValuePair<FunctionId, OptionsToken.DomainToken>> DisconnectPartition
            {
                get { return nextKeywords; }
            }

            public IReadOnlyDictionary<AutoBlock, AutomationMode> ProcessStub
            {
                get { return nameInstance; }
            }

            public int? PublishDockingPane
            {
                get { return windowCollection; }
            }

            public int? ClearDatabase
            {
                get { return generatorList; }
            }

            public int SplitAction
            {
                get { return managerList; }
            }

            public DateTime OrderProcess
            {
                get { return uriInitialized; }
            }

            public IReadOnlyDictionary<AssignerRegularity, bool[]> OpenProject
            {
                get { return activeSyncObject; }
            }

            #endregion Movement Properties
        }
        #endregion class MemorySet Definition

        #endregion Mementos
    }

    /// <summary>
    /// Builds a mix pass from each entity's current ungrouped value, one slot per tournament index.
    /// </summary>
    internal class FormEventArgs
    {
        #region Fields

        private readonly AutomationSystem nameToken;

        #endregion Fields

        #region Constructor

        public FormEventArgs( AutomationSystem nameToken )
        {
            this.nameToken = nameToken;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Reads values under the system's sync root and skips those equal to the entity's default,
        /// then adds new entities to the tournament outside the lock. The array is sized to the
        /// tournament count and filled by index, so slots of entities at their default stay null.
        /// Example: a count of 4 with only index 2 non-default gives four slots holding one
        /// provider.
        /// </summary>
        public DiskConverter AddCommand( string nameToken )
        {
            IReadOnlyCollection<AutomatedEntity> entities;
            object syncRoot;

            // Returns the entity collection together with the lock object that guards it.
            this.nameToken.OrderProject( out entities, out syncRoot );

            List<AutomatedEntity> unassigned = new List<AutomatedEntity>();
            Dictionary<AutomatedEntity, ValueEventArgs> values = new Dictionary<AutomatedEntity, ValueEventArgs>();

            int count;
            DockingPaneProvider[] providers;

            lock( syncRoot )
            {
                foreach( AutomatedEntity entity in entities )
                {
                    ValueEventArgs value = entity.GetCurrentUngroupedValue();

                    // Entities at their default are neither recorded nor added to the tournament.
                    if( value.Equals( entity.GetDefaultValue() ) )
                    {
                        continue;
                    }

                    values.Add( entity, value );

                    if( entity.TournamentIndex == -1 )
                    {
                        unassigned.Add( entity );
                    }
                }
            }

            if( unassigned.Count > 0 )
            {
                int added;
                this.nameToken.Tournament.AddElements( unassigned, out added );
            }

            // Count and indexes are read after AddElements, so they reflect that call.
            count = this.nameToken.Tournament.Count;
            providers = new DockingPaneProvider[count];

            foreach( KeyValuePair<AutomatedEntity, ValueEventArgs> pair in values )
            {
                int index = pair.Key.TournamentIndex;

                // An index outside the array fails the assert, and that entity is left out of the
                // pass.
                if( index == -1 || index >= count )
                {
                    PriroraAssert.Assert( false, "StaticMixPassBuilder.BuildStaticPass received unexpected TournamentIndex " + index );
                    continue;
                }

                providers[index] = new DockingPaneProvider( -1073741824, pair.Value );
            }

            return new DiskConverter( providers, nameToken, null );
        }
        #endregion Public Methods
    }
}
