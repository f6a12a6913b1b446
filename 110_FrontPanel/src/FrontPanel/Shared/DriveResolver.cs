using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIConfig.Fader;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Abstract class for resolving the state for a fader
    /// </summary>
    public abstract class TileQuickScrollSelector
    {
        #region Nested types

        /// <summary>
        /// Identifies state for the FaderFunctions
        /// </summary>
        public enum QuickScrollState
        {
            /// <summary>
            /// Default state, used when there is no previous or next state
            /// </summary>
            None = 0,
            Page1 = 1,
            Page2 = 2,
            Page3 = 3,
            Page4 = 4,
            Page5 = 5,
            Page6 = 6,
            Page7 = 7,
            Page8 = 8,
            Page9 = 9,
            Page10 = 10,
            Page11 = 11,
            Page12 = 12,
            Page13 = 13,
            Page14 = 14,
            Page15 = 15,
            Page16 = 16,
            Page17 = 17,
            Page18 = 18
        }

        /// <summary>
        /// Sequence of states with their previous and next neighbours
        /// </summary>
        public class StateSequence
        {
            #region Data members

            /// <summary>
            /// Previous state for each state
            /// </summary>
            private readonly Dictionary<QuickScrollState, QuickScrollState> previousStates =
                new Dictionary<QuickScrollState, QuickScrollState>();

            /// <summary>
            /// Next state for each state
            /// </summary>
            private readonly Dictionary<QuickScrollState, QuickScrollState> nextStates =
                new Dictionary<QuickScrollState, QuickScrollState>();

            #endregion // Data members

            #region Properties

            #endregion // Properties

            #region Methods

            /// <summary>
            /// Constructor
            /// </summary>
            public StateSequence(QuickScrollState[] states)
            {
                // Builds the neighbour tables from the order of the given array, so the array
                // order is the scroll order. The first state gets None as previous and the last
                // gets None as next. Each instance has its own tables, and Add throws on a
                // duplicate state within the given array.
                for (int FaderIndex = states.Length, i = 0; i < FaderIndex; ++i)
                {
                    previousStates.Add(states[i], i == 0 ? QuickScrollState.None : states[i - 1]);
                    nextStates.Add(states[i],
                        i == FaderIndex - 1 ? QuickScrollState.None : states[i + 1]);
                }
            }


            /// <summary>
            /// Get previous state or "None" if it doesn't exist
            /// </summary>
            /// <param name="state"></param>
            /// <returns></returns>
            public QuickScrollState GetPreviousState(QuickScrollState state)
            {
                // Falls back to None when the state is not in the table, so the caller never sees
                // an unknown neighbour.
                return Utils.AssemblyResolverStubLoader.ConnectWindow(previousStates, state,
                    QuickScrollState.None);
            }

            /// <summary>
            /// Next state, get next state or "None"
            /// </summary>
            /// <param name="state"></param>
            /// <returns></returns>
            public QuickScrollState GetNextState(QuickScrollState state)
            {
                // A state with no entry yields None, the same result as the last state in the
                // sequence.
                return Utils.AssemblyResolverStubLoader.ConnectWindow(nextStates, state, QuickScrollState.None);
            }

            #endregion // Methods
        }

        /// <summary>
        /// Functions of a single state
        /// </summary>
        protected class FaderPageContext
        {
            #region Nested types

            /// <summary>
            /// Delegate for when the state changes
            /// </summary>
            public delegate void StateChangedHandler(FaderPageContext newState);

            #endregion // Nested types

            #region Data members

            /// <summary>
            /// Control selecting this state
            /// </summary>
            private readonly EventAssignerControl
                selectControl;

            /// <summary>
            /// Control of the selected bus
            /// </summary>
            private readonly EventAssignerControl
                selectedBusControl;

            /// <summary>
            /// Last MostRecentBus value received on the Channel FunctionBlock, user 
            /// changes the state outside of here, so we can't know what it is otherwise
            /// </summary>
            private RegularAndRegularity selectedBus;

            /// <summary>
            /// The regularity of the buses scrolled through
            /// </summary>
            private readonly AssignerRegularity regularity;

            /// <summary>
            /// The most recent bus regularity
            /// </summary>
            private readonly AssignerRegularity mostRecentRegularity;

            /// <summary>
            /// These three start as None and keep that value until CopyNeighbours fills them from a
            /// StateSequence.
            /// </summary>
            private QuickScrollState prevState;

            private QuickScrollState currentState;

            private QuickScrollState nextState;

            private bool hasBusScroll;

            #endregion // Data members

            #region Properties

            /// <summary>
            /// Previous state state
            /// </summary>
            public QuickScrollState PrevState
            {
                get { return prevState; }
                private set { prevState = value; }
            }

            /// <summary>
            /// Current state state
            /// </summary>
            public QuickScrollState CurrentState
            {
                get { return currentState; }
                private set { currentState = value; }
            }

            /// <summary>
            /// Next state state
            /// </summary>
            public QuickScrollState NextState
            {
                get { return nextState; }
                private set { nextState = value; }
            }

            /// <summary>
            /// Indicates that the select bus events have been subscribed to
            /// </summary>
            public bool HasBusScroll
            {
                get { return hasBusScroll; }
                private set { hasBusScroll = value; }
            }

            /// <summary>
            /// Event triggered when there is state change
            /// </summary>
            public event StateChangedHandler StateSelected;

            #endregion // Properties

            #region Methods

            /// <summary>
            /// Invokes state change
            /// </summary>
            private void OnStateSelected()
            {
                // Copy to a temporary variable to be thread-safe.
                var evt = StateSelected;
                if (evt != null) { evt.Invoke(this); }
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="state"></param>
            /// <param name="selectFunctionGroup"></param>
            /// <param name="selectedBusFunctionGroup"></param>
            /// <param name="regularity"></param>
            /// <param name="mostRecentRegularity"></param>
            public FaderPageContext(QuickScrollState state, string selectFunctionGroup, string selectedBusFunctionGroup = null,
                AssignerRegularity regularity = AssignerRegularity.Undefined, AssignerRegularity mostRecentRegularity = AssignerRegularity.Undefined)
            {
                // The current state is the key this context is stored under, so it must be unique
                // across the contexts passed to the selector.
                CurrentState = state;
                PrevState = QuickScrollState.None;
                NextState = QuickScrollState.None;
                this.regularity = regularity;
                this.mostRecentRegularity = mostRecentRegularity;
                HasBusScroll = false;

                // The select control is always created, so the null check in Select never fires
                // for a context built by this constructor.
                this.selectControl = new EventAssignerControl(selectFunctionGroup + ".Ctrl", AssignerRegularity.Pushbutton, 0, 0);
                this.selectControl.DisplayChanged += OnSelectDisplayChanged;
                var selectFunctionGroupId = new NetworkFunctionId(selectFunctionGroup, AssignerRegularity.Pushbutton, 0, 0, AssignerFunctionLocation.Local);
                Assigner.TheAssigner.AssignById(this.selectControl, selectFunctionGroupId, selectFunctionGroupId.Location);

                // Without a selected bus group the context only selects its page; HasBusScroll
                // stays false, which keeps the enter button invalid for this page.
                if (string.IsNullOrEmpty(selectedBusFunctionGroup))
                {
                    return;
                }

                this.selectedBusControl = new EventAssignerControl(selectedBusFunctionGroup + ".Ctrl", AssignerRegularity.MostRecentBus, 0, 0);
                this.selectedBusControl.DisplayChanged += OnSelectedBusDisplayChanged;

                var selectedBusFunctionGroupId = new NetworkFunctionId(selectedBusFunctionGroup, AssignerRegularity.MostRecentBus, 0, 0, AssignerFunctionLocation.Local);
                Assigner.TheAssigner.AssignById(this.selectedBusControl, selectedBusFunctionGroupId,
                    selectedBusFunctionGroupId.Location);

                // Set last, and only after the bus control has been assigned, so a true value
                // means selectedBusControl is not null.
                HasBusScroll = true;
            }

            #region Trace

            private static readonly SeverityTraceSource
                Log = new SeverityTraceSource("AssignerStateLookup", true);

            #endregion // Trace

            #region Copy Next State and Previous State

            /// <summary>
            /// Copies the NextState and PreviousState from the CurrentState of other
            /// </summary>
            /// <param name="other"></param>
            public void CopyNeighbours(StateSequence other)
            {
                PrevState = other.GetPreviousState(CurrentState);
                NextState = other.GetNextState(CurrentState);
            }

            #endregion // Copy Next State and Previous State

            #region Selection

            /// <summary>
            /// Selects this state, use wisely
            /// </summary>
            public void Select()
            {
                if (selectControl == null)
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, "Ignoring select state because there is no select control");
                    return;
                }

                // This only requests the page. The page counts as selected once the LED comes back
                // lit, which OnSelectDisplayChanged handles.
                selectControl.Send(SwitchValueEventArgs.On);
            }

            private void OnSelectDisplayChanged(object sender, ValueEventArgs e)
            {
                var select = e as LedValueEventArgs;
                // Off states and non-LED arguments are ignored, so only a lit LED raises
                // StateSelected.
                if (select == null || select.LedStatus == LedStatus.Off) {  return; }

                Log.TraceEvent(TraceEventType.Information, 0, "State {0} was selected", CurrentState);

                // To replicate the way the buttons work listen to the LED being lit up
                OnStateSelected();  // and then tell everyone there is a new state
            }

            /// <summary>
            /// Scrolls the selected bus by the given number of buses
            /// </summary>
            /// <param name="count"></param>
            public void ScrollBus(int count)
            {
                // selectedBus is filled only by a bus display update, so scrolling does nothing
                // until the console has reported a bus.
                if (selectedBus == null)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, "Selected bus was null");
                    return;
                }

                // Find the next and previous bus from what's currently on the selected bus
                var hasMostRecent = this.mostRecentRegularity != AssignerRegularity.Undefined;
                var onMostRecent = selectedBus.Regularity == this.mostRecentRegularity;

                // A bus already on the most-recent regularity keeps scrolling in that list.
                // Otherwise the regular list is used.
                var targetRegular = (hasMostRecent && onMostRecent) ? this.mostRecentRegularity : this.regularity;

                var currentBayDisplayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(selectedBus.Regularity,
                    selectedBus.Regular);
                if (currentBayDisplayNumber == -1)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "No displaynumber found for {0} {1} ",
                        selectedBus.Regularity, selectedBus.Regular);
                    return;
                }

                var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(targetRegular);
                var visibleDisplayNumbersCount = visibleDisplayNumbers.Count;

                // IndexOf returns -1 when the current bus is not visible in the target list, so a
                // count of 1 then lands on index 0.
                var currentIndex = visibleDisplayNumbers.IndexOf(currentBayDisplayNumber);

                var targetIndex = currentIndex + count;
                
                if (targetIndex < 0)
                {
                    // Stepping back past the first most-recent bus wraps to the last regular bus.
                    // If the regular list is empty the index becomes -1 and the lookup below
                    // fails.
                    if (onMostRecent) // from the first most recent bus go to the last regular bus
                    {
                        var lastRegularDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(this.regularity);
                        targetRegular = this.regularity;
                        targetIndex = lastRegularDisplayNumbers.Count - 1;
                        visibleDisplayNumbers = lastRegularDisplayNumbers;
                    }
                    else  // otherwise go to first from first
                    {
                        targetIndex = 0;
                    }
                }
                    
                else if (targetIndex >= visibleDisplayNumbersCount)
                {
                    // The bay test is only used to decide whether to cross into the most-recent
                    // list. For example, with width 8 and 24 visible buses, index 23 gives bay 2
                    // and the maximum is 23/8 = 2, so it moves on. A partial last bay, such as
                    // 20 buses, gives 19/8 = 2 against 19/8 = 2 and moves on as well.
                    var currentBay = GetBayWidth();

                    var currentBayIndex = currentIndex/currentBay;
                    var currentBayMax = ((visibleDisplayNumbersCount - 1) / currentBay);

                    // From the last bay of regular buses go to the first most recent bus
                    if (hasMostRecent && !onMostRecent && currentBayIndex == currentBayMax)
                    {
                        var firstMRDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(this.mostRecentRegularity);
                        // If there are no most-recent buses, the scroll clamps to the last regular
                        // bus.
                        if (firstMRDisplayNumbers.Count == 0) 
                        {
                            targetIndex = visibleDisplayNumbers.Count - 1;
                        }
                        else
                        {
                            targetRegular = this.mostRecentRegularity;
                            targetIndex = 0;
                            visibleDisplayNumbers = firstMRDisplayNumbers;
                            
                        }
                    }
                    else
                    {
                        // otherwise go to last
                        targetIndex = visibleDisplayNumbersCount - 1;
                    }
                }

                // Finally select new bus
                var targetDisplayNumber = visibleDisplayNumbers[targetIndex];
                var targetBusRegular = PathNumMapViewer.TheViewer.GetRegular(targetRegular, targetDisplayNumber);

                // A display number with no matching bus leaves the selection unchanged.
                if (targetBusRegular == null)
                {
                    return;
                }

                var newSelectedBusValueArgs = new RegularityRegularValueEventArgs(targetRegular, targetBusRegular.Value);

                Log.TraceEvent(TraceEventType.Information, 0, "Selecting bus {0} {1}", newSelectedBusValueArgs.Regularity, newSelectedBusValueArgs.Regular);
                // This sends through selectedBusControl, which exists only when HasBusScroll is
                // true. The stored selectedBus is updated later, from the display echo.
                selectedBusControl.Send(
                    newSelectedBusValueArgs);
            }

            /// <summary>
            /// This is the number of buses a hold button jumps: 10 when the scrolled regularity is
            /// Select and 8 otherwise.
            /// </summary>
            public int GetBayWidth()
            {
                if (this.regularity != AssignerRegularity.Select)
                {
                    return 8;
                }
                    
                else
                {
                    return 10;
                }
            }

            private void OnSelectedBusDisplayChanged(object sender, ValueEventArgs e)
            {
                var busSelectFC = e as RegularityRegularValueEventArgs;
                if (busSelectFC == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Selected bus had invalid args");
                    return;
                }

                Log.TraceEvent(TraceEventType.Information, 0, "m_selectedBus_DisplayChanged {0} {1}", busSelectFC.Regularity, busSelectFC.Regular);
                // The selected bus can also be changed outside this class, so the last value
                // echoed from the console is the only known position.
                selectedBus = new RegularAndRegularity(busSelectFC.Regularity, busSelectFC.Regular);
            }

            #endregion // Selection

            #endregion // Methods
        }

        #endregion // Nested types

        #region Data members

        /// <summary>
        /// Mapping from a QuickScroll state to its natural functions
        /// </summary>
        private readonly Dictionary<QuickScrollState, FaderPageContext>
            contextsByState;

        /// <remarks>Allow us to toggle quick scroll on and off</remarks>
        private bool
            quickScrollEnabled;

        private readonly EventTriggerSwitchAssignerFunction
            enterFunction;

        private readonly EventTriggerSwitchAssignerFunction
            previousFunction;

        private readonly EventTriggerSwitchAssignerFunction
            nextFunction;

        private TileQuickScrollSelector.QuickScrollState
            currentState = QuickScrollState.Page10;

        #endregion // Data members

        #region Properties

        private bool
            QuickScrollEnabled
        {
            get { return quickScrollEnabled; }
            set
            {
                // Unchanged values return early, so the enter LED is sent only when the state
                // actually flips.
                if (value == quickScrollEnabled)
                {
                    return;
                }

                quickScrollEnabled = value;
                enterFunction.SendToDisplays(quickScrollEnabled ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Constructor, provide the states and the PageContext for each state
        /// </summary>
        /// <param name="pageContexts"></param>
        protected TileQuickScrollSelector(FaderPageContext[] pageContexts)
        {
            Log.TraceEvent(TraceEventType.Information, 0, "Creating tile QuickScroll functions");

            previousFunction = new LedEventTriggerSwitchAssignerFunction("QuickScrollerPrev", AssignerRegularity.Pushbutton, 0,
                0, new[] { "Prev" }, OnPrevious, LedStatus.On, LedStatus.Off);
            nextFunction = new LedEventTriggerSwitchAssignerFunction("QuickScrollerNext", AssignerRegularity.Pushbutton, 0,
                0, new[] { "Next" }, OnNext, LedStatus.On, LedStatus.Off);

            var previous10 = new LedEventTriggerSwitchAssignerFunction("QuickScrollerPrevHold", AssignerRegularity.Pushbutton, 0,
            0, new[] { "Pre1" }, OnPreviousHold, LedStatus.On, LedStatus.Off);
            var next10 = new LedEventTriggerSwitchAssignerFunction("QuickScrollerNextHold", AssignerRegularity.Pushbutton, 0,
            0, new[] { "Pre2" }, OnNextHold, LedStatus.On, LedStatus.Off);

            // The enter function passes null where the other functions pass LED statuses. Its LED
            // is driven only through QuickScrollEnabled.
            enterFunction = new EventTriggerSwitchAssignerFunction("QuickScrollerEnter", AssignerRegularity.Pushbutton, 0, 0, new[] { "Entr" }, OnEnter, null, null, LedStatus.Off);

            Log.TraceEvent(TraceEventType.Information, 0, "Tile QuickScroll functions created");

            contextsByState = new Dictionary<QuickScrollState, FaderPageContext>();

            // The neighbour order follows the order of pageContexts, so previous and next move
            // through the array order.
            var sequence = new StateSequence(pageContexts.Select(GetCurrentState).ToArray());

            foreach (var fader in pageContexts)
            {
                fader.CopyNeighbours(sequence);
                // The handler is subscribed after CopyNeighbours, so a raised event always carries
                // filled neighbours.
                fader.StateSelected += OnStateSelected;
                
                // A duplicate CurrentState throws here. The sequence tables would already
                // have thrown for it too.
                contextsByState.Add(fader.CurrentState, fader);
            }

            Singleton<NetworkListRegistryTree>.Instance.nextLog += OnConsoleLoaded;
            Singleton<NetworkListRegistryTree>.Instance.previousOptions += OnConsoleReset;
        }

        private static QuickScrollState GetCurrentState(FaderPageContext pageContext)
        {
            return pageContext.CurrentState;
        }

        #region Console changing

        /// <summary>
        /// Assigns the default group to every bay on the console
        /// </summary>
        private void OnConsoleReset()
        {
            foreach (var bay in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Bay))
            {
                var assignerFunctionGroupId = new FunctionGroupId(DefaultGroupName, AssignerRegularity.Bay, bay, 0);
                var preFader = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId("ChanTileBayFunctions", AssignerRegularity.Bay, bay, 0));
                // The function is selected by name on the bay's fader group, not through a mapped
                // id.
                preFader.SelectActivity(SelectorFunctionName, assignerFunctionGroupId); // Use this to avoid id mapping
            }
        }

        private void OnConsoleLoaded(GraphicsAssigner.AssemblyStackRegistryTree console)
        {
            // Every bay other than the bay of the queried tile gets the default group
            // when a control is loaded, otherwise the queried group
            var queriedBay = ConsoleHardwareConfigStore.GetBayRegularFromTileId(console.QueriedTileId);

            foreach (var bay in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Bay))
            {
                // The queried tile's bay is skipped. Every other bay gets the default group when a
                // control is loaded, and the queried group otherwise.
                if (bay != queriedBay)
                {
                    var id = console.LoadControl ? DefaultGroupName : QueriedGroupName;

                    var assignerFunctionGroupId = new FunctionGroupId(id, AssignerRegularity.Bay, bay, 0);
                    var preFader = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(new FunctionGroupId("ChanTileBayFunctions", AssignerRegularity.Bay, bay, 0));
                    preFader.SelectActivity(SelectorFunctionName,
                        assignerFunctionGroupId); // Use this to avoid id mapping
                }
            }
        }

        #endregion // Console changing

        #region State functions

        /// <summary>
        /// Updates all the PageContext with the received state
        /// </summary>
        /// <param name="pageContext"></param>
        private void OnStateSelected(FaderPageContext pageContext)
        {
            // Store the state
            currentState = pageContext.CurrentState;

            // Update the enable/disable the "Select" function
            enterFunction.SetValidity(pageContext.HasBusScroll);

            // Disable state cycle based on state
            QuickScrollEnabled = false;

            Log.TraceEvent(TraceEventType.Verbose, 0, "SetState: Set state to {0}", pageContext.CurrentState);

            // The previous state
            var allowPrevState = pageContext.PrevState != QuickScrollState.None;
            // The previous and next buttons are disabled at the ends of the sequence, where the
            // neighbour is None.
            previousFunction.SetInputValidity(allowPrevState ? InputValidity.On : InputValidity.Off, true);

            // The next state
            var allowNextState = pageContext.NextState != QuickScrollState.None;
            nextFunction.SetInputValidity(allowNextState ? InputValidity.On : InputValidity.Off, true);
        }

        #endregion // State functions

        #region Cycle Next and Previous buttons

        /// <param name="state"></param>
        private void SelectState(QuickScrollState state)
        {
            FaderPageContext pageContext;
            // Selecting None or a state with no context is only logged, so cycling past an end
            // does nothing.
            if (!contextsByState.TryGetValue(state, out pageContext))
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "SetState: Unable to set state to {0}", state);
                return;
            }

            pageContext.Select();
        }

        private FaderPageContext GetCurrentPageContext()
        {
            FaderPageContext Page;
            if (contextsByState.TryGetValue(currentState, out Page))
            {
                return Page;
            }
            return null;
        }

        /// <param name="next"></param>
        private void CycleState(bool next)
        {
            var FaderPageContext = GetCurrentPageContext();
            // No context matches before the first page selection unless Page10, the initial state,
            // has one.
            if (FaderPageContext == null) { return; }

            var state = next ? FaderPageContext.NextState : FaderPageContext.PrevState;
            SelectState(state);
        }

        private void OnPrevious()
        {
            if (!QuickScrollEnabled)
            {
                CycleState(false);
                return;
            }
            else
            {
                ScrollBusBackward();
            }
        }


        private void OnNext()
        {
            if (!QuickScrollEnabled)
            {
                CycleState(true);
                return;
            }
            else
            {
                ScrollBusForward();
            }
        }

        #endregion // Cycle Next and Previous buttons

        #region Quick Scroll Enable/Disable

        /// <summary>
        /// Toggle enable / disable quick scroll
        /// </summary>
        private void OnEnter()
        {
            QuickScrollEnabled = !QuickScrollEnabled;
        }

        #endregion // Quick Scroll Enable/Disable

        #region Bus switching when enabled

        private void OnPreviousHold()
        {
            if (QuickScrollEnabled)
            {
                // These paths assume a current context. QuickScrollEnabled becomes true only
                // through enter, which is valid only when the page has bus scroll.
                var busUpDown = GetCurrentPageContext();

                // Send the select event for the new bus
                var currentModeBusCount = busUpDown.GetBayWidth();
                // The hold jumps back by a whole bay, as set by GetBayWidth.
                busUpDown.ScrollBus(-currentModeBusCount);
            }
            else
            {
                // With quick scroll off, the hold buttons jump straight to the first page, or to
                // Page14 below.
                SelectState(QuickScrollState.Page1);
            }
        }

        private void OnNextHold()
        {
            if (QuickScrollEnabled)
            {
                var busUpDown = GetCurrentPageContext();

                // Send the select event for the new bus
                var currentModeBusCount = busUpDown.GetBayWidth();
                busUpDown.ScrollBus(currentModeBusCount);
            }
            else
            {
                SelectState(QuickScrollState.Page14);
            }
        }

        private void ScrollBusBackward()
        {
            var pageContext = GetCurrentPageContext();

            // A single press steps one bus. The same null-context assumption as the hold handlers
            // applies.
            pageContext.ScrollBus(-1);
        }

        private void ScrollBusForward()
        {
            var pageContext = GetCurrentPageContext();

            pageContext.ScrollBus(1);
        }

        #endregion // Bus switching when enabled

        #region Networking

        /// <summary>
        /// The name of the default Q Scroll function group
        /// </summary>
        private static readonly string
            DefaultGroupName = Options.Options.IsLiveFamily ? "QuickScrollSelectorGroup.Default" : "Menu1Group.Default";

        /// <summary>
        /// The name of the queried Q Scroll function group
        /// </summary>
        private static readonly string
            QueriedGroupName = Options.Options.IsLiveFamily ? "QuickScrollSelectorGroup.Queried" : "Menu1Group.Queried";

        /// <summary>
        /// The name of the Q Scroll selector function
        /// </summary>
        private static readonly string
            SelectorFunctionName = Options.Options.IsLiveFamily ? "QuickScrollSelector" : "Menu1";
        #endregion // Networking

        #endregion // Methods

        #region Static Data

        private static readonly SeverityTraceSource
            Log = new SeverityTraceSource("TileQuickScrollSelector", true);
        #endregion // Static Data

    }

    public enum TileMode
    {
        Select = 0,
        Solo = 1,
        Afl = 2,
        Pfl = 3,
        Query = 4,
    }
}
