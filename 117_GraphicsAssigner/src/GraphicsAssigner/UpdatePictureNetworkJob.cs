/*
 * Keeps, for each regularity a subclass supplies, a list of visible regulars sorted by display
 * number and padded to rows of twelve. It exposes those lists as one flat run of positions. Map
 * changes queue the affected list indices and wake a background task, which waits for a quiet
 * second, rebuilds those lists and tells subscribers where the changed range starts. The other
 * types bind assigner functions and controls: one swallows input, one reassigns a layer control
 * when the app mode changes, one forwards tile switches while follow-select is lit, one maps
 * switch values to actions, and one tracks a shared layer swap state and its LEDs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using PRIRORA.UtilsLib;

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.RalneRen.SettingsViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// Each index into regularLists is a position in the array ClearFile returns, and ClearFile is
    /// called again on every lookup, so it must return the same length and order for the whole life
    /// of the object.
    /// </summary>
    public abstract class NetworkTree : TeltanexEventArgs
    {
        /// <summary>
        /// Receives errors that the background update tasks catch and swallow.
        /// </summary>
        private static SeverityTraceSource traceSource = new SeverityTraceSource("BaseOverviewLayer", true);

        /// <summary>
        /// Returns new copies of the entries for one regularity, padding included, so callers
        /// cannot change the stored list; a regularity outside ClearFile gives an empty list.
        /// </summary>
        public List<RegularAndRegularity> ReplaceDisk(AssignerRegularity regularity)
        {
            int index = IndexOfRegularity(regularity);
            if (index >= 0 && index < regularLists.Length)
            {
                List<RegularAndRegularity> list = regularLists[index];
                return list.Select(CopyRegular).ToList();
            }

            return new List<RegularAndRegularity>();
        }

        /// <summary>
        /// True once emptyListCount has reached zero, which means no list was empty at construction
        /// or enough rebuilds have since counted it down.
        /// </summary>
        public bool InsertEditor
        {
            get { return emptyListCount == 0; }
        }

        /// <summary>
        /// Auto-reset flag set on every map change; the update task polls it with WaitOne(0), which
        /// also clears it, to tell whether more changes arrived while it slept.
        /// </summary>
        private readonly AutoResetEvent updateRequested = new AutoResetEvent(false);
        /// <summary>
        /// Guards updateTaskRunning so that starting, restarting and stopping the update task are
        /// decided under one lock.
        /// </summary>
        private readonly object taskLock = new object();
        /// <summary>
        /// Length of the quiet period in milliseconds that must pass with no new change before
        /// lists are rebuilt.
        /// </summary>
        private const int UpdateDelayMs = 1000;
        private readonly List<RegularAndRegularity>[] regularLists;
        private readonly bool padToGrid;
        /// <summary>
        /// Indices of lists waiting for a rebuild, each held once; access is locked on the list
        /// itself.
        /// </summary>
        private readonly List<int> changedIndices;
        private bool updateTaskRunning;
        /// <summary>
        /// Number of lists that were empty at construction, counted down by rebuilds in
        /// UpdateRegularities.
        /// </summary>
        private int emptyListCount;
        /// <summary>
        /// Subscribers receive (first flat position, -1) and are called on the background task
        /// thread, not the caller's thread.
        /// </summary>
        private DiskFactoryServerLayout regularitiesChangedHandler;

        protected abstract AssignerRegularity[] ClearFile();

        /// <summary>
        /// ClearFile is virtual-dispatched here, before the derived constructor body runs, so an
        /// override may use only static or constant data.
        /// </summary>
        protected NetworkTree(bool padToGrid = true)
        {
            this.padToGrid = padToGrid;
            regularLists = new List<RegularAndRegularity>[ClearFile().Length];

            changedIndices = new List<int>(ClearFile().Count());

            // Lists are built in ClearFile order; when talkback paths are on, padding AllRear
            // reads the AllFront list, so AllFront must be in the array and come before AllRear.
            for (int index = 0; index < ClearFile().Length; index++)
            {
                regularLists[index] = BuildRegularList(ClearFile()[index]);
                // A list with no visible regulars stays empty, because padding adds nothing to a
                // count of zero.
                if (!regularLists[index].Any())
                {
                    emptyListCount++;
                }
            }
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        /// <summary>
        /// Linear search by equality; returns -1 when the regularity is not in ClearFile.
        /// </summary>
        private int IndexOfRegularity(AssignerRegularity regularity)
        {
            for (int index = 0; index < ClearFile().Length; index++)
            {
                if (ClearFile()[index] == regularity)
                {
                    return index;
                }
            }
            return -1;
        }

        private List<RegularAndRegularity> BuildRegularList(AssignerRegularity regularity)
        {
            List<RegularAndRegularity> list = new List<RegularAndRegularity>();

            List<int> visibleRegulars = PathNumMapViewer.TheViewer.GetVisibleRegulars(regularity);

            foreach (int regular in visibleRegulars)
            {
                list.Add(new RegularAndRegularity(regularity, regular));
            }

            // Sorts by the viewer's display number, looked up on each comparison; List.Sort is
            // unstable, so regulars with equal numbers may come out in any order.
            list.Sort(CompareByDisplayNumber);

            if (padToGrid)
            {
                // AllFront is never padded; its length only feeds into the AllRear remainder
                // below.
                if (regularity != AssignerRegularity.AllFront)
                {
                    // Make all of the pictures into a nice layout
                    const int rowLength = 12;
                    // With talkback on, AllRear pads the combined front and rear count: 5 front
                    // and 10 rear give 15 % 12 = 3, so 9 empties are added. Otherwise 30 entries
                    // give 30 % 12 = 6, so 6 empties make 36.
                    int remainder = regularity == AssignerRegularity.AllRear && Options.Options.HasTalkbackPaths
                                        ? (list.Count + regularLists[IndexOfRegularity(AssignerRegularity.AllFront)].Count) % rowLength
                                        : list.Count % rowLength;
                    // A remainder of zero, as with an exact multiple of twelve or an empty list,
                    // adds no padding.
                    if (remainder > 0)
                    {
                        for (int i = 0; i < rowLength - remainder; i++)
                        {
                            list.Add(RegularAndRegularity.Empty);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Ignores regularities this tree does not show; otherwise it records the list index and
        /// makes sure an update task is running.
        /// </summary>
        private void OnMapChanged(object sender, AssignerRegularityEventArgs args)
        {
            int index = IndexOfRegularity(args.Regularity);

            if (index >= 0)
            {
                lock (changedIndices)
                {
                    if (!changedIndices.Contains(index))
                    {
                        changedIndices.Add(index);
                    }
                }

                // The Set and the running check share taskLock with OnUpdateFinished, so a request
                // is either seen by the finishing task, which then restarts, or arrives while the
                // flag is still true and is caught the same way.
                lock (taskLock)
                {
                    updateRequested.Set();

                    if (!updateTaskRunning)
                    {
                        updateTaskRunning = true;

                        Task.Factory.StartNew(UpdateRegularities, TaskCreationOptions.LongRunning)
                        .ContinueWith(OnUpdateFinished);
                    }
                }
            }
        }

        /// <summary>
        /// Debounced rebuild: it sleeps one second and sleeps again while another request came in
        /// meanwhile, so rebuilding starts only after a full second with no new map change.
        /// </summary>
        private void UpdateRegularities()
        {
            try
            {
                // Paired with ExitActivator in the finally block, so the pairing holds even when
                // the rebuild throws.
                ToolbarEventArgsServerLayout.DisableWindow("UpdateRegularityTask");

                do
                {
                    System.Threading.Thread.Sleep(UpdateDelayMs);
                } while (updateRequested.WaitOne(0));

                // Takes a snapshot and clears the list under lock; indices added after the clear
                // are handled by the next run, which OnUpdateFinished starts because the flag was
                // set again.
                int[] changed;
                lock (changedIndices)
                {
                    changed = changedIndices.ToArray();
                    changedIndices.Clear();
                }

                bool resetAll = false;
                bool invalidate = false;
                foreach (int index in changed)
                {
                    AssignerRegularity regularity = ClearFile()[index];
                    regularLists[index] = BuildRegularList(regularity);

                    // While the count is above zero, each rebuilt index lowers it, whichever list
                    // that was, and sends no notification of its own; the step that reaches zero
                    // asks for a full reset, and once the count is zero, rebuilds ask for a
                    // partial invalidate.
                    if (emptyListCount > 0)
                    {
                        emptyListCount--;

                        if (emptyListCount == 0)
                        {
                            resetAll = true;
                        }
                    }
                    else
                    {
                        invalidate = true;
                    }
                }

                // Copies the delegate to a local, so a concurrent unsubscribe cannot null it
                // between the check and the call.
                DiskFactoryServerLayout handler = regularitiesChangedHandler;
                if (resetAll)
                {
                    if (handler != null)
                    {
                        // Full reset: the whole flat range is treated as changed, starting at
                        // position 0.
                        handler(0, -1);
                    }
                }
                else if (invalidate)
                {
                    if (handler != null)
                    {
                        // Each changed list starts at the sum of the new lengths of all lists
                        // before it; with lengths 24, 12 and 36 and changes at indices 2 and 1,
                        // the offsets are 36 and 24, so 24 is reported.
                        int firstChanged = int.MaxValue;
                        foreach (int index in changed)
                        {
                            int offset = 0;
                            for (int i = 0; i < index; i++)
                            {
                                List<RegularAndRegularity> list = regularLists[i];
                                offset += list.Count;
                            }
                            firstChanged = Math.Min(firstChanged, offset);
                        }
                        handler(firstChanged, -1);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the continuation runs either way.
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateRegularityTask: {0}", ex);
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Runs after every update task. If a request arrived after that task's debounce loop
        /// ended, it starts a new task; otherwise it clears the running flag, and it does both
        /// under the same lock OnMapChanged uses.
        /// </summary>
        private void OnUpdateFinished(Task task)
        {
            try
            {
                ToolbarEventArgsServerLayout.DisableWindow("UpdateRegularityFinishedTask");

                lock (taskLock)
                {
                    if (updateRequested.WaitOne(0))
                    {
                        Task.Factory.StartNew(UpdateRegularities, TaskCreationOptions.LongRunning)
                        .ContinueWith(OnUpdateFinished);
                    }
                    else
                    {
                        updateTaskRunning = false;
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateRegularityFinishedTask: {0}", ex);
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Maps a flat position to its entry by walking the lists in order: with lengths 12 and 24,
        /// position 15 is index 3 of the second list. A negative position, or one at or past the
        /// total, returns false with zeroed outputs.
        /// </summary>
        public bool DisconnectEditor(int position, out int regular, out AssignerRegularity regularity)
        {
            regular = 0;
            regularity = 0;

            if (position < 0)
            {
                return false;
            }

            int start = 0;

            for (int index = 0; index < ClearFile().Length; index++)
            {
                List<RegularAndRegularity> list = regularLists[index];
                int end = start + list.Count;

                if (position < end)
                {
                    // A padding slot returns whatever fields RegularAndRegularity.Empty holds, so
                    // callers see it as an ordinary hit.
                    regular = list[position - start].Regular;
                    regularity = list[position - start].Regularity;
                    return true;
                }

                start = end;
            }

            return false;
        }

        /// <summary>
        /// Total flat length, padding entries included; this is the upper bound for positions in
        /// DisconnectEditor.
        /// </summary>
        public int GenerateOutline()
        {
            int total = 0;

            for (int index = 0; index < ClearFile().Length; index++)
            {
                List<RegularAndRegularity> list = regularLists[index];
                total += list.Count;
            }

            return total;
        }

        /// <summary>
        /// Finds the last entry by scanning the lists from the end and skipping empty ones, where
        /// LastOrDefault gives null; a trailing padding slot counts as the last entry.
        /// </summary>
        public bool ClearMenu(out int regular, out AssignerRegularity regularity)
        {
            regular = 0;
            regularity = 0;

            for (int index = ClearFile().Length - 1; index >= 0; index--)
            {
                List<RegularAndRegularity> list = regularLists[index];
                RegularAndRegularity last = list.LastOrDefault();

                if (last != null)
                {
                    regular = last.Regular;
                    regularity = last.Regularity;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first flat position at or after startPosition whose entry matches both
        /// values. With lengths 12 and 12 and startPosition 14, a match at index 1 of the second
        /// list (position 13) is skipped, and one at index 5 returns 17; with no match it returns
        /// -1.
        /// </summary>
        public int SaveMenu(int startPosition, int regular, AssignerRegularity regularity)
        {
            int start = 0;

            for (int index = 0; index < ClearFile().Length; index++)
            {
                List<RegularAndRegularity> list = regularLists[index];
                int end = start + list.Count;

                // Lists that end at or before startPosition are skipped whole; only their lengths
                // move start forward.
                if (startPosition < end)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (regular == list[i].Regular && regularity == list[i].Regularity && start + i >= startPosition)
                        {
                            return start + i;
                        }
                    }
                }

                start = end;
            }

            return -1;
        }

        /// <summary>
        /// Lock-free subscribe and unsubscribe: each retries the combine or remove until
        /// CompareExchange finds the field unchanged since it was read, so concurrent calls do not
        /// lose each other's handler.
        /// </summary>
        public event DiskFactoryServerLayout handlerDisposed
        {
            add
            {
                DiskFactoryServerLayout current = regularitiesChangedHandler;
                DiskFactoryServerLayout previous;
                do
                {
                    previous = current;
                    DiskFactoryServerLayout combined = (DiskFactoryServerLayout)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref regularitiesChangedHandler, combined, previous);
                } while (current != previous);
            }

            remove
            {
                DiskFactoryServerLayout current = regularitiesChangedHandler;
                DiskFactoryServerLayout previous;
                do
                {
                    previous = current;
                    DiskFactoryServerLayout remaining = (DiskFactoryServerLayout)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref regularitiesChangedHandler, remaining, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Always returns -1.
        /// </summary>
        public int IncreaseWindow()
        {
            return -1;
        }

        /// <summary>
        /// Explicit interface events with empty accessors, so subscriptions are dropped and these
        /// events never fire.
        /// </summary>
        event WindowSiteServerLayout TeltanexEventArgs.TestClient
        {
            add { }

            remove { }
        }

        event TreeNodeInvokerServerLayout TeltanexEventArgs.RebuildNetwork
        {
            add { }

            remove { }
        }

        static RegularAndRegularity CopyRegular(RegularAndRegularity source)
        {
            return new RegularAndRegularity(source.Regularity, source.Regular);
        }

        /// <summary>
        /// Compares with &lt; and &gt; rather than subtracting, so extreme display numbers cannot
        /// overflow into the wrong sign.
        /// </summary>
        static int CompareByDisplayNumber(RegularAndRegularity left, RegularAndRegularity right)
        {
            int leftNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(left.Regularity, left.Regular);
            int rightNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(right.Regularity, right.Regular);
            if (leftNumber < rightNumber)
            {
                return -1;
            }
            if (leftNumber > rightNumber)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Shows only the Front regularity; the static array means ClearFile returns the same instance
    /// on every call, as the base class needs.
    /// </summary>
    public class ConditionEventArgs : NetworkTree
    {
        private static readonly AssignerRegularity[] FrontRegularities = new AssignerRegularity[] { AssignerRegularity.Front };
        public ConditionEventArgs(bool padToGrid = true) : base(padToGrid)
        {
        }

        protected override AssignerRegularity[] ClearFile()
        {
            return FrontRegularities;
        }
    }

    /// <summary>
    /// Rear function bound to the given index; its Input is empty on purpose, as its own comment
    /// explains.
    /// </summary>
    public class TreeNodeSite : AssignerFunction
    {
        public TreeNodeSite(int index) : base("LayerCue", AssignerRegularity.Rear, index, 0, DisplayAs.DecimalValue, null, InputValidity.AlwaysValid, OutputValidity.ValidWhenEnabled, DisplayUnits.Raw, LedColourType.Green1, true)
        {
        }
        
        protected override void Input(ValueEventArgs e)
        {
            
            // this function intentionally has a blank callback, so that items in the
            // state store that match this function's ID will not be passed to the display
            // directly

        }
    }

    /// <summary>
    /// Binds the rear layer selection control for one index and re-binds it on every app mode
    /// change, applying the current mode at once from the constructor.
    /// </summary>
    internal class FormContext
    {
        private readonly int index;
        private readonly ControlId layerSelectionControl;

        public FormContext(int index)
        {
            this.index = index;

            layerSelectionControl = new ControlId("LayerSelectionCtrl", AssignerRegularity.Rear, this.index, 0);

            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += OnAppModeChanged;
            OnAppModeChanged(this, EventArgs.Empty);
        }

        private void OnAppModeChanged(object sender, EventArgs args)
        {
            AppNetworkModeValueEventArgs modeData = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

            if (modeData != null)
            {
                // A missing connection index falls back to 1.
                int connectionIndex = modeData.ConnectionIndex != null ? modeData.ConnectionIndex.Value : 1;

                if (modeData.Mode == AppNetworkMode.ErrorWhenFiles)
                {
                    AssignLayerBank(new NetworkFunctionId("LayerBankSetting", AssignerRegularity.Rear, this.index, connectionIndex, AssignerFunctionLocation.Base));
                    return;
                }

                if (modeData.Mode == AppNetworkMode.ActualGuiEventArgs)
                {
                    // In this mode the connection index is shifted by 1000 before binding, so
                    // connection 2 binds index 1002.
                    connectionIndex += 1000;
                    AssignLayerBank(new NetworkFunctionId("LayerBankSetting", AssignerRegularity.Rear, this.index, connectionIndex, AssignerFunctionLocation.Base));
                    return;
                }

                // Any other mode binds the control's base location to the assigner's NoFunction; a
                // null mode value leaves the binding as it was.
                Assigner.TheAssigner.AssignById(this.layerSelectionControl, AssignerControlLocation.Base, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Base);
            }
        }

        /// <summary>
        /// The bank function is bound at the Aux location of the control, while the unbound case in
        /// OnAppModeChanged uses Base.
        /// </summary>
        private void AssignLayerBank(NetworkFunctionId functionId)
        {
            // layer bank
            Assigner.TheAssigner.AssignById(layerSelectionControl, AssignerControlLocation.Base, functionId, AssignerFunctionLocation.Aux);
        }
    }

    /// <summary>
    /// Shows six regularities in broadcast-family builds and none otherwise; with no lists, totals
    /// are zero and InsertEditor is true. The option must not change after construction, because
    /// regularLists was sized from it.
    /// </summary>
    public class StreamList : NetworkTree
    {
        private static readonly AssignerRegularity[] BroadcastRegularities = new[]{AssignerRegularity.RearLower, AssignerRegularity.RearUpper, AssignerRegularity.RearMiddle, AssignerRegularity.FirstPieceNextSubroutine, AssignerRegularity.CurrentPieceData, AssignerRegularity.Ports};
        public StreamList(bool padToGrid = true) : base(padToGrid)
        {
        }

        protected override AssignerRegularity[] ClearFile()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return BroadcastRegularities;
            }

            return new AssignerRegularity[0];
        }
    }

    /// <summary>
    /// Links the rear tile bank function to a tile control and watches the follow-select button's
    /// display to learn whether forwarding is on.
    /// </summary>
    public class ActivityFactory : AssignerFunction
    {
        private readonly AutoEventAssignerControl tileBankControl;
        private bool followSelectEnabled;
        private readonly int tileId;
        private readonly DockingPaneScope dockingPaneScope;

        public ActivityFactory(int index, int tileId, DockingPaneScope dockingPaneScope) : base("PathSelectToScreenSelect", AssignerRegularity.Rear, index, 0, DisplayAs.TileBitmapImage, null, InputValidity.ValidWhenOutputting, OutputValidity.ValidWhenEnabled, DisplayUnits.Raw, LedColourType.Green1, true)
        {
            NetworkFunctionId tileBankFunction = new NetworkFunctionId("ActualTileBankToScreen", AssignerRegularity.Rear, index, 0, AssignerFunctionLocation.Base);

            tileBankControl = new AutoEventAssignerControl("ActualTileBankToScreenTileCtrl", AssignerRegularity.TileBitmapImage, 0, 0);
            Assigner.TheAssigner.AssignById(tileBankControl, tileBankFunction, tileBankFunction.Location);

            NetworkFunctionId followSelectFunction = new NetworkFunctionId("ScreenFollowSelectMode", AssignerRegularity.Ipv6Address, 0, 0, AssignerFunctionLocation.SdcSetting);
            AutoEventAssignerControl followSelectControl = new AutoEventAssignerControl("ScreenFollowSelectButtonCtrl", AssignerRegularity.TileBitmapImage, 0, 0);
            followSelectControl.DisplayChanged += OnFollowSelectDisplayChanged;
            Assigner.TheAssigner.AssignById(followSelectControl, followSelectFunction, followSelectFunction.Location);

            this.tileId = tileId;

            this.dockingPaneScope = dockingPaneScope;
        }

        private void OnFollowSelectDisplayChanged(object sender, ValueEventArgs args)
        {
            LedValueEventArgs led = args as LedValueEventArgs;
            if (led == null)
            {
                return;
            }

            // Any LED status other than Off, blinking included, counts as enabled; values that are
            // not LED values leave the flag as it was.
            followSelectEnabled = led.LedStatus != LedStatus.Off;
        }

        protected override void Input(ValueEventArgs e)
        {
            TileSwitchValueEventArgs tileSwitch = e as TileSwitchValueEventArgs;
            // Input is dropped unless it is a tile switch, follow-select is lit and
            // dockingPaneScope.AddDevice is false.
            if (tileSwitch == null || !followSelectEnabled || dockingPaneScope.AddDevice)
            {
                return;
            }

            // Only switches from the tile this instance was created for are forwarded, and the
            // whole event goes to the tile bank control.
            if (tileSwitch.OriginatingTileInfo.TileId == tileId)
            {
                tileBankControl.Send(e);
            }
        }
    }

    /// <summary>
    /// Switch function that runs BatchBuildNetwork on a Low value and JoinAspect on a Rear value;
    /// other values, other event types and unset actions do nothing.
    /// </summary>
    public class Vector : DisableableAssignerFunction
    {
        private Action lowSwitchAction;

        public Action BatchBuildNetwork
        {
            get { return lowSwitchAction; }
            set { lowSwitchAction = value; }
        }

        private Action rearSwitchAction;

        public Action JoinAspect
        {
            get { return rearSwitchAction; }
            set { rearSwitchAction = value; }
        }

        public Vector(string name, AssignerRegularity regularity, int index, int subIndex) : base(name, regularity, index, subIndex, DisplayAs.FirmwareData, null, InputValidity.ValidWhenOutputting, OutputValidity.ValidWhenEnabled, DisplayUnits.Raw, LedColourType.Green1) { }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            if (switchArgs != null)
            {
                // Returns after the Low action, so each event runs at most one action.
                if (switchArgs.SwitchValue == SwitchEventType.Low && lowSwitchAction != null)
                {
                    lowSwitchAction();
                    return;
                }

                if (switchArgs.SwitchValue == SwitchEventType.Rear && rearSwitchAction != null)
                {
                    rearSwitchAction();
                }
            }
        }
    }

    /// <summary>
    /// Holds one swap state between an original and a swapped layer and bank, drives the swap-bank
    /// and swap-all LEDs from it, and asks the editor to show the chosen layer when the state
    /// flips.
    /// </summary>
    public class OutlineProvider
    {
        private readonly ConnectionEditor editor;
        private readonly EventTriggerSwitchAssignerFunction swapBankFunction;
        private readonly Vector swapAllTilesFunction;
        private readonly SwapMetaData swapData;

        public OutlineProvider(ConnectionEditor editor, int index, ref SwapMetaData swapData)
        {
            this.editor = editor;
            // Every instance joins the shared Instances list, which SwapAllTiles walks.
            Instances.Add(this);

            this.swapData = swapData;
            // The swap-bank function toggles on its SWAP trigger, and the swap-all function runs
            // SwapAllTiles on a Low switch.
            this.swapBankFunction = new EventTriggerSwitchAssignerFunction("CallSwapBank", AssignerRegularity.Rear, index, 0, new[] { "SWAP" }, ToggleSwap, null, null, LedStatus.Off);
            this.swapAllTilesFunction = new Vector("CallSwapAllTiles", AssignerRegularity.Rear, index, 0) { BatchBuildNetwork = SwapAllTiles };

            // Both functions start invalid and their LEDs are refreshed from the current swap
            // flag.
            DisableWindow(false);
        }

        private static readonly List<OutlineProvider> Instances = new List<OutlineProvider>();
        private static readonly LedValueEventArgs BlinkRed = new LedValueEventArgs(LedStatus.Blink, LedColourType.Red, LedColourType.Green1);
        private static readonly LedValueEventArgs OnRed = new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Green1);
        private static readonly LedValueEventArgs LedOff = LedValueEventArgs.Off;

        private void ToggleSwap()
        {
            SetSwapped(!CleanAddin);
        }

        /// <summary>
        /// Toggles this instance, then forces every instance, this one included, to its new state.
        /// SetSwapped returns early for this one because its state already matches, so all
        /// providers end up alike.
        /// </summary>
        private void SwapAllTiles()
        {
            ToggleSwap();
            foreach (OutlineProvider provider in Instances)
            {
                provider.SetSwapped(CleanAddin);
            }
        }

        /// <summary>
        /// Forgets the swapped target and invalidates both functions; the swapped flag and the
        /// original target are left as they are.
        /// </summary>
        public void GenerateDockingPane()
        {
            swapData.SwappedLayerId = null;
            swapData.SwappedBankRegular = -1;

            DisableWindow(false);
        }

        /// <summary>
        /// Passing true makes the functions valid only when a swapped layer id is set; passing
        /// false always invalidates them. Either way the LEDs are refreshed.
        /// </summary>
        public void DisableWindow(bool valid)
        {
            if (valid)
            {
                bool hasSwappedLayer = !string.IsNullOrEmpty(swapData.SwappedLayerId);
                swapBankFunction.SetValidity(hasSwappedLayer);
                swapAllTilesFunction.SetValidity(hasSwappedLayer);
            }
            else
            {
                swapBankFunction.SetValidity(false);
                swapAllTilesFunction.SetValidity(false);
            }
            UpdateDisplays();
        }

        /// <summary>
        /// Both LEDs show solid red while swapped and off otherwise.
        /// </summary>
        private void UpdateDisplays()
        {
            swapBankFunction.SendToDisplays(swapData.IsSwapped ? OnRed : LedOff);
            swapAllTilesFunction.SendToDisplays(swapData.IsSwapped ? OnRed : LedOff);
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Otherwise it updates the LEDs, then asks the
        /// editor to show the swapped or the original layer and bank, and skips that call when the
        /// chosen layer id is null or empty.
        /// </summary>
        private void SetSwapped(bool swapped)
        {
            if (swapped == swapData.IsSwapped)
            {
                return;
            }
            swapData.IsSwapped = swapped;
            UpdateDisplays();

            string layerId = swapData.IsSwapped ? swapData.SwappedLayerId : swapData.OriginalLayerId;
            int bankRegular = swapData.IsSwapped ? swapData.SwappedBankRegular : swapData.OriginalBankRegular;
            if (!string.IsNullOrEmpty(layerId))
            {
                this.editor.CloseWindow(layerId, bankRegular);
            }
        }

        /// <summary>
        /// Unlike SetSwapped, the setter changes the flag and LEDs without asking the editor to
        /// switch layers.
        /// </summary>
        public bool CleanAddin
        {
            get { return swapData.IsSwapped; }

            set
            {
                swapData.IsSwapped = value;
                UpdateDisplays();
            }
        }

        public void AttachNode()
        {
            UpdateDisplays();
        }

        /// <summary>
        /// True only when both the layer id and the bank match the recorded swapped target.
        /// </summary>
        public bool InsertSymbol(string layerId, int bankRegular)
        {
            if (swapData.SwappedBankRegular != bankRegular || swapData.SwappedLayerId != layerId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Records the original target to return to when unswapping.
        /// </summary>
        public void CheckMenuItem(string layerId, int bankRegular)
        {
            swapData.OriginalLayerId = layerId;
            swapData.OriginalBankRegular = bankRegular;
            UpdateDisplays();
        }

        /// <summary>
        /// Records the swapped target that SetSwapped switches to.
        /// </summary>
        public void NavigateDialog(string layerId, int bankRegular)
        {
            swapData.SwappedLayerId = layerId;
            swapData.SwappedBankRegular = bankRegular;
            UpdateDisplays();
        }

        /// <summary>
        /// Sets the swapped target, makes both functions valid when the id is non-empty, and clears
        /// the swapped flag without calling the editor. The blink is sent last so it replaces what
        /// DisableWindow's refresh sent to the swap-bank LED.
        /// </summary>
        public void CopyEmulator(string layerId, int bankRegular)
        {
            NavigateDialog(layerId, bankRegular);

            DisableWindow(true);

            swapData.IsSwapped = false;
            this.swapBankFunction.SendToDisplays(BlinkRed);
        }
    }
}
