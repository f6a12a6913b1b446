/*
 * Keeps one PackageLayout per tile ID, each built by a factory registered for the tile's TileType.
 * The constructor registers the "TIleinfo" command group (MONitor, SHOW) and reads the
 * ToolboxSettings singleton. DisableNode, reached directly or through MONitor, assigns an event
 * control whose display changes start a background FindDockingPane task. That task walks the
 * reported tile list and creates layouts for new IDs. It raises nameHandle once on the first list
 * and asks the assigner to remake tile-assigned assignments when a known ID reappears. The tile
 * dictionary, the factory dictionary and the first-list flag are all used under the idInstance
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using System.Threading.Tasks;
using USBTiles;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace ControlSurfaceInfo
{
    public class QueueCollection
    {
        /// <summary>
        /// The method type for creating a PackageLayout, overridden by 
        /// specific classes to create different subclasses of TileInf or ElectricInfo.
        /// </summary>
        public delegate PackageLayout Bookmark(TileValueEventArgs tile);

        public QueueCollection()
        {
            DisconnectServer();
            // JoinActivity has an empty body, so the only effect of this line is reading
            // ToolboxSettings.Instance.
            ToolboxSettings.Instance.JoinActivity();
        }

        /// <summary>
        /// Have to have this since TileInfo isn't a subclass of AssignerFunction.
        /// </summary>
        public event Action nameHandle
        {
            add
            {
                // Lock-free subscribe: read the current delegate, build the combined one, and swap
                // it in only if nobody changed the field meanwhile; otherwise retry with the value
                // just seen.
                Action sessionPosition = onThatGround;
                Action idInstance;
                do
                {
                    idInstance = sessionPosition;
                    Action userDataAvailable = (Action)
                        Delegate.Combine(idInstance, value);
                    // CompareExchange returns the value it found. That value equals idInstance
                    // only when the swap took effect, which ends the loop.
                    sessionPosition = System.Threading.Interlocked.CompareExchange(
                        ref onThatGround, userDataAvailable, idInstance);
                } while (sessionPosition != idInstance);
            }
            remove
            {
                // Same retry loop as add. Removing a handler that was never added leaves the
                // delegate unchanged.
                Action sessionPosition = onThatGround;
                Action idInstance;
                do
                {
                    idInstance = sessionPosition;
                    Action userDataAvailable = (Action)
                        Delegate.Remove(idInstance, value);
                    sessionPosition = Interlocked.CompareExchange(ref onThatGround, userDataAvailable, idInstance);
                } while (sessionPosition != idInstance);
            }
        }

        /// <summary>
        /// Add a method that creates a form of a PackageLayout.
        /// </summary>
        /// <param name="childHandler">The tile type.</param>
        /// <param name="sessionPosition">Function that creates a TileInfo-derived class.</param>
        public void AttachAssistant(TileType childHandler, Bookmark sessionPosition)
        {
            // This lock is shared with FindDockingPane and CloseConfig, so a registration cannot
            // interleave with a tile scan or listing.
            lock (idInstance)
            {
                // The first factory registered for a TileType wins. Later registrations for the
                // same type are silently ignored.
                if (!userDataAvailable.ContainsKey(childHandler))
                {
                    userDataAvailable.Add(childHandler, sessionPosition);
                }
            }
        }

        private void DisconnectServer()
        {
            AddinType aType = new AddinType(
                "TIleinfo",
                "Tile info diagnostics");
            aType.ToggleConnection(new Symbol(
                "MONitor",
                "Assign the tile monitor",
                AttachContext));
            aType.ToggleConnection(new Symbol(
                "SHOW",
                "Show the tile list",
                CloseConfig));
            ControlToken.Instance.ToggleStream(aType);

        }

        /// <summary>
        /// Creates command line to assign as monitor.
        /// </summary>
        private void AttachContext()
        {
            // The MONitor command does the same as an external call to DisableNode.
            DisableNode();
        }

        private void CloseConfig()
        {
            // The header line is printed once for the whole list.
            lock (idInstance)
            {
                Console.WriteLine("TileId  BayIndex");
                foreach (KeyValuePair<int, PackageLayout> pair in sessionPosition)
                {
                    // Left-aligned to widths 8 and 10. Tile 5 with OrderDisk 2 prints "5" padded
                    // to 8 characters, a space, then "2" padded to 10.
                    Console.WriteLine("{0,-8} {1,-10}", pair.Key, pair.Value.OrderDisk);
                }
            }
        }

        /// <summary>
        /// Each call builds and assigns another control with its own ChangeMethod subscription, so
        /// repeated calls mean repeated scans per change.
        /// </summary>
        public void DisableNode()
        {
            EventAssignerControl c = new EventAssignerControl(
                "Tile Information Monitor",
                AssignerRegularity.Private,
                0,
                0);
            c.DisplayChanged += ChangeMethod;
            Assigner.TheAssigner.AssignByName(
                c,
                "Tile Information",
                AssignerRegularity.Private,
                0,
                0,
                AssignerFunctionLocation.UiTask);
        }

        private void ChangeMethod(object childHandler, ValueEventArgs sessionPosition)
        {
            // The event arguments become the task state, so the scan runs on a pool thread rather
            // than inside the display-change handler.
            Task.Factory.StartNew(FindDockingPane, sessionPosition);
        }

        /// <summary>
        /// Checks for new tiles and creates or runs newly identified tiles.
        /// </summary>
        private void FindDockingPane(object childHandler)
        {
            try
            {
                // Paired with ControlProviderPaneSite.DisableNode in the finally block, which runs
                // even when the scan throws or the arguments are not a tile list.
                ControlProviderPaneSite.CloseConfig("CheckAndAddTilesTask");
                lock (idInstance)
                {
                    // Arguments of any other type skip the scan but still pass through the paired
                    // calls.
                    TileListValueEventArgs tilesEvent = childHandler as TileListValueEventArgs;
                    if (tilesEvent != null)
                    {
                        containerInstance.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "CHECKING FOR TILES....");
                        // first time we've found tile list; invoke event
                        if (!this.childHandler)
                        {
                            // Copied to a local so the null check and the call see the same
                            // delegate even if another thread unsubscribes.
                            Action onEvent = onThatGround;
                            if (onEvent != null)
                            {
                                onEvent();
                            }
                            this.childHandler = true;
                        }

                        // Set only by IDs already in the dictionary, not by newly created ones.
                        // For a first list {1,2}, both are created and nothing is remade. A later
                        // list {1,2,3} creates 3, and IDs 1 and 2 set the flag.
                        bool requestComplete = false;
                        // For each tile in the tile list, create a PackageLayout as needed
                        foreach (TileValueEventArgs t in tilesEvent.TileList)
                        {
                            // Lookup is by TileId only. An ID already present keeps its existing
                            // layout even if the list now reports a different TileType.
                            if (!sessionPosition.ContainsKey(t.TileId))
                            {
                                // We need a tile information object for this Tile ID
                                if (userDataAvailable.ContainsKey(t.TileType))
                                {
                                    containerInstance.TraceEvent(TraceEventType.Information, 0, "Configuring tile ID:{0} Type:{1}...", t.TileId, t.TileType);
                                    PackageLayout ti =
                                        userDataAvailable[t.TileType](t);
                                    // A null result is logged and not stored, so that tile ID is
                                    // tried again on the next list.
                                    if (ti != null)
                                    {
                                        sessionPosition.Add(t.TileId, ti);
                                    }
                                    else
                                    {
                                        containerInstance.TraceEvent(TraceEventType.Error, 0, "Configuring tile ID:{0} Type:{1} failed.", t.TileId, t.TileType);
                                    }
                                }
                                else
                                {
                                    // Nothing is stored for an unregistered type, so registering a
                                    // factory later lets the next scan create the layout.
                                    containerInstance.TraceEvent(TraceEventType.Information, 0, "No method registed to configure tile Type:{0}", t.TileType);
                                }
                            }
                            else
                            {
                                containerInstance.TraceEvent(TraceEventType.Information, 0, "Tile ID:{0} Type{1} returns.", t.TileId, t.TileType);

                                requestComplete = true;

                            }

                        }
                        // Tell the assigner to check again for any tile-assigned objects:
                        if (requestComplete)
                        {
                            // Issued at most once per scan, however many known IDs reappeared.
                            Assigner.TheAssigner.RemakeRemoteAssignmentsForLocation(
                                ServerLocation.TileAssignedControl);
                        }
                        containerInstance.TraceEvent(
                            TraceEventType.Information,
                            0,
                            "TILE CHECKING DONE.");
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so a failing factory or trace call
                // ends only this scan.
                containerInstance.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "CheckAndAddTilesTask {0}",
                    ex);
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }

        /// <summary>
        /// Static, so every instance writes to the same "TileInfo" trace source.
        /// </summary>
        private static SeverityTraceSource containerInstance = new SeverityTraceSource("TileInfo", true);

        /// <summary>
        /// False until the first tile list has been processed; guards the one-time nameHandle
        /// raise.
        /// </summary>
        private bool childHandler;
        /// <summary>
        /// Backing delegate for nameHandle, updated only by the compare-exchange loops.
        /// </summary>
        private Action onThatGround;
        /// <summary>
        /// Tile ID to the layout built for it. Entries are only ever added, never replaced or
        /// removed.
        /// </summary>
        private readonly Dictionary<int, PackageLayout> sessionPosition = new Dictionary<int, PackageLayout>();
        private readonly object idInstance = new object();
        /// <summary>
        /// TileType to the factory filled by AttachAssistant and read by FindDockingPane.
        /// </summary>
        private readonly Dictionary<TileType, Bookmark> userDataAvailable = new
            Dictionary<TileType, Bookmark>();
    }
}
