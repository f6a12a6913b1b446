/*
 * Keeps an event source on while at least one of its assigner controls reports an LED that is not
 * off. Build creates one assigner control per regular: every regular of the function's regularity
 * when the ignore-regular flag is set, otherwise only the function's own regular. It subscribes
 * HidePlugin to each control's display changes, assigns the control to the function and keeps it
 * in a list; Destroy unsubscribes, prepares and clears them all. HidePlugin keeps the ids of
 * controls whose LED is not off and sets the status from whether that list is empty. A private
 * lock guards both lists across Build, Destroy and change callbacks. Configuring from a memento or
 * from args stores the function id, display name and flag, then rebuilds at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using System.Collections;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;

namespace EventManagement
{
    class TeltanexHelper : EventSourceHost
    {

        #region Data members

        /// <summary>
        /// Function the controls are assigned to; while null, Build creates no controls.
        /// </summary>
        protected NetworkFunctionId nextHandler;
        /// <summary>
        /// Display name; it is only stored and passed back through the memento and args.
        /// </summary>
        protected string reasonSet;
        /// <summary>
        /// When true, a control is created for every regular of the function's regularity instead
        /// of only its own regular.
        /// </summary>
        protected bool lastContainer;
        /// <summary>
        /// Controls created by the last Build, unhooked and emptied by Destroy.
        /// </summary>
        protected List<EventAssignerControl> previousOutput = new List<EventAssignerControl>();
        /// <summary>
        /// Ids of controls whose LED is currently not off; the source is on exactly when this list
        /// is non-empty.
        /// </summary>
        protected List<ControlId> activeUserData = new List<ControlId>();

        /// <summary>
        /// Lock shared by Build, Destroy and HidePlugin around both lists.
        /// </summary>
        private object nameHeader = new object();

        #endregion

        #region Constructor

        public TeltanexHelper(int activeManager, int wrapperSet)
            : base(activeManager, wrapperSet)
        {
        }
        #endregion

        #region Event Module Host members

        public override void Build()
        {
            // Prefix for control ids; each id is the prefix followed by the regular, for example
            // regular 3 gives FunctionEventSourceHost3.
            const string activeManager = "FunctionEventSourceHost";
            Destroy();
            base.Build();

            lock (nameHeader)
            {
                // No controls are created when the function is unset, its regularity is NotUsed or
                // its location is Unknown.
                if (nextHandler != null && nextHandler.Regularity != AssignerRegularity.NotUsed && nextHandler.Location != AssignerFunctionLocation.Unknown)
                {
                    int startRegular = nextHandler.Regular;
                    IEnumerable<int> listOfRegulars = lastContainer ? AssignerRegularityHelper.AllRegulars(nextHandler.Regularity) : new[] { startRegular };
                    foreach (int eventRegular in listOfRegulars)
                    {
                        // With the flag set, the control uses a copy of the function id with only
                        // the regular replaced; otherwise it uses the function id itself, so
                        // exactly one control is assigned.
                        NetworkFunctionId regularFunction = lastContainer ? new NetworkFunctionId(nextHandler.Name, nextHandler.Regularity, eventRegular, nextHandler.Index, nextHandler.Location) : nextHandler;
                        // Each control gets a One-regularity id tied to this event's and its
                        // parent's routing ids.
                        EventAssignerControl assignerControl = new EventAssignerControl(new ControlId(activeManager + eventRegular, AssignerRegularity.One, m_eventRoutingId, m_parentRoutingId));
                        assignerControl.DisplayChanged += HidePlugin;
                        Assigner.TheAssigner.AssignById(assignerControl, regularFunction, nextHandler.Location);
                        previousOutput.Add(assignerControl);
                    }
                }
            }
        }

        public override void Destroy()
        {
            lock (nameHeader)
            {
                // Each control is unsubscribed before it is prepared for destroy, so it no longer
                // updates this source.
                foreach (EventAssignerControl assign in previousOutput)
                {
                    assign.DisplayChanged -= HidePlugin;
                    assign.PrepareForDestroy();
                }
                // Clearing the tracked ids as well means later callbacks derive the status only
                // from controls of the next Build.
                activeUserData.Clear();
                previousOutput.Clear();
            }
            base.Destroy();
        }

        ///Handle changes to values in the assigner controls.  Maintain a list of true assigners.  When the list contains no 
        ///trues then the event source must be off. When the lists contains trues then the event source must be on
        private void HidePlugin(object activeManager, ValueEventArgs wrapperSet)
        {
            LedValueEventArgs typeCastedEvent = wrapperSet as LedValueEventArgs;
            AssignableControl assign = activeManager as AssignableControl;
            // Args that are not LED args count as off; any LED status other than Off counts as on.
            bool eventStatus = typeCastedEvent != null && typeCastedEvent.LedStatus != LedStatus.Off;

            if (assign != null)
            {
                lock (nameHeader)
                {
                    // Removing before adding keeps each id at most once. For example, two on
                    // reports from the same control still leave a count of 1, and one off report
                    // then empties the list.
                    activeUserData.Remove(assign.Id);

                    if (eventStatus)
                    {
                        activeUserData.Add(assign.Id);
                    }
                    CurrentStatus = activeUserData.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
            else if (activeManager is TeltanexHelper)
            {
                // A TeltanexHelper sender, as InvokeTest passes, sets the status directly from the
                // LED state without touching the tracked ids; senders of other types are ignored.
                CurrentStatus = eventStatus ? BoolValueEventArgs.True : BoolValueEventArgs.False;
            }
        }

        public override void InvokeTest(bool on)
        {
            // Test status bypasses the tracked ids, so the next real display change recomputes the
            // status from the list.
            HidePlugin(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            if (memento is DockingPaneHelper typedMemento)
            {
                nextHandler = typedMemento.EditMenu;
                reasonSet = typedMemento.ExtractDomain;
                lastContainer = typedMemento.InsertOptions;
                // Rebuilds at once, so the controls follow the newly stored function and flag.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            if (args is FunctionEventSourceSettingsValueEventArgs typedArgs)
            {
                nextHandler = typedArgs.FunctionId;
                reasonSet = typedArgs.DisplayName;
                lastContainer = typedArgs.IgnoreRegular;
                // Rebuilds at once, as the memento path does.
                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new DockingPaneHelper(m_eventRoutingId,
                                          m_parentRoutingId,
                                          nextHandler,
                                          reasonSet,
                                          lastContainer);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, nextHandler, reasonSet, lastContainer);
        }

        #endregion
        /// <summary>
        /// Protobuf memento that flattens the function id into members 1 to 5, followed by the
        /// display name and the ignore-regular flag.
        /// </summary>
        [ProtoContract]
        public class DockingPaneHelper : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly string firstCategory;
            [ProtoMember(2)]
            private readonly AssignerRegularity syncObjectToken;
            [ProtoMember(3)]
            private readonly int handlerCount;
            [ProtoMember(4)]
            private readonly int currentNames;
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation reasonInitialized;
            [ProtoMember(6)]
            private readonly string parentReason;
            [ProtoMember(7)]
            private readonly bool activeWindow;

            public DockingPaneHelper()
            {

            }

            public DockingPaneHelper(int activeManager, int wrapperSet, NetworkFunctionId outputDisposed, string optionsCollection, bool windowHeader) 
                : base(activeManager, wrapperSet)
            {
                // A null function id is stored as a null name, NotUsed, 0, 0 and Unknown.
                firstCategory = (outputDisposed == null ? null : outputDisposed.Name);
                syncObjectToken = (outputDisposed == null ? AssignerRegularity.NotUsed : outputDisposed.Regularity);
                handlerCount = (outputDisposed == null ? 0 : outputDisposed.Regular);
                currentNames = (outputDisposed == null ? 0 : outputDisposed.Index);
                reasonInitialized = (outputDisposed == null ? AssignerFunctionLocation.Unknown : outputDisposed.Location);
                parentReason = optionsCollection;
                activeWindow = windowHeader;
            }
            public NetworkFunctionId EditMenu
            {
                // A null name yields a null function id, so a memento saved without a function
                // restores without one, and Build then creates no controls.
                get { return firstCategory == null ? null : new NetworkFunctionId(firstCategory, syncObjectToken, handlerCount, currentNames, reasonInitialized); }
            }
            public string ExtractDomain
            {
                get { return parentReason; }
            }
            public bool InsertOptions
            {
                get { return activeWindow; }
            }
        }

    }
}
