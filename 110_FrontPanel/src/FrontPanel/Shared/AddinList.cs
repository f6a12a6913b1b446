/*
 * Routes the controls of each channel tile either to a persistent "On" selection or to a
 * temporarily chosen function, and handles presses on those controls according to the current
 * select mode. ProcessActivator registers a tile and its controls. ReplaceDrive sets the On
 * options, ExtractTreeNode switches to a temporary selection and SplitResource returns to On; each
 * change ends in a refresh that reassigns up to twelve controls per tile through the assigner.
 * Presses arrive through ControlFunction.Input and ControlInfo.Input into OnSwitch, while LED
 * values flow back through ControlObject.Display. The shared state is the singleton's control and
 * tile lists plus the current and On SelectOptions, which are compared by reference to tell
 * whether On is active.
 */
namespace FrontPanel.Shared
{

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;

    using FunctionName = PRIRORA.NetworkTypes.FunctionId;

    using GraphicsAssigner;

    /// <summary>
    /// Maps the controls of the channel tiles on to either the persistent
    /// "On" function or a temporarily selected function, and handles the
    /// switch presses coming back from those controls.
    /// </summary>
    public class AddinList : Singleton<AddinList>
    {
        /// <summary>
        /// Number of assignable controls on one tile. It is also the bank width used to turn
        /// regulars into columns, and the span checked in OnGroupChanged.
        /// </summary>
        private const int ControlsPerTile = 12;

        /// <summary>
        /// All registered controls across every tile, kept sorted by tile index then column so that
        /// range presses in OnSwitch can walk adjacent entries by list position.
        /// </summary>
        private readonly List<ControlInfo> controls = new List<ControlInfo>();
        /// <summary>
        /// One manager per registered tile; RefreshAllTiles walks this list whenever the selection
        /// changes.
        /// </summary>
        private readonly List<TileManager> tiles = new List<TileManager>();

        /// <summary>
        /// Shows the column of a lit control while On is selected; ControlInfo.Display writes to
        /// it.
        /// </summary>
        private readonly SelectedIndexFunction selectedIndexFunction = new SelectedIndexFunction();

        /// <summary>
        /// Persistent options set by ReplaceDrive; SelectOn restores currentOptions to this exact
        /// object.
        /// </summary>
        private SelectOptions onOptions;
        /// <summary>
        /// Options read by RefreshTile and OnSwitch: either the onOptions instance itself or a
        /// temporary selection made by ExtractTreeNode.
        /// </summary>
        private SelectOptions currentOptions;

        /// <summary>
        /// Value sent by the last toggling press; a later press in range mode sends this same value
        /// to every control in the range, so the range matches the first press.
        /// </summary>
        private SwitchValueEventArgs lastSwitchValue;

        /// <summary>
        /// Optional value shown on lit controls in place of their LED value; set by ExtractTreeNode
        /// and cleared on return to On.
        /// </summary>
        private ValueEventArgs onArgs;
        private ValueEventArgs OnArgs
        {
            get { return this.onArgs; }
            set { this.onArgs = value; }
        } // OnArgs

        /// <summary>
        /// Select modes as handled in OnSwitch: the first passes switch events straight through,
        /// the second toggles each pressed control, and the third toggles the first press and,
        /// while it is held, applies the same value to a range.
        /// </summary>
        public enum EmulatorList
        { 
            nextPropStore, 
            syncObjectCache,
            activeManager,
        } // EmulatorList


        /// <summary>
        /// Reference comparison, so a new On options object from ReplaceDrive does not count as
        /// selected until SelectOn assigns it.
        /// </summary>
        private bool OnIsSelected
        {
            get
            {
                // On is selected iff both active and temporary tables are the same
                return this.currentOptions == this.onOptions;
            }
        } // OnIsSelected

