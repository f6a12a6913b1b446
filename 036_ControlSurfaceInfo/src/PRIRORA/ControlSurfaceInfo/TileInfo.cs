/*
 * Tracks which control-surface tiles have been configured and passes each new tile to a callback
 * registered for its type. MonitorControlSurfaceTiles assigns an event control to the "Tile
 * Information" network function, and each display change is handed to a thread-pool task that runs
 * UpdateStub. Under _syncObject, UpdateStub raises Configure on the first tile list and calls the
 * type callback for each unseen tile. It then stores each returned TileAssignment by tile ID.
 * Tiles that are already stored count as returning, and they trigger the constructor's action for
 * the audio server. Callback registration, tile checks and the SHOW command all share that lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Options;

namespace PRIRORA.ControlSurfaceInfo
{
    /// <summary>
    /// The <see cref="TileInfo"/> class manages registration of tiles configured on the control-surface.
    /// It receives tile objects from the <see cref="Assigner"/> that has assigned subscribed to
    /// <see cref="MonitorControlSurfaceTiles"/>.
    /// </summary>
    public class TileInfo
    {
        private static readonly SeverityTraceSource Source = new SeverityTraceSource(nameof(TileInfo));

        /// <summary>
        /// Maps a tile ID to the assignment that its type callback returned. Only non-null results
        /// are stored, so a tile whose callback failed is tried again when a later list includes
        /// it.
        /// </summary>
        private readonly Dictionary<int, TileAssignment> _addedTiles = new Dictionary<int, TileAssignment>();
        private readonly object _syncObject = new object();
        /// <summary>
        /// Holds one callback per tile type: the first registration for a type wins, and later ones
        /// are ignored.
        /// </summary>
        private readonly Dictionary<TileType, TileAddedCallback> _tileCallbacks = new Dictionary<TileType, TileAddedCallback>();
        /// <summary>
        /// Invoked with ServerLocation.AudioServer after any tile list that contains at least one
        /// already-stored tile; it may be null.
        /// </summary>
        private readonly Action<ServerLocation> _foundReturningTileAction;
        /// <summary>
        /// Set once Configure has been raised, so the event fires only for the first tile list
        /// received, even if that list is empty.
        /// </summary>
        private bool _foundFirstTile;

        /// <summary>
        /// Callback signature for tile callbacks.
        /// </summary>
        /// <param name="tile">Tile argument.</param>
        /// <returns>The tile assignment, or null on failure.</returns>
        public delegate TileAssignment TileAddedCallback(TileValueEventArgs tile);

        /// <summary>
        /// Event raised when tiles have been initially configured.
        /// The parameter 1 argument is empty event args.
        /// </summary>
        public event EventHandler Configure;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="foundReturningTileAction"></param>
        public TileInfo(Action<ServerLocation> foundReturningTileAction)
        {
            // Init has an empty body, so the call only touches Instance, which makes sure the
            // test-mode function and its commands exist; tile monitoring waits for
            // MonitorControlSurfaceTiles.
            this.RegisterCommandTree();

            Singleton<TileTestMode>.Instance.Init();
            _foundReturningTileAction = foundReturningTileAction;
        }

        /// <summary>
        /// Carries the owner and the event args, so the task started in ReplacePage can run
        /// UpdateStub off the event thread.
        /// </summary>
        private sealed class BuilderStream
        {
            public TileInfo m_owner;
            public ValueEventArgs m_e;

            internal void CheckComponent()
            {
                m_owner.UpdateStub(m_e);
            }
        }

        private void RegisterCommandTree()
        {
            var cmdLevel = new CmdLevel(@"TileInfo", @"Tile info diagnostics");

            // MONitor starts monitoring on demand, just as MonitorControlSurfaceTiles does; each
            // use creates and assigns a new monitor control.
            cmdLevel.AddCmd(new Cmd(@"MONitor", @"Assign the tile monitor", this.BatchBuildEmulator));
            cmdLevel.AddCmd(new Cmd(@"SHOW", @"Show the tile list", this.DeployCommand));

            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        private void BatchBuildEmulator()
        {
            this.MonitorControlSurfaceTiles();
        }

        private void DeployCommand()
        {
            Console.WriteLine(@"TileId");
            // Enumerates under _syncObject, so it cannot run while a tile check is adding
            // entries.
            lock (_syncObject)
            {
                foreach (var entry in _addedTiles)
                {
                    // Left-aligns each ID in an 8-character column, so tile 42 prints as "42"
                    // followed by six spaces.
                    Console.WriteLine("{0,-8}", entry.Key);
                }
            }
        }

        /// <summary>
        /// Start the process for receiving tile arrival notifications from the server.
        /// </summary>
        public void MonitorControlSurfaceTiles()
        {
            var controlSurfaceConfigTreeEvent = new EventAssignerControl(@"Tile Information Monitor", AssignerRegularity.PerConsole, 0, 0);
            controlSurfaceConfigTreeEvent.DisplayChanged += ReplacePage;

            // Control Room Core family builds take the tile list from the current server, and
            // other builds take it from the control surface.
            var location = Options.Options.IsControlRoomCoreFamily ? AssignerFunctionLocation.CurrentServer : AssignerFunctionLocation.ControlSurface;

            Assigner.TheAssigner.AssignById(controlSurfaceConfigTreeEvent, new NetworkFunctionId(@"Tile Information", AssignerRegularity.PerConsole, 0, 0, location));
        }

        private void ReplacePage(object sender, ValueEventArgs e)
        {
            // Because processing runs on a pool task, the handler returns at once. Tasks from
            // rapid changes wait on _syncObject and are not guaranteed to run in arrival order.
            Task.Run(new Action(new BuilderStream {m_owner = this, m_e = e}.CheckComponent));
        }

        private void UpdateStub(ValueEventArgs e)
        {
            try
            {
                // Names the worker thread for diagnostics; the finally block clears the name so
                // the pooled thread does not keep it.
                ThreadManager.AddAndSetDebugName("CheckAndAddTilesTask");

                // Interlocking to prevent multiple calls to this function:
                lock (this._syncObject)
                {
                    // Event args of any other type are ignored.
                    if (e is TileListValueEventArgs myEvent)
                    {
                        Source.TraceEvent(TraceEventType.Information, 0, "CHECKING FOR TILES....");
                        // Raise the event
                        if (!this._foundFirstTile)
                        {
                            this.Configure?.Invoke(this, EventArgs.Empty);
                            this._foundFirstTile = true;
                        }

                        var returningTileFound = false;
                        foreach (var tile in myEvent.TileList)
                        {
                            // For an unseen ID, the tile's type must already have a registered
                            // callback; otherwise the tile is only logged and is considered again
                            // in a later list.
                            if (!this._addedTiles.ContainsKey(tile.TileId))
                            {
                                if (_tileCallbacks.ContainsKey(tile.TileType))
                                {
                                    Source.TraceEvent(TraceEventType.Information, 0, @"Configuring tile ID:{0} Type:{1}...", tile.TileId, tile.TileType);

                                    // The callback runs while _syncObject is held, so it must not
                                    // wait on another thread that needs this lock, such as a
                                    // thread calling RegisterTileAddedCallback.
                                    var tileAssignment = this._tileCallbacks[tile.TileType](tile);
                                    if (tileAssignment != null)
                                    {
                                        _addedTiles.Add(tile.TileId, tileAssignment);
                                    }
                                    else
                                    {
                                        Source.TraceEvent(TraceEventType.Error, 0, @"Configuring tile ID:{0} Type:{1} failed.", tile.TileId, tile.TileType);
                                    }
                                }
                                else
                                {
                                    Source.TraceEvent(TraceEventType.Information, 0, @"No method registered to configure tile Type:{0}", tile.TileType);
                                }
                            }
                            else
                            {
                                Source.TraceEvent(TraceEventType.Information, 0, $@"Tile ID:{tile.TileId} Type{tile.TileType} returns.");
                                returningTileFound = true;
                            }
                        }

                        // Example: tile 1 was added earlier and a list of tiles 1 and 2 arrives.
                        // Tile 2 is configured, and because tile 1 returned, the action is invoked
                        // once for the whole list.
                        if (returningTileFound)
                        {
                            this._foundReturningTileAction?.Invoke(ServerLocation.AudioServer);
                        }

                        Source.TraceEvent(TraceEventType.Information, 0, @"TILE CHECKING DONE.");
                    }
                }
            }
            catch (Exception ex)
            {
                Source.TraceEvent(TraceEventType.Error, 0, "CheckAndAddTilesTask {0}", ex);
                // Exceptions are always logged, but they are rethrown only when the process is set
                // to terminate on unhandled exceptions; otherwise they are swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Register a callback for a tile type.
        /// </summary>
        /// <param name="tileType">Tile type.</param>
        /// <param name="callback">Callback.</param>
        public void RegisterTileAddedCallback(TileType tileType, TileAddedCallback callback)
        {
            // Shares the lock with tile checks, so a callback registered during a check takes
            // effect from the next list onward.
            lock (_syncObject)
            {
                if (!_tileCallbacks.ContainsKey(tileType))
                {
                    _tileCallbacks.Add(tileType, callback);
                }
            }
        }
    }
}
