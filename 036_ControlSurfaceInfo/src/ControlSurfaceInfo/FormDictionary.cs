/*
 * Keeps one PluginDictionary per tile ID, built from a factory that DisconnectAspect registers for
 * each TileType. The constructor adds a TIleinfo command group; its MONitor command calls
 * DisableWindow, which assigns an EventAssignerControl. Each DisplayChanged event from that
 * control starts a separate task running CheckAndAddTiles. That task builds objects for newly
 * reported tile IDs and raises filterInitialized before processing the first tile list. It also
 * asks the assigner to remake remote-panel assignments when a known ID is reported again. Both
 * maps are guarded by tileCheckTaskSync, which also serializes overlapping check tasks and the
 * SHOW listing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ControlSurfaceInfo
{
    public class FormDictionary
    {
        /// <summary>
        /// Maps each tile ID to the object built for it. An entry is added only when the factory
        /// returns non-null, so failed or unregistered tiles are tried again on the next list.
        /// </summary>
        private readonly Dictionary<int, PluginDictionary> tileInfoDictionary =
            new Dictionary<int, PluginDictionary>();

        private readonly object tileCheckTaskSync = new object();

        /// <summary>
        /// Holds one factory per tile type. The first registration for a type wins.
        /// </summary>
        private readonly Dictionary<TileType, MethodType> tileInfoConstructors =
            new Dictionary<TileType, MethodType>();

        /// <summary>
        /// Set true only after filterInitialized has been raised without throwing. If a handler
        /// throws, the catch below skips this flag, and the next list raises the event again.
        /// </summary>
        private bool firstLoop;

        public delegate PluginDictionary MethodType(TileValueEventArgs tile);

        public FormDictionary()
        {
            // FormatProcess has an empty body, so this line's work lies in fetching
            // Singleton<ToolboxOptions>.Instance.
            AddCommands();
            (Singleton<ToolboxOptions>.Instance).FormatProcess();
        }

        public event Action filterInitialized;

        /// <summary>
        /// Inside this class, Debug names this trace source, not System.Diagnostics.Debug.
        /// </summary>
        private static SeverityTraceSource Debug = new SeverityTraceSource("TileInfo", true);

        /// <summary>
        /// Registers under the shared lock; a duplicate type keeps the existing factory. Tiles of
        /// this type reported before registration are built only if a later list includes them
        /// again.
        /// </summary>
        public void DisconnectAspect(TileType nextPropStore, MethodType syncObjectCache)
        {
            lock (this.tileCheckTaskSync)
            {
                if (!this.tileInfoConstructors.ContainsKey(nextPropStore)) 
                    this.tileInfoConstructors.Add(nextPropStore, syncObjectCache);
            }
        }

        private void AddCommands()
        {
            var cmdInterpAddin = new PartitionSerializer("TIleinfo", "Tile info diagnostics");
            cmdInterpAddin.CheckMenuItem(
                new TreeNodeSerializer(
                    "MONitor", "Assign the tile monitor", OnMonitorCommand));

            cmdInterpAddin.CheckMenuItem(
                new TreeNodeSerializer(
                    "SHOW", "Show the tile list", ShowTileList));

            Singleton<PathConverter>.Instance.AddAddin(cmdInterpAddin);
        }

        private void OnMonitorCommand()
        {
            DisableWindow();
        }

        /// <summary>
        /// Prints each known ID left-aligned in an eight-character column. Holding the lock means
        /// the map is never read while a check task is adding to it.
        /// </summary>
        private void ShowTileList()
        {
            lock (this.tileCheckTaskSync)
            {
                Console.WriteLine("TileId");
                foreach (var vdp in tileInfoDictionary)
                {
                    Console.WriteLine("{0,-8}", vdp.Key);
                }
            }
        }

        /// <summary>
        /// Each call builds a new control and adds a new subscription, so calling it twice gives
        /// two subscriptions.
        /// </summary>
        public void DisableWindow()
        {
            var debugMonitorFunc = new EventAssignerControl(
                "Tile Information Monitor",
                AssignerRegularity.Serial,
                0,
                0);

            debugMonitorFunc.DisplayChanged += OnTileInformationChanged;
            Assigner.TheAssigner.AssignByName(
                debugMonitorFunc,
                "Tile Information",
                AssignerRegularity.Serial,
                0,
                0,
                AssignerFunctionLocation.TileInfo);
        }

        private void OnTileInformationChanged(object sender, ValueEventArgs e)
        {
            // Runs the check on a separate task so the display callback returns at once.
            // Overlapping tasks wait on tileCheckTaskSync and run one after another.
            Task.Factory.StartNew(CheckAndAddTiles, e);
        }

        private void CheckAndAddTiles(object state)
        {
            try
            {
                // Paired with ExitActivator in the finally block, so the exit call runs even when
                // the check throws.
                ToolbarEventArgsServerLayout.DisableWindow("CheckAndAddTilesTask");
                lock (this.tileCheckTaskSync)
                {
                    // Events carrying any other argument type are ignored without tracing.
                    var tileList = state as TileListValueEventArgs;

                    if (tileList != null)
                    {
                        Debug.TraceEvent(TraceEventType.Information, 0, "CHECKING FOR TILES....");
                        if (!this.firstLoop)
                        {
                            // Copying the delegate before the null check avoids a race with
                            // unsubscription. The handlers run while the lock is held.
                            Action localHandler = filterInitialized;
                            if (localHandler != null)
                            {
                                localHandler();
                            }
                            this.firstLoop = true;
                        }

                        // Set when any reported ID is already known, so the remake happens once
                        // per list. For example, IDs 3 (known) and 7 (new) add 7 and trigger one
                        // remake.
                        bool remakeRemote = false;
                        foreach (var tve in tileList.TileList)
                        {
                            if (!tileInfoDictionary.ContainsKey(tve.TileId))
                            {
                                if (tileInfoConstructors.ContainsKey(tve.TileType))
                                {
                                    Debug.TraceEvent(TraceEventType.Information, 0,
                                        "Configuring tile ID:{0} Type:{1}...",
                                        tve.TileId,
                                        tve.TileType);

                                    // An exception from the factory ends this list: tiles added
                                    // earlier are kept, and no remake runs.
                                    var newTile = tileInfoConstructors[tve.TileType](tve);

                                    if (newTile != null)
                                    {
                                        tileInfoDictionary.Add(tve.TileId, newTile);
                                    }
                                    else
                                    {
                                        Debug.TraceEvent(TraceEventType.Error, 0,
                                            "Configuring tile ID:{0} Type:{1} failed.",
                                            tve.TileId,
                                            tve.TileType);
                                    }
                                    
                                }
                                else
                                {
                                    Debug.TraceEvent(TraceEventType.Information, 0,
                                        "No method registed to configure tile Type:{0}",
                                        tve.TileType);
                                }
                            }
                            else
                            {
                                Debug.TraceEvent(TraceEventType.Information, 0,
                                    "Tile ID:{0} Type{1} returns.",
                                    tve.TileId,
                                    tve.TileType);

                                remakeRemote = true;
                            }
                        }

                        if (remakeRemote)
                        {
                            Assigner.TheAssigner.RemakeRemoteAssignmentsForLocation(
                                ServerLocation.RemotePanel);
                        }

                        Debug.TraceEvent(TraceEventType.Information, 0, "TILE CHECKING DONE.");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.TraceEvent(TraceEventType.Error, 0, @"CheckAndAddTilesTask {0}", ex);
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }
    }
}