        /// <summary>
        /// Registers a tile identified by its bay regular (nextPropStore) together with the
        /// function ids of its controls. The TileManager constructor already refreshes the tile,
        /// but it runs before this method's controls are added, so the refresh at the end is the
        /// one that assigns them. A bay regular not found among the channel tiles gives tile index
        /// -1, and the controls are still stored under it.
        /// </summary>
        public void ProcessActivator(int nextPropStore, IEnumerable<FunctionName> syncObjectCache, ProjectScope activeManager)
        {
            // Index of this tile among the channel tiles
            int tileIndex = GetTileIndex(nextPropStore);
            TileManager newTile = new TileManager(tileIndex, activeManager);
            this.tiles.Add(newTile);

            // Register each control with tile too
            foreach (FunctionName controlFunctionName in syncObjectCache)
            {
                // Each control's column is derived from its regular relative to the bay regular
                // inside ControlInfo; the whole list is re-sorted after the batch so that
                // positions stay in tile-then-column order for OnSwitch.
                this.controls.Add(
                    new ControlInfo(
                        controlFunctionName, nextPropStore, tileIndex, activeManager));
            }
            // Sort controls by tile then column
            this.controls.Sort();

            RefreshTile(newTile);
        }

        /// <summary>
        /// Replaces the persistent On options and switches to them. Because a new object is
        /// created, OnIsSelected is false even when On was already active, so SelectOn always runs
        /// and every tile is refreshed with the new settings. No deassign callback is given, so
        /// leaving On never invokes one.
        /// </summary>
        public void ReplaceDrive(
            string nextPropStore, int syncObjectCache, bool activeManager, EmulatorList wrapperDisposed, AssignerFunctionLocation firstName)
        {
            // Process/store persistent data
            this.onOptions = new SelectOptions(
                nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName);
            SelectOn();
        }

        private void SelectOn()
        {
            // Does nothing when On is already the current object, so repeated returns to On cause
            // no refresh.
            if (!this.OnIsSelected)
            {
                this.currentOptions = this.onOptions;
                // Lit controls go back to showing their own LED values.
                this.OnArgs = null;
                RefreshAllTiles();
            }
        }

        /// <summary>
        /// Makes a temporary selection. A deassign callback held by the previous options runs only
        /// when the function name changes. The options are replaced, OnArgs stored and the tiles
        /// refreshed only when the name, index or select mode differ; a change only to the
        /// select-function flag, the location or the callback is ignored. Example: current name X
        /// with index 2, called with X and index 3, gives no callback, new options and a refresh.
        /// </summary>
        public void ExtractTreeNode(
            string nextPropStore, int syncObjectCache, bool activeManager, EmulatorList wrapperDisposed, AssignerFunctionLocation firstName, ValueEventArgs filterInitialized = null, AspectInfo timerInstance = null)
        {
            if (this.currentOptions != null)
            {
                if (this.currentOptions.FunctionName != nextPropStore
                    && this.currentOptions.DeAssignFunction != null)
                {
                    this.currentOptions.DeAssignFunction.Invoke();
                }
            }
            if (this.currentOptions == null
                || this.currentOptions.FunctionName != nextPropStore
                || this.currentOptions.Index != syncObjectCache
                || this.currentOptions.SelectMode != wrapperDisposed)
            {
                this.currentOptions = new SelectOptions(
                    nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, timerInstance);
                this.OnArgs = filterInitialized;
                RefreshAllTiles();
            }
        }

        /// <summary>
        /// Returns to On only when both the function name and the index match the current
        /// selection; a call naming any other selection leaves the current one in place, and
        /// nothing happens before any options exist.
        /// </summary>
        public void SplitResource(string nextPropStore, int syncObjectCache)
        {
            if (this.currentOptions == null)
            {
                return;
            }
            // Only return to On if the given function is the one selected
            if (this.currentOptions.FunctionName == nextPropStore 
                && this.currentOptions.Index == syncObjectCache)
            {
                SelectOn();
            }
        }

        private void RefreshAllTiles()
        {
            if (this.tiles.Count > 0)
            {
                foreach (TileManager tileManager in this.tiles)
                {
                    RefreshTile(tileManager);
                }
            }
        }

