/*
 * Drives per-console prev, next, hold and enter buttons that step through an ordered list of
 * assigner states and, in page mode, scroll the selected bus within the current state. A derived
 * class passes one AssignerStateLookup per state. The constructor links each lookup to its
 * neighbours through AssignerStateEnumOrder and subscribes to its StateSelected event. A button
 * press either asks a neighbouring lookup to select itself or calls ScrollSelectedBus on the
 * current lookup. The current state only changes when a lookup's select control reports a lit LED.
 * Query and unquery events from QueryManager swap which function group each tile bay folder shows.
 */
namespace PRIRORA.FrontPanel.Shared.TileManagement
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Severity;
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.Query;
    using PRIRORA.GraphicsAssignerLib.Query;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using UtilsLib;

    /// <summary>
    /// Manages a set of buttons to let the user scroll through state pages. Eg EQ, Dynamics, Delay, Etc
    /// </summary>
    public abstract class TileQuickScrollSelector
    {
        // The group names used in the tile bay folders
        private static readonly string ms_GroupName = Options.Options.IsLiveFamily ? "QuickScrollSelectorGroup.Default" : "Menu1Group.Default";
        /// <summary>
        /// Group swapped into the other bays while a non-route query is active; ms_GroupName is
        /// used for route queries and is the group UnQuery restores.
        /// </summary>
        private static readonly string ms_queriedGroupName = Options.Options.IsLiveFamily ? "QuickScrollSelectorGroup.Queried" : "Menu1Group.Queried";
        /// <summary>
        /// Name of the slot inside each bay's ChanTileBayFunctions folder whose contents Query and
        /// UnQuery swap.
        /// </summary>
        private static readonly string ms_actualGroupName = Options.Options.IsLiveFamily ? "QuickScrollSelector" : "Menu1";

        private static readonly SeverityTraceSource ms_traceSource = new SeverityTraceSource("TileQuickScrollSelector");

        // The quick scroll functions
        private readonly EventTriggerSwitchAssignerFunction m_prevFunction;
        private readonly EventTriggerSwitchAssignerFunction m_nextFunction;
        /// <summary>
        /// Kept so its LED can mirror page mode and its validity can follow whether the current
        /// state has a bus scroll.
        /// </summary>
        private readonly EventTriggerSwitchAssignerFunction m_enterFunction;
        /// <summary>
        /// Keyed by each lookup's CurrentState, so two lookups with the same state make the
        /// constructor throw.
        /// </summary>
        private readonly Dictionary<AssignerStateEnum, AssignerStateLookup> m_stateLookup;

        /// <summary>
        /// Page mode flag; it is changed only through ReplaceEnterFunctionWithPage so the enter LED
        /// stays in step with it.
        /// </summary>
        private bool m_replaceEnterFunctionWithPage;

        // The current top level state
        private AssignerStateEnum m_currentState = AssignerStateEnum.EQ;


        /// <summary>
        /// None marks a missing neighbour in AssignerStateEnumOrder and is also what it returns for
        /// a state it does not know.
        /// </summary>
        public enum  AssignerStateEnum
        {
            None,
            Input,
            MG,
            VCA,
            Fader,
            Master,
            Stem,
            Aux,
            Track,
            MixMinus,
            EQ,
            Dynamics,
            Dynamics1,
            Dynamics2,
            Panner,
            Delay,
            Insert,
            InsertA,
            InsertB,
            Config,
            PathEvents
        }

        /// <summary>
        /// Allows for the construction a series of states where each state has a simple previous and next state (no looping)
        /// </summary>
        public class AssignerStateEnumOrder
        {
            // State to previous state lookup
            private static readonly Dictionary<AssignerStateEnum, AssignerStateEnum> ms_previousStates = new Dictionary<AssignerStateEnum, AssignerStateEnum>();
            // State to next state lookup
            private static readonly Dictionary<AssignerStateEnum, AssignerStateEnum> ms_nextStates = new Dictionary<AssignerStateEnum, AssignerStateEnum>();


            /// <summary>
            /// Initializes a new instance of the <see cref="AssignerStateEnumOrder" /> class.
            /// </summary>
            /// <param name="desiredOrdering">The states in their desired order</param>
            public AssignerStateEnumOrder(AssignerStateEnum[] desiredOrdering)
            {
                int length = desiredOrdering.Length;

                for (int index = 0; index < length; index++)
                {
                    // Entry i gets entry i-1 as previous and entry i+1 as next, with None at the
                    // ends; e.g. for {Input, EQ, Delay}, EQ maps to Input and Delay, while Input's
                    // previous and Delay's next are None. Add throws if a state is listed twice.
                    ms_previousStates.Add(desiredOrdering[index], index == 0 ? AssignerStateEnum.None : desiredOrdering[index - 1]);
                    ms_nextStates.Add(desiredOrdering[index], index == length - 1 ? AssignerStateEnum.None : desiredOrdering[index + 1]);
                }
            }


            public AssignerStateEnum GetPrevious(AssignerStateEnum input)
            {
                // States not in the ordering yield None, which callers read as no neighbour.
                return ms_previousStates.TryGetValueOrDefault(input, AssignerStateEnum.None);
            }


            public AssignerStateEnum GetNext(AssignerStateEnum input)
            {
                return ms_nextStates.TryGetValueOrDefault(input, AssignerStateEnum.None);
            }
        }


        /// <summary>
        /// Links a state to its select function and an optional bus scroll function.
        /// </summary>
        protected class AssignerStateLookup
        {
            static readonly SeverityTraceSource sm_traceSource = new SeverityTraceSource("AssignerStateLookup", SourceLevels.Warning);

            /// <summary>
            /// Last bus reported by the scroll control's display; it is null until the first
            /// report, and ScrollSelectedBus does nothing while it is null.
            /// </summary>
            private RegularAndRegularity m_selectedBus;
            /// <summary>
            /// Regularity of the full bus list, used for scrolling unless the selected bus has the
            /// dry regularity; it also decides the page size.
            /// </summary>
            private readonly AssignerRegularity m_fullScrollBusRegularity;
            /// <summary>
            /// NotSet means this state has no dry list, so scrolling never switches between the two
            /// lists.
            /// </summary>
            private readonly AssignerRegularity m_dryScrollBusRegularity;
            private AssignerStateEnum m_nextState;
            private AssignerStateEnum m_prevState;
            private readonly bool m_hasBusScroll;

            private readonly EventAssignerControl m_selectControl;
            private readonly EventAssignerControl m_scrollBusControl;


            public AssignerStateLookup(
                AssignerStateEnum state,
                string funcName,
                string subScrollFuncName = null,
                AssignerRegularity fullBusRegularity = AssignerRegularity.NotSet,
                AssignerRegularity dryBusRegularity = AssignerRegularity.NotSet)
            {
                PriroraAssert.Assert(funcName != null);

                CurrentState = state;
                PrevState = AssignerStateEnum.None;
                NextState = AssignerStateEnum.None;
                m_fullScrollBusRegularity = fullBusRegularity;
                m_dryScrollBusRegularity = dryBusRegularity;

                // The select control is bound to the per-console function named funcName, and its
                // display changes are how this lookup learns it became the active state.
                m_selectControl = new EventAssignerControl(funcName + ".Ctrl", AssignerRegularity.PerConsole, 0, 0);
                m_selectControl.DisplayChanged += M_selectControl_DisplayChanged;
                var networkFunctionId = new NetworkFunctionId(funcName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                Assigner.TheAssigner.AssignById(m_selectControl, networkFunctionId);

                // Without a scroll function name the lookup has no scroll control, so HasBusScroll
                // is false and the enter button becomes invalid when this state is selected.
                if (string.IsNullOrEmpty(subScrollFuncName))
                {
                    m_hasBusScroll = false;
                    return;
                }

                // The scroll control's display feeds m_selectedBus, and ScrollSelectedBus sends
                // each new bus back through the same control.
                m_scrollBusControl = new EventAssignerControl(subScrollFuncName + ".Ctrl", AssignerRegularity.PerConsole, 0, 0);
                m_scrollBusControl.DisplayChanged += M_selectedBus_DisplayChanged;
                var busNetworkFunctionId = new NetworkFunctionId(subScrollFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                Assigner.TheAssigner.AssignById(m_scrollBusControl, busNetworkFunctionId);
                m_hasBusScroll = true;
            }


            public AssignerStateEnum PrevState
            {
                get => m_prevState;
                private set => m_prevState = value;
            }


            public AssignerStateEnum CurrentState { get; }


            public AssignerStateEnum NextState
            {
                get => m_nextState;
                private set => m_nextState = value;
            }


            public bool HasBusScroll => m_hasBusScroll;


            public event StateSelectedEventHandler StateSelected;


            private void SetState()
            {
                StateSelectedEventHandler handler = StateSelected;
                handler?.Invoke(this);
            }


            /// <summary>
            /// Until this runs both neighbours are None, so the prev and next buttons would treat
            /// the state as having no neighbours.
            /// </summary>
            public void SetPrevAndNextStates(AssignerStateEnumOrder enumOrder)
            {
                PrevState = enumOrder.GetPrevious(CurrentState);
                NextState = enumOrder.GetNext(CurrentState);
            }


            public void SelectState()
            {
                if (m_selectControl == null)
                {
                    sm_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Ignoring select state because there is no select control");
                    return;
                }
                // This only asks the function to select; the selector's state changes later, when
                // the display reports a lit LED.
                m_selectControl.Send(SwitchValueEventArgs.On);
            }


            private void M_selectControl_DisplayChanged(object sender, ValueEventArgs e)
            {
                // Non-LED values and an Off LED are ignored, so only a lit LED raises
                // StateSelected.
                if (!(e is LedValueEventArgs args) || args.LedStatus == LedStatus.Off)
                    return;

                sm_traceSource.TraceEvent(TraceEventType.Information, 0, "State {0} was selected", this.CurrentState);
                SetState();
            }


            /// <summary>
            /// Moves the selected bus by scrollAmount positions in display order and sends the
            /// result through the scroll control; m_selectedBus itself only changes when the
            /// control's display echoes the new bus back.
            /// </summary>
            public void ScrollSelectedBus(int scrollAmount)
            {
                if (m_selectedBus == null)
                {
                    sm_traceSource.TraceEvent(TraceEventType.Information, 0, "Selected bus was null");
                    return;
                }

                // The dry list is used only when a dry regularity is configured and the selected
                // bus already belongs to it; otherwise scrolling uses the full list.
                bool isDryScrollable  = m_dryScrollBusRegularity != AssignerRegularity.NotSet;
                bool hasDryPrefernce = isDryScrollable && m_selectedBus.Regularity == m_dryScrollBusRegularity;
                AssignerRegularity regularityToUse = hasDryPrefernce ? m_dryScrollBusRegularity : m_fullScrollBusRegularity;
                // Changes below when scrolling crosses from one list to the other, and is the
                // regularity in which the final display number is resolved.
                AssignerRegularity actualRegularityToUse = regularityToUse;

                int? newIndex = null;

                // Get the order of things as we would want to visually display it (Inputs before aux)
                IReadOnlyList<int> orderedList = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularityToUse);
                // A result of -1 means the selected bus has no display number, and scrolling then
                // restarts at the first entry.
                int displayNumberOfSelectedItem = PathNumMapViewer.TheViewer.GetDisplayNumber(m_selectedBus.Regularity, m_selectedBus.Regular);

                if (displayNumberOfSelectedItem == -1)
                {
                    sm_traceSource.TraceEvent(TraceEventType.Information, 0, "No displaynumber found for {0} {1} ", m_selectedBus.Regularity, m_selectedBus.Regular);

                    // If the selected item is null scroll to the start (if there are any items)
                    if (orderedList.Count > 0)
                    {
                        newIndex = 0;
                    }
                    else if (isDryScrollable)
                    {
                        // If there was no data it's possible the regularity didn't have any entries lets try the other regularity
                        AssignerRegularity fallbackRegularity = hasDryPrefernce ? m_fullScrollBusRegularity : m_dryScrollBusRegularity;
                        // With an empty list and a dry list configured, the other list is tried;
                        // if that is empty too, newIndex stays null and nothing is sent.
                        IReadOnlyList<int> fallbackDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(fallbackRegularity);
                        if (fallbackDisplayNumbers.Count > 0)
                        {
                            actualRegularityToUse = fallbackRegularity;
                            orderedList = fallbackDisplayNumbers;
                            newIndex = 0;
                        }
                    }
                }
                else
                {
                    // Find the displayNumberOfSelectedItem in the list
                    int indexOfSelectedItem = -1;
                    // Linear search that stops at the first match; if the display number is absent
                    // the index stays -1, so a step of +1 lands on entry 0.
                    for (int i = 0; i < orderedList.Count && indexOfSelectedItem == -1; i++)
                    {
                        if (orderedList[i] == displayNumberOfSelectedItem)
                        {
                            indexOfSelectedItem = i;
                        }
                    }

                    // Example: index 5 with a page jump of 8 gives 13, which is used directly if
                    // the list has more than 13 entries.
                    newIndex = indexOfSelectedItem + scrollAmount;

                    // Underflow from the dry list moves to the last entry of the full list; any
                    // other underflow clamps to the first entry.
                    if (newIndex < 0)
                    {
                        // Underflow
                        if (hasDryPrefernce)
                        {
                            // Jump to the end of the full bus list
                            IReadOnlyList<int> allItems = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(m_fullScrollBusRegularity);
                            // If the full list is empty there is nowhere to move, so nothing is selected.
                            if (allItems.Count == 0)
                            {
                                newIndex = null;
                            }
                            else
                            {
                                actualRegularityToUse = m_fullScrollBusRegularity;
                                newIndex = allItems.Count - 1;
                                orderedList = allItems;
                            }
                        }
                        else
                        {
                            newIndex = 0;
                        }
                    }
                    else if (newIndex >= orderedList.Count)
                    {
                        // Overflow
                        int currentPageSize = GetPageSizeFromState();

                        // Integer division gives the page index; e.g. with page size 8 and 20
                        // entries, index 17 is on page 2 and the last page is 19 / 8 = 2.
                        int pageOfSelectedItem = (int)(indexOfSelectedItem / currentPageSize);
                        int lastPage = (int)((orderedList.Count - 1) / currentPageSize);

                        // Clamps to the last entry unless the full list of a state with a dry list
                        // is being scrolled from its last page; e.g. in 20 entries, index 12
                        // jumping 8 lands on 19, while index 17 jumping 8 moves to entry 0 of the
                        // dry list.
                        if (!isDryScrollable || hasDryPrefernce || pageOfSelectedItem != lastPage)
                        {
                            newIndex = orderedList.Count - 1;
                        }
                        else
                        {
                            // We are scrolling through a not-FullBus and have reached the end. Jump to the next regularity
                            IReadOnlyList<int> allItems = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(m_dryScrollBusRegularity);

                            // If there are no dry items don't do anything when overflowing bounds
                            if (allItems.Count == 0)
                            {
                                newIndex = orderedList.Count - 1;
                            }
                            else
                            {
                                actualRegularityToUse = m_dryScrollBusRegularity;
                                newIndex = 0;
                                orderedList = allItems;
                            }
                        }
                    }
                }

                if (!newIndex.HasValue)
                {
                    return;
                }

                // orderedList and actualRegularityToUse now come from the same list, so the
                // display number is resolved in the regularity it came from.
                int displayNumber = orderedList[newIndex.Value];
                int? indexToScroll = PathNumMapViewer.TheViewer.GetRegular(actualRegularityToUse, displayNumber);

                // A display number with no regular is logged as an error and the scroll is
                // dropped.
                if (!indexToScroll.HasValue)
                {
                    sm_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find regular for {0} newDisplayNumber {1}", actualRegularityToUse, displayNumber);
                    return;
                }

                var newValue = new RegularityRegularValueEventArgs(actualRegularityToUse, indexToScroll.Value);
                sm_traceSource.TraceEvent(TraceEventType.Information, 0, "Selecting bus {0} {1}", newValue.Regularity, newValue.Regular);
                // Sent through the scroll control, which exists only for lookups built with a
                // scroll function name.
                m_scrollBusControl.Send(newValue);
            }


            public delegate void StateSelectedEventHandler(AssignerStateLookup newState);

            public int GetPageSizeFromState()
            {
                // Ten entries per page when the full list is per channel and eight otherwise; used
                // both for page jumps and for the last-page test on overflow.
                return m_fullScrollBusRegularity == AssignerRegularity.PerChan ? 10 : 8;
            }


            private void M_selectedBus_DisplayChanged(object sender, ValueEventArgs e)
            {
                // Any other value type is logged and leaves the previous selection in place.
                if (!(e is RegularityRegularValueEventArgs newValue))
                {
                    sm_traceSource.TraceEvent(TraceEventType.Error, 0, "Selected bus had invalid args");
                    return;
                }

                sm_traceSource.TraceEvent(TraceEventType.Information, 0, "m_selectedBus_DisplayChanged {0} {1}", newValue.Regularity, newValue.Regular);
                m_selectedBus = new RegularAndRegularity(newValue.Regularity, newValue.Regular);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TileQuickScrollSelector" /> class.
        /// </summary>
        /// <param name="lookups">The lookups.</param>
        protected TileQuickScrollSelector(AssignerStateLookup[] lookups)
        {
            ms_traceSource.TraceEvent(TraceEventType.Information, 0, "Creating tile QuickScroll functions");

            // Create basic functions
            const string prevFunctionName = "QuickScrollerPrev";
            // Single prev and next presses go to PrevIsSimple and NextIsSimple, which step between
            // states or, in page mode, scroll one bus.
            m_prevFunction = new LedEventTriggerSwitchAssignerFunction(prevFunctionName, AssignerRegularity.PerConsole, 0, 0, new[] { "Prev" }, this.PrevIsSimple);

            const string nextFunctionName = "QuickScrollerNext";
            m_nextFunction = new LedEventTriggerSwitchAssignerFunction(nextFunctionName, AssignerRegularity.PerConsole, 0, 0, new[] { "Next" }, this.NextIsSimple);

            const string prevFunctionHoldName = "QuickScrollerPrevHold";
            // The hold functions are not stored; their callbacks jump a page in page mode or
            // otherwise go straight to the Input or Panner state.
            new LedEventTriggerSwitchAssignerFunction(prevFunctionHoldName, AssignerRegularity.PerConsole, 0, 0, new[] { "Pre1" }, this.PrevBigCanScrollBus);

            const string nextFunctionHoldName = "QuickScrollerNextHold";
            new LedEventTriggerSwitchAssignerFunction(nextFunctionHoldName, AssignerRegularity.PerConsole, 0, 0, new[] { "Pre2" }, this.NextBigCanScrollBus);

            const string enterFunctionName = "QuickScrollerEnter";
            // Enter toggles page mode through EnterFunctionChange.
            m_enterFunction = new EventTriggerSwitchAssignerFunction(enterFunctionName, AssignerRegularity.PerConsole, 0, 0, new[] { "Entr" }, this.EnterFunctionChange, default(LedStatus?), default(LedStatus?), LedStatus.Off);
            ms_traceSource.TraceEvent(TraceEventType.Information, 0, "Tile QuickScroll functions created");

            // state to assigner function group lookup
            m_stateLookup = new Dictionary<AssignerStateEnum, AssignerStateLookup>();

            // Previous of the first item in the list is always None
            var order = new AssignerStateEnumOrder(lookups.Select(l => l.CurrentState).ToArray());

            // Order follows the lookups array, so the first lookup has no previous and the last
            // has no next.
            foreach (var lookup in lookups)
            {
                lookup.SetPrevAndNextStates(order);
                // Selecting any lookup's state routes back to StateSelected here, which updates
                // the current state and button validity.
                lookup.StateSelected += this.StateSelected;
                m_stateLookup.Add(lookup.CurrentState, lookup);
            }

            // Hook the query system up
            Singleton<QueryManager>.Instance.OnQueryEvent += this.Query;
            Singleton<QueryManager>.Instance.OnUnQueryEvent += this.UnQuery;
        }


        // Whether the prev and next functions scroll the selected bus instead of changing state
        private bool ReplaceEnterFunctionWithPage
        {
            get => m_replaceEnterFunctionWithPage;
            set
            {
                // Returning on an unchanged value avoids resending the enter LED.
                if (value == m_replaceEnterFunctionWithPage)
                {
                    return;
                }

                m_replaceEnterFunctionWithPage = value;
                // The enter LED shows page mode and is on while prev and next scroll the bus.
                m_enterFunction.SendToDisplays(value
                                                   ? LedValueEventArgs.On
                                                   : LedValueEventArgs.Off);
            }
        }


        /// <summary>
        /// Replaces the group in the other tile bay folders with a specific group. Can call an unquery to revert back to the default state.
        /// </summary>
        private void Query(OnQueryInfo args)
        {
            // Every bay except the queried one gets the swapped group; the queried bay keeps what
            // it shows.
            foreach (int bay in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
            {
                if (bay == args.QueriedBayRegular)
                {
                    continue;
                }

                // A route query puts the default group in the other bays, and any other query puts
                // in the queried group.
                var groupName = args.IsRoutes ? ms_GroupName : ms_queriedGroupName;
                var funcGroupId = new FunctionGroupId(groupName, AssignerRegularity.PerBay, bay, 0);
                FunctionGroup parent = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("ChanTileBayFunctions", AssignerRegularity.PerBay, bay, 0));
                // Swap replaces the slot named ms_actualGroupName in the bay's
                // ChanTileBayFunctions folder with the chosen group.
                parent.Swap(ms_actualGroupName, funcGroupId);
            }
        }


        /// <summary>
        /// Relies on the function group's folder to have been ordered. This switches the group that is
        /// actually in the folder with the original group.
        /// </summary>
        private void UnQuery()
        {
            // Unlike Query, this loop includes the queried bay, so every bay returns to the
            // default group.
            foreach (var bay in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
            {
                var originalGroup = new FunctionGroupId(ms_GroupName, AssignerRegularity.PerBay, bay, 0);

                var groupName = "ChanTileBayFunctions";
                FunctionGroup parent = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId(groupName, AssignerRegularity.PerBay, bay, 0));
                parent.Swap(ms_actualGroupName, originalGroup);
            }
        }


        private void StateSelected(AssignerStateLookup newState)
        {
            // Runs whenever a lookup reports its select LED lit, so m_currentState follows what
            // the console reports, not what was last requested.
            this.m_currentState = newState.CurrentState;

            // Enter is valid only for states with a bus scroll, and page mode is cleared on every
            // state change so prev and next start by changing state.
            this.m_enterFunction.SetValidity(newState.HasBusScroll);
            this.ReplaceEnterFunctionWithPage = false;

            ms_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetState: Set state to {0}", newState.CurrentState);

            // The first and last states in the order disable prev and next respectively, since
            // that neighbour is None.
            bool hasPrevious = newState.PrevState != AssignerStateEnum.None;
            this.m_prevFunction.SetInputValidity(hasPrevious ? InputValidity.InputValid : InputValidity.InputInvalid);

            bool hasNext = newState.NextState != AssignerStateEnum.None;
            this.m_nextFunction.SetInputValidity(hasNext ? InputValidity.InputValid : InputValidity.InputInvalid);
        }


        private void SwitchMeterModelessState(AssignerStateEnum newState)
        {
            // Unknown states, including None from either end of the order, are logged and ignored.
            if (!this.m_stateLookup.TryGetValue(newState, out var stateLookup))
            {
                ms_traceSource.TraceEvent(TraceEventType.Verbose, 0, "SetState: Unable to set state to {0}", newState);
                return;
            }

            stateLookup.SelectState();
        }

        /// <summary>
        /// Null when the current state has no lookup, e.g. the initial EQ state if no lookup was
        /// given for EQ.
        /// </summary>
        private AssignerStateLookup GetCurrentLookup => m_stateLookup.TryGetValue(this.m_currentState, out var returnValue) ? returnValue : null;


        /// <summary>
        /// Switches the current modeless assigner state to the previous or next one 
        /// Respects the not loopable attribute
        /// </summary>
        /// <param name="next">If next</param>
        private void ChangeModelessState(bool next)
        {
            var lookup = GetCurrentLookup;
            if (lookup == null)
            {
                return;
            }

            // None at either end of the order is passed on and ignored by
            // SwitchMeterModelessState.
            var destState = next ? lookup.NextState : lookup.PrevState;
            this.SwitchMeterModelessState(destState);
        }


        /// <summary>
        /// Changes to the previous lookup state or scrolls the selected bus backwards
        /// </summary>
        private void PrevIsSimple()
        {
            if (this.ReplaceEnterFunctionWithPage)
            {
                this.ScrollModelessBackwards();
            }
            else
            {
                this.ChangeModelessState(false);
            }
        }


        /// <summary>
        /// Changes to the next lookup state or scrolls the selected bus forwards
        /// </summary>
        private void NextIsSimple()
        {
            if (this.ReplaceEnterFunctionWithPage)
            {
                this.ScrollModelessForwards();
            }
            else
            {
                this.ChangeModelessState(true);
            }
        }


        /// <summary>
        /// Turns the enter function into a page function or back
        /// </summary>
        private void EnterFunctionChange()
        {
            this.ReplaceEnterFunctionWithPage = !this.ReplaceEnterFunctionWithPage;
        }
        
        private void PrevBigCanScrollBus()
        {
            // In page mode this jumps one page back; otherwise it goes directly to the Input
            // state, which is ignored if no lookup exists for it.
            if (this.ReplaceEnterFunctionWithPage)
                this.JumpPageModalessBackwards();
            else
                this.SwitchMeterModelessState(AssignerStateEnum.Input);
        }

        private void NextBigCanScrollBus()
        {
            // In page mode this jumps one page forward; otherwise it goes directly to Panner,
            // which is ignored if no lookup exists for it.
            if (this.ReplaceEnterFunctionWithPage)
                this.JumpPageModalessForwards();
            else
                this.SwitchMeterModelessState(AssignerStateEnum.Panner);
        }

        /// <summary>
        /// Scrolls selected bus back 8 (or 10 for Path) steps
        /// </summary>
        private void JumpPageModalessBackwards()
        {
            var lookup = this.GetCurrentLookup;
            var pageSizeFromState = lookup.GetPageSizeFromState();
            // A negative amount makes ScrollSelectedBus take its underflow branch once the result
            // passes the first entry.
            lookup.ScrollSelectedBus(-pageSizeFromState);
        }


        /// <summary>
        /// Scrolls the selected bus forwards 8 (or 10 for Path) steps
        /// </summary>
        private void JumpPageModalessForwards()
        {
            var lookup = this.GetCurrentLookup;
            var pageSizeFromState = lookup.GetPageSizeFromState();
            lookup.ScrollSelectedBus(pageSizeFromState);
        }

        /// <summary>
        /// Scrolls the selected bus forwards one step
        /// </summary>
        private void ScrollModelessForwards()
        {
            // Reached only from NextIsSimple while page mode is on.
            this.GetCurrentLookup.ScrollSelectedBus(1);
        }


        /// <summary>
        /// Scrolls the selected bus backwards one step
        /// </summary>
        private void ScrollModelessBackwards()
        {
            // Reached only from PrevIsSimple while page mode is on.
            this.GetCurrentLookup.ScrollSelectedBus(-1);
        }
    }
}