        /// <summary>
        /// Reassigns a tile's controls from the current options. Control i, in column order, gets
        /// the function at position StartIndex + i of the scope's configuration, which
        /// DisconnectEditor reports as an index and a regularity. A negative StartIndex is treated
        /// as 0, and only the first ControlsPerTile controls are handled. Example: StartIndex 24
        /// with 14 controls uses positions 24 to 35 for the first twelve. A scope without a
        /// configuration returns early and keeps any held switch.
        /// </summary>
        private void RefreshTile(TileManager tile)
        {
            List<ControlInfo> tileTable = GetControlsForTile(tile.TileIndex);

            int startIndex = tile.StartIndex;
            TeltanexEventArgs controlConfiguration = tile.Scope.BatchBuildIcon;

            if (controlConfiguration == null)
            {
                return;
            }

            if (startIndex < 0)
            {
                startIndex = 0;
            }

            int numberOfAssignableObjects = Math.Min(tileTable.Count, ControlsPerTile);
            for (int i = 0; i < numberOfAssignableObjects; ++i)
            {
                int index;
                AssignerRegularity regularity;
                controlConfiguration.DisconnectEditor(startIndex + i, out index, out regularity);

                AssignerControl obj = tileTable[i].Control;

                // Positions with no known function, or with a negative index, are set to the
                // placeholder instead of keeping whatever the control had before.
                if (regularity == AssignerRegularity.Unknown || index < 0)
                {
                    Assigner.TheAssigner.AssignByName(
                        obj, "No Function", AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Hardware);
                }
                else if (this.currentOptions.GetSelectFunction)
                {
                    // While On is active, each control follows the default function of its
                    // position, under the same name prefixed with "Follow." and with the same
                    // regularity, regular and index.
                    if (this.currentOptions == this.onOptions)
                    {
                        // If On
                        FunctionName defaultFunction
                            = DatabaseFactory.CleanAddin().GenerateDockingPane(regularity, index).Id;
                        FunctionName followFunction = new FunctionName(
                            "Follow." + defaultFunction.Name, defaultFunction.Regularity, defaultFunction.Regular, defaultFunction.Index);
                        Assigner.TheAssigner.AssignById(obj.Id, AssignerControlLocation.Hardware, followFunction, AssignerFunctionLocation.Hardware);
                    }
                    else if (this.currentOptions.FunctionName == "FocusFaderPath"
                             || this.currentOptions.FunctionName == "MasterFaderPath")
                    {
                        // A fader control must be a display
                        if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
                        {
                            Assigner.TheAssigner.AssignByName(
                                obj, "No Function", AssignerRegularity.None, 0, 0, AssignerFunctionLocation.Hardware);
                        }
                        else
                        {
                            AssignerFunction assignThis;

                            // FocusFaderPath takes its function from ProcessSerializer and
                            // MasterFaderPath from QueueLayout; both are looked up by the
                            // position's regularity and index.
                            if (this.currentOptions.FunctionName == "FocusFaderPath")
                            {
                                assignThis = Singleton<ProcessSerializer>.Instance
                                    .TestConfig(regularity, index, false);
                            }
                            else
                            {
                                assignThis = Singleton<QueueLayout>.Instance
                                    .TestConfig(regularity, index, false);
                            }

                            Assigner.TheAssigner.Assign(obj, assignThis);   
                        }
                    }
                    else if (this.currentOptions.FunctionName == "QuerySelectRouteInFunction()")
                    {
                        // The route selection resolves the function through BookmarkContext and
                        // assigns it by id at the location that call returns, without using the
                        // options' index or location.
                        NetworkFunctionId routeFunction = Singleton<BookmarkContext>.Instance.FormatToolbar(regularity, index);
                        Assigner.TheAssigner.AssignById(
                            obj, routeFunction, routeFunction.Location);
                    }
                    else
                    {
                        // Any other name builds the function from the options' name, index and
                        // location, combined with this position's regularity and index.
                        AssignerFunction assignThis = ControlEventArgs.GenerateDockingPane(
                            this.currentOptions.FunctionName,
                            regularity,
                            index,
                            this.currentOptions.Index,
                            this.currentOptions.FunctionLocation);

                        Assigner.TheAssigner.Assign(obj, assignThis);
                    }
                }
                else
                {
                    // Without the select-function flag, the control is assigned by name directly,
                    // using the options' name and location with this position's regularity and
                    // index.
                    Assigner.TheAssigner.AssignByName(
                        obj,
                        this.currentOptions.FunctionName,
                        regularity,
                        index,
                        this.currentOptions.Index,
                        this.currentOptions.FunctionLocation);
                }
            }

            // Forget any switch held before the refresh
            this.currentOptions.LastSwitchPressed = null;
        }

        /// <summary>
        /// Returns a new list, so sorting it leaves the shared control list untouched; an unknown
        /// tile index simply gives an empty list.
        /// </summary>
        private List<ControlInfo> GetControlsForTile(int tileIndex)
        {
            List<ControlInfo> result;

            result = this.controls.FindAll(delegate(ControlInfo element) { return element.TileIndex == tileIndex; });

            // Sort into tile/column order
            result.Sort();

            return result;
        }

        /// <summary>
        /// Applies a switch event from one control according to the current select mode. Example in
        /// range mode: with the held control at list position 2 and a press at 5, positions 3 to 5
        /// receive the stored value; with a press at 1 and the held control at 4, positions 1 to 3
        /// do. The held control is never resent, and the range can cross tiles because the list
        /// spans all of them.
        /// </summary>
        private void OnSwitch(ControlInfo control, SwitchValueEventArgs switchArgs)
        {
            EmulatorList selectMode = this.currentOptions.SelectMode;
            // In this mode the event goes to the control untouched and no held state is kept.
            if (selectMode == EmulatorList.nextPropStore)
            {
                control.Send(switchArgs);
                return;
            }

            switch (switchArgs.SwitchValue)
            {
                case SwitchEventType.Switch:
                {
                    // Pressed
                    if (selectMode != EmulatorList.activeManager
                        || this.currentOptions.LastSwitchPressed == null)
                    {
                        // Toggle: a lit control is sent Off and an unlit one On, and the value is
                        // kept for any range press that follows.
                        this.lastSwitchValue = control.IsOn
                                            ? SwitchValueEventArgs.Off
                                            : SwitchValueEventArgs.On;
                        control.Send(this.lastSwitchValue);
                        if (selectMode == EmulatorList.activeManager)
                        {
                            // Only range mode remembers the held control; it is cleared on its own
                            // release, by RefreshTile, or when new options replace these.
                            this.currentOptions.LastSwitchPressed = control;
                        }
                    }
                    else
                    {
                        // Both positions are found by tile-and-column equality, which agrees with
                        // the list order because the list is sorted by the same comparison.
                        int firstIndexOfGroup = this.controls.FindIndex(delegate(ControlInfo element) { return element.CompareTo(control) == 0; });
                        int lastIndexOfGroup = this.controls.FindIndex(IsLastSwitchPressed);
                        int startOfLoop;
                        int endOfLoop;
                        if (firstIndexOfGroup > lastIndexOfGroup)
                        {
                            startOfLoop = lastIndexOfGroup + 1;
                            endOfLoop = firstIndexOfGroup;
                        }
                        else
                        {
                            startOfLoop = firstIndexOfGroup;
                            endOfLoop = lastIndexOfGroup - 1;
                        }

                        // Light the range up to this control, except for the control still held
                        for (int index = startOfLoop; index <= endOfLoop; ++index)
                        {
                            controls[index].Send(this.lastSwitchValue);
                        }
                    }
                    break;
                }
                case SwitchEventType.Release:
                {
                    // Released
                    if (selectMode == EmulatorList.activeManager && this.currentOptions.LastSwitchPressed == control)
                    {
                        // Releasing any other control leaves the held one in place, so further
                        // presses still measure their range from it.
                        this.currentOptions.LastSwitchPressed = null;
                    }
                    break;
                }
            }
        }


        // Work out the index into the ordered list of channel tile configurations
        // for the tile with this bay regular
        private static int GetTileIndex(int bayRegular)
        {
            // Stays -1 when no channel tile has this bay regular; that value then becomes the tile
            // index of the new tile and of its controls.
            int result = -1;

            // Get array of all tile configurations
            TileConfig[] allTileConfigs = ConsoleHardwareConfigStore.GetTileConfigs();

            // Keep only the channel tiles
            IEnumerable<TileConfig> channelTileConfigs = allTileConfigs.Where(IsChannelTile);

            // Sort them in Z order (highest tile is first in list)
            TileConfig[] tileConfigs = ConsoleHardwareConfigStore.OrderTileConfigs(channelTileConfigs);

            // Now we know which is in 'this' slot in the list
            for (int i = 0; i < tileConfigs.Length; i++)
            {
                if (ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileConfigs[i].Id) == bayRegular)
                {
                    // Found it
                    result = i;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Predicate for FindIndex; it compares by tile and column, so it matches the first entry
        /// at the held control's position.
        /// </summary>
        private bool IsLastSwitchPressed(ControlInfo control)
        {
            return control.CompareTo(currentOptions.LastSwitchPressed) == 0;
        } // IsLastSwitchPressed()

        /// <summary>
        /// Filter used by GetTileIndex so that only channel tiles count toward the ordering.
        /// </summary>
        private static bool IsChannelTile(TileConfig tileConfig)
        {
            return tileConfig.TileType.IsChannelTileType();
        } // IsChannelTile()



        /// <summary>
        /// Pairs one tile control with its position and with the assigner control and function that
        /// stand for it. LED values arriving at the control object are re-sent to the displays of
        /// the function object, and switch input to the function object goes on to OnSwitch.
        /// </summary>
        private class ControlInfo : IComparable<ControlInfo>
        {
            private readonly int tileIndex;

            /// <summary>
            /// Zero-based position within the tile's bank, used for the sort order and for the
            /// selected index display.
            /// </summary>
            private readonly int column;

            private readonly ProjectScope scope;

            private readonly ControlFunction function;

            private readonly ControlObject control;

            public ControlInfo(FunctionName functionId, int bayRegular, int tileIndex, ProjectScope scope)
            {
                this.tileIndex = tileIndex;

                // Convert 'regulars' to column numbers (0 to 11) and bank numbers (0 upwards)
                int minRegularsPerTile = AssignerRegularityHelper.Min(AssignerRegularity.Bay);
                // Example: if the minimum bay regular were 1 and bayRegular were 3, bank 2 starts
                // at regular 25, so a control with regular 30 gets column 5.
                int intBankNumber = (bayRegular - minRegularsPerTile);
                int intFirstRegularOfBank = ((intBankNumber * ControlsPerTile) + 1);
                this.column = functionId.Regular - intFirstRegularOfBank;
                this.scope = scope;

                // Both objects keep a back-reference to this instance, so their callbacks reach
                // Prepare, Display and Input here.
                this.control = new ControlObject(functionId, this);
                this.function = new ControlFunction(functionId, this);
            }


            public ControlObject Control
            {
                get
                {
                    return this.control;
                }
            }


            public bool IsOn
            {
                get
                {
                    return this.control.IsOn;
                }
            }


            public int TileIndex
            {
                get
                {
                    return this.tileIndex;
                }
            }


            /// <summary>
            /// Prepare data received by the control object is handed to the function object, which
            /// then prepares its own displays from it.
            /// </summary>
            public void Prepare(PrepareEventArgs e)
            {
                this.function.SetPrepareData(e);
            } // Prepare()



            /// <summary>
            /// Reached through ControlObject.Display with either the LED value or the list's
            /// OnArgs. While On is active, the selected index display shows the column of whichever
            /// lit control reported last.
            /// </summary>
            public void Display(ValueEventArgs e)
            {
                this.function.SendToDisplays(e);

                // If On is selected and this control is lit,
                // show the column of this control on the selected index function
                if (Singleton<AddinList>.Instance.OnIsSelected && this.IsOn)
                {
                    Singleton<AddinList>.Instance.selectedIndexFunction.SelectedIndex = this.column;
                }
            } // Display()



            /// <summary>
            /// Values other than switch events are dropped.
            /// </summary>
            public void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs eventArgs = e as SwitchValueEventArgs;
                if (eventArgs != null)
                {
                    // Send switch events to the list which handles the select mode
                    Singleton<AddinList>.Instance.OnSwitch(this, eventArgs);
                }
            } // Input()



            public void Send(SwitchValueEventArgs e)
            {
                // Send passed event to assigned control on GUI
                if (this.control != null)
                {
                    control.Send(e);
                }
            } // Send



            /// <summary>
            /// Orders by tile index, then by column. Two controls with the same tile and column
            /// compare equal, and OnSwitch relies on this to locate a control in the shared list.
            /// </summary>
            public int CompareTo(ControlInfo other)
            {
                int result = this.TileIndex.CompareTo(other.TileIndex);
                if (result == 0)
                {
                    result = this.column.CompareTo(other.column);
                }

                return result;
            } // CompareTo()

        } // class ControlInfo


        /// <summary>
        /// Assigner control registered under the control's name with a ".SelectMgrCtrl" suffix and
        /// the same regularity, regular and index; it tracks the LED state of whatever function is
        /// assigned to it.
        /// </summary>
        private class ControlObject : AssignerControl
        {
            private readonly ControlInfo owner;

            public bool IsOn
            {
                get
                {
                    return this.isOn;
                }
                private set
                {
                    this.isOn = value;
                }
            }
            private bool isOn;

            public ControlObject(FunctionName functionId, ControlInfo owner)
                : base(functionId.Name + ".SelectMgrCtrl", functionId.Regularity, functionId.Regular, functionId.Index)
            {
                this.owner = owner;
            }


            public override void Prepare(PrepareEventArgs e)
            {
                if (this.owner != null)
                {
                    this.owner.Prepare(e);
                }
            } // Prepare


            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs eventArgs = e as LedValueEventArgs;
                if (eventArgs != null)
                {
                    LedStatus ledStatus = eventArgs.LedStatus;
                    // Any known status other than Off counts as lit.
                    this.IsOn = ledStatus != LedStatus.Unknown && ledStatus != LedStatus.Off;

                    if (this.owner != null)
                    {
                        // A lit control shows OnArgs when a temporary selection supplied one; in
                        // every other case the LED value is forwarded.
                        this.owner.Display(this.IsOn && Singleton<AddinList>.Instance.OnArgs != null
                                                             ? Singleton<AddinList>.Instance.OnArgs
                                                             : eventArgs);
                    }
                }
            } // Display

        } // class ControlObject


        /// <summary>
        /// Assigner function paired with a control: it displays what the control receives, and its
        /// input is routed back to the list.
        /// </summary>
        private class ControlFunction : AssignerFunction
        {
            private readonly ControlInfo owner;

            /// <summary>
            /// Copy of the last prepare data received from the control; null until the first one
            /// arrives.
            /// </summary>
            private PrepareEventArgs prepareData;

            public ControlFunction(FunctionName functionId, ControlInfo owner)
                : base(functionId, DisplayAs.Label, null)
            {
                this.owner = owner;
            }

            public void SetPrepareData(PrepareEventArgs e)
            {
                this.prepareData = e.Clone() as PrepareEventArgs;
                base.PrepareAgain();
            } // SetPrepareData


            /// <summary>
            /// Until SetPrepareData has been called, the base collation is used; after that, the
            /// stored data is used.
            /// </summary>
            protected override void CollatePrepareData()
            {
                if (this.prepareData == null)
                {
                    base.CollatePrepareData();
                }
                else
                {
                    base.PrepareData = this.prepareData;
                }
            } // CollatePrepareData()


            protected override void Input(ValueEventArgs e)
            {
                this.owner.Input(e);
            } // Input()

        } // ControlFunction


        /// <summary>
        /// Tracks one tile's start position in its scope's configuration and refreshes the tile
        /// when the scope reports a group or start index change. The constructor subscribes to both
        /// scope events and refreshes once, before the tile is added to the list.
        /// </summary>
        private class TileManager
        {
            private readonly int tileIndex;

            private readonly ProjectScope scope;

            private int startIndex;

            public TileManager(int tileIndex, ProjectScope scope)
            {
                this.tileIndex = tileIndex;
                this.scope = scope;
                // The start index begins at the scope's current group.
                this.StartIndex = this.scope.ChangeGroup;

                this.scope.line += OnGroupChanged;
                this.scope.nextLock += OnStartIndexChanged;
                Singleton<AddinList>.Instance.RefreshTile(this);
            }


            public int TileIndex
            {
                get
                {
                    return this.tileIndex;
                }
            }
            public int StartIndex
            {
                get
                {
                    return this.startIndex;
                }
                private set
                {
                    this.startIndex = value;
                }
            }
            public ProjectScope Scope
            {
                get
                {
                    return this.scope;
                }
            }


            /// <summary>
            /// Refreshes only for changes that fall within this tile's span of twelve positions
            /// from the scope's current group. Example: group 24 gives a last index of 36;
            /// changedIndex 30 with column -1 refreshes from 24, while changedIndex 40 is ignored.
            /// </summary>
            private void OnGroupChanged(int changedIndex, int column)
            {
                int newGroupIndex = this.Scope.ChangeGroup;
                int lastIndexOfGroup = newGroupIndex + ControlsPerTile;

                // If request affects our tile's group range
                if (changedIndex <= lastIndexOfGroup
                    // And column number is within range (or no column specified => all columns affected)
                    && (column < 0 || column >= newGroupIndex))
                {
                    this.StartIndex = newGroupIndex;
                    Singleton<AddinList>.Instance.RefreshTile(this);
                }
            } // OnGroupChanged(...)


            /// <summary>
            /// Takes the given start index as it is; RefreshTile treats a negative value as 0.
            /// </summary>
            private void OnStartIndexChanged(int newStartIndex)
            {
                this.StartIndex = newStartIndex;

                // Regenerate the tile's controls
                Singleton<AddinList>.Instance.RefreshTile(this);
            } // OnStartIndexChanged(...)

        } // TileManager


        /// <summary>
        /// Settings of one selection. Options are compared by reference, and the held switch for
        /// range mode lives here, so replacing the options drops it.
        /// </summary>
        private class SelectOptions
        {
            public AspectInfo DeAssignFunction
            {
                get
                {
                    return this.deAssignFunction;
                }
                private set
                {
                    this.deAssignFunction = value;
                }
            }
            private AspectInfo deAssignFunction;
            /// <summary>
            /// When false, RefreshTile assigns by name instead of building a function.
            /// </summary>
            public bool GetSelectFunction
            {
                get
                {
                    return this.selectFunction;
                }
                private set
                {
                    this.selectFunction = value;
                }
            }
            private bool selectFunction;
            public int Index
            {
                get
                {
                    return this.index;
                }
                private set
                {
                    this.index = value;
                }
            }
            private int index;
            public AssignerFunctionLocation FunctionLocation
            {
                get
                {
                    return this.functionLocation;
                }
                private set
                {
                    this.functionLocation = value;
                }
            }
            private AssignerFunctionLocation functionLocation;
            public string FunctionName
            {
                get
                {
                    return this.functionName;
                }
                private set
                {
                    this.functionName = value;
                }
            }
            private string functionName;
            public EmulatorList SelectMode
            {
                get
                {
                    return this.selectMode;
                }
                private set
                {
                    this.selectMode = value;
                }
            }
            private EmulatorList selectMode;
            /// <summary>
            /// Held control in range mode; OnSwitch sets and clears it, and RefreshTile clears it.
            /// </summary>
            public ControlInfo LastSwitchPressed
            {
                get
                {
                    return this.lastSwitchPressed;
                }
                set
                {
                    this.lastSwitchPressed = value;
                }
            }
            private ControlInfo lastSwitchPressed;


            public SelectOptions(
                string functionName, int index, bool selectFunction, EmulatorList selectMode, AssignerFunctionLocation functionLocation, AspectInfo deAssignFunction = null)
            {
                this.Index = index;
                this.LastSwitchPressed = null;
                this.FunctionName = functionName;
                this.SelectMode = selectMode;
                this.GetSelectFunction = selectFunction;
                this.FunctionLocation = functionLocation;
                this.DeAssignFunction = deAssignFunction;
            }

        } // SelectOptions


        // Used to display the column of the lit control while On is selected
        private class SelectedIndexFunction : AssignerFunction
        {
            /// <summary>
            /// Write-only: each assignment sends the value straight to this function's displays.
            /// </summary>
            public int SelectedIndex
            {
                set
                {
                    this.SendToDisplays(new IntValueEventArgs(value));
                }
            }

            public SelectedIndexFunction()
                : base(
                    "SelectSwitchManager.SelectedIndex",
                    AssignerRegularity.S1, 0, 0,
                    DisplayAs.Number,
                    null,
                    InputValidity.Ignore,
                    OutputValidity.Invalid,
                    DisplayUnits.None)
            {
            }


            protected override void Input(ValueEventArgs e)
            {
                // Ignore
            } // Input

        } // class SelectedIndexFunction

        /// <summary>
        /// Callback held by a temporary selection; ExtractTreeNode invokes it when a selection with
        /// a different function name is made next.
        /// </summary>
        public delegate void AspectInfo();

    } // class AddinList
}
